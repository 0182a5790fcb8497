/*
 * Runs the update flow behind the main window. The constructor sets up logging and calls
 * CheckForUpdates, which compares the assembly version with the remote version file. When the
 * build is current, it may start the local proxy and closes a hidden window. Otherwise RunUpdate
 * downloads the installer to a temp folder and compares its file version. It then installs
 * silently, or shows Yes/No buttons if progress was requested or a watched program is running.
 * _path is set by RunUpdate before those buttons appear, and Yes_Click uses it to start the
 * installer interactively.
 */
using Cyredor.Compute.DesktopUtils;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace DorlaDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set from -showprogress and -startup: the first keeps the window visible and turns a
        /// silent install into a prompt, the second makes an up-to-date check start the proxy.
        /// </summary>
        private bool _showProgress, _startUp;
        private string _path = "";
        /// <summary>
        /// Temp subfolder named after the app; DownloadInstaller creates it and writes the
        /// installer inside.
        /// </summary>
        private string folder = Path.Combine(System.IO.Path.GetTempPath(), Globals.AppName);
        /// <summary>
        /// Kept lower-case because IsProcessRunning lower-cases process names before matching; it
        /// is also one of the watched programs.
        /// </summary>
        private string _proxyName = "cyredor.compute.local.proxy";

        #region Windows API fuctions to kill process gently
        internal const int CTRL_C_EVENT = 0;
        /// <summary>
        /// Process group 0 sends the event to every process sharing the console this process is
        /// attached to.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool FreeConsole();

        /// <summary>
        /// With a null handler, Add true makes this process ignore Ctrl+C and false restores normal
        /// handling.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        private delegate bool ConsoleCtrlDelegate(uint CtrlType);
        #endregion Windows API fuctions to kill process gently

        public MainWindow(bool showProgress, bool startUp, bool fullLogging)
        {
            //initiate serilog
            try
            {
                // -logging selects Information level for the DesktopUtils logger; otherwise only
                // Fatal events are kept.
                if (fullLogging)
                {
                    Cyredor.Compute.DesktopUtils.Logging.Initialise(ClientApplication.Updater, Serilog.Events.LogEventLevel.Information);
                }
                else
                {
                    Cyredor.Compute.DesktopUtils.Logging.Initialise(ClientApplication.Updater, Serilog.Events.LogEventLevel.Fatal);
                }

                // Unqualified Logging resolves to this namespace's Sentry class, not the
                // DesktopUtils one.
                Logging.Initialise();
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Initialise logger");
            }
            catch (Exception e)
            {
                // Logging setup failures are only printed; the window still starts.
                System.Console.WriteLine(e.ToString());
            }

            // The Sentry handle is disposed when this block ends, which happens once
            // CheckForUpdates reaches its first await, not when the update flow finishes.
            using (Logging.Logger)
            {
                try
                {
                    _showProgress = showProgress;
                    _startUp = startUp;

                    InitializeComponent();

                    if (!_showProgress)
                    {
                        // minimise the window, but don't close because the app will shut-down
                        this.Hide();
                    }

                    // CheckForUpdates is async void, so only exceptions thrown before its first
                    // await reach the catch below.
                    CheckForUpdates();
                }
                catch (Exception e)
                {
                    // Send logs
                    SentrySdk.CaptureException(e);

                    // Wait to allow lat message to get sent
                    Thread.Sleep(2000);

                    // Close
                    this.Close();
                }
            }
        }

        private async void CheckForUpdates()
        {
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Get version.txt from blob");
            // Get version.txt
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var version = new Version($"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}");
            var upToDate = await Api.CompareVersions(version);

            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Version in version.txt is lower than or equal to the installed version?");
            if (upToDate)
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Yes");
                UpdateMessage.Text = $"You already have the latest {Globals.AppName}! {version}";
                OkBtn.Visibility = Visibility.Visible;

                //Check if program was called on startup
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Is the program running on startup?");
                // Only a -startup run launches the proxy here; StartProxy itself skips the launch
                // if a proxy is already running.
                if (_startUp)
                {
                    Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Yes");
                    Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Start proxy");
                    StartProxy();
                }
                else
                {
                    Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");
                }

                if (!_showProgress)
                {
                    //If the application was run on startup (quietly), close the window
                    this.Close();
                }
            }
            else
            {
                // RunUpdate is async void and is not awaited, so this method returns while the
                // download continues.
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");

                // Get latest installer
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Download latest version");

                // Request new release
                RunUpdate(await Api.GetInstaller(), version);
            }
        }

        /// <summary>
        /// The return value of DownloadInstaller is not used; the File.Exists check below decides
        /// whether a download happened.
        /// </summary>
        private async void RunUpdate(HttpResponseMessage response, Version version)
        {
            // Write release to installer
            _path = Path.Combine(folder, Globals.InstallerName);
            await Api.DownloadInstaller(response, folder, _path);

            // Check if file was downloaded correctly
            if (!File.Exists(_path))
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("download file does not exist");
                UpdateMessage.Text = "Something went wrong, try again later... ಥ_ಥ";
                OkBtn.Visibility = Visibility.Visible;
                this.Close();
                return;
            }

            // Check version of latest release
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Is the downloaded version more up-to-date than the current version?");
            // compared on three parts, as the current version is
            var blobFileVersionFull = new Version(FileVersionInfo.GetVersionInfo(_path).FileVersion);
            var blobFileVersion = new Version($"{blobFileVersionFull.Major}.{blobFileVersionFull.Minor}.{blobFileVersionFull.Build}");

            // When the installer is not newer, a hidden run starts the proxy whatever _startUp is,
            // while a visible run leaves the window open with the OK button.
            if (version.CompareTo(blobFileVersion) >= 0)
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");
                UpdateMessage.Text = $"You already have the latest {Globals.AppName}! {version}";
                OkBtn.Visibility = Visibility.Visible;
                if (!_showProgress)
                {
                    StartProxy();
                    Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Start proxy");
                    this.Close();
                }
                return;
            }

            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Is Rhino/Revit/Dynamo/Proxy running?");
            // updateQiet becomes true when a watched program is running, which turns the silent
            // install into a prompt.
            bool updateQiet = false;
            string processName = string.Empty;
            List<string> programs = new List<string>();
            programs.Add("dynamo");
            programs.Add("rhino");
            programs.Add("revit");
            programs.Add("excel");
            programs.Add(_proxyName);

            foreach (var program in programs)
            {
                // IsProcessRunning returns only the first match per keyword, so if that match is
                // the excluded process name, other processes with the same keyword are not
                // checked.
                if (IsProcessRunning(program, out processName) && processName != "RevitAccelerator")
                {
                    updateQiet = true;
                    break;
                }
            }

            // Either flag shows the prompt; the window is shown here even if the constructor hid
            // it.
            if (_showProgress | updateQiet)
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Yes (or _showProgress == true)");
                this.Show();
                YesBtn.Visibility = Visibility.Visible;
                NoBtn.Visibility = Visibility.Visible;
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Ask the user if they want to update");
                UpdateMessage.Text = $"{Globals.AppName} {blobFileVersion} is available! Do you want to install it now?";
            }
            else
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Run 'quiet' update (do not open installer)");
                // Starts the downloaded installer with its silent switches and closes without
                // asking.
                Process.Start(_path, "/SP- /VERYSILENT /SUPPRESSMSGBOXES");
                this.Close();
            }
        }

        /// <summary>
        /// Matches by substring on the lower-cased process name, so name must be lower-case. It
        /// returns the first match's real name, which Yes_Click passes to GetProcessesByName.
        /// Example: keyword proxy matches a process named Local.Proxy.Host.
        /// </summary>
        private bool IsProcessRunning(string name, out string processName)
        {
            processName = null;
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (p.ProcessName.ToLowerInvariant().Contains(name))
                {
                    processName = p.ProcessName;
                    return true;
                }
            }

            return false;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Yes");
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("If the proxy is running, property close by sending ctrl-c signal");
            // KillProcess waits without a timeout for the proxy to exit, so the installer starts
            // only after the proxy is gone.
            if (IsProcessRunning(_proxyName, out string processName))
            {
                // Stop the proxy gently to allow it to gracefully close http servers.
                KillProcess(Process.GetProcessesByName(processName)[0]);
            }
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Run installer 'loud'");
            Process.Start(_path);
            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Cyredor.Compute.DesktopUtils.Logging.Logger.Information("No");
            this.Close();
        }

        /// <summary>
        /// Attaching fails, returning false with nothing sent, if this process already has a
        /// console or the target has none. The updater then ignores Ctrl+C itself so the broadcast
        /// does not end it, sends Ctrl+C to the whole console and waits for the target to exit. The
        /// finally block restores the handler before detaching, on both return paths.
        /// </summary>
        private bool KillProcess(Process p)
        {

            if (AttachConsole((uint)p.Id))
            {
                SetConsoleCtrlHandler(null, true);
                try
                {
                    if (!GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0))
                    {
                        return false;
                    }

                    p.WaitForExit();
                }
                finally
                {
                    SetConsoleCtrlHandler(null, false);
                    FreeConsole();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing if a proxy process is found or its executable is missing from the fixed
        /// folder under local application data; otherwise starts it hidden, with that folder as the
        /// working directory.
        /// </summary>
        private void StartProxy()
        {
            var exists = IsProcessRunning(_proxyName, out string p);
            if (exists)
            {
                Cyredor.Compute.DesktopUtils.Logging.Logger.Information("Proxy already running, do not start proxy");
                return;

            }
            string workingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "Local", "Proxy");
            string startInfoPath = Path.Combine(workingDir, "Cyredor.Compute.Local.Proxy.exe");
            if (File.Exists(startInfoPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = startInfoPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = workingDir
                });
            }
        }
    }
}
