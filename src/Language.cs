using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Represents a serie of static methods who are useful to manage internal language translation given an INI file (at least one).
    /// </summary>
    [CLSCompliant(true)]
    public class Language
    {
        /// <summary>
        /// Comment character into INI file language inside.
        /// </summary>
        private const string COMMENT_CHAR = ";";

        /// <summary>
        /// Name character for language.
        /// </summary>
        private const string NAME_CHAR = "#";

        /// <summary>
        /// Represents the default values into INI file.
        /// </summary>
        public class INI
        {
            /// <summary>
            /// INI section.
            /// </summary>
            public static string SECTION = "LANGUAGE";

            /// <summary>
            /// Folder where to look for language files.
            /// </summary>
            public static string FOLDER = "langs";

            /// <summary>
            /// Language file extension
            /// </summary>          
            public static string EXTENSION = ".ini";

            /// <summary>
            /// Default language code.
            /// </summary>          
            public static string CODE = "en";
        }

        #region Métodos Propiedades

        /// <summary>
        /// Current language code.
        /// </summary>
        private static string CurrentCode = "";

        /// <summary>
        /// Clear, if it has, the virtual collection of items.
        /// </summary>
        protected static void ClearItems()
        {
            // Clear all items
            Items.Clear();
        }

        #endregion Métodos Propiedades.

        #region Métodos Accesores.

        /// <summary>
        /// Represents the internal collection of keys and values.
        /// It uses a dictionary.
        /// </summary>
        protected static Dictionary<string, string> Items = new Dictionary<string, string>();

        /// <summary>
        /// Adds a key and value to internal dictionary.
        /// </summary>
        /// <param name="key">Key to add.</param>
        /// <param name="value">Value to add.</param>         
        public static void Add(string key, string value)
        {
            Items.Add(key, value);
        }

        /// <summary>
        /// Gets a translated value given a key into internal dictionary.
        /// </summary>
        /// <param name="key">Key to search in.</param>
        /// <returns>A value translated given a key.</returns>
        public static string Get(string key)
        {
            // An empty key is swapped for this fixed key, so a language file can hold a text for
            // empty lookups. If it doesn't, the marker itself comes back.
            if (key == "")
            {
                key = "!?EMPTY?!";
            }
            // A key with no match is returned unchanged, so a missing translation shows the key
            // rather than failing.
            string returnValue = key;

            // The keys are scanned one by one and the first exact, case-sensitive match wins. A
            // key of "Save" does not match an entry "save".
            foreach (string k in Items.Keys)
            {
                if (k == key)
                {
                    returnValue = Items[k];
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets a translated value given a key into internal dictionary.
        /// </summary>
        /// <param name="key">Key to search in.</param>
        /// <param name="pars">Parameter to be passed by {.} hooks. First par to {1}, etc.</param>
        /// <returns>A value translated given a key with parameter replacements in hooks.</returns>
        public static string Get(string key, params object[] pars)
        {
            // Get value translated
            string returnValue = Get(key);
            
            // Placeholders are 1-based: the first parameter fills {1}. For the text "Got {1} of
            // {2}", Get(key, 5, "x") gives "Got 5 of x".
            if (pars.Length > 0)
            {
                // Make substitutions
                for (int i = 0; i < pars.Length; i++ )
                {
                    int ipar = i + 1;
                    // Replacements run in order on the growing string, so a parameter whose own
                    // text holds "{2}" is itself replaced by the next pass. Convert.ToString turns
                    // a null parameter into an empty string.
                    returnValue = returnValue.Replace("{" + ipar.ToString() + "}", Convert.ToString(pars[i]));
                }                
            }
            return returnValue;
        }

         /// <summary>
        /// Gets a translated value given a key into internal dictionary.
        /// </summary>
        /// <param name="pars">Parameter to be passed by {.} in string. First par to {1}, etc.</param>
        /// <returns>A value translated given a key with parameter replacements in hooks.</returns>
        public static string Get(string[] pars)
        {
            // Get value translated
            string returnValue = Get(pars[0]);

            // pars[0] is the key and pars[i] fills {i}, so the indexes already line up with the
            // 1-based placeholders. An empty array fails at pars[0] before this point.
            if (pars.Length > 1)
            {
                // Make substitutions
                for (int i = 1; i < pars.Length; i++)
                {

                    // These parameters go in as given, without translation. Join is the variant
                    // that translates them.
                    returnValue = returnValue.Replace("{" + i.ToString() + "}", pars[i]);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Joins values in an array, using first as translated base.
        /// </summary>
        /// <param name="pars">Array of strings to be translated or used as-is parameters in replacement of {n} hooks.</param>
        /// <returns>A string with translations joined.</returns>
        public static string Join(string[] pars)
        {
            // Get value translated
            string returnValue = Get(pars[0]);

            // Same layout as Get(string[]): element 0 is the key of the base text and element i
            // fills {i}.
            if (pars.Length > 1)
            {
                // Make substitutions
                for (int i = 1; i < pars.Length; i++)
                {
                    // Each parameter is looked up as a key first. Any value with no entry falls
                    // back to itself, so plain text and keys can be mixed. For example, {"msg",
                    // "yes", "42"} with "yes" translated to "sí" gives the "msg" text with
                    // {1}="sí" and {2}="42".
                    string par = Get(pars[i]); // Translate first
                    returnValue = returnValue.Replace("{" + i.ToString() + "}", par);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns language files extension.
        /// </summary>
        public static string FileExtension
        {
            get
            {
                // Read from the settings file on every access, with INI.EXTENSION as the fallback
                // when no "extension" entry exists.
                return Ini.Get("extension", INI.EXTENSION, INI.SECTION);
            }
        }

        /// <summary>
        /// Returns application code.
        /// </summary>
        public static string Code
        {
            get
            {
                // Falls back to INI.CODE ("en") when the settings file has no "code" entry.
                return Ini.Get("code", INI.CODE, INI.SECTION);
            }
            set
            {
                // Only stores the code. It does not reload the translations; Load does that.
                Ini.Set("code", value, INI.SECTION);
            }
        }
      
        /// <summary>
        /// Prepares a folder to be used in language methods. Single call to minimize overhead.
        /// </summary>
        /// <returns>A string array with folder complete path if exits. Too zero length if not folders exists were commited.</returns>
        private static string[] GetFolders()
        {
            // Starts empty so that callers get a zero-length array, never null, when no folder
            // exists.
            string[] returnFolders = new string[] { };

            string dataDirectory = "";
            string exeDirectory = "";

            // Get folders
            string language_folder = Ini.Get("folder", INI.FOLDER, INI.SECTION);

            //-- Detect if it is a complete path
            if (language_folder.IndexOf(':') < 0)
            {
                //-- Check if add or not separator to relative path
                if (!language_folder.StartsWith(IO.SEPARATOR))
                {
                    // A relative name is joined straight onto the base folders. Prefixing the
                    // separator turns "langs" into "\langs" so the two paths join correctly.
                    language_folder = IO.SEPARATOR + language_folder;
                }

                //-- Create complete dinamic path for datadirectory and exe directory
                dataDirectory = Libreria.Application.DataFolder + language_folder;
                // A relative folder is checked under both the data folder and the program folder,
                // and either or both may exist.
                exeDirectory = Libreria.Application.Folder + language_folder;

                // Check if both exist
                if (!IO.FolderExists(dataDirectory))
                {
                    // Folders that don't exist are blanked here so the checks below can treat them
                    // as absent.
                    dataDirectory = "";
                }
                if (!IO.FolderExists(exeDirectory))
                {
                    exeDirectory = "";
                }
            }
            else
            {
                //-- Check full absolute path
                if (IO.FolderExists(language_folder))
                {
                    // Any name containing ':' is taken as a full path. It fills only the data
                    // slot, so the result has at most one entry in that case.
                    dataDirectory = language_folder;
                }
            }

            // No empty results?
            if (dataDirectory != "" && exeDirectory != "")
            {
                // The data folder always comes first, so its files take precedence over same-named
                // files in the program folder.
                returnFolders = new string[] { dataDirectory, exeDirectory };
            }
            else
            {
                // Only datadirectory?
                if (dataDirectory != "")
                {
                    returnFolders = new string[] { dataDirectory };
                }
                else if (exeDirectory != "")
                {
                    returnFolders = new string[] { exeDirectory };
                }
            }
            // Holds zero, one or two existing folders, in priority order.
            return returnFolders;
        }

        /// <summary>
        /// Gets a language file full complete path including filename given a filename.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <returns>A full path if found; Empty string if not.</returns>
        public static string GetFileFullPath(string filename)
        {

            // Stays empty when no folder holds the file, which is what the caller gets back.
            string file = "";
            // Get folders
            string[] folders = GetFolders();
            // Found?
            if (folders.Length > 0)
            {
                //-- Traverse directory folders: first, datafolder; second, exe folder;
                for (int f = 0; f < folders.Length; f++)
                {
                    string folder = folders[f];
                    //-- Check in current folder for language file
                    string checkFile = folder + IO.SEPARATOR + filename;
                    if (IO.FileExists(checkFile))
                    {
                        // The first folder that has the file wins. Because of the order from
                        // GetFolders, a copy in the data folder shadows one in the program folder.
                        file = checkFile;
                        break;
                    }
                }
            }
            return file;
        }

        /// <summary>
        /// Gets a list of descriptions and their INI counterpart language files.
        /// The value was the first comment found at INI file, with pattern ';#[DESCRIPTION_NAME]#;'
        /// </summary>
        /// <param name="verbose">Say something about errors. False by default (All folders empty, for example).</param>
        /// <returns>A Dictionary with names/descriptions in commented first line, and values as filenames without extension. Empty if nothing.</returns>
        /// <remarks>This method searches in DataFolder and ExeFolder.</remarks>
        private static Dictionary GetList(bool verbose = false)
        {
            // Each entry maps a description to a lower-case file name without its extension, e.g.
            // "English" -> "en".
            Dictionary returnDictionary = new Dictionary();

            // Prepare folders with language files
            string[] folders = GetFolders();
            
            // Found?
            if (folders.Length > 0)
            {               
                // List for filenames
                List<string> filenames = new List<string>();

                //-- Traverse directory folders: first, datafolder; second, exe folder;
                for (int f = 0; f < folders.Length; f++)
                {
                    // Folders are visited in priority order: the data folder first, then the
                    // program folder.
                    string currentFolder = folders[f];

                    // Get files with correct extension
                    string[] files = IO.GetFileNameListByExtension(currentFolder, FileExtension);

                    //-- Traverse files
                    for (int i = 0; i < files.Length; i++)
                    {

                        // Get data
                        string filename = files[i];

                        // Get name for current file that should be cleaned up (without extension).
                        string name = IO.GetFileNameWithoutExtension(filename).ToLower();

                        // Not exists?
                        if (!filenames.Contains(name))
                        {
                            // Default name
                            string descriptionName = "--- " + name.ToUpper() + " ---";

                            // Get file complete path with filename
                            string completeFilename = currentFolder + IO.SEPARATOR + filename;

                            // Load line by lines
                            string[] file_lines = IO.FromFileByLines(completeFilename);
                            
                            // Seek for first line commented with description
                            foreach (string file_line in file_lines)
                            {
                                // Trim data
                                string file_line_data = file_line.Trim();

                                // Is line commented?
                                if (file_line_data.StartsWith(";#"))
                                {
                                    // Remove ";#"
                                    file_line_data = file_line_data.Substring(2).Trim();

                                    // Name found?
                                    int pos = file_line_data.IndexOf("#;");
                                    // The description must sit between ";#" and "#;". For example,
                                    // ";# English #;" yields "English". A line that starts with
                                    // ";#" but has no closing "#;" is skipped, and the search goes
                                    // on to the next line.
                                    if (pos > -1)
                                    {
                                        // Get the name without "#"
                                        file_line_data = file_line_data.Substring(0, pos);
                                        // The first matching line wins. If none matches, the
                                        // default "--- EN ---" style label is kept.
                                        descriptionName = file_line_data.Trim();
                                        break;
                                    }
                                }
                            }

                            // Add to names, and its value to filename.
                            returnDictionary.Add(descriptionName, name);
                            filenames.Add(name);
                        }
                    }
                }
            }
            else
            {
                // We have an error...
                if (verbose)
                {
                    // This only triggers when no language folder exists at all. Empty folders are
                    // reported by LoadList instead.
                    string msg = "No language folder found!";
                    System.Windows.Forms.MessageBox.Show(msg, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
            }

            return returnDictionary;
        }

        /// <summary>
        /// Loads all INI language files of current folders with pattern ";#[DESCRIPTION_NAME]#;" in first line into given control.
        /// Description will be contained as Key and filename will be Value of each item in control.
        /// </summary>
        /// <param name="control">Control to load.</param>
        /// <param name="verbose">Say something about errors. True by default (All folders empty, for example).</param>
        /// <returns>True if load completed; False if not.</returns>
        public static bool LoadList(ref ComboBox control, bool verbose = true)
        {
            // Stays false when the list is empty, and the combo box is then left untouched.
            bool returnValue = false;

            // Get list
            Dictionary languages = GetList(verbose);
            // Found?
            if (languages.Count > 0)
            {
                //-- Clear items
                control.Items.Clear();
                //-- Load data
                languages.Load(ref control);
                // The box is cleared only once there is something to put in it, so a failed search
                // keeps the previous entries.
                returnValue = true;
            }
            else
            {
                // No languages found!
                if (verbose)
                {
                    string msg = "All language folders are empty!";
                    System.Windows.Forms.MessageBox.Show(msg, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Tries to load an entire language given code (in specific file in two folders: ExeDirectory and DataDirectory/folder:langs).
        /// </summary>
        /// <param name="code">Language code (first part of filename).</param>
        /// <returns>True if everything was well loaded. False otherwise.</returns>
        public static bool Load(string code)
        {
            // Only becomes true once at least one key=value line has been read.
            bool returnValue = false;

            // Check if loaded already
            if (CurrentCode != code)
            {
                // Clear actual items
                ClearItems();
                // The code is reset before reading, so a load that adds nothing leaves no code
                // marked as current. A later call with the same code will then try the file again.
                CurrentCode = "";

                // No equal
                string filename = GetFileFullPath(code + FileExtension);
                // If the file is not found, GetFileFullPath returns an empty string: no line is
                // read, and false is returned.
                string[] lines = filename == "" ? new string[0] : IO.FromFileByLines(filename);

                // Load all file lines                
                foreach (string line in lines)
                {
                    // Don't process empty lines
                    string dataline = line.Trim();

                    // Blank lines and lines starting with ';' are skipped, and so are lines
                    // without '='.
                    if (dataline != "")
                    {
                        // Seek for key=value
                        int equalPos = dataline.IndexOf('=');

                        // Not comment or variable?
                        if (!dataline.StartsWith(COMMENT_CHAR) && equalPos > -1)
                        {
                            // Get key and value extracting data
                            string key = dataline.Substring(0, equalPos).Trim();
                            // The line is split at the first '=', so a value may itself contain
                            // '='. For example, "k = a=b" gives the key "k" and the value "a=b".
                            string value = dataline.Substring(equalPos + 1).Trim();

                            // Delete first quote
                            if (value.StartsWith("\""))
                            {
                                // One surrounding quote is removed from each end, so "\"Hello \""
                                // keeps its trailing space as "Hello ".
                                value = value.Substring(1);
                            }
                            // Delete last quote
                            if (value.EndsWith("\""))
                            {
                                // The ends are checked independently, so a value with a quote at
                                // only one end loses just that quote.
                                value = value.Substring(0, value.Length - 1);
                            }

                            // Add key
                            Add(key, value);
                            // Items.Add throws on a key already present, so every key may appear
                            // only once in a file.
                            returnValue = true;
                        }
                    }
                }                
                // Memorize code language loaded
                if (returnValue)
                {
                    // The code is recorded only after a successful read, so the next call with the
                    // same code returns true without rereading the file.
                    CurrentCode = code;
                }
            }
            else
            {
                // It is already loaded
                returnValue = true;
            }
            // Also true when the requested code was already loaded. In that case nothing is
            // reread.
            return returnValue;
        }

        #region Métodos MessageBox

        /// <summary>
        /// Shows a MessageBox with translated content and info icon and OK button.
        /// </summary>
        /// <param name="textKey">Key for translating text.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <param name="icon">Icon to show in MessageBox.</param>
        /// <param name="buttons">Types of buttons to show.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageBox(string textKey, string captionKey, MessageBoxIcon icon = MessageBoxIcon.Information, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            // Text
            string text = Get(textKey);

            // Caption
            string caption = Get(captionKey);
                       
            // The wait cursor is turned off so the dialog doesn't show a busy pointer while it
            // waits for the user.
            Application.UseWaitCursor = false;
            // Language files store line breaks as the two characters '\' and 'n'. They are turned
            // into real new lines only for display.
            return System.Windows.Forms.MessageBox.Show(text.Replace("\\n", Environment.NewLine), caption, buttons, icon);
        }

         /// <summary>
        /// Shows a MessageBox with translated content and info icon and OK button.
        /// </summary>
        /// <param name="textPars">Array of strings, first is a key for translating text, others are parameters passes with {n} hooks into text after translation.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <param name="icon">Icon to show in MessageBox.</param>
        /// <param name="buttons">Types of buttons to show.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageBox(string[] textPars, string captionKey, MessageBoxIcon icon = MessageBoxIcon.Information, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            // Text
            string text = Get(textPars);

            // Caption
            string caption = Get(captionKey);

            // Same cursor reset and line-break handling as the single-key overload.
            Application.UseWaitCursor = false;
            return System.Windows.Forms.MessageBox.Show(text.Replace("\\n", Environment.NewLine), caption, buttons, icon);
        }

        /// <summary>
        /// Shows a MessageBox with translated content and info icon and OK button.
        /// </summary>
        /// <param name="textKey">Key for translating text.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageInfo(string textKey, string captionKey)
        {
            return MessageBox(textKey, captionKey, MessageBoxIcon.Information, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shows a MessageBox with translated content and warning icon and OK button.
        /// </summary>
        /// <param name="textKey">Key for translating text.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageWarning(string textKey, string captionKey)
        {
            return MessageBox(textKey, captionKey, MessageBoxIcon.Warning, MessageBoxButtons.OK);
        }

         /// <summary>
        /// Shows a MessageBox with translated content and warning icon and OK button.
        /// </summary>
        /// <param name="textPars">Array of strings, first is a key for translating text, others are parameters passes with {n} hooks into text after translation.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageWarning(string[] textPars, string captionKey)
        {
            return MessageBox(textPars, captionKey, MessageBoxIcon.Warning, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shows a MessageBox with translated content and error icon and OK button.
        /// </summary>
        /// <param name="textKey">Key for translating text.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageError(string textKey, string captionKey)
        {
            return MessageBox(textKey, captionKey, MessageBoxIcon.Stop, MessageBoxButtons.OK);
        }

         /// <summary>
        /// Shows a MessageBox with translated content and error icon and OK button.
        /// </summary>
        /// <param name="textPars">Array of strings, first is a key for translating text, others are parameters passes with {n} hooks into text after translation.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageError(string[] textPars, string captionKey)
        {
            return MessageBox(textPars, captionKey, MessageBoxIcon.Stop, MessageBoxButtons.OK);
        }
      
        /// <summary>
        /// Shows a MessageBox with translated content and question icon and specified buttons (YesNo by default).
        /// </summary>
        /// <param name="textKey">Key for translating text.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <param name="buttons">Buttons to be shown in MessageBox.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageQuestion(string textKey, string captionKey, MessageBoxButtons buttons = MessageBoxButtons.YesNo)
        {
            return MessageBox(textKey, captionKey, MessageBoxIcon.Question, buttons);
        }

         /// <summary>
        /// Shows a MessageBox with translated content and question icon and specified buttons (YesNo by default).
        /// </summary>
        /// <param name="textPars">Array of strings, first is a key for translating text, others are parameters passes with {n} hooks into text after translation.</param>
        /// <param name="captionKey">Key for translating caption.</param>
        /// <param name="buttons">Buttons to be shown in MessageBox.</param>
        /// <returns>Value returned from the message box.</returns>
        public static DialogResult MessageQuestion(string[] textPars, string captionKey, MessageBoxButtons buttons = MessageBoxButtons.YesNo)
        {
            return MessageBox(textPars, captionKey, MessageBoxIcon.Question, buttons);
        }

        /// <summary>
        /// Shows a MessageBox with messages joined in textPars (array), and its OK buttons and specified icon (Information by default).
        /// </summary>
        /// <param name="textPars">Array of keys for translations and strings to be used as-is to join.</param>
        /// <param name="captionKey">Key for caption.</param>
        /// <param name="icon">Icon to be shown.</param>
        /// <param name="buttons">Buttons to be shown in MessageBox</param>
        /// <returns>Value returned from the message box.</returns>      
        /// <remarks>Text parameters are translated, the first (position 0) is the base where the others are joined using hooks as {1}, {2}, etc.</remarks>
        public static DialogResult MessageJoin(string[] textPars, string captionKey, MessageBoxIcon icon = MessageBoxIcon.Information, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            // Text
            string text = Join(textPars);

            // Caption
            string caption = Get(captionKey);

            Application.UseWaitCursor = false;
            // Join translates the parameters as well as the base key, unlike the Get(string[])
            // overload used by the other dialogs.
            return System.Windows.Forms.MessageBox.Show(text.Replace("\\n", Environment.NewLine), caption, buttons, icon);
        }

       

        #endregion Métodos MessageBox.

        #endregion Métodos Accesores.

     
    }
}
