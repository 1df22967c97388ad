using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using common;
using GuiLogic;

namespace Tests
{
    /// <summary>
    /// Sets up, once per test run, what Windows and the installer give the program: USERPROFILE,
    /// PROGRAMDATA and the installer stand-in's registry value, icons and default config files.
    /// HOME and MONO_REGISTRY_PATH come from test.runsettings, so the registry is the run's own.
    /// </summary>
    public static class TestEnvironment
    {
        private static bool s_installed;
        public static string RepositoryRoot { get; private set; }
        public static string Root { get; private set; }
        public static string InstallDirectory { get; private set; }
        public static string UserDirectory { get; private set; }

        public static void EnsureInstalled([CallerFilePath] string callerFile = "")
        {
            if (s_installed)
            {
                return;
            }
            RepositoryRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerFile), ".."));
            Root = Path.GetDirectoryName(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
            foreach (string folder in new[] { "registry", "home", "user", "programdata", "install" })
            {
                string path = Path.Combine(Root, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(Root, "user"));
            Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(Root, "programdata"));
            InstallDirectory = Path.Combine(Root, "install");
            Run("bash", Path.Combine(RepositoryRoot, "stubs", "install.sh") + " " + InstallDirectory);
            UserDirectory = Path.Combine(Root, "user", "synozo");
            utils.setRegistryString(PartialUpdateChecker.c_updateServerUrl_RegKey, UpdateServer.UnreachableAddress());
            FailOnMessageBox();
            s_installed = true;
        }

        /// <summary>
        /// A message box nobody expects would wait for a click forever; it fails the test instead.
        /// </summary>
        public static void FailOnMessageBox()
        {
            MessageBoxWrapper.setShowMessageBoxFunc((texts, buttons) => { throw new InvalidOperationException(texts.Caption + ": " + texts.Text); });
        }

        /// <summary>
        /// Starts the user's settings again from the installed defaults.
        /// </summary>
        public static void ResetSettings()
        {
            ClearUserSettings();
            ConfigData.copyConfigFilesToUserProfile(false);
            ConfigData.LoadDataFromFiles();
        }

        private static void ClearUserSettings()
        {
            EnsureInstalled();
            if (Directory.Exists(UserDirectory))
            {
                foreach (string file in Directory.GetFiles(UserDirectory))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Starts GuiLogic.Main the way the window does (callbacks first, then Main.Instance), once
        /// per run, and waits until the activation worker's first check has gone through. Each
        /// call starts the settings again from the defaults.
        /// </summary>
        public static Main StartMain()
        {
            ClearUserSettings();
            Main.setCallBacks((title, text) => { }, msg => { }, () => { }, states => { },
                (texts, buttons) => { throw new InvalidOperationException(texts.Caption + ": " + texts.Text); },
                key => key);
            Main main = Main.Instance;
            for (int i = 0; i < 100 && main.LastActivationString == null; i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(500);
            ClearUserSettings();
            ConfigData.copyConfigFilesToUserProfile(false);
            main.loadConfigurationFiles();
            return main;
        }

        /// <summary>
        /// The running updaters. Mono names every process it hosts "mono-sgen", so they are found
        /// by their command line.
        /// </summary>
        public static Process[] UpdaterProcesses()
        {
            return Directory.GetDirectories("/proc")
                .Where(dir => File.Exists(Path.Combine(dir, "cmdline")) && ReadOrEmpty(Path.Combine(dir, "cmdline")).Contains("VeltaLin.exe"))
                .Select(dir => Process.GetProcessById(int.Parse(Path.GetFileName(dir))))
                .ToArray();
        }

        public static void KillUpdaters()
        {
            foreach (Process updater in UpdaterProcesses())
            {
                updater.Kill();
                updater.WaitForExit();
            }
        }

        private static string ReadOrEmpty(string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Puts the installer's default config files back into ProgramData (an update replaces
        /// them).
        /// </summary>
        public static void ReinstallDefaults()
        {
            string machineDirectory = Path.Combine(Root, "programdata", "Lucidlogix");
            foreach (string file in Directory.GetFiles(Path.Combine(RepositoryRoot, "002_common", "config")))
            {
                File.Copy(file, Path.Combine(machineDirectory, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// Waits for the condition, handling this thread's window messages meanwhile.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            for (int waited = 0; waited < timeoutMs; waited += 50)
            {
                Application.DoEvents();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Hours until the updater's next scheduled check; 0 while none is stored.
        /// </summary>
        public static double HoursToNextCheck()
        {
            string next = utils.getRegistryString(PartialUpdateChecker.c_timeToCheckUpdate_RegKey);
            return (next == null) ? 0 : (DateTime.ParseExact(next, GeneralData.c_dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture) - DateTime.Now).TotalHours;
        }

        public static int Run(string program, string arguments)
        {
            using (Process process = Start(program, arguments))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static Process Start(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
        }

        /// <summary>
        /// Starts the installed updater with the given arguments, as the control panel starts it
        /// (Mono runs the .exe and names the process after it).
        /// </summary>
        public static Process StartUpdater(string arguments)
        {
            return Start(Path.Combine(InstallDirectory, "VeltaLin.exe"), arguments);
        }

        public static string UserFile(string name)
        {
            return Path.Combine(UserDirectory, name);
        }
    }
}
