/*
 * Wraps System.IO file and folder operations in static helpers that share one path convention.
 * GetFolder and IsFolder treat a path with no extension as a folder unless a file by that name
 * exists, and SEPARATOR is appended before names are joined. CopyFile, RenameFile, ToLog and
 * ToFile with createPath rely on this to resolve targets, and the listing methods build on
 * GetFileList. Several helpers swallow exceptions and report a bool, while FromFile, DeleteFolder
 * and the ToFile writers let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;

namespace ZalvoTo.Libreria
{
    [System.CLSCompliant(true)]
    public static class IO
    {
        /// <summary>
        /// The platform's directory separator as a one-character string, set by the static
        /// constructor and used both for EndsWith checks and for joining folder and file names.
        /// </summary>
        public static string SEPARATOR;

        static IO()
        {
            SEPARATOR = Path.DirectorySeparatorChar.ToString();
        }



        #region Copiar
        /// <summary>
        /// Resolves the target, copies over any existing file and returns the resolved path. A
        /// folder target gets the source's name appended, so (C:\a\x.txt, C:\b) gives C:\b\x.txt. A
        /// bare name with no folder part lands beside the source, so (C:\a\x.txt, y.txt) gives
        /// C:\a\y.txt.
        /// </summary>
        public static string CopyFile(string source, string target)
        {
			bool isFolder = IsFolder(target);
			if (isFolder)
			{
				if (!target.EndsWith(SEPARATOR))
				{
					target += SEPARATOR;
				}
				target += GetFileName(source);
			}
			else
			{
				string fileName = GetFileName(target);
				if (fileName == target)
				{
					target = GetFolder(source) + SEPARATOR + target;
				}
			}

			System.IO.File.Copy(source, target, true);
            return target;
        }
        #endregion


        #region Get File List
        /// <summary>
        /// With no filters, all files in the folder are returned. Otherwise each filter's results
        /// are appended in filter order, so a file matched by two filters appears twice. The search
        /// is not recursive, and a missing folder makes GetFiles throw.
        /// </summary>
        public static FileInfo[] GetFileList(string folder, params string[] filters)
        {
			FileInfo[] files = new FileInfo[0];
			DirectoryInfo dirInfo = new DirectoryInfo(folder);
            if (filters.Length == 0)
            {
                files = dirInfo.GetFiles();
            }
            else
            {
                for (int i = 0; i < filters.Length; i++)
                {
                    FileInfo[] temp = dirInfo.GetFiles(filters[i]);
                    if (temp.Length > 0)
                    {
                        ZalvoTo.Libreria.Array.Append<FileInfo>(ref files, temp);
                    }
                }
            }
            return files;
        }
        /// <summary>
        /// Returns names without folders, sorted with the default string comparer; no matches give
        /// an empty array.
        /// </summary>
        public static string[] GetFileNameList(string folder, params string[] filters)
        {
			string[] names = null;
			FileInfo[] files = GetFileList(folder, filters);
			names = new string[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				names[i] = files[i].Name;
			}
			if (names.Length > 1)
			{
                System.Array.Sort(names);
			}
            return names;
        }
        public static string[] GetFileFullnameList(string folder, params string[] filters)
        {
			string[] names = null;
            FileInfo[] files = GetFileList(folder, filters);
			names = new string[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				names[i] = files[i].FullName;
			}
			if (names.Length > 1)
			{
				System.Array.Sort(names);
			}
            return names;
        }
        
        /// <summary>
        /// Lists names whose extension equals extension, ignoring case; "TXT" and ".txt" both
        /// become the filter "*.txt". Each file is checked again because a pattern with a
        /// three-letter extension also matches longer ones, so "*.txt" can return "a.txtx".
        /// </summary>
        public static string[] GetFileNameListByExtension(string folder, string extension)
        {
            string[] names = null;
            extension = extension.ToLower();
			if (!extension.StartsWith("."))
			{
                extension = "." + extension;
			}
            string[] filters = new string[] { "*" + extension };
			FileInfo[] files = GetFileList(folder, filters);
            names = new string[files.Length];

            // names starts with one slot per file; each non-matching file calls RemoveLast on it,
            // and index advances only on a match.
            int index = 0;
            for (int i = 0; i < files.Length; i++)
            {
                if (GetExtension(files[i].Name) == extension)
                {
                    names[index] = files[i].Name;
                    index++;
                }
                else
                {
                    names = ZalvoTo.Libreria.Array.RemoveLast(ref names);
                }
			}
			if (names.Length > 1)
			{
				System.Array.Sort(names);
			}
            return names;
		}
        #endregion


        #region From/To Files
        /// <summary>
        /// Returns the whole text decoded with encoding, or null when the file does not exist; read
        /// errors are not caught.
        /// </summary>
        public static string FromFile(string filepath, Encoding encoding)
        {
            string ret = null;
			if (FileExists(filepath))
			{
                FileStream fs = null;
                StreamReader sr = null;
                fs = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Read);
                sr = new StreamReader(fs, encoding);
                ret = sr.ReadToEnd();
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return ret;
        }

        public static string FromFile(string filepath)
        {
            return FromFile(filepath, Encoding.Default);
        }

        /// <summary>
        /// Splits on CR, LF or CRLF and drops the endings; a missing file throws instead of giving
        /// null as FromFile does.
        /// </summary>
        public static string[] FromFileByLines(string filepath, Encoding encoding)
        {
            return System.IO.File.ReadAllLines(filepath, encoding);
        }
        public static string[] FromFileByLines(string filepath)
        {
            return System.IO.File.ReadAllLines(filepath);
        }

        /// <summary>
        /// Writes content, replacing the file unless append is set. With createPath it first
        /// creates the folder GetFolder finds for the path. It returns true whenever it returns; on
        /// any failure it closes what it opened and rethrows.
        /// </summary>
        public static bool ToFile(string content, string filepath, bool append, Encoding enconding, bool createPath = false)
        {
            bool ret = false;
            FileStream file = null;
            StreamWriter streamW = null;
            try
            {
				if (createPath)
				{
					string folder = GetFolder(filepath);
					if (!FolderExists(folder))
					{
                        CreateFolder(folder);
					}
				}
                // FileMode.Create truncates an existing file; FileMode.Append creates it if needed
                // and writes at its end.
                if (!append)
                {
                    file = new FileStream(filepath, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    file = new FileStream(filepath, FileMode.Append, FileAccess.Write);
                }
                streamW = new StreamWriter(file, enconding);
                streamW.Write(content);
                ret = true;
                if (streamW != null)
                {
                    streamW.Close();
                }
                if (file != null)
                {
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (streamW != null)
                    {
                        streamW.Close();
                    }
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                catch { }
                throw ex;
            }
            return ret;
		}
        public static bool ToFile(string content, string filepath, bool append)
        {
            return ToFile(content, filepath, append, Encoding.Default);
        }
        public static bool ToFile(string content, string filepath, Encoding enconding)
        {
            return ToFile(content, filepath, false, enconding);
        }

        public static bool ToFile(string content, string filepath)
        {
            return ToFile(content, filepath, false);
        }

        /// <summary>
        /// Writes the raw bytes, replacing any existing file; like the string overload, it returns
        /// true or rethrows.
        /// </summary>
        public static bool ToFile(byte[] content, string filepath)
        {
            bool ret = false;
            FileStream file = null;
            try
            {
                file = new FileStream(filepath, FileMode.Create, FileAccess.Write);
                file.Write(content, 0, content.Length);
                ret = true;
                if (file != null)
                {
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                catch { }
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Writes UTF-8 without a byte-order mark. DeleteFile ignores failures, so a missing file
        /// is fine.
        /// </summary>
        public static bool ToFileNoBOM(string content, string filepath)
        {
            ZalvoTo.Libreria.IO.DeleteFile(filepath);
            Encoding encoding = new UTF8Encoding(false);
			return ToFile(content, filepath, false, encoding);
        }

        /// <summary>
        /// Appends one line, prefixed with the time as HHmmss and a bar, to a daily yyyyMMdd.log
        /// file. The file goes in folder, or in Application.LogsFolder when folder is empty, and
        /// the folder is created if needed.
        /// </summary>
        public static bool ToLog(string line, string folder = "")
        {
			if (folder == "")
			{
				folder = ZalvoTo.Libreria.Application.LogsFolder;
			}
            System.DateTime now = System.DateTime.Now;
			string texto = now.ToString("HHmmss")
                + "|" + line + ZalvoTo.Libreria.String.CRLF;
			string folderFull = ZalvoTo.Libreria.IO.GetFolder(folder) + SEPARATOR;
			string filepath = folderFull + now.ToString("yyyyMMdd") + ".log";
			return ToFile(texto, filepath, append: true, enconding: Encoding.UTF8, createPath: true);
        }
        #endregion


        #region Is Readable
        /// <summary>
        /// True only if the file opens for reading with no sharing. A file held open by any other
        /// handle reports false, as do missing files and access errors.
        /// </summary>
        public static bool IsReadable(string filepath)
        {
            bool ret = false;
            FileStream fileStream = null;
			try
			{
				using (fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
                    ret = fileStream.CanRead;
                }
			}
			catch 
			{ 
			}
            finally
			{
                if (fileStream != null)
                {
					fileStream.Close();
				}
			}
			return ret;
        }
        #endregion


        #region Rename File
        /// <summary>
        /// Moves the file and returns false on any failure, such as a missing source or an already
        /// existing target.
        /// </summary>
        public static bool RenameFile(string filepath, string newname)
        {
			bool ret = false;
			try
			{
				string newName = newname;
				// A name without a drive colon or a root is treated as relative to the file's
				// current folder, so "b.txt" renames C:\x\a.txt to C:\x\b.txt.
				if (newName.IndexOf(':') == -1 && !Path.IsPathRooted(newName))
				{
					newName = GetFolder(filepath);
					if (!newName.EndsWith(SEPARATOR))
					{
						newName += SEPARATOR;
					}
                    newName += newname;
				}
				System.IO.File.Move(filepath, newName);
				ret = true;
			}
			catch
			{ 
				ret = false; 
			}
			return ret;
        }
        #endregion
        
        
        #region Delete
        /// <summary>
        /// File.Delete does not fail for a missing file, so that case returns true. The result is
        /// false only when the delete throws, for example for a file in use.
        /// </summary>
        public static bool DeleteFile(string filepath)
        {
            bool ret = false;
            try
            {
                System.IO.File.Delete(filepath);
                ret = true;
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// DeleteFile swallows per-file failures, so the result is false only when the listing
        /// throws, as for a missing folder.
        /// </summary>
        public static bool DeleteFiles(string folder, params string[] filters)
        {
            bool ret = false;
            try
            {
                FileInfo[] files = GetFileList(folder, filters);
				for (int i = 0; i < files.Length; i++)
				{
					DeleteFile(files[i].FullName);
				}
				ret = true;
			}
			catch
			{
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns false for a missing folder. Errors from Directory.Delete, such as a non-empty
        /// folder without recursive, propagate.
        /// </summary>
        public static bool DeleteFolder(string path, bool recursive)
        {
            bool ret = false;
            if (FolderExists(path))
            {
                System.IO.Directory.Delete(path, recursive);
                ret = true;
            }
            return ret;
        }
        #endregion


        #region Create
        /// <summary>
        /// True when the folder already exists or was created, including any missing parent
        /// folders; false when creation throws.
        /// </summary>
        public static bool CreateFolder(string path)
        {
            bool ret = FolderExists(path);
			if (!ret)
			{
				try
                {
                    DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(path);
            		ret = dirInfo.Exists;
                }
                catch
                {
                    ret = false;
				}
			}
			return ret;
		}
        #endregion


        #region Get from filepath
        /// <summary>
        /// Lower-cased with its leading dot, or empty when there is none, so callers compare
        /// against forms like ".txt".
        /// </summary>
        public static string GetExtension(string filepath)
        {
            return Path.GetExtension(filepath).ToLower();
        }

        public static string GetFileNameWithoutExtension(string filepath)
        {
            return Path.GetFileNameWithoutExtension(filepath);
        }

        public static string ChangeExtension(string filepath, string newExtension)
        {
            return Path.ChangeExtension(filepath, newExtension);
        }
        public static string RemoveExtension(string filepath)
        {
            return Path.ChangeExtension(filepath, null);
        }

        public static string GetFileName(string filepath)
        {
            return Path.GetFileName(filepath);
        }

        public static string GetFolder(string path)
        {
			// A path without an extension is treated as a folder, unless it is an existing file.
			// With a trailing separator added, GetDirectoryName returns the folder itself:
			// "C:\a\b" gives "C:\a\b", while "C:\a\b.txt" gives "C:\a".
			if (GetExtension(path) == "" && !FileExists(path))
			{
				path += SEPARATOR;
			}
			string folder = Path.GetDirectoryName(path);
			return folder;
        }
        #endregion


        #region Exists
        public static bool FileExists(string filepath)
        {
            return System.IO.File.Exists(filepath);
        }
        
        public static bool FolderExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Checks in order: a trailing separator means folder, then an existing folder or file
        /// decides. Only a path that is neither is judged by its extension: a nonexistent C:\data
        /// is a folder, and C:\data.txt is not.
        /// </summary>
        public static bool IsFolder(string path)
        {
            bool ret = false;
			if (path.EndsWith(SEPARATOR))
			{
                ret = true;
			}
            else if (System.IO.Directory.Exists(path))
            {
                ret = true;
            }
            else if (System.IO.File.Exists(path))
            {
                ret = false;
            }
            else
            {
                ret = (Path.GetExtension(path) == "");
            }
            return ret;
        }

        public static bool HasExtension(string file)
        {
			return Path.HasExtension(file);
        }
        #endregion


        public static string TempFolder
        {
            get { return ZalvoTo.Libreria.Application.TempFolder; }
        }

        public static string GetTempFile()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// Rewrites the file with LF endings as UTF-8 without a byte-order mark. Since the lines
        /// are read without their endings, a final line ending in the file is not written back.
        /// </summary>
        public static void ConvertToUnixFormat(string file)
        {
            string[] lines = ZalvoTo.Libreria.IO.FromFileByLines(file);
            string cad1 = string.Join(ZalvoTo.Libreria.String.LF, lines);
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.IO.File.WriteAllText(file, cad1, enc);
            return;
        }
    }
}
