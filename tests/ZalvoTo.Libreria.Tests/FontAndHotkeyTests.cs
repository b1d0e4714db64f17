using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class FontAndHotkeyTests
    {
        /// <summary>
        /// Font files in the DejaVu layout. These tests need those fonts installed at this path.
        /// </summary>
        private const string DIR = "/usr/share/fonts/truetype/dejavu/";
        private const string DEJAVU = DIR + "DejaVuSans.ttf";

        [Fact]
        public void FontsFromAFileAndFromResourceBytes()
        {
            System.Drawing.Font font = Font.LoadFromFile(DEJAVU, 11, System.Drawing.FontStyle.Bold);
            Assert.Equal("DejaVu Sans", font.FontFamily.Name);
            Assert.Equal(11f, font.Size);
            Assert.True(font.Bold);
            using (var bitmap = new System.Drawing.Bitmap(200, 50))
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                // Forces a collection before drawing, so the loaded font data must still be alive.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                graphics.DrawString("Prova", font, System.Drawing.Brushes.Black, 0, 0);
                Assert.True(graphics.MeasureString("Prova", font).Width > 0);
            }

            font = Font.LoadFromResource("dejavu", File.ReadAllBytes(DEJAVU), 14);
            Assert.Equal("DejaVu Sans", font.FontFamily.Name);
            // Bytes loaded with only a size use pixels as the unit.
            Assert.Equal(System.Drawing.GraphicsUnit.Pixel, font.Unit);
            font = Font.LoadFromResource("dejavu", 9f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point);
            Assert.Equal("DejaVu Sans", font.FontFamily.Name);
            Assert.Equal(9f, font.Size);
            // Size 0 falls back to the default font size.
            Assert.Equal(System.Drawing.SystemFonts.DefaultFont.Size, Font.LoadFromResource("dejavu", 0f).Size);
            // A key that was never loaded throws.
            Assert.Throws<System.NullReferenceException>(() => Font.LoadFromResource("never loaded", 9f));
            // Each key keeps the family of the font loaded under it.
            string[] names = { "DejaVu Serif", "DejaVu Sans Mono" };
            foreach (string name in names)
                Font.LoadFromResource(name, File.ReadAllBytes(DIR + name.Replace(" ", "") + ".ttf"), 10);
            foreach (string name in names)
                Assert.Equal(name, Font.LoadFromResource(name, 10f).FontFamily.Name);
            Assert.Equal("DejaVu Sans", Font.LoadFromResource("dejavu", 10f).FontFamily.Name);
        }

        [Fact]
        public void GlobalHotKeys()
        {
            Ui.Run(() =>
            {
                using (var form = new System.Windows.Forms.Form())
                {
                    var keys = new Hotkey(form);
                    Assert.True(keys.Add(Keys.F5, Hotkey.Modifiers.CTRL, Hotkey.Modifiers.SHIFT));
                    Assert.True(keys.Add(Keys.F6));
                    // The same keys on the same window are taken already.
                    Assert.False(new Hotkey(form).Add(Keys.F5, Hotkey.Modifiers.CTRL, Hotkey.Modifiers.SHIFT));
                    Assert.True(keys.Unregister());
                    // Unregistering with nothing left still returns true.
                    Assert.True(keys.Unregister());
                    var other = new Hotkey(form);
                    // Once released, the same key and modifiers in the other order register on
                    // another Hotkey.
                    Assert.True(other.Add(Keys.F5, Hotkey.Modifiers.SHIFT, Hotkey.Modifiers.CTRL));
                    // Each key and modifiers its own id; a refused key is not kept to unregister.
                    Assert.True(keys.Add(Keys.A, Hotkey.Modifiers.CTRL));
                    Assert.True(keys.Add(Keys.C));
                    // Refused because other holds these keys.
                    Assert.False(keys.Add(Keys.F5, Hotkey.Modifiers.CTRL, Hotkey.Modifiers.SHIFT));
                    Assert.True(keys.Unregister());
                    Assert.True(keys.Add(Keys.A, Hotkey.Modifiers.CTRL));
                    Assert.True(keys.Unregister());
                    Assert.True(other.Unregister());
                }
            });
            Assert.True(Hotkey.IsFired(0x0312));
            Assert.False(Hotkey.IsFired(0x0100));
            // lParam 0x00410003 has key 0x41 (A) in the high word and modifiers 3 (Alt and Ctrl)
            // in the low word.
            var combination = new Hotkey.Combination(Message.Create(System.IntPtr.Zero, 0x0312, System.IntPtr.Zero, (System.IntPtr)0x00410003));
            Assert.Equal(Keys.A, combination.Key);
            Assert.True(combination.Alt && combination.Ctrl);
            Assert.False(combination.Shift || combination.Win);
        }
    }
}
