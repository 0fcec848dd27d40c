/*
 * Runs the self-update sequence. UpdateService fetches version.json, TrySetNewVersion keeps it as
 * LatestVersion when newer, DownloadFileAsync streams the installer into the temp folder,
 * PrepareForInstall checks its SHA-256 and writes the ready file, and TryRunUpdater launches the
 * updater for that file on a later start. Each step reports through SetStatus, which updates
 * UpdateStatus and raises UpdateStatusChanged, while download progress goes out through
 * UpdateProgressChanged. DownloadFileAsync and PrepareForInstall read LatestVersion and need
 * TrySetNewVersion to have succeeded first; TryRunUpdater needs only the ready file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Service
{
    public enum UpdateStatus
    {
        None,
        Idle,
        Downloading,
        Ready,
        Cancelled,
        Failed
    }

    public static class UpdateService
    {
        private static readonly Log _log = new Log(nameof(UpdateService));

        /// <summary>The version document from the update server; null on a network error.</summary>
        public static async Task<NewVersionInfo> CheckForUpdateAsync()
        {
            try
            {
                // Any failure, including a bad status code or an unreadable document, is logged
                // and becomes null.
                var json = await ServerAPI.Http.GetStringAsync(ServerAPI.Instance.GetUrl("/version.json")).ConfigureAwait(false);
                return JsonHelper.Deserialize<NewVersionInfo>(json);
            }
            catch (Exception ex)
            {
                _log.W($"version check failed: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>Downloads a newer version's installer and hands it to the updater.</summary>
    public static class Bootstraper
    {
        private static readonly Log _log = new Log(nameof(Bootstraper));
        /// <summary>
        /// The source for the latest download; each DownloadFileAsync replaces it, so CancelUpdate
        /// reaches only the most recent one.
        /// </summary>
        private static CancellationTokenSource _cancel;

        public static event Action<double> UpdateProgressChanged;
        public static event Action<UpdateStatus> UpdateStatusChanged;

        public static UpdateStatus UpdateStatus { get; private set; }
        public static NewVersionInfo LatestVersion { get; private set; }

        /// <summary>Holds the path of an installer whose checksum was verified, for the next start.</summary>
        private static string ReadyFile => Path.Combine(ConstantValues.AppDataTemp, "update.ready");

        private static string InstallerPath => Path.Combine(ConstantValues.AppDataTemp, Path.GetFileName(new Uri(LatestVersion.Url).LocalPath));

        private static void SetStatus(UpdateStatus status)
        {
            UpdateStatus = status;
            UpdateStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// Keeps the info as LatestVersion (status None) when it is newer than the running version
        /// (the entry assembly's, unless one is given); false for null or not newer.
        /// </summary>
        public static bool TrySetNewVersion(NewVersionInfo info, Version running = null)
        {
            running = running ?? Assembly.GetEntryAssembly().GetName().Version;
            if (info == null || !Version.TryParse(info.Version, out var version) || version <= running)
            {
                return false;
            }
            LatestVersion = info;
            SetStatus(UpdateStatus.None);
            return true;
        }

        /// <summary>Downloads LatestVersion's installer to the temp folder, reporting 0..100; true when complete.</summary>
        public static async Task<bool> DownloadFileAsync()
        {
            // A fresh source per call, so a cancelled earlier download does not cancel this one.
            var cancel = _cancel = new CancellationTokenSource();
            SetStatus(UpdateStatus.Downloading);
            try
            {
                Directory.CreateDirectory(ConstantValues.AppDataTemp);
                // ResponseHeadersRead returns once the headers arrive, so the body is read in
                // chunks below instead of being buffered whole, which is what makes progress
                // reports possible.
                using (var response = await ServerAPI.Http.GetAsync(LatestVersion.Url, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    // Falls back to the size in the version document when the server gives no
                    // length; if both are zero or missing, no progress is reported.
                    long total = response.Content.Headers.ContentLength ?? LatestVersion.Size;
                    using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var target = File.Create(InstallerPath))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, cancel.Token).ConfigureAwait(false);
                            done += read;
                            if (total > 0)
                            {
                                // With total 1,000,000 bytes, the first 81,920-byte chunk reports
                                // 8.192.
                                UpdateProgressChanged?.Invoke(done * 100.0 / total);
                            }
                        }
                    }
                }
                // Downloaded but not yet checked: PrepareForInstall makes it Ready.
                SetStatus(UpdateStatus.Idle);
                return true;
            }
            catch (Exception ex)
            {
                _log.W($"download failed: {ex.Message}");
                // A cancelled token makes the read throw, and this check tells that apart from a
                // network or disk error.
                SetStatus(cancel.IsCancellationRequested ? UpdateStatus.Cancelled : UpdateStatus.Failed);
                return false;
            }
        }

        /// <summary>
        /// True (Ready, recorded for TryRunUpdater) when the downloaded installer's SHA-256 equals
        /// LatestVersion.Checksum; else false (Failed).
        /// </summary>
        public static bool PrepareForInstall()
        {
            bool ok = false;
            try
            {
                using (var sha = SHA256.Create())
                using (var file = File.OpenRead(InstallerPath))
                {
                    // BitConverter gives pairs like "AB-CD"; removing the dashes leaves 64
                    // upper-case hex digits, and comparing without case lets a lower-case checksum
                    // match. A null Checksum never matches.
                    var hash = BitConverter.ToString(sha.ComputeHash(file)).Replace("-", "");
                    ok = string.Equals(hash, LatestVersion.Checksum, StringComparison.OrdinalIgnoreCase);
                }
                if (ok)
                {
                    File.WriteAllText(ReadyFile, InstallerPath);
                }
            }
            catch (IOException ex)
            {
                _log.W($"installer check failed: {ex.Message}");
                ok = false;
            }
            SetStatus(ok ? UpdateStatus.Ready : UpdateStatus.Failed);
            return ok;
        }

        public static void CancelUpdate()
        {
            _cancel?.Cancel();
            // The status becomes Cancelled at once, even when no download is running; a running
            // download then also ends as Cancelled in its catch.
            SetStatus(UpdateStatus.Cancelled);
        }

        /// <summary>
        /// When a verified installer waits, starts the embedded updater with -i "installer" "app"
        /// and returns true (the caller exits); else false.
        /// </summary>
        public static bool TryRunUpdater()
        {
            // The ready file holds the verified installer's path as its only text.
            if (!File.Exists(ReadyFile))
            {
                return false;
            }
            var installer = File.ReadAllText(ReadyFile);
            try
            {
                // A ready file whose installer is gone is removed, so later starts stop looking
                // for it.
                if (!File.Exists(installer))
                {
                    File.Delete(ReadyFile);
                    return false;
                }
                var app = Assembly.GetEntryAssembly();
                string folder = Path.Combine(ConstantValues.AppDataTemp, "Embedded");
                // Resources whose names start with that prefix are written into the Embedded
                // folder, where the updater executable is then started from.
                AssemblyHelper.ReleaseFiles(app, folder, "GarroTra.Resources.Embedded.");
                // Both paths are quoted so that spaces in them survive as single arguments.
                Process.Start(new ProcessStartInfo(Path.Combine(folder, "GarroTra.Updater.exe"), $"-i \"{installer}\" \"{app.Location}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                // Deleted only after the launch succeeded; if Process.Start throws, the file stays
                // and the next start tries again.
                File.Delete(ReadyFile);
                return true;
            }
            catch (Exception ex)
            {
                _log.E(ex);
                return false;
            }
        }

        /// <summary>Downloads and checks the installer without a window; the next start installs it.</summary>
        public static async Task RunAsAutoUpdateAsync()
        {
            // The checksum is checked only after a complete download; its result is reported
            // through the status rather than returned.
            if (await DownloadFileAsync().ConfigureAwait(false))
            {
                PrepareForInstall();
            }
        }
    }
}
