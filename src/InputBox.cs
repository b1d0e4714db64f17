using System.Drawing;
using System.Windows.Forms;

namespace ZalvoTo.Libreria
{
    // Input box dialog.
    [System.CLSCompliant(true)]
    public static class InputBox
    {
        // Buttons enumeration.
        public enum Buttons
        {
            Ok, // OK
            OkCancel, // OK - Cancel
            YesNo, // Yes - No
            YesNoCancel // Yes - No -Cancel
        }

        // Type of input box control.
        public enum Type
        {
            Password, // TextBox with PasswordChar = "*"
            TextBox // TextBox without any PasswordChar
        }

        // Enumeration icons values for this dialog.
        public enum Icon
        {
            Error,
            Exclamation,
            Information,
            Question,
            Nothing
        }

        // Définit la taille des boutons de l'icône.
        private const int ICON_SIZE = 32;
        
        // Définit la valeur du bourrage des icônes des boutons.
        private const int PADDING = 10;

        /********* ENUMERATED CAPTION BUTTONS + HANDLE LOADSTRING FUNCTION *************/
        // Defines the different captition value of buttons with the first level of caption value
        // in the user32.dll file.
        private enum CAPTION
        {
            OK = 800,
            CANCEL,
            ABORT,
            RETRY, 
            IGNORE,
            YES,
            NO,
            CLOSE,
            HELP,
            TRYAGAIN,
            CONTINUE
        };

        // Import the external LoadString function to convert the differente values of the 
        // caption above for the system language.
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int LoadString(System.IntPtr hInstance, uint uID, System.Text.StringBuilder lpBuffer, int nBufferMax);

        // Import external GetModuleHandle to handle the user32.dll 
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern System.IntPtr GetModuleHandle(string lpModuleName);
        
        // Function which return the localized caption value.
        private static string LoadCaption(CAPTION caption, string defaultText)
        {
            //Result caption.
            string result = defaultText;

            //Gets the module handler.
            System.IntPtr moduleHandle = GetModuleHandle("user32.dll");
            
            //If module handle is availiable
            if (moduleHandle != System.IntPtr.Zero)
            {
                // Instancing of a string builder to chaining the different string buttons.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
                // The enum values are resource ids in the string table of user32.dll. When
                // LoadString finds nothing, the English default text is kept.
                uint uId = System.Convert.ToUInt32(caption);
                
                // Loading of the caption in system language.
                int res = LoadString(moduleHandle, uId, sb, 1024);
                // LoadString returns the number of characters copied, and 0 when the id is
                // missing.
                if (res > 0) result = sb.ToString();
            }
            
            // returns the result.
            return result;
        }

        /******** The value entered and the DialogResult of this input box *********/
        public static string ResultValue;
        private static DialogResult DialogRes;

        /***** Static call to input dialog dialog (with the different overloads) *****/
        public static DialogResult ShowDialog(string Message, string Title = "", Buttons buttons = Buttons.Ok, Icon icon = Icon.Information, Type type = Type.TextBox, string initialValue = "", bool ShowInTaskBar = false)
        {
            //Hides busy cursor in this application.
            Application.UseWaitCursor = false;
            
            //Assure pour le prochain appel de ShowDialog.
            frm.TopMost = true; 
            // One static form is reused for every call, so the controls from the previous dialog
            // are disposed and removed first.
            for (int i = frm.Controls.Count - 1; i >= 0; i--) frm.Controls[i].Dispose();
            frm.Controls.Clear();

            //Set a default result value.
            ResultValue = "";
            DialogRes = DialogResult.Cancel;

            //Set the buttons captions.
            buttonTextArray[0] = LoadCaption(CAPTION.OK, "OK");
            // The order of this array is OK, Yes, No, Cancel. Btns reads the captions by these
            // indexes.
            buttonTextArray[1] = LoadCaption(CAPTION.YES, "Yes");
            buttonTextArray[2] = LoadCaption(CAPTION.NO, "No");
            buttonTextArray[3] = LoadCaption(CAPTION.CANCEL, "Cancel");
            
            // Properties of main form.
            frm.MaximizeBox = false;
            frm.MinimizeBox = false;
            frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            // The sizes and positions below are fixed pixel values. The panel is 97 high, the text
            // box sits at y 70 inside it, and the buttons sit at y 101 just below it.
            frm.Size = new Size(350, 170);
            frm.Text = Title;
            frm.ShowIcon = false;
            frm.ShowInTaskbar = ShowInTaskBar;
            frm.FormClosing -= new FormClosingEventHandler(frm_FormClosing);
            frm.FormClosing += new FormClosingEventHandler(frm_FormClosing);
            frm.StartPosition = FormStartPosition.CenterParent;

            //Add Panel.
            Panel panel = new Panel();
            panel.Location = new Point(0,0);
            panel.Height = 97;
            panel.Dock = DockStyle.Top;
            panel.BackColor = Color.White;
            frm.Controls.Add(panel);

            // Add the images to input box panel.
            panel.Controls.Add(Picture(icon));
            // Add the message.
            Label lbl = new Label();
            lbl.Text = Message;
            lbl.AutoSize = true;
            // The message starts just right of the icon: 32 + 2 * 10 = 52 pixels from the left.
            lbl.Location = new Point(ICON_SIZE + 2 * PADDING, PADDING);
            lbl.TextAlign = ContentAlignment.MiddleLeft;
            panel.Controls.Add(lbl); // Add control to the main pannel.

            //Add the different buttons.
            Button[] btns = Btns(buttons);
            foreach (Button button in btns)
            {
                frm.Controls.Add(button);
            }

            //Add the value dialog control.
            TextBox control = CreateCntrl(type, initialValue);
            panel.Controls.Add(control);

            //Display and get value.
            frm.ShowDialog();
            // The text box is read after ShowDialog returns. The form is only hidden at that
            // point, so the control still holds the text that was typed.
            ResultValue = control.Text;
            // DialogRes is Cancel unless the button or Enter handlers set it.
            return DialogRes;

        }

        /// <summary>
        /// Event method on button click.
        /// </summary>
        private static void button_Click(object sender, System.EventArgs e)
        {
            //Casts the sender.
            Button button = (Button)sender;
            //Gets a name for each button.
            switch(button.Name)
            {
                case "Yes":
                    DialogRes = DialogResult.Yes;
                    break;
                case "No":
                    DialogRes = DialogResult.No;
                    break;
                case "Cancel":
                    DialogRes = DialogResult.Cancel;
                    break;
                // The OK button is named "OK", not "Yes", "No" or "Cancel", so it reaches this
                // default branch.
                default: //obtenir un DialogResult.OK si la méthode est appellée par le touche ENTER.
                    DialogRes = DialogResult.OK;
                    break;
            }
            //Closes the form.
            frm.Close();
        }

        /// <summary>
        /// Event method on key down if ENTER.
        /// </summary>
        private static void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter always gives OK, whatever set of buttons is shown.
            if (e.KeyCode == Keys.Enter)
            {
                DialogRes = DialogResult.OK;
                frm.Close();
            }
        }

        private static void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(@"ZalvoTo.Libreria.InputBox.frm_FormClosing(): DialogRes is NOT null.");
        }

        /// <summary>
        /// Adds a new image (icon) to the panel.
        /// </summary>
        private static PictureBox Picture(Icon icon)
        {
            PictureBox pic = new PictureBox();
            
            // Associates an image to a selected icon.
            switch (icon)
            {
                case Icon.Error:
                    pic.Image = SystemIcons.Error.ToBitmap();
                    break;
                case Icon.Exclamation:
                    pic.Image = SystemIcons.Exclamation.ToBitmap();
                    break;
                case Icon.Information:
                    pic.Image = SystemIcons.Information.ToBitmap();
                    break;
                case Icon.Question:
                    pic.Image = SystemIcons.Question.ToBitmap();
                    break;
                case Icon.Nothing:
                    pic.Image = SystemIcons.Application.ToBitmap();
                    break;
            }
            // Properties of the image of the panel.
            pic.Size = new Size(ICON_SIZE, ICON_SIZE);
            pic.Location = new Point(PADDING, PADDING);

            // Returns control.
            return pic;
        }

        /// <summary>
        /// Returns a scope of button to the input box dialog.
        /// </summary>
        /// <param name="button">Given button to these buttons.</param>
        private static Button[] Btns(Buttons button)
        {
            //Declaration des boutons sous forme d'un tableau.
            Button[] buttons = new Button[3];

            //Déclaration de control-boutons.
            Button btnOk = new Button();
            Button btnCancel = new Button();
            Button btnYes = new Button();
            Button btnNo = new Button();

            //Définie le texte associé des boutons.
            btnOk.Text = buttonTextArray[0];
            btnOk.Name = "OK";
            btnYes.Text = buttonTextArray[1];
            btnYes.Name = "Yes";
            btnNo.Text = buttonTextArray[2];
            btnNo.Name = "No";
            btnCancel.Text = buttonTextArray[3];
            btnCancel.Name = "Cancel";

            //Définie le positionnement des boutons en fonction du count du bouton.
            switch (button)
            {
                case Buttons.Ok:
                    // The buttons are right-aligned in steps of 80 pixels (90, 170, 250). With a
                    // width of 75, this leaves a 5-pixel gap between them.
                    btnOk.Location = new Point(250, 101);
                    buttons[0] = btnOk;
                    break;
                case Buttons.OkCancel:
                    btnOk.Location = new Point(170, 101);
                    buttons[0] = btnOk;
                    btnCancel.Location = new Point(250, 101);
                    buttons[1] = btnCancel;
                    break;
                case Buttons.YesNo:
                    btnYes.Location = new Point(170, 101);
                    buttons[0] = btnYes;
                    btnNo.Location = new Point(250, 101);
                    buttons[1] = btnNo;
                    break;
                case Buttons.YesNoCancel:
                    btnYes.Location = new Point(90, 101);
                    buttons[0] = btnYes;
                    btnNo.Location = new Point(170, 101);
                    buttons[1] = btnNo;
                    btnCancel.Location = new Point(250, 101);
                    buttons[2] = btnCancel;
                    break;
            }

            //Pour chaque control de type Button[]
            foreach (Button btn in buttons)
            {
                // The null check skips the slots left empty by layouts with fewer than three
                // buttons.
                if (btn != null)
                {
                    //Associe un event pour tout.
                    btn.Size = new Size(75, 23); //définie une taille identique pour tous.
                    btn.Click += new System.EventHandler(button_Click);
                }
            }

            return buttons;
        }

        /// <summary>
        /// Creates and returns the text box of the dialog.
        /// </summary>
        private static TextBox CreateCntrl(Type type, string initialValue)
        {
            //Create the text box.
            TextBox cnt = new TextBox();
            cnt.Size = new Size(180, 23);
            cnt.Location = new Point(90, 70);
            cnt.KeyDown += new KeyEventHandler(textBox_KeyDown);
            cnt.Name = "textBox";
            cnt.Text = initialValue;

            //Change le comportement de la dialog box en fonction de la propriété de type.
            if (type == Type.Password)
            {
                // The system password character is used instead of a fixed "*".
                cnt.UseSystemPasswordChar = true;
            }

            //Retourne le dialog control.
            return cnt;
        }

        /// <summary>
        /// Created once, when the type is first used, and shared by every ShowDialog call.
        /// </summary>
        private static Form frm = new Form();
        private static string[] buttonTextArray = new string[4];
    }
}
