using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Classe di utilità per il trasferimento di file su FTP compatibile con il .NET
    /// </summary>
    [CLSCompliant(true)]
    public class FtpWeb
    {
        #region Classe con i parametri di chiamata all'istanza FTP
        /// <summary>
        /// Classe con i parametri di chiamata all'istanza FTP.
        /// </summary>
        public class Data
        {
            private string _host;
            /// <summary>
            /// Get/Set dell'ip/nome della macchina HOST FTP.
            /// </summary>
            public string Host
            {
                get
                {
                    string host = _host;
                    // TrimEnd removes every trailing slash, so "host//" becomes "host" and the URL
                    // in Upload gets exactly one slash before the target.
                    if (host.EndsWith("/")) host = host.TrimEnd('/'); 
                    return host;
                }
                set
                {
                    _host = value;
                }
            }
            /// <summary>
            /// Utenza sull'HOST FTP.
            /// </summary>
            public string User;
            /// <summary>
            /// Password dell'utente sull'HOST FTP.
            /// </summary>
            public string Password;
            /// <summary>
            /// Parallel lists. Add keeps them the same length, so index i pairs a source with its
            /// target.
            /// </summary>
            private List<string> _sources;
            private List<string> _targets;
            /// <summary>
            /// Gestisce se deve essere effettuato il download dal FTP in binario o testuale.
            /// </summary>
            public bool Binary;
            /// <summary>
            /// Evento: errore durante le operazioni FTP.
            /// </summary>
            public bool Exception;
            /// <summary>
            /// Ritorna il codice di SUCCESSO/ERRORE dall'host FTP.
            /// </summary>
            public FtpStatusCode StatusCode;
            /// <summary>
            /// Ritorna il messaggio dall'host FTP.
            /// </summary>
            public string StatusMessage;

            public Data()
            {
                _targets = new List<string>();
                _sources = new List<string>();
                // Starts empty, never null, because the Host getter calls EndsWith.
                Host = "";
                User = "";
                Password = "";
                Binary = true;
                Exception = false;
                StatusCode = FtpStatusCode.Undefined;
                StatusMessage = "";
            }

            public Data(string source, string target = "") : this()
            {
                Add(source, target);
            }

            public Data(string[] sources, string target = "") : this()
            {
                Add(sources, target);
            }

            public string GetSource(int index)
            {
                return _sources[index];
            }

            public string GetTarget(int index)
            {
                string target = _targets[index];
                // For a source whose file name is f.txt: "" gives "/f.txt", "up/" gives
                // "/up/f.txt", and "x.bin" gives "/x.bin".
                if (target == "") target = "/";
                // se target =  cartella la integra con il filename della sorgente
                if (target.EndsWith("/")) target += IO.GetFileName(_sources[index]);
                if (!target.StartsWith("/")) target = "/" + target;
                return target;
            }

            public int Count
            {
                get
                {
                    return _sources.Count;
                }
            }

            public void Add(string source, string target = "")
            {
                _sources.Add(source);
                _targets.Add(target);
            }

            public void Add(string[] sources, string target = "")
            {
                for (int i = 0; i < sources.Length; i++)
                    Add(sources[i], target);
            }

            public void AddFolder(string folder, params string[] filters)
            {
                string[] filelist = IO.GetFileFullnameList(folder, filters);
                for (int i = 0; i < filelist.Length; i++)
                    Add(filelist[i]);
            }
        }
        #endregion
        
        /// <summary>
        /// Funzione di UPLOAD file verso l'HOST FTP.
        /// </summary>
        /// <param name="data">FtpWeb.Data</param>
        /// <returns>Ritorna il codice SE SUCCESSO di tipo System.Net.FtpStatusCode, altrimenti FtpStatusCode.Undefined</returns>
        public static FtpStatusCode Upload(Data data)
        {
            FtpStatusCode result = FtpStatusCode.Undefined;
            FtpWebRequest request = null;
            FtpWebResponse response = null;
            data.Exception = false;
            try
            {
                // Files are sent in order. The first failure stops the loop, so later files are
                // not sent.
                for (int i = 0; i < data.Count; i++)
                {
                    // Get the object used to communicate with the server.
                    request = (FtpWebRequest)WebRequest.Create("ftp://" + data.Host + data.GetTarget(i));
                    // Credentials are set only for a non-empty User.
                    if (data.User != "") request.Credentials = new NetworkCredential(data.User, data.Password);
                    request.UseBinary = data.Binary;
                    request.Method = WebRequestMethods.Ftp.UploadFile;

                    string source = data.GetSource(i);

                    // The request stream is closed before GetResponse, which completes the upload
                    // of this file; both streams are closed on a failure too.
                    using (Stream writer = request.GetRequestStream())
                    using (FileStream sourceStream = File.OpenRead(source))
                        sourceStream.CopyTo(writer);

                    // The response of the file before is closed before the next one is read.
                    if (response != null) response.Close();
                    response = (FtpWebResponse)request.GetResponse();
                    data.StatusCode = response.StatusCode;
                    data.StatusMessage = response.StatusDescription;

                    // After a full run this holds the status of the last file only.
                    result = response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                data.StatusMessage = ex.Message;
                data.Exception = true;
                // Undefined marks failure. StatusCode keeps the status of the last file that
                // succeeded.
                result = FtpStatusCode.Undefined;
            }
            finally
            {
                if (response != null)
                {
                    // Errors while closing are ignored so they cannot replace the result.
                    try
                    {
                        response.Close();
                    }
                    catch
                    { };
                }
            }
            return result;
        }
    }
}
