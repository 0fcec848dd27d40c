/*
 * Checks update, feedback and user data against a VendorServer on loopback that serves files from
 * a fresh test folder. The constructor points SettingManager's ServerBaseUrl at the vendor and
 * Dispose restores the saved value, so each test reaches its own server. Publish writes an
 * installer and a version.json naming it. Tests then run the update check through UpdateService
 * and Bootstraper, send feedback through ServerAPI and UserDataCollection, and read back what the
 * vendor stored in its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CalraRio.Core.Remote;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Service;
using GarroTra.Utilities;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>Update, feedback and user data against VendorServer over loopback.</summary>
    [Collection("Statics")]
    public class UpdateFeedbackTests : IDisposable
    {
        private readonly VendorServer.Server _vendor = new VendorServer.Server(TestEnvironment.NewFolder());
        /// <summary>
        /// Read when the field is initialized, before the constructor body replaces it, so Dispose
        /// can put back the earlier setting.
        /// </summary>
        private readonly string _savedBaseUrl = SettingManager.Instance.Data.ServerBaseUrl;

        public UpdateFeedbackTests()
        {
            _vendor.Start();
            SettingManager.Instance.Data.ServerBaseUrl = _vendor.BaseUrl;
        }

        public void Dispose()
        {
            SettingManager.Instance.Data.ServerBaseUrl = _savedBaseUrl;
            _vendor.Stop();
        }

        /// <summary>
        /// Binding port 0 finds a free port, and stopping the listener leaves nothing on it, so
        /// requests to this URL get no server.
        /// </summary>
        private static string DownUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        /// <summary>Puts an installer and a version.json naming it into the vendor's folder.</summary>
        private byte[] Publish(string version, bool goodChecksum = true)
        {
            // 300 KiB from a fixed seed, so every call writes the same bytes.
            var installer = new byte[300 * 1024];
            new Random(7).NextBytes(installer);
            Directory.CreateDirectory(Path.Combine(_vendor.Folder, "files"));
            File.WriteAllBytes(Path.Combine(_vendor.Folder, "files", "setup.exe"), installer);
            var info = new NewVersionInfo
            {
                Version = version,
                Url = _vendor.BaseUrl + "/files/setup.exe",
                Size = installer.Length,
                Checksum = goodChecksum ? Convert.ToHexString(SHA256.HashData(installer)).ToLowerInvariant() : new string('0', 64),
                Notes = "notes"
            };
            File.WriteAllText(Path.Combine(_vendor.Folder, "version.json"), JsonHelper.Serialize(info));
            return installer;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task A_newer_version_is_downloaded_with_progress_and_checked(bool goodChecksum)
        {
            var installer = Publish("2.0.0", goodChecksum);
            var progress = new List<double>();
            var statuses = new List<UpdateStatus>();
            Action<double> onProgress = progress.Add;
            Action<UpdateStatus> onStatus = statuses.Add;
            Bootstraper.UpdateProgressChanged += onProgress;
            Bootstraper.UpdateStatusChanged += onStatus;
            try
            {
                // Published 2.0.0 is newer than the installed 1.2.0, so it is accepted as the new
                // version.
                Assert.True(Bootstraper.TrySetNewVersion(await UpdateService.CheckForUpdateAsync(), new Version(1, 2, 0)));
                Assert.True(await Bootstraper.DownloadFileAsync());

                // The installer is downloaded unchanged into AppDataTemp under the name from its
                // URL.
                Assert.Equal(installer, File.ReadAllBytes(Path.Combine(ConstantValues.AppDataTemp, "setup.exe")));
                Assert.Equal(100, progress.Last());
                // The download succeeds either way; only PrepareForInstall checks the checksum.
                Assert.Equal(goodChecksum, Bootstraper.PrepareForInstall());
                var expected = goodChecksum ? UpdateStatus.Ready : UpdateStatus.Failed;
                // The expected statuses are None, Downloading and Idle, ending in Ready or Failed
                // depending on the checksum.
                Assert.Equal(new[] { UpdateStatus.None, UpdateStatus.Downloading, UpdateStatus.Idle, expected }, statuses);
            }
            finally
            {
                Bootstraper.UpdateProgressChanged -= onProgress;
                Bootstraper.UpdateStatusChanged -= onStatus;
            }
        }

        [Theory]
        [InlineData("1.2.0")]
        [InlineData("1.1.9")]
        public async Task An_older_or_equal_version_is_not_offered(string version)
        {
            Publish(version);

            // The check still returns the published info; only TrySetNewVersion refuses it.
            var info = await UpdateService.CheckForUpdateAsync();

            Assert.Equal(version, info.Version);
            Assert.False(Bootstraper.TrySetNewVersion(info, new Version(1, 2, 0)));
        }

        [Fact]
        public async Task With_the_server_down_the_check_gives_null_and_feedback_fails()
        {
            SettingManager.Instance.Data.ServerBaseUrl = DownUrl();

            // With no server the update check gives null rather than throwing, while sending
            // feedback does throw.
            Assert.Null(await UpdateService.CheckForUpdateAsync());
            await Assert.ThrowsAnyAsync<Exception>(() => ServerAPI.Instance.SendUserFeedbackAsync("text", new string[0], "a@b.c", ""));
        }

        [Fact]
        public async Task Feedback_arrives_with_its_parts_under_the_returned_case_id()
        {
            var folder = TestEnvironment.NewFolder();
            // A log folder with one file is zipped to serve as the feedback log attachment.
            var logs = Directory.CreateDirectory(Path.Combine(folder, "Log")).FullName;
            File.WriteAllText(Path.Combine(logs, "today.log"), "log line");
            var zip = Path.Combine(folder, "log.zip");
            Assert.True(ZipUtil.Compress(logs, zip));
            // Picture names with a space and with non-ASCII text must be kept in the stored file
            // names.
            var pictures = new[] { Path.Combine(folder, "shot 1.png"), Path.Combine(folder, "图.png") };
            File.WriteAllBytes(pictures[0], new byte[] { 1, 2, 3 });
            File.WriteAllBytes(pictures[1], new byte[] { 4, 5 });

            var id = await ServerAPI.Instance.SendUserFeedbackAsync("画面卡顿\nline 2", pictures, "a@b.c", zip);
            // The older form is given an empty log path instead of a zip.
            var second = await UserDataCollection.Instance.SendUserFeedbackAsync(new UserFeedback("old form", "c@d.e"), "", pictures);

            // The vendor stores each feedback under its returned id: content.txt, contact.txt, a
            // picture folder and a log folder.
            var stored = Path.Combine(_vendor.Folder, "feedback", id);
            Assert.Equal("画面卡顿\nline 2", File.ReadAllText(Path.Combine(stored, "content.txt")));
            Assert.Equal("a@b.c", File.ReadAllText(Path.Combine(stored, "contact.txt")));
            foreach (var picture in pictures)
            {
                Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(stored, "picture", Path.GetFileName(picture))));
            }
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(stored, "log", "log.zip")));
            // Each feedback gets its own id.
            Assert.NotEqual(id, second);
            Assert.Equal("old form", File.ReadAllText(Path.Combine(_vendor.Folder, "feedback", second, "content.txt")));
            // The older form without its log zip still sends its pictures.
            Assert.Equal(File.ReadAllBytes(pictures[1]), File.ReadAllBytes(Path.Combine(_vendor.Folder, "feedback", second, "picture", Path.GetFileName(pictures[1]))));
        }

        [Fact]
        public async Task User_data_kept_while_the_server_is_down_is_delivered_once_later()
        {
            SettingManager.Instance.Data.ServerBaseUrl = DownUrl();
            // With no server the user data cannot be delivered and nothing reaches the vendor.
            await UserDataCollection.Instance.SendUserDataAsync(UserDataType.PairResult, new object[] { "tv", "Yes" });
            var received = Path.Combine(_vendor.Folder, "userdata.jsonl");
            Assert.False(File.Exists(received));

            SettingManager.Instance.Data.ServerBaseUrl = _vendor.BaseUrl;
            // The first call delivers the kept data; the second finds nothing left, so exactly one
            // line arrives.
            UserDataCollection.Instance.CheckLocalUserData();
            UserDataCollection.Instance.CheckLocalUserData();

            var line = Assert.Single(File.ReadAllLines(received));
            var sent = JsonHelper.Deserialize<Dictionary<string, object>>(line);
            Assert.Equal("PairResult", sent["type"]);
            // The arguments arrive as a JSON array in the order given.
            Assert.Equal("[\"tv\",\"Yes\"]", JsonHelper.Serialize(sent["args"]));
            Assert.Equal(UserDataCollection.Instance.MachineGUID, sent["machine_id"]);
        }
    }
}
