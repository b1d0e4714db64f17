using System;

namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public static class Database
    {
        /// <summary>
        /// Interface d'une connexion.
        /// </summary>
        public interface IConnection
        {
            /// <summary>
            /// Créé la base de données avec un squelette SQL.
            /// Retourne TRUE si la base de données est créée.
            /// </summary>
            bool Create(string sql);

            /// <summary>
            /// Ouvre la connexion.
            /// </summary>
            bool Open();

            /// <summary>
            /// Ferme la connexion.
            /// </summary>
            bool Close();

            /// <summary>
            /// Tente de fermer la connexion. Retourne le résultat de la fermeture
            /// en cas de succès, ou le message d'erreur.
            /// </summary>
            object TryToClose();
        }

        /// <summary>
        /// Objet de connexion.
        /// </summary>
        public class Connection : IConnection
        {
            /// <summary>
            /// Mot de passe associé au chemin d'accès.
            /// </summary>
            protected string _password;

            /// <summary>
            /// Chemin du fichier de la base de données.
            /// </summary>
            private string _filepath;

            // Méthode interne.
            private void ThrowMethodException(string method)
            {
                // The base versions of the overridable methods throw here. The return statements
                // after these calls are there only because the compiler cannot see that this
                // method always throws.
                throw new Exception(string.Format("The method {0} must be overridden by a new method.", method));
            }

            /// <summary>
            /// Créé un objet vide.
            /// </summary>
            public Connection()
            {
                // Until Filepath is assigned, it returns "" and Exists checks that empty path.
                _filepath = "";
                _password = "";
            }

            /// <summary>
            /// Méthode utilisée pour créer la chaîne de connexion. Doit être surchargée par une nouvelle
            /// méthode dans les classes héritières.
            /// </summary>
            protected virtual string GetConnectionString()
            {
                ThrowMethodException("GetConnectionString()");
                
                return "";
            }

            /// <summary>
            /// Méthode utilisée pour récupérer l'extension d'un fichier. Doit être surchargée par une nouvelle
            /// méthode dans les classes héritières.
            /// </summary>
            protected virtual string GetFileExtension()
            {
                ThrowMethodException("GetFileExtension()");

                return "";
            }

            /// <summary>
            /// Retourne ou indique le chemin du fichier de la base de données.
            /// </summary>
            public string Filepath
            {
                get { return _filepath; }
                set 
                {
                    // A missing extension is added, for example "data" becomes "data." followed by
                    // GetFileExtension(). A trailing dot already present is not doubled. Because
                    // this setter calls a virtual method, only a subclass that overrides
                    // GetFileExtension can assign a path without an extension.
                    if (!IO.HasExtension(value))
                    {
                        if (!value.EndsWith("."))
                        {
                            value += ".";
                        }
                        value += GetFileExtension();
                    }

                    // A path without a colon is treated as relative to Application.DataFolder. For
                    // example, "db\x.ext" becomes DataFolder + SEPARATOR + "db\x.ext". UNC paths
                    // contain no colon either, so they are prefixed too.
                    if (value.IndexOf(':') == -1)
                    {
                        if (!value.StartsWith(IO.SEPARATOR))
                        {
                            value = IO.SEPARATOR + value;
                        }
                        _filepath = Application.DataFolder + value;
                    }
                    else
                    {
                        _filepath = value;
                    }
                }
            }

            /// <summary>
            /// Indique si la base de données existe ou non.
            /// </summary>
            protected bool Exists
            {
                get { return IO.FileExists(Filepath); }
            }

            /// <summary>
            /// Crée physiquement la base de données.
            /// </summary>
            protected virtual bool CreateNative(string sql)
            {
                throw new Exception("The method CreateNative(string) must be overridden by a new method.");
            }

            /// <summary>
            /// Méthode mère de création d'une base de données.
            /// </summary>
            public bool Create(string sql)
            {
                bool b = false;

                // An existing file counts as success and the SQL is not run. Otherwise the folder
                // is created first, so CreateNative can write the file.
                if (Exists)
                {
                    b = true;
                }
                else
                {
                    string folder = IO.GetFolder(Filepath);

                    if (!IO.FolderExists(folder))
                    {
                        IO.CreateFolder(folder);
                    }

                    b = CreateNative(sql);
                }

                return b;
            }

            /// <summary>
            /// Méthode virtuelle utilisée pour ouvrir la BdD.
            /// </summary>
            public virtual bool Open()
            {
                ThrowMethodException("Open()");
                
                return false;
            }

            /// <summary>
            /// Méthode virtuelle utilisée pour fermer la BdD.
            /// </summary>
            public virtual bool Close()
            {
                ThrowMethodException("Close()");

                return false;
            }

            /// <summary>
            /// Tente de fermer la connexion. Retourne le résultat de la fermeture
            /// en cas de succès, ou le message d'erreur.
            /// </summary>
            public object TryToClose()
            {
                try
                {
                    // On success this returns Close's result boxed as a bool. On failure it
                    // returns the exception message as a string, so callers must test the type.
                    return Close();
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

        }

    }
}
