using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void AutoRunRoundTripsThroughTheRegistry()
        {
            Application.AutoRun = true;
            Assert.True(Application.AutoRun);
            Assert.Equal(Application.ExecutablePath, Registry.Get(Registry.HKey.HKEY_CURRENT_USER, @"Software\Microsoft\Windows\CurrentVersion\Run", Application.Name, ""));
            Application.AutoRun = false;
            Assert.False(Application.AutoRun);
            Assert.Equal("", Registry.Get(Registry.HKey.HKEY_CURRENT_USER, @"Software\Microsoft\Windows\CurrentVersion\Run", Application.Name, ""));
        }
    }
}
