/*
 * Tests the settings file round trip and its defaults, the stable unique id and log filtering by
 * level. Each test works in a new folder from TestEnvironment.NewFolder, so their files never
 * meet.
 */
using System.IO;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Utilities;
using Xunit;

namespace GarroTra.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void Settings_are_read_back_by_a_new_manager()
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "setting.json");
            // Save writes to the path given to the constructor, and a second manager on that path
            // must read back every value, including the non-ASCII device name.
            var first = new SettingManager(file);
            first.Data.IsAgreeLicense = true;
            first.Data.SelectedFrameRate = 60;
            first.Data.HistoryDeviceList.Add(new HistoryDeviceInfo { Id = "id-1", Name = "手机 1", Type = "0" });
            first.Save();

            var second = new SettingManager(file);

            Assert.True(second.Data.IsAgreeLicense);
            Assert.Equal(60, second.Data.SelectedFrameRate);
            var device = Assert.Single(second.Data.HistoryDeviceList);
            Assert.Equal(("id-1", "手机 1", "0"), (device.Id, device.Name, device.Type));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ not json")]
        public void A_missing_or_corrupt_settings_file_gives_the_defaults(string content)
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "setting.json");
            if (content != null)
            {
                File.WriteAllText(file, content);
            }

            var data = new SettingManager(file).Data;

            Assert.False(data.IsAgreeLicense);
            Assert.Equal(24, data.SelectedFrameRate);
            Assert.True(data.AutoUpdate);
            Assert.Empty(data.HistoryDeviceList);
        }

        [Fact]
        public void The_unique_id_stays_the_same_across_instances()
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "unique_id");

            // Two managers on the same file must give the same non-empty id, so the id is made
            // once and then read back from the file.
            var first = new ConfigManager(file).SelfClientInfo.unique_id;
            var second = new ConfigManager(file).SelfClientInfo.unique_id;

            Assert.False(string.IsNullOrEmpty(first));
            Assert.Equal(first, second);
        }

        [Fact]
        public void A_log_line_reaches_the_log_file_from_its_level_up()
        {
            var folder = TestEnvironment.NewFolder();
            LogConfigure.Init(folder, LogOutputTypes.File, LogLevels.Info);
            var log = new Log("FoundationTests");

            log.D("below the level");
            log.I("reaches the file");

            var text = File.ReadAllText(LogConfigure.CurrentLogFile);
            Assert.Contains("[Info] [FoundationTests] reaches the file", text);
            Assert.DoesNotContain("below the level", text);
        }
    }
}
