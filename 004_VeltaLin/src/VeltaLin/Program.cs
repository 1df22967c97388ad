/*
 * Runs as a tray-resident update checker. Main checks the product arguments, allows only one
 * instance through a named mutex, builds a hidden NotifyIcon and starts a timed background worker.
 * The worker's DoWork asks PartialUpdateChecker for a result, and its completion handler shows a
 * balloon and reschedules the next check. A registry-change handler drives the same worker: it
 * runs it at once when the check-now key is set, or otherwise restarts the timer from the stored
 * next time. The completion handler and the balloon click take checkForUpdateMutex around their
 * use of currentUpdateNeeded and the rescheduling.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using common;
using System.Drawing;
using System.Timers;
using System.Linq;
using Microsoft.Win32;
using VeltaLin.Properties;

namespace VeltaLin
{
    class Program
    {
        private const string version_one = "0";
        private const string version_two = "2";
        /// <summary>
        /// Product name from the first command-line argument; compared case-insensitively to pick
        /// the server key, the balloon title and the tray text.
        /// </summary>
        static private string m_productName;

        /// <summary>
        /// Public so the context menu can hide it and detach its handlers; it is hidden except
        /// while a balloon is being shown.
        /// </summary>
        public static NotifyIcon notifyIcon = null; 
        /// <summary>
        /// Either "0" (default) or "2", set from the second argument; it selects the tray icon, the
        /// server key and what a balloon click does.
        /// </summary>
        static private string m_productVersion = "0";
        /// <summary>
        /// Set only when exactly three arguments are given; while it is empty, a restart-GUI
        /// request from the registry is ignored.
        /// </summary>
        static private string m_parentProcessName = "";
        
        static private timedBGWorker timedBGW_updateChecker = null;

        /// <summary>
        /// Remembers the click handler attached by the last balloon so the close handler can detach
        /// exactly that one.
        /// </summary>
        static private EventHandler CurrentBalloonTipClickedEH = null;

        /// <summary>
        /// A named mutex, so it is shared by name across processes as well as threads; it
        /// serializes the completion handler and the balloon click around currentUpdateNeeded and
        /// rescheduling.
        /// </summary>
        static private Mutex checkForUpdateMutex = new Mutex(false, "checkForUpdateMutex"); 

        /// <summary>
        /// Result of the last check; read on a balloon click to decide whether the process exits
        /// after the download dialog.
        /// </summary>
        static private PartialUpdateChecker.EShouldUpdate currentUpdateNeeded = PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate;
        /// <summary>
        /// Last seen never-check setting, compared on each registry change to detect the switch
        /// from never-check back to checking.
        /// </summary>
        static bool m_neverCheckForUpdatesValue = false;
        public static void BGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if(shouldCheckForUpdates()) // check updates.
            {
                // A wait of more than one second means the timer fired early or was restarted from
                // elsewhere, so this run reports no update needed and skips the server, unless the
                // check-now key asks for a check at once.
                int nextUpdateCheckTimeSecs = (int)PartialUpdateChecker.getNextTimeToCheckForUpdateInSecs();
                if ( nextUpdateCheckTimeSecs>1 && !PartialUpdateChecker.getCheckUpdateNowKey())
                {
                    e.Result = PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate;
                    return;
                }

                common.Logger.Instance.write("BGWorker_DoWork");
                // Picks the server key before checking: one product name maps to a fixed key,
                // another adds "2" for version 2 or uses its bare lowercase name for version "0";
                // all other names reach checkForUpdate without any getServerUrl call.
                if (m_productName.ToLowerInvariant() == "virtu")
                    PartialUpdateChecker.getServerUrl("green");
                else if (m_productName.ToLowerInvariant() == "mvp")
                {
                    if (m_productVersion == "2")
                        PartialUpdateChecker.getServerUrl(m_productName.ToLowerInvariant() + m_productVersion);
                    else if (m_productVersion == "0")
                        PartialUpdateChecker.getServerUrl(m_productName.ToLowerInvariant());
                }

                // Every path of this method sets e.Result to an EShouldUpdate, which the
                // completion handler unboxes without a null check.
                e.Result = PartialUpdateChecker.checkForUpdate();
            }
            else
            {
                e.Result = PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate; // no need to check for updates
            }
        }
        
        /// <summary>
        /// Runs after each worker pass: records the result, tells the user and reschedules the
        /// timer, with the interval chosen by the result (a day for either update kind, a week for
        /// none, an hour for errors or unknown values).
        /// </summary>
        public static void BGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            checkForUpdateMutex.WaitOne();
            currentUpdateNeeded =(PartialUpdateChecker.EShouldUpdate)(e.Result as Nullable<PartialUpdateChecker.EShouldUpdate>).Value;
            common.Logger.Instance.write("RunWorkerCompleted. result: " + currentUpdateNeeded);

            // Read before the key is cleared on the next line, it tells whether this pass answers
            // an explicit request, so the "most recent" and error balloons appear only then, while
            // update balloons appear on every pass.
            bool isCalledFromGUI = PartialUpdateChecker.getCheckUpdateNowKey();

            // Cleared so later timer passes are treated as routine and do not bypass the wait test
            // in BGWorker_DoWork.
            PartialUpdateChecker.setCheckUpdateNowKey(false);
            switch (currentUpdateNeeded)
            {
                // Both update kinds show a balloon whose click leads into
                // updateNeededBalloonTipClicked.
                case PartialUpdateChecker.EShouldUpdate.FullUpdate:
                    currentUpdateNeeded = PartialUpdateChecker.EShouldUpdate.FullUpdate;
                    ShowToolTipToUser("There is a new version available - virtu uninstall and restart is required  . Click here to download it", updateNeededBalloonTipClicked);

                    // scheduleNextCheck turns 86400000 ms into RestartTimer(86400) seconds.
                    scheduleNextCheck(86400000); //check update once a day
                break;
                case PartialUpdateChecker.EShouldUpdate.PartialUpdate:
                    currentUpdateNeeded = PartialUpdateChecker.EShouldUpdate.PartialUpdate;
                    ShowToolTipToUser("There is a new version available (Partial update, no restart is required). Click here to download it ", updateNeededBalloonTipClicked);

                    scheduleNextCheck(86400000); //check update once a day
                break;
                case PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate:
                    currentUpdateNeeded = PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate;
                    // Info-only balloons pass notifyIcon_BalloonTipClosed as the click handler, so
                    // clicking just hides the icon and detaches the handlers.
                    if(isCalledFromGUI)
                        ShowToolTipToUser("The version installed is the most recent.", notifyIcon_BalloonTipClosed);
                    scheduleNextCheck(604800000);  // check update in a week because probably configuration is wrong so no point of checking update frequently.
                break;
                case PartialUpdateChecker.EShouldUpdate.ConnectionError:
                default:
                    if(isCalledFromGUI)
                    ShowToolTipToUser("Error happened when trying to check for updates. Please check the Internet connection.", notifyIcon_BalloonTipClosed);
                    // 3600000 ms gives a one-hour timer, the shortest of the intervals chosen by
                    // result.
                    scheduleNextCheck(3600000);  // when internet off , need to check update frequently.
                break;
            }
            string msg = string.Format("should update? {0}; isFromGUI? {1}",currentUpdateNeeded, isCalledFromGUI );
            common.Logger.Instance.write(msg);
            checkForUpdateMutex.ReleaseMutex();
        }


        /// <summary>
        /// The click handler is also stored in CurrentBalloonTipClickedEH so
        /// notifyIcon_BalloonTipClosed can remove it; a null handler leaves only the close
        /// subscription.
        /// </summary>
        static void ShowToolTipToUser(string toolTipMsg,  EventHandler BalloonTipClickedEH )
        {
            notifyIcon.Visible = true;
            if (BalloonTipClickedEH != null)
            {
                notifyIcon.BalloonTipClicked += BalloonTipClickedEH;
            }
            CurrentBalloonTipClickedEH = BalloonTipClickedEH;

            // Each call adds one BalloonTipClosed subscription, and each run of
            // notifyIcon_BalloonTipClosed removes one.
            notifyIcon.BalloonTipClosed += notifyIcon_BalloonTipClosed;
            // The title is the fixed prefix plus the product name, for example prefix plus "home";
            // a name equal to the prefix, ignoring case, is used alone so the word is not doubled.
            string productNameInTitle ="Virtu "+m_productName;
            if(m_productName.ToLowerInvariant() == "virtu")
                productNameInTitle = m_productName;
            notifyIcon.ShowBalloonTip(GeneralData.c_baloonTipDuration,productNameInTitle+ " Update notification", toolTipMsg, ToolTipIcon.Info);
        }

        /// <summary>
        /// Handles a click on an update balloon: first hides the icon and detaches handlers as a
        /// close would, then acts by version under the mutex.
        /// </summary>
        public static void updateNeededBalloonTipClicked(object sender, EventArgs e)
        {
            notifyIcon_BalloonTipClosed(sender,e);

            checkForUpdateMutex.WaitOne();
            // Version "0" shows the download dialog modally, and its answer sets the next
            // interval: No a day, Yes a week, Cancel an hour; any other answer is logged and the
            // current timer is kept.
            if(m_productVersion == "0")
            {
                UpdateDownloadForm downloadForm = new UpdateDownloadForm(m_productName);
                DialogResult result = downloadForm.ShowDialog();
                switch (result)
                {
                    case DialogResult.No:
                    scheduleNextCheck(86400000); //check update once a day
                        break;
                    case DialogResult.Yes:
                        scheduleNextCheck(604800000);  // check update in a week because probably configuration is wrong so no point of checking update frequently.
                        
                        break;
                    case DialogResult.Cancel:
                        scheduleNextCheck(3600000);  // when internet off , need to  check update frequently.
                        break;
                    default:
                        common.Logger.Instance.write("unknown result from  UpdateDownloadForm"); 
                        break;
                }
                // A pending partial update ends this process with code -1 once the dialog closes;
                // otherwise the stored result is reset to no update.
                if (currentUpdateNeeded == PartialUpdateChecker.EShouldUpdate.PartialUpdate)
                {
                    System.Environment.Exit(-1);
                }
                else
                {
                    currentUpdateNeeded = PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate;
                }
            }
            else if(m_productVersion =="2")
            {
                try
                {
                    utils.setRegistryBoolean("periodicUpdateCheckExpired", true);
                }
                catch (Exception excpt)
                {
                    common.Logger.Instance.write("failed to open registry and set value in method updateNeededBalloonTipClicked because: "+excpt.Message);
                }
            }
            checkForUpdateMutex.ReleaseMutex();
        }

        /// <summary>
        /// Hides the icon and detaches the remembered click handler and this close handler; it also
        /// runs directly from a balloon click, and when both run, the second finds
        /// CurrentBalloonTipClickedEH null and skips that removal.
        /// </summary>
        public static void notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            if (CurrentBalloonTipClickedEH != null)
            {
                notifyIcon.BalloonTipClicked -= CurrentBalloonTipClickedEH;
                CurrentBalloonTipClickedEH = null;
            }
            
            notifyIcon.BalloonTipClosed -= notifyIcon_BalloonTipClosed;
            common.Logger.Instance.write("notifyIcon1_BalloonTipClosed");
        }

        /// <summary>
        /// Stores the next check time through the checker, then restarts the timer in whole seconds
        /// by integer division: 86400000 gives 86400, while any value under 1000 gives 0.
        /// </summary>
        public static void scheduleNextCheck(int msForNextCheck)
        {
            PartialUpdateChecker.setNextTimeToCheckForUpdate(msForNextCheck);

            timedBGW_updateChecker.RestartTimer(msForNextCheck/1000);
        }

        /// <summary>
        /// Expects one to four arguments: the product name, an optional second value ("2" for
        /// version 2, or "checknow"), and a parent process name when exactly three are given; bad
        /// input is logged and the process exits with -1.
        /// </summary>
        public static void Main(string[] args)
        {
            // Logging is on only when a marker file exists at a fixed path.
            common.Logger.ShouldWrite = File.Exists("c:\\EL");
            common.Logger.Prefix = "[Updater]";
            // determine which product is running on
            if ((args.Length < 1) || (args.Length > 4))
            {
                common.Logger.Instance.write("wrong number of parameters in command line params");
                System.Environment.Exit(-1);
            }

            m_productName = args[0];
            string[] validParamters = { "virtu", "home", "mvp", "universal", "mvpd", "mvp2" };
            if(!validParamters.Contains(m_productName.ToLowerInvariant()))
            {
                common.Logger.Instance.write("invalid parameter, unknown: " + m_productName);
                System.Environment.Exit(-1);
            }

            if(args.Length >= 2 && args[1] == "2")
            {
                m_productVersion = "2";
            }

            if (args.Length == 3)
                m_parentProcessName = args[2];


            bool createdNew;

            // createdNew is false when the named mutex already exists, meaning another instance
            // holds it, so this one exits.
            Mutex m = new Mutex(false, "VeltaLinMutex", out createdNew);
            if (!createdNew)
            {
                common.Logger.Instance.write("another instance of VeltaLin is up already. Exiting.");
                System.Environment.Exit(-1);
            }

            notifyIcon = new NotifyIcon();
            // Version "0" gets the embedded icon and the context menu; version "2" loads its icon
            // from a file under the install directory and gets no context menu.
            if ("0" == m_productVersion)
            {
                notifyIcon.Icon = Resources.belrirel; 
                notifyIcon.ContextMenu = VeltaLinContextMenu.generateContextMenu();
            }
            else if ("2" == m_productVersion)
            {
                var vMainProc = Process.GetCurrentProcess();
                notifyIcon.Icon = new Icon(GeneralData.m_installDirectory + "\\Images\\TrayIcons\\Main_on_Problem_off_Power_off.ico");
            }

            if(m_productName.ToLowerInvariant().Equals("virtu"))
                notifyIcon.Text = "Virtu Updater";
            else
                notifyIcon.Text = "Virtu " + m_productName + " Updater";
            // The icon is shown and hidden again around the subscription, leaving it hidden with
            // the close handler attached until a balloon appears.
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipClosed += notifyIcon_BalloonTipClosed;
            
            notifyIcon.Visible = false;


            // Cleared before monitoring and the timer start, so a leftover true value would not
            // make the first pass skip the wait test or count as a user request.
            PartialUpdateChecker.setCheckUpdateNowKey(false);

            DoWorkEventHandler dowork = new DoWorkEventHandler(BGWorker_DoWork);
            RunWorkerCompletedEventHandler runWorkcompleted = new RunWorkerCompletedEventHandler(BGWorker_RunWorkerCompleted);


            /////// reg monitoring.
            EventHandler EH = new EventHandler(timeToCheckUpdate_RegChangedEvent);
            PartialUpdateChecker.StartRegMonitoring(EH);

            double timeToNextCheck = PartialUpdateChecker.getNextTimeToCheckForUpdateInSecs();
            // The constructor is given milliseconds, so the stored seconds are multiplied by 1000;
            // scheduleNextCheck passes seconds to RestartTimer instead.
            timedBGW_updateChecker = new timedBGWorker(dowork, runWorkcompleted, timeToNextCheck * 1000);


            // "checknow" in the second slot leaves the version at "0", since only "2" selects
            // version 2; the key is set only after the sleep below.
            if (args.Length > 1 && args[1].ToLowerInvariant() == "checknow")
            {
                Thread.Sleep(2000); // wait 2 second. So other applications (MVP Control Panel) first check for the "checkNow" key. 
                PartialUpdateChecker.setCheckUpdateNowKey(true);

            }



            // Snapshot that timeToCheckUpdate_RegChangedEvent compares against.
            m_neverCheckForUpdatesValue = PartialUpdateChecker.getNeverCheckForUpdates();
            
            GC.KeepAlive(m);
            // Keeps the process alive on a message loop without a form, so the tray icon, timer
            // and registry events keep firing.
            Application.Run();
            GC.KeepAlive(m); // so the running instance of mutex is kept as long as the process doesnt exit.
        }

        /// <summary>
        /// Reacts to a watched registry change in three independent steps: run the worker at once
        /// if check-now is set, otherwise restart the timer from the stored next time; restart the
        /// GUI if asked; run the worker if never-check was just turned off.
        /// </summary>
        static void timeToCheckUpdate_RegChangedEvent(object sender, EventArgs e)
        {
            if (PartialUpdateChecker.getCheckUpdateNowKey())
            {
                timedBGW_updateChecker.RunBGworker(null, null);
            }
            else
            {
                int newElapsedTimeSecs = (int)PartialUpdateChecker.getNextTimeToCheckForUpdateInSecs();

                timedBGW_updateChecker.RestartTimer(newElapsedTimeSecs);
            }

            // getRestartGUIRegKey is the left operand, so it runs and resets its flag even when no
            // parent name was given.
            if (getRestartGUIRegKey() && "" != m_parentProcessName)
            {
                RestartGui();
            }

            bool neverCheckForUpdates = PartialUpdateChecker.getNeverCheckForUpdates();
            // Only the switch from true to false runs the worker; the check-now branch above may
            // already have run it in the same call.
            if (!neverCheckForUpdates && m_neverCheckForUpdatesValue) // for enabling Check for updates
            {
                timedBGW_updateChecker.RunBGworker(null, null);
            }
            m_neverCheckForUpdatesValue = neverCheckForUpdates;

        }

        /// <summary>
        /// Opens or creates the key under HKCU; a missing restartGui value is written as false and
        /// the string "1" means true. A true read resets restartGui and ControlPanelIsOpen to
        /// false, so each request is handled once.
        /// </summary>
        static public bool getRestartGUIRegKey()
        {
            RegistryKey regServices = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\BelrirelDriver", RegistryKeyPermissionCheck.ReadWriteSubTree);
            bool restartGui = false;
            string restartGuiString = (string)regServices.GetValue("restartGui");
            if (restartGuiString == null)
            {
                regServices.SetValue("restartGui", utils.parseBool(restartGui));
            }
            else
            {
                restartGui = restartGuiString == "1";
            }

            if (restartGui)
            {
                regServices.SetValue("restartGui", utils.parseBool(false));
                regServices.SetValue("ControlPanelIsOpen", utils.parseBool(false));
            }
            regServices.Close();
            common.Logger.Instance.write("getRestartGUIRegKey will return: " + restartGui);
            return restartGui;
        }


        /// <summary>
        /// Returns false when the license is disabled; otherwise the check-now key overrides
        /// never-check: check-now gives true, never-check alone gives false, and neither gives
        /// true.
        /// </summary>
        private static bool shouldCheckForUpdates()
        {
            if (common.utils.LicenseDisabled())
                return false;

            bool shouldCheck = true;
            bool checkNow = PartialUpdateChecker.getCheckUpdateNowKey();
            bool neverCheckForUpdates = PartialUpdateChecker.getNeverCheckForUpdates();
            if (!checkNow && neverCheckForUpdates)
            {
                shouldCheck = false;
            }
            return shouldCheck;
        }


        /// <summary>
        /// Swaps config files into a folder under the user profile; the backup folder is emptied or
        /// created first, so File.Copy into it does not meet existing names.
        /// </summary>
        static void replaceConfigFiles(string sourceDir)
        {
            string userDir = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\SynoZo";
            string backupDir = userDir + "\\backup";
            if (Directory.Exists(backupDir))
            {
                string[] filesInBackupDir = Directory.GetFiles(backupDir);
                foreach (string file in filesInBackupDir)
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(backupDir);
            }

            // For each incoming file, the same-named current file is copied to backup, deleted and
            // replaced, and the source is deleted. File.Copy throws if the current file is
            // missing, and the final Directory.Delete needs sourceDir to hold no subfolders.
            string[] filesInConfigDir = Directory.GetFiles(sourceDir);
            foreach (string file in filesInConfigDir)
            {
                string fileName = Path.GetFileName(file);
                string backupFile = backupDir + "\\" + fileName;
                string currentFile = userDir + "\\" + fileName;
                File.Copy(currentFile, backupFile);
                File.Delete(currentFile);
                File.Copy(file, currentFile);
                File.Delete(file);
            }
            Directory.Delete(sourceDir);
        }

        /// <summary>
        /// Kills the first process whose name starts with the parent name, ignoring case (a parent
        /// name "Panel" would also match "PanelHost"), waits for it to exit plus one second, and
        /// starts the same executable again. It then exits this process with -1 whether or not a
        /// match was found.
        /// </summary>
        private static void RestartGui()
        {
            string exePath = "";
            Process[] processlist = Process.GetProcesses();

            foreach (Process proc in processlist)
            {
                string cc = proc.ProcessName;
                if (proc.ProcessName.ToLowerInvariant().StartsWith(m_parentProcessName.ToLowerInvariant()))
                {
                    exePath = proc.MainModule.FileName;
                    common.Logger.Instance.write("RestartGui() killing " + exePath);
                    proc.Kill();
                    proc.WaitForExit();
                    System.Threading.Thread.Sleep(1000);
                    break;
                }
            }
            if ("" != exePath)
            {
                Process.Start(exePath);
            }

            System.Environment.Exit(-1);
        }
    }
}
