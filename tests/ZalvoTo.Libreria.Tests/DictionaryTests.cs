using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class DictionaryTests
    {
        /// <summary>
        /// Enum keys use their numeric value, so Size.Large becomes key "5".
        /// </summary>
        private enum Size { Small = 3, Large = 5 }

        [Fact]
        public void KeysAndTextsInListControls()
        {
            Ui.Run(() =>
            {
                var d = new Dictionary();
                d.Add("Uno", "1");
                d.Add("Due", 2);
                d.Add("Tre");
                d.Add(4);
                d.Add("Grande", Size.Large);
                // Insert puts items at the front: Nessuno with key "" at 0, then Zero with key "0"
                // at index 1. Result: "", "0", "1", "2", "Tre", "4", "5".
                d.Insert("Nessuno");
                d.Insert("Zero", 0, 1);
                Assert.Equal(new[] { "", "0", "1", "2", "Tre", "4", "5" }, d.Keys);
                // An int indexes by position and a string by key.
                Assert.Equal("Zero", d[1]);
                Assert.Equal("Grande", d["5"]);
                Assert.True(d.KeyExists("Tre"));
                // A duplicate key throws.
                Assert.Throws<System.ArgumentException>(() => d.Add("Uno", "1"));

                var combo = new ComboBox();
                var list = new CheckedListBox();
                var strip = new ToolStripComboBox();
                using (var form = new System.Windows.Forms.Form())
                {
                    form.Controls.Add(combo);
                    form.Controls.Add(list);
                    var tool = new ToolStrip();
                    tool.Items.Add(strip);
                    form.Controls.Add(tool);
                    form.Show();
                    // The same dictionary loads into three kinds of list control, seven items
                    // each.
                    d.Load(ref combo);
                    d.Load(ref list);
                    d.Load(ref strip);
                    Assert.Equal(7, strip.ComboBox.Items.Count);
                    Assert.Equal(7, combo.Items.Count);
                    Assert.Equal("Uno", combo.GetItemText(combo.Items[2]));

                    // With nothing selected, the given default is returned.
                    Assert.Equal("none", Dictionary.GetSelectedKey(new ComboBox(), "none"));
                    Assert.Equal(6, Dictionary.SelectByKey(ref combo, Size.Large));
                    Assert.Equal("5", Dictionary.GetSelectedKey(combo));
                    Assert.Equal(3, Dictionary.GetIndexByKey(combo, 2));
                    Assert.Equal(6, Dictionary.GetIndexByKey(combo, Size.Large));
                    Assert.Equal(-1, Dictionary.GetIndexByKey(combo, Size.Small));
                    // An unknown key returns -1 and leaves the current selection at 6.
                    Assert.Equal(-1, Dictionary.SelectByKey(ref combo, "missing"));
                    Assert.Equal(6, combo.SelectedIndex);

                    // On a CheckedListBox, the flag checks or unchecks the item. GetSelectedKeys
                    // returns the checked keys in list order.
                    Assert.Equal(2, Dictionary.SelectByKey(ref list, 1, true));
                    Assert.Equal(6, Dictionary.SelectByKey(ref list, Size.Large, true));
                    Assert.Equal(new[] { "1", "5" }, Dictionary.GetSelectedKeys(list));
                    Dictionary.SelectByKey(ref list, "1", false);
                    Assert.Equal(new[] { "5" }, Dictionary.GetSelectedKeys(list));

                    // Rebuilding from a loaded control gives back the same keys and values.
                    var back = new Dictionary(combo);
                    Assert.Equal(d.Keys, back.Keys);
                    Assert.Equal(d.Values, back.Values);
                    Assert.Equal(7, new Dictionary(list).Count);
                }
            });
        }
    }
}
