using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class FormTests
    {
        /// <summary>
        /// A program's form, as it derives from the library's Form.
        /// </summary>
        private class TestForm : Form
        {
            public readonly List<string> Calls = new List<string>();
            public ComboBox Languages = new ComboBox();
            public System.Windows.Forms.Label Greeting = new System.Windows.Forms.Label();
            public bool WithCombo, WithLanguage;

            public TestForm(string name)
            {
                Name = name;
                Text = "Prova";
                // Manual so a Location set before Show is kept.
                StartPosition = FormStartPosition.Manual;
                Controls.Add(Languages);
                Controls.Add(Greeting);
            }

            protected override void LoadCtrls()
            {
                Calls.Add("LoadCtrls");
                if (WithCombo) EnableLanguage(ref Languages);
                else if (WithLanguage) EnableLanguage();
            }
            protected override void SetCtrls() { Calls.Add("SetCtrls"); }
            protected override void LoadCtrlsByLang() { Calls.Add("LoadCtrlsByLang"); }
            protected override void SetCtrlsByLang() { Calls.Add("SetCtrlsByLang"); Greeting.Text = GetLang("hello") + "|" + GetLang("got", 1, 2); }

            public NotifyIcon Tray { get { return notifyIcon; } }
            public void Place() { EnableLocationAndSizeInit(); }
            public void PlaceOnly() { EnableLocationInit(); }
            public void SizeOnly() { EnableSizeInit(); }
            public void Tray1() { EnableNotifyIcon(); }
            public void Tray2(ContextMenuStrip menu) { EnableNotifyIcon(menu); }
            public void EndResize() { OnResizeEnd(System.EventArgs.Empty); }
            public void ShowTray() { ShowNotifyIcon(); }
            public void Activate2() { OnActivated(System.EventArgs.Empty); }
            public void NoXButton() { XButtonDisabled = true; }
            public void Minimize() { MinimizeStatus(); }
            public void Restore() { RestoreStatus(); }
            public void Single() { MustBeSingleInstance(); }
            public void Set(Control c, object v) { SetCtrlValue(c, v); }
            public bool Run { get { return AutoRun; } set { AutoRun = value; } }
            public void Quit() { Exit(); }
        }

        [Fact]
        public void LoadRunsTheControlHooks()
        {
            Ui.Run(() =>
            {
                using (var f = new TestForm("HOOKS"))
                {
                    f.Show();
                    // Without a language, only the two control hooks run.
                    Assert.Equal(new[] { "LoadCtrls", "SetCtrls" }, f.Calls);
                }
            });
        }

        [Fact]
        public void FormRemembersPlaceAndSize()
        {
            Ui.Run(() =>
            {
                // Left -20 and top equal to the screen height are both off the screen.
                Ini.Set("left", -20, "PLACE");
                Ini.Set("top", Screen.Height, "PLACE");
                using (var f = new TestForm("PLACE"))
                {
                    f.Location = new System.Drawing.Point(30, 40);
                    f.Show();
                    f.Place();
                    // Stored values off the screen are not applied, and the current ones are saved.
                    Assert.Equal(new System.Drawing.Point(30, 40), f.Location);
                    Assert.Equal(30, Ini.Get("left", 0, "PLACE"));
                    f.Location = new System.Drawing.Point(110, 120);
                    f.Size = new System.Drawing.Size(410, 320);
                    // OnResizeEnd saves the place and size, and closing saves them too, giving
                    // left 110 and height 320.
                    f.EndResize();
                    f.Close();
                }
                Assert.Equal(110, Ini.Get("left", 0, "PLACE"));
                Assert.Equal(320, Ini.Get("height", 0, "PLACE"));
                using (var f = new TestForm("PLACE"))
                {
                    f.Show();
                    f.Place();
                    Assert.Equal(new System.Drawing.Point(110, 120), f.Location);
                    Assert.Equal(new System.Drawing.Size(410, 320), f.Size);
                }
                // A width of the full screen is refused while the stored height 320 still applies.
                // So each dimension is checked on its own.
                Ini.Set("width", Screen.Width, "PLACE");
                using (var f = new TestForm("PLACE"))
                {
                    f.Size = new System.Drawing.Size(200, 150);
                    f.Show();
                    f.SizeOnly();
                    Assert.Equal(new System.Drawing.Size(200, 320), f.Size);
                    f.PlaceOnly();
                    Assert.Equal(new System.Drawing.Point(110, 120), f.Location);
                }
            });
        }

        [Fact]
        public void TrayIconOnMinimize()
        {
            Ui.Run(() =>
            {
                var menu = new ContextMenuStrip();
                using (var f = new TestForm("TRAY"))
                {
                    f.Show();
                    // Before EnableNotifyIcon, showing the tray icon does nothing.
                    f.ShowTray();
                    Assert.False(f.Tray.Visible);
                    f.Tray2(menu);
                    Assert.Same(menu, f.Tray.ContextMenuStrip);
                    // The icon text is the form's Text.
                    Assert.Equal("Prova", f.Tray.Text);
                    f.ShowTray();
                    Assert.True(f.Tray.Visible);
                    // While the icon is shown, the taskbar button is hidden.
                    Assert.False(f.ShowInTaskbar);
                    // Activating the form hides the icon again.
                    f.Activate2();
                    Assert.False(f.Tray.Visible);
                    f.Tray1();
                    f.ShowTray();
                    f.Close();
                    // Closing the form hides the icon.
                    Assert.False(f.Tray.Visible);
                }
            });
        }

        [Fact]
        public void TranslatedFormFollowsTheLanguageCombo()
        {
            // Writes the language files this test reads, and starts from English.
            LanguageTests.WriteLanguageFiles();
            Language.Code = "en";
            Ui.Run(() =>
            {
                using (var f = new TestForm("LANG") { WithCombo = true })
                {
                    f.Show();
                    // With a language, its two hooks run after the control hooks.
                    Assert.Equal(new[] { "LoadCtrls", "SetCtrls", "LoadCtrlsByLang", "SetCtrlsByLang" }, f.Calls.GetRange(0, 4));
                    Assert.Equal(3, f.Languages.Items.Count);
                    Assert.Equal("en", Dictionary.GetSelectedKey(f.Languages));
                    Assert.Equal("Hello|Got 1 of 2", f.Greeting.Text);
                    f.Languages.SelectedIndex = Dictionary.GetIndexByKey(f.Languages, "it");
                    Assert.Equal("it", Language.Code);
                    // The trailing space comes from the Italian file's text.
                    Assert.Equal("Ciao |Preso 1 di 2", f.Greeting.Text);
                    // A change made while the combo is disabled is not the user's choice.
                    f.Set(f.Languages, "en");
                    Assert.Equal("it", Language.Code);
                    // The combo is enabled again after the programmatic change.
                    Assert.True(f.Languages.Enabled);
                }
                // A stored code with no file falls back to English.
                Ini.Set("code", "zz", "LANGUAGE");
                using (var f = new TestForm("LANG") { WithCombo = true })
                {
                    f.Show();
                    Assert.Equal("en", Dictionary.GetSelectedKey(f.Languages));
                    Assert.Equal("en", Language.Code);
                    Assert.Equal("Hello|Got 1 of 2", f.Greeting.Text);
                }
                Language.Code = "it";
                using (var f = new TestForm("LANG") { WithLanguage = true })
                {
                    f.Show();
                    // Without a combo, nothing is listed, but the stored code still translates.
                    Assert.Equal(0, f.Languages.Items.Count);
                    Assert.Equal("Ciao |Preso 1 di 2", f.Greeting.Text);
                }
                // Without a combo, a stored code with no file loads nothing and the hooks still run.
                Language.Code = "zz";
                using (var f = new TestForm("LANG") { WithLanguage = true })
                {
                    f.Show();
                    Assert.Contains("SetCtrlsByLang", f.Calls);
                    // With nothing loaded, GetLang gives back the key itself.
                    Assert.StartsWith("hello|", f.Greeting.Text);
                }
            });
            // Language.Code is static, so English is restored for the other tests.
            Language.Code = "en";
        }

        public class Valued : UserControl
        {
            /// <summary>
            /// SetCtrlValue sets this property on controls it has no special case for.
            /// </summary>
            public object ValueAsObject { get; set; }
        }

        [Fact]
        public void WindowHandlingAndControlValues()
        {
            Ui.Run(() =>
            {
                using (var f = new TestForm("WINDOW"))
                {
                    f.Show();
                    f.NoXButton();
                    Assert.True(f.Visible);
                    f.Minimize();
                    f.Restore();
                    Process.SetFocus(System.Diagnostics.Process.GetCurrentProcess());
                    var check = new CheckBox { ThreeState = true, CheckState = CheckState.Indeterminate };
                    var text = new TextBox { Enabled = false };
                    var valued = new Valued();
                    // "1" checks a three-state box out of Indeterminate. A disabled text box stays
                    // disabled.
                    f.Set(check, "1");
                    f.Set(text, 12);
                    f.Set(f.Greeting, "etichetta");
                    f.Set(valued, 3.5);
                    Assert.True(check.Checked);
                    Assert.Equal("12", text.Text);
                    Assert.False(text.Enabled);
                    Assert.Equal("etichetta", f.Greeting.Text);
                    Assert.Equal(3.5, valued.ValueAsObject);
                    // The form's AutoRun is the same setting as Application.AutoRun.
                    f.Run = true;
                    Assert.True(Application.AutoRun);
                    f.Run = false;
                    Assert.False(f.Run);
                }
            });
        }

        [Fact]
        public void SingleInstanceLetsTheOnlyInstanceRun()
        {
            Ui.Run(() =>
            {
                using (var f = new TestForm("SINGLE"))
                {
                    f.Show();
                    // The only running instance keeps running and stays visible.
                    f.Single();
                    Assert.True(f.Visible);
                }
            });
        }
    }
}
