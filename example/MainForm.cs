using System;
using System.Windows.Forms;
using ZalvoTo.Libreria;

namespace Example
{
    /// <summary>
    /// A program form built on the library Form: the library calls the overridden hooks, and this
    /// class fills them in.
    /// </summary>
    internal class MainForm : ZalvoTo.Libreria.Form
    {
        private ComboBox lstLanguages = new ComboBox();
        private System.Windows.Forms.Label lblMessage = new System.Windows.Forms.Label();
        private Button btnInputBox = new Button();
        private Button btnInputList = new Button();

        public MainForm()
        {
            Name = "MainForm";
            StartPosition = FormStartPosition.Manual;
            ClientSize = new System.Drawing.Size(380, 170);
            Icon = System.Drawing.SystemIcons.Application;
            lstLanguages.DropDownStyle = ComboBoxStyle.DropDownList;
            lstLanguages.SetBounds(12, 12, 160, 24);
            lblMessage.SetBounds(12, 50, 356, 50);
            btnInputBox.SetBounds(12, 120, 170, 30);
            btnInputList.SetBounds(198, 120, 170, 30);
            btnInputBox.Click += btnInputBox_Click;
            btnInputList.Click += btnInputList_Click;
            Controls.AddRange(new Control[] { lstLanguages, lblMessage, btnInputBox, btnInputList });
        }

        /// <summary>
        /// The controls hook runs before the translated texts are set. EnableLanguage fills the
        /// combo, and picking an item changes Language.Code.
        /// </summary>
        protected override void LoadCtrls()
        {
            EnableLocationAndSizeInit();
            EnableNotifyIcon();
            EnableLanguage(ref lstLanguages);
        }

        /// <summary>
        /// This runs again on every language change, so each translated text belongs here rather
        /// than in the constructor.
        /// </summary>
        protected override void SetCtrlsByLang()
        {
            Text = GetLang("title");
            lblMessage.Text = GetLang("hello");
            btnInputBox.Text = GetLang("input_box");
            btnInputList.Text = GetLang("input_list");
        }

        private void btnInputBox_Click(object sender, EventArgs e)
        {
            if (InputBox.ShowDialog(GetLang("ask_name"), Text, InputBox.Buttons.OkCancel, InputBox.Icon.Question) == DialogResult.OK)
                lblMessage.Text = GetLang("typed", InputBox.ResultValue);
        }

        private void btnInputList_Click(object sender, EventArgs e)
        {
            // The translated text holds comma-separated colours, and an item's index in the list
            // is the index InputList returns.
            string[] colours = GetLang("colours").Split(',');
            // ResultValue is -1 when nothing was chosen, so the check keeps colours from being
            // read at -1.
            if (InputList.ShowDialog(GetLang("ask_colour"), Text, InputList.Buttons.OkCancel, InputList.Icon.Question, colours, 0) == DialogResult.OK && InputList.ResultValue > -1)
                lblMessage.Text = GetLang("chose", colours[InputList.ResultValue]);
        }
    }
}
