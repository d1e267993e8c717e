using mp_torrent.Settings;
using System.IO;
using Xunit;

namespace mp_torrent.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FirstLoadWritesDefaultsAndLoadReadsWhatSaveWrote()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Assert.True(SettingsManager.Load(path));
                Assert.True(File.Exists(path));
                Assert.Equal("dlCentral", SettingsManager.Properties.GUISettings.PluginName);

                SettingsManager.Properties.GeneralSettings.BackEnd = "uTorrent";
                SettingsManager.Properties.GeneralSettings.Port = "8080";
                SettingsManager.Save(path);
                SettingsManager.Properties.GeneralSettings.BackEnd = "changed";

                SettingsManager.Load(path);
                Assert.Equal("uTorrent", SettingsManager.Properties.GeneralSettings.BackEnd);
                Assert.Equal("8080", SettingsManager.Properties.GeneralSettings.Port);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
