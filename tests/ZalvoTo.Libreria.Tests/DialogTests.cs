using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Button texts in Controls order. The expected caption lists depend on that order.
        /// </summary>
        private static string Captions(System.Windows.Forms.Form f)
        {
            return string.Join(",", f.Controls.OfType<Button>().Select(b => b.Text));
        }

        [Fact]
        public void InputBoxReturnsWhatWasTyped()
        {
            string captions = null;
            DialogResult result = DialogResult.None;
            Ui.Run(() =>
            {
                // Registered before ShowDialog, because ShowDialog blocks until the form closes.
                Ui.OnNextForm(f =>
                {
                    captions = Captions(f);
                    Ui.Find<TextBox>(f).Text = "scritto";
                    Ui.Find<Button>(f, b => b.Name == "OK").PerformClick();
                });
                // The typed text replaces the initial value, also for the password type.
                result = InputBox.ShowDialog("Nome?", "Titolo", InputBox.Buttons.OkCancel, InputBox.Icon.Question, InputBox.Type.Password, "iniziale");
            });
            Assert.Equal("OK,Cancel", captions);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("scritto", InputBox.ResultValue);
        }

        [Fact]
        public void InputBoxButtonsAndEnterGiveTheirResults()
        {
            Ui.Run(() =>
            {
                string captions = null;
                Ui.OnNextForm(f => { captions = Captions(f); Ui.Find<Button>(f, b => b.Name == "No").PerformClick(); });
                Assert.Equal(DialogResult.No, InputBox.ShowDialog("?", "", InputBox.Buttons.YesNoCancel, InputBox.Icon.Error));
                Assert.Equal("Yes,No,Cancel", captions);
                // ResultValue is the box's text whichever button closes it, so with no initial
                // value No gives "".
                Assert.Equal("", InputBox.ResultValue);

                Ui.OnNextForm(f => Ui.Find<Button>(f, b => b.Name == "Cancel").PerformClick());
                Assert.Equal(DialogResult.Cancel, InputBox.ShowDialog("?", "", InputBox.Buttons.OkCancel, InputBox.Icon.Nothing, InputBox.Type.TextBox, "resta"));
                // Cancel gives back the initial text, since nothing was typed.
                Assert.Equal("resta", InputBox.ResultValue);

                Ui.OnNextForm(f =>
                {
                    TextBox box = Ui.Find<TextBox>(f);
                    box.Text = "invio";
                    // Enter in the box gives OK even when the buttons are Yes and No.
                    Ui.Press(box, Keys.Enter);
                });
                Assert.Equal(DialogResult.OK, InputBox.ShowDialog("?", "", InputBox.Buttons.YesNo, InputBox.Icon.Exclamation));
                Assert.Equal("invio", InputBox.ResultValue);

                // Closed from its window, with no button pressed.
                Ui.OnNextForm(f => f.Close());
                Assert.Equal(DialogResult.Cancel, InputBox.ShowDialog("?"));
            });
        }

        [Fact]
        public void InputListReturnsTheChosenIndex()
        {
            string captions = null;
            DialogResult result = DialogResult.None;
            Ui.Run(() =>
            {
                Ui.OnNextForm(f =>
                {
                    captions = Captions(f);
                    ComboBox list = Ui.Find<ComboBox>(f);
                    // The index passed to ShowDialog is preselected.
                    Assert.Equal(1, list.SelectedIndex);
                    list.SelectedIndex = 2;
                    Ui.Find<Button>(f, b => b.Name == "Yes").PerformClick();
                });
                result = InputList.ShowDialog("Quale?", "Scelta", InputList.Buttons.YesNo, InputList.Icon.Information, new[] { "uno", "due", "tre" }, 1);
            });
            Assert.Equal("Yes,No", captions);
            Assert.Equal(DialogResult.Yes, result);
            Assert.Equal(2, InputList.ResultValue);
            Ui.Run(() =>
            {
                Ui.OnNextForm(f => f.Close());
                Assert.Equal(DialogResult.Cancel, InputList.ShowDialog("Quale?", "", InputList.Buttons.OkCancel, InputList.Icon.Information, new[] { "uno" }, 0));
                // Enter in the combo gives OK.
                Ui.OnNextForm(f => Ui.Press(Ui.Find<ComboBox>(f), Keys.Enter));
                Assert.Equal(DialogResult.OK, InputList.ShowDialog("Quale?", "", InputList.Buttons.OkCancel, InputList.Icon.Information, new[] { "uno" }, 0));
                Assert.Equal(0, InputList.ResultValue);
            });
        }

        [Fact]
        public void InputListWithoutItemsGivesMinusOne()
        {
            DialogResult result = DialogResult.None;
            Ui.Run(() =>
            {
                Ui.OnNextForm(f => Ui.Find<Button>(f, b => b.Name == "Cancel").PerformClick());
                // With no items there is nothing to choose, so ResultValue is -1.
                result = InputList.ShowDialog("Quale?", "", InputList.Buttons.OkCancel);
            });
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Equal(-1, InputList.ResultValue);
        }
    }
}
