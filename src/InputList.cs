/*
 * Shows a modal dialog with an icon, a message, a drop-down list of items and buttons chosen by
 * Buttons. It reports both which button closed the dialog and which item was picked. Each
 * ShowDialog call rebuilds the controls of one shared static form from Picture, Btns and
 * CreateCntrl. Button clicks and Enter in the list set DialogRes and close the form, and after the
 * form closes the list's selected index is copied to ResultValue. Captions come from user32's
 * string resources through LoadCaption, with English text as a fallback.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZalvoTo.Libreria
{
	/// <summary>
	/// MessageBox class with more presentation possibilities
	/// </summary>
    [System.CLSCompliant(true)]
    public static class InputList
	{
		/// <summary>
		/// Result of the current dialog: set by the button and key handlers and returned by
		/// ShowDialog.
		/// </summary>
		private static System.Windows.Forms.DialogResult DialogRes = System.Windows.Forms.DialogResult.None;

        private static System.Windows.Forms.Form frm = new Form();
        /// <summary>
        /// Captions in the order OK, Yes, No, Cancel; Btns reads them by these indexes.
        /// </summary>
        private static string[] buttonTextArray = new string[4];

        /// <summary>
        /// Index selected when the dialog closed, or -1 when nothing was selected or the list was
        /// empty; read it after ShowDialog returns.
        /// </summary>
        public static int ResultValue = -1;

		private const int ICON_SIZE = 32;
		/// <summary>
		/// The message label starts at x 52, which is PADDING + ICON_SIZE + PADDING (10 + 32 + 10).
		/// </summary>
		private const int PADDING = 10;


		/// <summary>
		/// Show a messagebox with the ComboBox
		/// </summary>
		/// <param name="Message">The message of the box</param>
		/// <param name="Title">The title of the box</param>
		/// <param name="buttons">The buttons which will be viewing</param>
		/// <param name="icon">The icon which will be viewing</param>
		/// <param name="ListItems">Items of the list</param>
		/// <param name="initialIndex">Index initially selected in the list</param>
		/// <returns>The dialog result</returns>
		public static System.Windows.Forms.DialogResult ShowDialog(string Message, string Title = "", Buttons buttons = Buttons.Ok, Icon icon = Icon.Information, string[] ListItems = null, int initialIndex = -1, Boolean ShowInTaskBar = false)
		{
			// The form and its result fields are static and shared, so only one of these dialogs
			// can be open at a time. Controls are cleared on every call because the same Form
			// instance is reused; those of the previous call are disposed.
			Application.UseWaitCursor = false;
			for (int i = frm.Controls.Count - 1; i >= 0; i--) frm.Controls[i].Dispose();
			frm.Controls.Clear();
			ResultValue = -1;
			// Stays Cancel unless a button or Enter sets it, as when the dialog is closed from
			// its window.
			DialogRes = System.Windows.Forms.DialogResult.Cancel;

            // Reloaded on every call, before Btns reads the array.
            buttonTextArray[0] = LoadCaption(CAPTION.OK, "OK");
            buttonTextArray[1] = LoadCaption(CAPTION.YES, "Yes");
            buttonTextArray[2] = LoadCaption(CAPTION.NO, "No");
            buttonTextArray[3] = LoadCaption(CAPTION.CANCEL, "Cancel");

			frm.MaximizeBox = false;
			frm.MinimizeBox = false;
			frm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			frm.Size = new System.Drawing.Size(350, 170);
			frm.Text = Title;
			frm.ShowIcon = false;
			frm.ShowInTaskbar = ShowInTaskBar;
			// The handler only writes a trace line and never cancels closing; it is added once.
			frm.FormClosing -= new FormClosingEventHandler(frm_FormClosing);
			frm.FormClosing += new FormClosingEventHandler(frm_FormClosing);
			frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            // The white band, 97 pixels tall, holds the icon, message and list; the buttons sit
            // below it on the form at y 101.
            var topControl = new Panel();
            topControl.Location = new System.Drawing.Point(0, 0);
            topControl.Height = 97;
            topControl.Dock = DockStyle.Top;
            topControl.BackColor = Color.White;
            frm.Controls.Add(topControl);

			topControl.Controls.Add(Picture(icon));

			System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
			lbl.Text = Message;
			lbl.AutoSize = true;
			lbl.Location = new System.Drawing.Point(52, PADDING);
			lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			topControl.Controls.Add(lbl);

            System.Windows.Forms.Button[] buttonsArray = Btns(buttons);
			for (int i = 0; i < buttonsArray.Length; i++)
			{

                System.Windows.Forms.Button btn = buttonsArray[i];
                frm.Controls.Add(btn);
			}
            var cntrl = CreateCntrl(ListItems, initialIndex);
            topControl.Controls.Add(cntrl);
			// Blocks until a handler or the window's close box closes the form. The combo box is
			// still readable afterwards, because it is disposed only on the next call.
			frm.ShowDialog();
            ResultValue = cntrl.SelectedIndex;
			return DialogRes;
		}

		/// <summary>
		/// Maps the button's Name to a result. The OK button falls to the default case, as does any
		/// name not listed.
		/// </summary>
		private static void button_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.Button cmd = (System.Windows.Forms.Button)sender;

			switch (cmd.Name)
			{
				case "Yes":
					DialogRes = System.Windows.Forms.DialogResult.Yes;
					break;
				case "No":
					DialogRes = System.Windows.Forms.DialogResult.No;
					break;
				case "Cancel":
					DialogRes = System.Windows.Forms.DialogResult.Cancel;
					break;
				default:
					DialogRes = System.Windows.Forms.DialogResult.OK;
					break;
			}
			frm.Close();
		}

		/// <summary>
		/// Enter confirms with OK even when only Yes/No buttons are shown.
		/// </summary>
		private static void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				DialogRes = System.Windows.Forms.DialogResult.OK;
				frm.Close();
			}
		}

		private static void frm_FormClosing(object sender, FormClosingEventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("ZalvoTo.Libreria.InputBox.frm_FormClosing(): DialogRes is NOT null.");
		}

		/// <summary>
		/// Returns a PictureBox with Icon depending the icon parameter
		/// </summary>
		/// <param name="icon">Icon type</param>
		private static PictureBox Picture(Icon icon)
		{
            // For an Icon value not listed, Image stays unset and the box shows nothing.
            PictureBox pic = new PictureBox();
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
			pic.Size = new System.Drawing.Size(ICON_SIZE, ICON_SIZE);
			pic.Location = new System.Drawing.Point(PADDING, PADDING);
			return pic;
		}

		/// <summary>
		/// Creat form buttons having Buttons parameter
		/// </summary>
		/// <param name="button">Buttons type</param>
		private static System.Windows.Forms.Button[] Btns(Buttons button)
		{
			// Three slots filled left to right; layouts with fewer buttons leave the rest null,
			// which the loop below skips. The last button sits at x 250 and each earlier one 80
			// pixels to its left.
			System.Windows.Forms.Button[] buttons = new System.Windows.Forms.Button[3];
            Button cmdOK = new Button(),
			    cmdCancel = new Button(),
			    cmdYes = new Button(),
			    cmdNo = new Button();

			cmdOK.Text = buttonTextArray[0];
			cmdOK.Name = "OK";
			cmdYes.Text = buttonTextArray[1];
			cmdYes.Name = "Yes";
			cmdNo.Text = buttonTextArray[2];
			cmdNo.Name = "No";
			cmdCancel.Text = buttonTextArray[3];
			cmdCancel.Name = "Cancel";

			switch (button)
			{
				case Buttons.Ok:
					cmdOK.Location = new System.Drawing.Point(250, 101);
					buttons[0] = cmdOK;
					break;
				case Buttons.OkCancel:
					cmdOK.Location = new System.Drawing.Point(170, 101);
					buttons[0] = cmdOK;
					cmdCancel.Location = new System.Drawing.Point(250, 101);
					buttons[1] = cmdCancel;
					break;
				case Buttons.YesNo:
					cmdYes.Location = new System.Drawing.Point(170, 101);
					buttons[0] = cmdYes;
					cmdNo.Location = new System.Drawing.Point(250, 101);
					buttons[1] = cmdNo;
					break;
				case Buttons.YesNoCancel:
					cmdYes.Location = new System.Drawing.Point(90, 101);
					buttons[0] = cmdYes;
					cmdNo.Location = new System.Drawing.Point(170, 101);
					buttons[1] = cmdNo;
					cmdCancel.Location = new System.Drawing.Point(250, 101);
					buttons[2] = cmdCancel;
					break;
			}

            foreach (var btn in buttons)
            {
                if (btn != null)
                {
					btn.Size = new System.Drawing.Size(75, 23);
                    btn.Click += new EventHandler(button_Click);
                }
            }
			return buttons;
		}

		private static System.Windows.Forms.ComboBox CreateCntrl(string[] ListItems, int initialIndex)
		{
			// DropDownList allows only the given items, so SelectedIndex is the whole result.
			System.Windows.Forms.ComboBox CmbBox = new System.Windows.Forms.ComboBox();

			CmbBox.Size = new System.Drawing.Size(180, 22);
			CmbBox.Location = new System.Drawing.Point(90, 70);
			CmbBox.DropDownStyle = ComboBoxStyle.DropDownList;
			CmbBox.KeyDown += new KeyEventHandler(textBox_KeyDown);
			CmbBox.Name = "comboBox";
			if (ListItems != null)
			{
				foreach (string str in ListItems)
				{
					CmbBox.Items.Add(str);
				}
				// -1 leaves nothing selected; an index outside the list makes the setter throw.
				CmbBox.SelectedIndex = initialIndex;
			}
			return CmbBox;
        }



        /// <summary>
        /// String resource IDs that LoadCaption looks up in user32's module; only OK, YES, NO and
        /// CANCEL are used here.
        /// </summary>
        private enum CAPTION
        {
            OK = 0x320,	//800
            CANCEL = 0x321, //801
            ABORT = 0x322,	//802
            RETRY = 0x323,	//803
            IGNORE = 0x324,	//804
            YES = 0x325,	//805
            NO = 0x326,	//806
            CLOSE = 0x327,	//807
            HELP = 0x328,	//808
            TRYAGAIN = 0x329,	//809
            CONTINUE = 0x32A,	//810
        }



		#region Imports
		[DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern IntPtr GetModuleHandle(string lpModuleName);
		#endregion


		[DllImport("user32.dll",CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int	LoadString(IntPtr hInstance,uint uID,System.Text.StringBuilder lpBuffer,int nBufferMax);

        /// <summary>
        /// Returns the resource text
        /// </summary>
        private static string LoadCaption(CAPTION caption, string defaultText)
        {
			string res = defaultText;
	
			// GetModuleHandle only finds a module already loaded in the process and does not load
			// one.
			IntPtr hModule = GetModuleHandle("user32.dll");
			if(hModule != IntPtr.Zero)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
				uint uCaption = System.Convert.ToUInt32(caption);
				int nChar = LoadString(hModule,uCaption,sb,1024);
				if(nChar > 0 )
					res = sb.ToString();
			}
			return res;
		}



        public enum Buttons
        {
            Ok = 0,
            OkCancel = 1,
            YesNo = 2,
            YesNoCancel = 3
        }



        public enum Icon
        {
            Error = 0,
            Exclamation = 1,
            Information = 2,
            Question = 3,
            Nothing = 4
        }
    }
}
