/*
 * Boots the WPF application. The constructor wires the lifetime and exception handlers, and the
 * Startup handler does the rest in order. It sets up logging and TLS, reads a single -s or -l
 * argument, quits if another process has the same name, and registers a firewall profile. It then
 * loads the language and flow-direction dictionaries and starts analytics and a background
 * telemetry loop. If the license is not agreed, it stops there with the license flow. Otherwise it
 * starts the server, checks for a pending update, unpacks embedded resources and opens the main
 * window. Unhandled dispatcher exceptions are reported, saved and end the process.
 */
using Microsoft.Win32;
using CalraRio.Core.Remote;
using CalraRio.View.SingleMirror;
using GarroTra;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Remote;
using GarroTra.Service;
using GarroTra.Utilities;
using GarroTra.Utility;
using GarroTra.View;
using SimpleHttpServer;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WshRuntimeLibrary = IWshRuntimeLibrary;

namespace GarroTra
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned early in App_Startup, right after LogConfigure.Init and before any branch that
        /// logs or returns, so App_Exit and CreateDesktopShortcut can rely on it.
        /// </summary>
        private Log log;
        /// <summary>
        /// Holds the result of WindowsFirewallHelper.AddProfile from startup; it is also sent with
        /// the app-start telemetry event.
        /// </summary>
        private bool _isAllowByFireWall;
        /// <summary>
        /// Passed to TimeSpan.FromSeconds in UploadUserdata, so the unit is seconds between
        /// CheckLocalUserData passes.
        /// </summary>
        const int UPDATE_TELEMETRY_INFO_INTERVAL = 600;//10 min

        /// <summary>
        /// Hides Application.Current with a typed reference, set in the constructor, so windows
        /// such as LicenseWindow can call App.Current.Shutdown.
        /// </summary>
        public new static App Current { get; private set; }
        public bool IsAllowByFireWall
        {
            get => _isAllowByFireWall;
            set
            {
                if (_isAllowByFireWall != value)
                {
                    _isAllowByFireWall = value;
                }
            }
        }

        /// <summary>
        /// Global.Init runs before any handler is attached, and the real initialisation waits for
        /// Startup. The UnobservedTaskException hook is process-wide, so faulted tasks anywhere
        /// that nobody observed end up traced.
        /// </summary>
        public App() : base()
        {
            Global.Init();
            this.Startup += App_Startup;
            this.Exit += App_Exit;
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            Current = this;
        }

        /// <summary>
        /// Sends a Quit analytics event, bracketed by two log lines that show whether the tracking
        /// call returned.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            log.I("App_Exit");
            AnalyticsHelper.TrackSimpleEvent("Application", "Quit");
            log.I("App_Exit...");

        }

        /// <summary>
        /// Returns only the host part. It is a fixed regional host when CurrentUILanguage is
        /// exactly zh_CN, otherwise the host of ShortDownloadUrl. The comparison is case-sensitive,
        /// so zh-CN takes the second branch.
        /// </summary>
        public static string WebUrl
        {
            get
            {
                return (new Uri(ConstantValues.CurrentUILanguage.Equals("zh_CN") ? "https://www.vendor-cn.example" : ConstantValues.ShortDownloadUrl)).Host;
            }
        }

        /// <summary>
        /// Reuses an existing main window, first restoring it from minimized, because Show and
        /// Activate alone leave a minimized window minimized. Otherwise it creates and shows a new
        /// MainWindow.
        /// </summary>
        public void ShowMainWindow()
        {
            if (this.MainWindow != null)
            {
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                this.MainWindow.Show();
                this.MainWindow.Activate();
                return;
            }
            this.MainWindow = new MainWindow();
            this.MainWindow.Show();
            this.MainWindow.Activate();
        }
        /// <summary>
        /// Order matters here. Logging is configured first, the single-instance check runs before
        /// any firewall or settings work, and language resources load before any window is created.
        /// The method stops early for a second instance or a missing license agreement, and via
        /// Environment.Exit for a pending update.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool launchByInstall = false;
            // The settings hold plain ints (defaults 2 and 0) that are cast to the log enums. Init
            // runs before the Log below is created.
            LogOutputTypes outputTypes = (LogOutputTypes)global::GarroTra.Properties.Settings.Default.LogTypes;
            LogLevels level = (LogLevels)global::GarroTra.Properties.Settings.Default.LogLevel;
            LogConfigure.Init(ConstantValues.AppDataLog, outputTypes, level);

            // Allows TLS 1.0, 1.1 and 1.2 for later ServicePointManager-based connections in this
            // process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            log = new Log("Application");
            log.I($"App_Startup: {Assembly.GetExecutingAssembly().GetName().Version}");
            if (e.Args != null && e.Args.Count() > 0)
            {
                foreach (var item in e.Args)
                {
                    log.I($"App_Startup: {item}");
                }
            }

            // Only a lone argument is interpreted, case-insensitively. -s recreates the desktop
            // shortcut and -l marks a launch by the installer. With two or more arguments, none of
            // them is acted on.
            if (e != null && e.Args.Count() == 1)
            {
                string args = e.Args[0];
                if (string.Compare(args, "-s", true) == 0)
                {
                    log.I("it is start silent");
                    CreateDesktopShortcut();
                }
                else if (string.Compare(args, "-l", true) == 0)
                {
                    log.I("it is start by installer");
                    launchByInstall = true;
                }
            }

            // Single-instance check by process name: if more than one process carries this name,
            // this instance shuts down before touching the firewall or the settings.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                log.W("the second one,shutdown");
                this.Shutdown();
                return;
            }

            log.I("check firewall  ");


            // The firewall profile is registered for this assembly's own file path.
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;

            this.IsAllowByFireWall = WindowsFirewallHelper.AddProfile(path);
            log.I("IsAllowByFireWall:" + IsAllowByFireWall);

            // Both loaders exit the process with code 2 on failure, so startup only continues once
            // both dictionaries are merged.
            loadLanguage();
            loadFlowDirection();
            // The language name is stored for WebUrl and passed to analytics, after the resources
            // have been loaded.
            string currentLang = LanguageLoader.ReadLanguageName();
            log.I("ReadLanguageName:" + currentLang);
            ConstantValues.CurrentUILanguage = currentLang;
            AnalyticsHelper.StartAnalyticsTrack(ConstantValues.TrackID, ConfigManager.Instance.SelfClientInfo.unique_id, currentLang);
            UserDataCollection.Instance.SendUserData(UserDataType.AppSatrt, IsAllowByFireWall);

            // One-time startup event. The flag is saved right after the send is queued on a task,
            // so later launches skip it even if that send fails.
            if (!SettingManager.Instance.Data.IsSendUserdata0923)
            {
                Task.Factory.StartNew(() =>
                {
                    UserDataCollection.Instance.SendUserData(UserDataType.AppSatrtup);
                });
                SettingManager.Instance.Data.IsSendUserdata0923 = true;
                SettingManager.Instance.Save();
            }

            // The telemetry loop never returns, so it runs as a background thread; that way it
            // does not keep the process alive after shutdown.
            Thread uploadThread = new Thread(UploadUserdata);
            uploadThread.SetApartmentState(ApartmentState.STA);
            uploadThread.IsBackground = true;
            uploadThread.Start();


            // Without a saved agreement, nothing below runs. An installer launch accepts the
            // license and hands off to the updater; otherwise LicenseWindow is shown and owns the
            // rest of the session.
            if (!SettingManager.Instance.Data.IsAgreeLicense)
            {
                if (launchByInstall)
                {
                    LaunchByInstall();
                }
                else
                {
                    LicenseWindow licenseWindow = new LicenseWindow();
                    licenseWindow.Show();
                }
                return;
            }

            // The server starts before the update check, so a pending update exits with code 0
            // after the server has been started.
            ServerManager.Start();

            if (Bootstraper.TryRunUpdater())
            {
                log.W("restart to apply update");
                Environment.Exit(0);
            }

            // The registry probe only chooses which analytics event name is sent; both events
            // carry the OS version string.
            if (IsRegeditItemExist(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Installer\neropack\290"))
            {
                AnalyticsHelper.TrackEvent("Application", "LaunchFromEllemexSuite", "SystemOS", Environment.OSVersion.VersionString);
            }
            else
            {
                AnalyticsHelper.TrackEvent("Application", "Launch", "SystemOS", Environment.OSVersion.VersionString);
            }


            // Releases the embedded resources to the temp Embedded folder. If inapp.zip is among
            // them, any old inapp folder is deleted first, since ZipFile.ExtractToDirectory throws
            // when a target file exists. The zip is then extracted and deleted. Any failure is
            // logged and startup continues.
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string releaseTemp = Path.Combine(ConstantValues.AppDataTemp, "Embedded");
                AssemblyHelper.ReleaseFiles(assembly, releaseTemp, "GarroTra.Resources.Embedded.");
                var fileName = Path.Combine(releaseTemp, "inapp.zip");
                var inappDir = Path.Combine(ConstantValues.AppDataConfig, "inapp");
                if (File.Exists(fileName))
                {
                    if (Directory.Exists(inappDir))
                    {
                        Directory.Delete(inappDir, true);
                    }
                    ZipFile.ExtractToDirectory(fileName, inappDir);
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                log.E(ex);
            }


            // Raises the per-host concurrent connection limit for ServicePointManager connections
            // to 200.
            ServicePointManager.DefaultConnectionLimit = 200;

            // Only non-Store builds check for updates, and only when AutoUpdate is on. The task is
            // not awaited, so the main window opens without waiting. TrySetNewVersion decides
            // whether RunAsAutoUpdateAsync is started, which is not awaited either.
            if (ConstantValues.IsNotBuildForMicrosoftStore)
            {
                Task.Run(async () =>
                {
                    if (SettingManager.Instance.Data.AutoUpdate)
                    {
                        if (Bootstraper.TrySetNewVersion(await UpdateService.CheckForUpdateAsync()))
                        {
                            Bootstraper.RunAsAutoUpdateAsync();
                        }
                    }
                });

            }

            IPHelper.Init();

            ShowMainWindow();
        }

        /// <summary>
        /// Merges the language dictionary into the application resources. On failure it shows the
        /// exception and exits with code 2.
        /// </summary>
        private void loadLanguage()
        {
            try
            {
                var languageResource = LanguageLoader.LoadLanguageResource();
                this.Resources.MergedDictionaries.Add(languageResource);
            }
            catch (Exception ex)
            {
                MessageBox.Show("load language fail!!!:" + ex);
                Environment.Exit(2);
            }
        }

        /// <summary>
        /// Picks the right-to-left style dictionary only when the language name is ar in any letter
        /// case, and the default style for every other name. It is merged after the language
        /// dictionary.
        /// </summary>
        private void loadFlowDirection()
        {
            try
            {
                var langName = LanguageLoader.ReadLanguageName();
                ResourceDictionary flowDirectionStyle = new ResourceDictionary();
                if (langName.ToLower().Equals("ar"))
                {
                    flowDirectionStyle.Source = new Uri("/Resources/FlowDirectionStyleToAR.xaml", UriKind.Relative);
                }
                else
                {
                    flowDirectionStyle.Source = new Uri("/Resources/FlowDirectionStyle.xaml", UriKind.Relative);
                }
                this.Resources.MergedDictionaries.Add(flowDirectionStyle);
            }
            catch (Exception ex)
            {
                MessageBox.Show("load FlowDirection resources fail!!!:" + ex);
                Environment.Exit(2);
            }
        }


        /// <summary>
        /// Returns true only if the HKLM subkey can be opened. A missing key, denied access or any
        /// other exception gives false.
        /// </summary>
        private bool IsRegeditItemExist(string reg)
        {
            bool isInstalled = false;
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                using (RegistryKey key = rk.OpenSubKey(reg))
                {
                    if (key != null)
                    {
                        isInstalled = true;
                    }
                }
                rk.Close();
            }
            catch (Exception ee)
            {
            }
            return isInstalled;
        }

        /// <summary>
        /// Deletes any desktop .lnk of the same name, then writes a new one pointing at the current
        /// executable with no arguments and WindowStyle 1 (normal window). Returns false and logs
        /// on any exception.
        /// </summary>
        public bool CreateDesktopShortcut()
        {
            try
            {
                string productLinkName = ConstantValues.ProductLinkName;
                string strDesktop = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\";

                bool bShortCutExist = System.IO.File.Exists(strDesktop + productLinkName + ".lnk");
                if (bShortCutExist) System.IO.File.Delete(strDesktop + productLinkName + ".lnk");
                WshRuntimeLibrary.WshShell wsh = new WshRuntimeLibrary.WshShell();
                var shortcut = (WshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(strDesktop + productLinkName + ".lnk");
                shortcut.TargetPath = System.Windows.Forms.Application.ExecutablePath;
                shortcut.WindowStyle = 1;
                shortcut.Arguments = "";
                shortcut.Save();
                return true;
            }
            catch (Exception ex)
            {
                log.E($"CreateDesktopShortcut Exception: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Installer path: saves the agreement first so the license window is skipped next time,
        /// then releases the embedded files. It starts the extracted updater elevated (runas) with
        /// -l and the quoted path of this assembly. The app shuts down in every outcome, including
        /// when the release fails, the updater file is missing or Process.Start throws.
        /// </summary>
        private void LaunchByInstall()
        {
            SettingManager.Instance.Data.IsAgreeLicense = true;
            SettingManager.Instance.Save();

            var currentAssembly = Assembly.GetExecutingAssembly();
            string releaseTemp = Path.Combine(ConstantValues.AppDataTemp, "Embedded");
            try
            {
                AssemblyHelper.ReleaseFiles(currentAssembly, releaseTemp, "GarroTra.Resources.Embedded.");
            }
            catch (Exception ex)
            {
                log.E(ex);
                this.Shutdown();
                return;
            }

            string path = currentAssembly.Location;
            string updater = Path.Combine(releaseTemp, "GarroTra.Updater.exe");
            if (!File.Exists(updater))
            {
                this.Shutdown();
                return;
            }
            var psi = new ProcessStartInfo(updater);
            psi.Verb = "runas";
            psi.CreateNoWindow = true;
            psi.Arguments = $"-l \"{path}\"";
            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                log.E(ex);
            }
            this.Shutdown();

        }

        /// <summary>
        /// Body of the background thread: checks local user data, then sleeps
        /// UPDATE_TELEMETRY_INFO_INTERVAL seconds, repeating until the process ends.
        /// </summary>
        public void UploadUserdata()
        {
            while (true)
            {
                UserDataCollection.Instance.CheckLocalUserData();
                Thread.Sleep(TimeSpan.FromSeconds(UPDATE_TELEMETRY_INFO_INTERVAL));
            }
        }
        /// <summary>
        /// Only writes unobserved task exceptions to the trace; it does not mark them observed.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"TaskScheduler_UnobservedTaskException {e.Exception}");
        }

        /// <summary>
        /// Any other exception is shown, turned into a report and sent as crash telemetry. The
        /// report is also copied to the clipboard, shown again and written to disk, and then the
        /// process is killed.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // That COM error (the clipboard is busy) is only marked handled; the app goes on.
            var comException = e.Exception as System.Runtime.InteropServices.COMException;
            //0x800401D0
            if (comException != null && comException.ErrorCode == unchecked((int)0x800401D0))
            {
                e.Handled = true;
                return;
            }
            MessageBox.Show(e.Exception.ToString());
            if (e.Exception != null)
            {
                var str = new StringBuilder();
                str.AppendLine("Got an unhandled exception.");
                System.Diagnostics.Trace.WriteLine($"[Crash!] {e.Exception.Message}");
                if (e.Exception.InnerException != null)
                {
                    System.Diagnostics.Trace.WriteLine($"[Crash!] {e.Exception.InnerException.Message}");
                }
                // Walks the InnerException chain from the outermost exception inward, one block
                // per exception. For example, an exception with one inner exception yields two
                // Begin/End blocks.
                for (var ex = e.Exception; ex != null; ex = ex.InnerException)
                {
                    str.AppendLine("-------------------Begin of exception -------------------");
                    str.AppendLine("Message:");
                    str.AppendLine(ex.Message);
                    str.AppendLine("Source:");
                    str.AppendLine(ex.Source);
                    str.AppendLine("StackTrace:");
                    str.AppendLine(ex.StackTrace);
                    str.AppendLine("-------------------End of exception -------------------");
                    if (ex.InnerException == null) break;
                }

                string log = str.ToString();

                UserDataCollection.Instance.SendUserData(UserDataType.AppCrash, log);
                System.Windows.Clipboard.SetText(log);
                System.Windows.MessageBox.Show(log);
                logUnhandledException(log);
            }
            // Kill ends the process at once, so Exit handlers such as App_Exit do not run after a
            // crash.
            e.Handled = true;
            Process.GetCurrentProcess().Kill();
        }
        /// <summary>
        /// Writes the report to a file named after the local time to the second, in the expanded
        /// unhandled-exception folder, which is created if missing. Two crashes in the same second
        /// write to the same file name.
        /// </summary>
        private void logUnhandledException(string content)
        {
            var dir = Environment.ExpandEnvironmentVariables(ConstantValues.AppDataUnhandledException);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd HHmmss") + ".txt"), content);
        }
    }
}
