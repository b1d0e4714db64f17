using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Classe Form.
    /// </summary>
    [CLSCompliant(true)]
    public class Form : System.Windows.Forms.Form 
    {
        /// <summary>
        /// INIZIO GESTIONE X BUTTON.
        /// </summary>
        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        
        private const int MF_BYPOSITION = 0x400;
        /// <summary>
        /// FINE GESTIONE X BUTTON.
        /// </summary>

        [DllImport("User32")]
        private static extern IntPtr ShowWindow(IntPtr hWnd, int Msg);

        private const int SW_RESTORE = 9;
        private const int SW_MINIMIZE = 6;

        /// <summary>
        /// Ctrl NotifyIcon.
        /// </summary>
        protected NotifyIcon notifyIcon;

        private IContainer components;

        private bool _location_enabled;
        private bool _size_enabled;
        private bool _notify_icon_enabled;
        private bool _language_enabled;

        /// <summary>
        /// Attached by EnableLanguage(ref ComboBox). When null, the language is still loaded but no
        /// list is filled.
        /// </summary>
        private ComboBox _lstLanguages;

        private bool _x_button_disabled;

        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.Text = "notifyIcon";
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // Form
            // 
            this.ClientSize = new System.Drawing.Size(348, 215);
            this.Name = "Form";
            this.Activated += new System.EventHandler(this.Form_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
            this.Load += new System.EventHandler(this.Form_Load);
            this.ResizeEnd += new System.EventHandler(this.Form_ResizeEnd);
            this.LocationChanged += new System.EventHandler(this.Form_LocationChanged);
            this.Resize += new System.EventHandler(this.Form_Resize);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// ctor.
        /// </summary>
        public Form()
        {
            InitializeComponent();
            _location_enabled = false;
            _size_enabled = false;
            _notify_icon_enabled = false;
            _x_button_disabled = false;
            _language_enabled = false;
            _lstLanguages = null;
            Trace.WriteLine("Form.Create()");
        }

        /// <summary>
        /// Only setting true acts at once. While the flag stays set, Resize and restoring from the
        /// tray apply it again.
        /// </summary>
        protected bool XButtonDisabled
        {
            set
            {
                _x_button_disabled = value;
                if (value) _disable_x_button();
            }
        }

        private void _disable_x_button()
        {
            if (_x_button_disabled)
            {
                // The window is hidden while its system menu is edited, then put back to its
                // previous visibility.
                bool is_visible = this.Visible;
                this.Visible = false;
                IntPtr hMenu = GetSystemMenu(Handle, false);
                // Removes the system menu entry at position 6, counted by position because of
                // MF_BYPOSITION.
                RemoveMenu(hMenu, 6, MF_BYPOSITION);
                this.Visible = is_visible;
            }
        }

        /// <summary>
        /// Minimizza la form.
        /// </summary>
        protected void MinimizeStatus()
        {
            ShowWindow(this.Handle, SW_MINIMIZE);
        }

        /// <summary>
        /// Ripristina lo stato della form dopo la minimizzazione.
        /// </summary>
        protected void RestoreStatus()
        {
            ShowWindow(this.Handle, SW_RESTORE);
        }
        
        /// <summary>
        /// Evita che il programma possa essere eseguito più di una volta di seguito (finchè è in esecuzione l'altro processo).
        /// </summary>
        protected void MustBeSingleInstance()
        {

            System.Diagnostics.Process currentProcess;
            System.Diagnostics.Process otherProcess = null;

            currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // A match needs the same process name and the same executable path, so a same-named
            // program elsewhere is not treated as another instance.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (System.Diagnostics.Process process in processes)
            {
                // A process whose module can't be read (another user's, or elevated) is skipped.
                try
                {
                    //Ignore the current process
                    if (
                        (process.Id != currentProcess.Id) &&
                        (process.MainModule.FileName == currentProcess.MainModule.FileName)
                       )
                    {
                        otherProcess = process;
                        break;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
            // Application.Exit returns to the caller, so code after MustBeSingleInstance still
            // runs in this instance.
            if (otherProcess != null)
            {
                Process.SetFocus(otherProcess);
                Application.Exit();
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            Trace.WriteLine("Form.Load()");
            // Controls are loaded and set before the language step, so that step can fill controls
            // that already exist.
            LoadCtrls();
            SetCtrls();
            if (_language_enabled)
            {
                // The combo list is built only when a combo was attached. The dictionary loads
                // whenever language handling is on.
                if (_lstLanguages != null) SetupLanguage();
                LoadLanguage();
            }
        }

        protected void Exit()
        {
            Close();
            Application.Exit();
        }

        /// <summary>
        /// Ritorna il nome (upper) dell'INI di default di questa form.
        /// </summary>
        private string IniSection { get { return this.Name.ToUpper(); } }

        /// <summary>
        /// Abilita la gestione delle lingue mediante un combobox dove visualizzare i nomi delle lingue e selezionarne una.
        /// </summary>
        /// <param name="control">Riferimento alla lista delle lingue.</param>
        protected void EnableLanguage(ref ComboBox control)
        {
            EnableLanguage();
            _lstLanguages = control;
            _lstLanguages.SelectedIndexChanged += lstLanguages_SelectedIndexChanged;
        }

        /// <summary>
        /// Abilita la gestione delle lingue per questa form (nessun controllo viene associato).
        /// </summary>
        protected void EnableLanguage()
        {
            _language_enabled = true;
        }

        /// <summary>
        /// Abilita la gestione del salvataggio della posizione della form e il ripristino della stessa dopo il caricamento.
        /// </summary>
        protected void EnableLocationInit()
        {
            // Abilita la gestione delle posizioni
            _location_enabled = true;
            // Se lo stato della form è normale...
            if (WindowState == FormWindowState.Normal)
            {
                // Ripristina la posizione
                int left = Ini.Get(INI.LEFT, Location.X, IniSection);
                int top = Ini.Get(INI.TOP, Location.Y, IniSection);
                // A stored value is applied only inside [0, Screen.Width) and [0, Screen.Height).
                // For example, a stored left of -20 keeps the current Left.
                if ((left >= 0) && (left < Screen.Width)) this.Left = left;
                if ((top >= 0) && (top < Screen.Height)) this.Top = top;
                // Saves at once, so the stored values match the window even when a stored one was
                // rejected.
                Form_LocationChanged(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Abilita la gestione del salvataggio dell'ampiezza della form e il ripristino della stessa dopo il caricamento.
        /// </summary>
        protected void EnableSizeInit()
        {
            // Abilita la gestione delle dimensioni
            _size_enabled = true;
            // Se lo stato della form è normale...
            if (WindowState == FormWindowState.Normal)
            {
                // Ripristina le dimensioni
                int width = Ini.Get(INI.WIDTH, Size.Width, IniSection);
                int height = Ini.Get(INI.HEIGHT, Size.Height, IniSection);
                // Width and height must be positive and strictly below the screen size. A stored
                // width equal to Screen.Width is ignored.
                if ((width > 0) && (width < Screen.Width)) this.Width = width;
                if ((height > 0) && (height < Screen.Height)) this.Height = height;
            }
        }

        /// <summary>
        /// Abilita la gestione del salvataggio delle coordinate e dell'ampiezza della form e il ripristino della stesse dopo il caricamento.
        /// </summary>
        protected void EnableLocationAndSizeInit()
        {
            // Location is restored before size, and each step runs only while the form is in
            // Normal state.
            EnableLocationInit();
            EnableSizeInit();
        }

        /// <summary>
        /// Abilita la gestione della NotifyIcon alla minimizzazione.
        /// </summary>
        protected void EnableNotifyIcon()
        {
            _notify_icon_enabled = true;
            // Copies the form's Icon and Text at this moment. Later changes to them are not
            // carried to the tray icon.
            notifyIcon.Icon = this.Icon;
            notifyIcon.Text = this.Text;
            notifyIcon.BalloonTipText = this.Text;
        }

        /// <summary>
        /// Abilita la gestione della NotifyIcon alla minimizzazione.
        /// </summary>
        /// <param name="menu">ContextMenuStrip associato.</param>
        protected void EnableNotifyIcon(ContextMenuStrip menu)
        {
            EnableNotifyIcon();
            notifyIcon.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Get/Set dell'avvio automatico di Windows.
        /// </summary>
        protected bool AutoRun
        {
            get { return Application.AutoRun; }
            set
            {
                try
                {
                    // The wait cursor is reset on both paths. A failure is shown as a warning
                    // instead of being thrown.
                    Application.UseWaitCursor = true;
                    Application.AutoRun = value;
                    Application.UseWaitCursor = false;
                }
                catch (Exception ex)
                {
                    Application.UseWaitCursor = false;
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Metodo evento: SelectedIndexChanged sul ctrl _lstLanguages:
        /// - imposta ed effettua il salvataggio della lingua corrente nell'oggetto Language e nella configurazione INI globale del programma;
        /// - carica il dizionario della lingua selezionata.
        /// </summary>
        private void lstLanguages_SelectedIndexChanged(object sender, EventArgs e)
        {
            Trace.WriteLine("Form.lstLanguages_SelectedIndexChanged()");
            // Se <Enabled, l'evento si sta verificando per cause interne
            if (_lstLanguages.Enabled)
            {
                Trace.WriteLine("Form.lstLanguages_SelectedIndexChanged(): setting INI");
                // Imposta e salva la lingua corrente
                Language.Code = Dictionary.GetSelectedKey(_lstLanguages);
                // Carica la lingua.
                LoadLanguage();
            }
        }

        /// <summary>
        /// Evento sul cambio di posizione della form.
        /// </summary>
        private void Form_LocationChanged(object sender, EventArgs e)
        {
            // Se abilitata la gestione della posizione, salva la posizione della form
            if (_location_enabled && WindowState == FormWindowState.Normal)
            {
                // Settings live under the form Name in upper case, so forms sharing a Name share
                // values. Only coordinates inside the screen are saved.
                if ((this.Left >= 0) && (this.Left < Screen.Width)) Ini.Set(INI.LEFT, this.Left, IniSection);
                if ((this.Top >= 0) && (this.Top < Screen.Height)) Ini.Set(INI.TOP, this.Top, IniSection);
            }
        }

        /// <summary>
        /// Evento sul termine dell'operazione di resize della form.
        /// </summary>
        private void Form_ResizeEnd(object sender, EventArgs e)
        {
            Trace.WriteLine("ResizeEnd: WindowState=" + WindowState);
            // Se abilitata la gestione della dimensione, salva la dimensione della form
            if (_size_enabled && WindowState == FormWindowState.Normal)
            {
                // Runs only in Normal state, so a maximized or minimized size is never stored.
                Ini.Set(INI.WIDTH, this.Width, IniSection);
                Ini.Set(INI.HEIGHT, this.Height, IniSection);
            }
        }

        private void Form_Activated(object sender, EventArgs e)
        {
            Trace.WriteLine("Form.Activated()");
            // Any activation hides the tray icon. ShowNotifyIcon shows it again on minimize.
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Visualizza la NotifyIcon se la form viene minimizzata, in aggiunta, nasconde il bottone in taskbar.
        /// </summary>
        protected void ShowNotifyIcon()
        {
            if (_notify_icon_enabled && !notifyIcon.Visible)
            {
                Trace.WriteLine("ShowNotifyIcon: notifyIcon.Visible=" + notifyIcon.Visible);
                // The taskbar button stays hidden while the icon is in the tray. A left click on
                // the icon puts it back.
                ShowInTaskbar = false;
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip(50);
            }
        }

        /// <summary>
        /// Metodo evento.
        /// </summary>
        private void Form_Resize(object sender, EventArgs e)
        {
            Trace.WriteLine(this.Name + ".Resize(): WindowState=" + WindowState);
            if (_notify_icon_enabled && (WindowState == FormWindowState.Minimized)) ShowNotifyIcon();
            _disable_x_button();
        }

        protected void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Evento: NotifyIcon_MouseClick sulla notifyIcon.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a left click on the icon of a minimized form restores it.
            if (_notify_icon_enabled && WindowState == FormWindowState.Minimized)
                if (e.Button == MouseButtons.Left)
                {
                    RestoreStatus();
                    ShowInTaskbar = true;
                    _disable_x_button();
                }
        }

        /// <summary>
        /// Imposta la GUI delle lingue:
        /// 1) Imposta Language.LST con la lista delle lingue disponibili;
        /// 2) Ricava la lingua corrente e setta la combo;
        /// 3) Carica il language file.
        /// </summary>
        protected virtual void SetupLanguage()
        {
            Trace.WriteLine("Form.SetupLanguage()");

            // Carica la lista delle lingue
            if (Language.LoadList(ref _lstLanguages, true))
            {
                string code = Language.Code;
                int i = Dictionary.GetIndexByKey(_lstLanguages, code);
                // A stored code that is not in the list falls back to Language.INI.CODE, which is
                // stored too: the combo may show it already and raise no change.
                if (i > -1)
                    _lstLanguages.SelectedValue = code;
                else
                {
                    Language.Code = Language.INI.CODE;
                    _lstLanguages.SelectedValue = Language.INI.CODE;
                }
            }
            else
            {
                MessageBox.Show(
                    "A problem occurred while setting languages.\nThis program will be closed.",
                    "D'oh!",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                // Exit is only requested. The caller continues after this method returns.
                Application.Exit();
            }
        }

        /// <summary>
        /// Inizializzazione o ricaricamento della lingua.
        /// </summary>
        public virtual void LoadLanguage()
        {
            Trace.WriteLine("Form.LoadLanguage()");

            // Legge il language file
            Language.Load(Language.Code);
            // Carica le stringhe dizionario nei controlli
            LoadCtrlsByLang();
            SetCtrlsByLang();
        }

        /// <summary>
        /// Metodo di utilità. Ritorna la proprietà "substitution" nella Language.
        /// </summary>
        /// <returns>string</returns>
        protected string GetLang(string key)
        {
            return Language.Get(key);
        }

        /// <summary>
        /// Metodo di utilità per il metodo di utilità Language.Get().
        /// </summary>
        /// <param name="key">Destinazione in formato: Section\Item\Subitem...</param>
        /// <param name="pars">Parametri separati da virgola.</param>
        /// <returns>String: stringa corrispondente all'item specificato (ritorna vuoto se non esiste).</returns>
        protected string GetLang(string key, params Object[] pars)
        {
            return Language.Get(key, pars);
        }
        
        /// <summary>
        /// Metodo virtuale.
        /// </summary>
        protected virtual void LoadCtrls()
        {
            Trace.WriteLine("Form.LoadCtrls()");
        }

        /// <summary>
        /// Metodo virtuale.
        /// </summary>
        protected virtual void SetCtrls()
        {
            Trace.WriteLine("Form.SetCtrls()");
        }

        /// <summary>
        /// Metodo virtuale.
        /// </summary>
        protected virtual void LoadCtrlsByLang()
        {
            Trace.WriteLine("Form.LoadCtrlsByLang()");
        }

        /// <summary>
        /// Metodo virtuale.
        /// </summary>
        protected virtual void SetCtrlsByLang()
        {
            Trace.WriteLine("Form.SetCtrlsByLang()");
        }

        protected void SetCtrlValue(Control control, object value)
        {
            // Evita gli eventi
            var enabled = control.Enabled;
            // Disabled while setting, so handlers that check Enabled, like the language combo's,
            // skip this change. The previous state is restored at the end.
            control.Enabled = false;

            // Control types not listed below are left unchanged apart from the Enabled toggle.
            if (control is CheckBox)
            {
                // NB: prima di assegnare un valore ad una proprietà attiva (checkable=true) la si deve NECESSARIAMENTE
                // deattivare, altrimenti .NET lancia una eccezione strafalcione!
                var chk = (CheckBox)control;
                if (chk.CheckState == CheckState.Indeterminate && chk.Checked) chk.Checked = false;
                chk.Checked = Convert.ToBool(value);
            }
            else if (control is TextBox)
            {
                var txt = (TextBox)control;
                txt.Text = Convert.ToString(value);
            }
            else if (control is Label)
            {
                var lbl = (Label)control;
                lbl.Text = Convert.ToString(value);
            }
            else if (control is ComboBox)
            {
                ComboBox cbo = (ComboBox)control;
                Dictionary.SelectByKey(ref cbo, value, true);
            }
            else if (control is UserControl)
            {
                var an = ((UserControl)control);
                var anType = an.GetType();
                // A UserControl must expose a public ValueAsObject property. Otherwise GetProperty
                // returns null and SetValue throws.
                var anValueProperty = anType.GetProperty("ValueAsObject");
                anValueProperty.SetValue(an, value, null);
            }

            // Riabilita gli eventi
            control.Enabled = enabled;
        }

        private class INI
        {
            /// <summary>
            /// The keys of the form's place and size in the INI file, under IniSection.
            /// </summary>
            public const string LEFT = "left";
            public const string TOP = "top";
            public const string WIDTH = "width";
            public const string HEIGHT = "height";
        }
    }
}
