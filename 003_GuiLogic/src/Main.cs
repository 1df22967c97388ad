/*
 * Holds the single logic object behind a settings GUI. It reads and writes feature switches and
 * the game list through ConfigData, and queries GPU, power and license state through NativeMethods
 * and the registry. It pushes state to the front end through static callbacks as dictionaries
 * keyed by the c_ constants. The first access to Instance runs init: it loads configuration and,
 * outside design mode, checks the GPUs, starts the registry watcher thread, caches license data
 * and creates the background workers. The two worker-completion handlers re-read the cached
 * license state, switch belrirel_active on or off and publish the result. setCallBacks and
 * setCallBacksSwDownload must run before any method that calls those callbacks or uses the update
 * downloader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Forms;

using common;
using Custom_enums = common.Custom_enums;

namespace GuiLogic
{
    public class Main : GuiLogicInterface
    {
        /// <summary>
        /// Lock shared by getCurrentLicenseInfo and getCurrentLicenseFeatures, so each group of
        /// native license reads updates its cached fields without interleaving with the other
        /// group; the Instance getter does not take it.
        /// </summary>
        private static readonly object padlock = new object();
        private static Main instance = null;
        /// <summary>
        /// The three license feature flags start true and stay true until getCurrentLicenseFeatures
        /// reads them; in design mode init never reads them, so every feature counts as licensed.
        /// </summary>
        private bool m_powerMgmtEnabledByLicense = true;
        private bool m_HPEnabledByLicense = true;
        private bool m_VVEnabledByLicense = true;
        /// <summary>
        /// Front-end callbacks stored by setCallBacks. Only s_updateStatesFunc is null-checked
        /// before each call; presentPromotionMsg, handleCheckForVersionUpdate and
        /// PopLicenseExpirationMsg call theirs directly, so setCallBacks has to run first.
        /// </summary>
        private static System.Action<string[]> s_handlePromotionMsgFunc = null;
        private static System.Action s_handleVersionUpdateFunc = null;
        private static System.Action<Dictionary<string, object>> s_updateStatesFunc = null;
        private static System.Action<string, string> s_openLicenseExpirationMsg = null;


        
        /// <summary>
        /// init reads this on the first Instance access, so SetDesignMode must be called before
        /// that. When true, init skips every GPU, registry-thread and license step, and onClose
        /// skips stopping the thread it never started.
        /// </summary>
        private static bool s_isInDesignMode = false;
        public static void SetDesignMode(bool isInDesignMode){
            s_isInDesignMode = isInDesignMode;
        }

        /// <summary>
        /// Delegate type whose parameter list matches setCallBacks, so that static method can be
        /// passed wherever this type is expected.
        /// </summary>
        public delegate void SetCallbacksFunc(System.Action<string, string> openLicenseExpirationMsg,
                                              System.Action<string[]> handlePromotionMsgFunc, 
                                              System.Action handleVersionUpdateFunc, 
                                              System.Action<Dictionary<string, object>> updateStatesFunc,
                                              System.Func<common.MessageBoxWrapper.MsgTexts, MessageBoxButtons, DialogResult> showMsgBoxFunc,
                                              System.Func<string, string> getDynamicResource);

        /// <summary>
        /// Delegate type whose parameter list matches setCallBacksSwDownload.
        /// </summary>
        public delegate void SetSwUpdateCallbacksFunc(System.Action<string, int> onDownloadProgress, 
                                                      System.Action onDownloadComplete);

        /// <summary>
        /// Bit flags combined with OR by isProblemRunning; for example a disabled license plus a
        /// single GPU gives 0x4 | 0x1 = 0x5. The upper-case names are aliases with the same numeric
        /// values, so comparing by either name is equivalent.
        /// </summary>
        public enum EProblemMsg {e_pm_noProblem = 0x0, e_pm_only1GPU = 0x1, e_pm_SLIisOn = 0x2, e_pm_licenseDisabled = 0x4,
            PM_OK = e_pm_noProblem, NO_PROBLEM = e_pm_noProblem, VIRTU_DISABLED = e_pm_licenseDisabled, WRONG_GPU_CONFIG = e_pm_only1GPU }
        /// <summary>
        /// Results of addGame, removeGame, editGame and the getGameInfo methods; each alias has the
        /// same value as the e_ge_ name it is assigned from.
        /// </summary>
        public enum EGameError {e_ge_successfull = 0, e_ge_exactNameAlreadyExists, e_ge_friendlyNameAlreadyExists, e_ge_exactNameIsInvalid, e_ge_friendlyNameIsInvalid, e_ge_unknownError,
            OK = e_ge_successfull, APP_EXISTS = e_ge_exactNameAlreadyExists, APP_FRIENDLY_EXISTS = e_ge_friendlyNameAlreadyExists,
            APP_EXACT_INVALID = e_ge_exactNameIsInvalid, APP_FRIENDLY_INVALID = e_ge_friendlyNameIsInvalid}
        public enum Elanguages { e_l_english = 0, e_l_traditionalChinese, e_l_simplifiedChinese, e_l_japanese, e_l_french, e_l_german, e_l_russian, e_l_spanish};
        /// <summary>
        /// Stored in config under in_game_icon_mode as "show", "timed" and "hide". Several names
        /// share each value, so the ToString in the log lines may print any one of them.
        /// </summary>
        public enum EIconState {e_is_show = 0, e_is_showForAShortTime, e_is_hide,
            show = e_is_show, EIS_SHOW = e_is_show, show_few = e_is_showForAShortTime, EIS_SHOW_FEW = e_is_showForAShortTime, hide = e_is_hide, EIS_HIDE = e_is_hide};
        /// <summary>
        /// Stored in config under in_game_icon_corner as "UL", "UR", "LL" and "LR"; each value
        /// again has three names.
        /// </summary>
        public enum EIconLocation {e_il_upperLeft = 0, e_il_upperRight, e_il_lowerLeft, e_il_lowerRight,
            upLeft = e_il_upperLeft, EIL_UL = e_il_upperLeft, upRight = e_il_upperRight, EIL_UR = e_il_upperRight,
            bottomLeft = e_il_lowerLeft, EIL_LL = e_il_lowerLeft, bottomRight = e_il_lowerRight, EIL_LR = e_il_lowerRight};
        /// <summary>
        /// Result of licenseCenterActivateClick, which tells the caller whether to wait for a
        /// server answer or why it returned early.
        /// </summary>
        public enum EActivateStatus { e_as_keyValidationError, e_as_userInfoInvalid, e_as_dontWaitForServer, e_as_NoInternet, e_as_waitForServer }
        /// <summary>
        /// Result of getZeroWattFeatureStatus. Its checks run in a fixed order: rendering GPU
        /// first, then USB dynamic power support, then the GPM_Active registry value.
        /// </summary>
        public enum ZerowattFeatureStatus { e_ok, e_displayConnectFailed, e_usbFail,e_setZeroWattOff }
        /// <summary>
        /// Kept in m_versionUpdater through SwUpdateDownloadStatus. Setting e_noInternetConnection,
        /// e_downloadError or e_downloadAborted also cancels the file download in progress.
        /// </summary>
        public enum DownloadCompletionStatusEnum { e_fullUpdateDonwloadCompletedSuccess, e_partialUpdateDonwloadCompletedSuccess, e_downloadError, e_noUpdate, e_noInternetConnection, e_downloadAborted,
            Success = e_fullUpdateDonwloadCompletedSuccess, PartialSuccess = e_partialUpdateDonwloadCompletedSuccess, Error = e_downloadError,
            NoUpdate = e_noUpdate, NoInternetConnection = e_noInternetConnection, CancelCompleted = e_downloadAborted}
        
        /// <summary>
        /// Bit flags built by getConnectivityBitFlag. For example, active with rendering on "D"
        /// yields 0x1 | 0x2 | 0x4 | 0x20 | 0x8 = 0x2F.
        /// </summary>
        public enum EConnectivityBitFlag { e_cbf_notConnected = 0x0, e_cbf_monitor = 0x1, e_cbf_iGpu = 0x2, e_cbf_dGpu = 0x4, e_cbf_iGpuToMonitor = 0x8, e_cbf_dGpuToMonitor = 0x10, e_cbf_dGpuToiGpu = 0x20,
            MONITOR_ENABLED_IGPU = e_cbf_iGpu, MONITOR_ENABLED_DGPU = e_cbf_dGpu, MONITOR_CONNECTED_IGPU_COMP = e_cbf_iGpuToMonitor,
            MONITOR_CONNECTED_DGPU_COMP = e_cbf_dGpuToMonitor, MONITOR_CONNECTED_IGPU_DGPU = e_cbf_dGpuToiGpu }

        
        
        /// <summary>
        /// Keys of the dictionaries passed to s_updateStatesFunc. The receiver must look values up
        /// by these exact strings. Each update method adds only its own subset of keys, so a
        /// receiver has to treat every key as optional.
        /// </summary>
        public const string c_virtuEnabled = "Virtu";
        public const string c_inGameIconState = "InGameIconState";
        public const string c_inGameIconLocation = "InGameIconLocation";
        public const string c_vv = "VV";
        public const string c_hp = "HP";
        public const string c_minimizeToTrayState = "MinimizeToTrayState";
        public const string c_renderingMode = "RenderingMode";
        public const string c_periodicallyCheckForUpdates = "PeriodicallyCheckForUpdates";
        public const string c_language = "language";
        public const string c_license = "license";
        public const string c_GPUs = "GPUs";
        public const string c_aboutText = "aboutText";
        public const string c_GpuPower = "gpuPower";
        public const string c_ProblemTriangle = "alert";


        /// <summary>
        /// Activation error code that makes checkLicensePeriodicBackgroundWorker_RunWorkerCompleted
        /// show a restart prompt and set the restart registry key.
        /// </summary>
        public const Int32 c_ErrActivateCleaner = 200;
        
        // data members:
        private ObservableCollection<GameItem> _gamesItems;
        /// <summary>
        /// Runs RegWatcher.Run. It is created and started only outside design mode, and onClose
        /// aborts and joins it.
        /// </summary>
        private Thread regWatcherThread;
        /// <summary>
        /// Created in init outside design mode. getLastLicenseErrorCode, getLastLicenseErrorStr and
        /// the activation methods dereference it, so they rely on a full init.
        /// </summary>
        private ActivationBGWorker2 m_activationWorker;
        /// <summary>
        /// Created lazily: by getCurrentLicenseInfo on the first successful license status, or by
        /// the activation paths that need to send info.
        /// </summary>
        private SendInfoBGWorker m_sendInfoWorker;
        private CommunicatingWithServerBGWorker m_communicateWithServerWorker;
        

        /// <summary>
        /// Cached license state written only by getCurrentLicenseInfo. The properties further down
        /// return these copies without calling native code, so they can be stale until the next
        /// refresh.
        /// </summary>
        private string m_currentLicenseText = null;
        private string m_currentLicenseTooTip = null;
        private Custom_enums.ELicenseStatus m_currentLicenseStatus = Custom_enums.ELicenseStatus.e_ls_notExist;
        private bool m_shouldBelrirelRun = false;
        private string m_statusLabelString = null;
        private string m_activationErrorStr = null;
        /// <summary>
        /// Copied from the activation worker after each license check and compared against
        /// c_ErrActivateCleaner.
        /// </summary>
        private uint m_activationErrorCode = 0;
        /// <summary>
        /// Null until setCallBacksSwDownload runs; StartUpdateDownload and SwUpdateDownloadStatus
        /// dereference it.
        /// </summary>
        private GuiLogicVersionUpdateDloader m_versionUpdater = null;
        /// <summary>
        /// Holds the logging delegate registered with the service DLL in init; keeping it in a
        /// field keeps the delegate referenced for as long as the singleton lives.
        /// </summary>
        public common.NativeMethods.dLogger dLog;
        static common.NativeMethods.dLogger g;


        //constructors:
        public static Main Instance
        {
            // Creates the object lazily and runs init on the first access. init can end the
            // process with exit code -1, so the first access decides whether the GUI logic starts
            // at all.
            get 
            {
                if (instance == null)
                {
                    // instance is assigned before init runs, so code reached from init that reads
                    // Main.Instance gets this same object instead of creating another.
                    instance = new Main();

                    if (instance == null)
                    {
                        Logger.Instance.write("INIT OF GUILOGIC FAILED!. EXITING.");
                        common.utils.setRegistryBoolean("ControlPanelIsOpen", false);
                        Environment.Exit(-1);
                    }
                    else
                    {
                        instance.init();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Private, so the Instance property is the only way to obtain the object.
        /// </summary>
        private Main() {}

        /// <summary>
        /// Configuration is copied and loaded first because later steps read and write ConfigData;
        /// for example, updateLicenseStatus may rewrite belrirel_active. Returns true on success;
        /// on failure it exits instead of returning false.
        /// </summary>
        private bool init()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);

            ConfigData.copyConfigFilesToUserProfile(false);
            ConfigData.s_GuiName = "Virtu MVP 2.0";

            loadConfigurationFiles();

            bool doRun = true;
            if (!s_isInDesignMode)
            {
                // The restriction check seeds doRun. The &= below keeps it false once false, so a
                // failed check still lets the remaining steps run before the exit at the end.
                doRun = isPassedRestrictionsChecks();

                setCurrentRenderingOnGpu();

                doRun &= startRegThread();

                // License info must be cached before updateLicenseStatus, which reads
                // LicenseStatus and ShouldBelrirelRun. Features must be read before
                // setGeneralHpAndVVLicenseFeatures, which forces off VV and HP when the license
                // disallows them.
                getCurrentLicenseInfo();
                getCurrentLicenseFeatures();
                setGeneralHpAndVVLicenseFeatures();

                // Both workers are created only after the license state is cached, and before any
                // activation or error-code method can use them.
                m_activationWorker = new ActivationBGWorker2(this);
                m_communicateWithServerWorker = new CommunicatingWithServerBGWorker(this);

                // Using the freshly cached values, this turns belrirel_active off when the license
                // says it must not run.
                updateLicenseStatus();

                // Static copy read by GameItem; both license-completion handlers refresh it after
                // every check.
                GameItem.s_isHPEnabledByLicense = HPEnabledByLicense;

                
                // Native log lines are forwarded to the shared logger with a prefix, so they can
                // be told apart in one log file.
                dLog = xx => { Logger.Instance.write("services dll: " + xx); };
                common.NativeMethods.LoggerRegisterInServiceDll(dLog);



                // Runs last, after belrirel_active may already have been forced off by the license
                // steps above.
                common.SfiCounterUtils.setFirstActiveTimeRegKeys();
            }

            // In design mode doRun stays true, so this exit follows only a failed restriction
            // check or thread start. The ControlPanelIsOpen registry flag is cleared first, so the
            // registry does not keep reporting the panel as open after the exit.
            if (!doRun)
            {
                Logger.Instance.write("INIT OF GUILOGIC FAILED!. EXITING.");
                common.utils.setRegistryBoolean("ControlPanelIsOpen", false);
                Environment.Exit(-1);
            }
            return doRun;
            
        }

        /// <summary>
        /// Pushes only the gpuPower entry, read from the registry by getPowerStatus. Without an
        /// update callback, the registry read still happens but nothing is sent.
        /// </summary>
        internal void updateFront_GpuPowerState()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(c_GpuPower, Main.Instance.getPowerStatus());

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

       

        /// <summary>
        /// Caches the native presenting GPU as a mode string in ConfigData.RenderingOnGpu. getMode
        /// refreshes the same value on every call, and getConnectivityBitFlag reads it.
        /// </summary>
        private void setCurrentRenderingOnGpu()
        {
            Custom_enums.ERenderingGpu gpu = (Custom_enums.ERenderingGpu)NativeMethods.GUI_getPresentingGpu();
            ConfigData.RenderingOnGpu = utils.GpuConfigToModeString(gpu);            
        }       
        
        /// <summary>
        /// RegWatcher.GuiLogicInstance is set before Start, so the thread finds this object once it
        /// begins running. The method always returns true, so only the restriction check can make
        /// init exit.
        /// </summary>
        private bool startRegThread()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name + " NOT IMPLEMENTED YET");
            regWatcherThread = new Thread(RegWatcher.Run);
            RegWatcher.GuiLogicInstance = this;
            regWatcherThread.Start();
            
            return true;
        }

        /// <summary>
        /// Settings are loaded before the game list is rebuilt, because the list is built from the
        /// freshly loaded data.
        /// </summary>
        public void loadConfigurationFiles()
        {
            ConfigData.LoadDataFromFiles();
            loadGameListFromFiles();
        }

      

        

        

        /// <summary>
        /// Abort raises ThreadAbortException in the watcher thread, and Join waits for it to
        /// finish, so onClose returns only after the thread has stopped.
        /// </summary>
        public void onClose()
        {
            if (!s_isInDesignMode)
            {
                regWatcherThread.Abort();
                regWatcherThread.Join();
            }
        }

        /// <summary>
        /// Any mode other than e_rm_iGpu, including e_rm_auto, reports the discrete GPU. The result
        /// has the form "name, driver".
        /// </summary>
        public string getGpuInfo(ERenderMode gpu)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            Custom_enums.ERenderingGpu gpu2 = Custom_enums.ERenderingGpu.igpu;
            if (gpu != ERenderMode.e_rm_iGpu)
            {
                gpu2 = Custom_enums.ERenderingGpu.dgpu;
            }

            string retStr = GpuEnumFuncs.getGpuName(gpu2) + ", " + GpuEnumFuncs.getGpuDriver(gpu2);

            return retStr;
        }

        /// <summary>
        /// Only the integrated-GPU check decides the result; when it is false, init exits.
        /// </summary>
        private bool isPassedRestrictionsChecks()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name + " NOT COMPLITLY IMPLEMENTED YET");
			utils.isCorrectNumOfGpus("Virtu Mvp 2.0");
            return GpuEnumFuncs.IGPUExists();
        }

        

        /// <summary>
        /// belrirel_active is stored as "0" or "1"; any value other than exactly "1" reads as off.
        /// </summary>
        public bool getVirtu()
        {
            string currentValue = ConfigData.getMainAttrib("belrirel_active");
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentValue);
            return ("1" == currentValue);
        }

       

        /// <summary>
        /// The request is ignored silently when the license says belrirel must not run, so the
        /// stored switch keeps its value.
        /// </summary>
        public void setVirtu(bool newVirtuState)
        {
            if (ShouldBelrirelRun)
            {
                setVirtu_WithoutLicenseChecking(newVirtuState);
            }
        }

        /// <summary>
        /// Parses the stored "0" or "1" through Convert.ToInt32 and then ToBoolean ("1" gives 1,
        /// which gives true). Writing, saving and the active-time registry update happen only on a
        /// real change, so repeated calls with the same value touch neither files nor counters. The
        /// license handlers call this to force the switch regardless of ShouldBelrirelRun.
        /// </summary>
        private void setVirtu_WithoutLicenseChecking(bool newVirtuState)
        {
            string currentValue = ConfigData.getMainAttrib("belrirel_active");
            if (Convert.ToBoolean(Convert.ToInt32(currentValue)) != newVirtuState)
            {
                ConfigData.setMainAttrib("belrirel_active", utils.parseBool(newVirtuState));
                ConfigData.SaveDataToFiles();

                Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);

                common.SfiCounterUtils.updateActiveTimeRegKeys(newVirtuState);
            }
        }

        /// <summary>
        /// Reads GPM_State under the driver service key in HKLM. It returns true when the key
        /// cannot be opened, when the value is absent (true is the GetValue default) or when
        /// conversion fails; a DWORD 0 gives false and 1 gives true.
        /// </summary>
        public bool getPowerStatus()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);

            RegistryKey regKey = null;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise. If the call
                // throws, for example for lack of rights, regKey stays null and the method reports
                // true.
                regKey = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\VirtuWDDM", RegistryKeyPermissionCheck.ReadSubTree);
            }
            catch
            {
            }
            if (regKey == null)
            {
                Logger.Instance.write("can't create RegKey");
                return true;
            }

            bool retVal = true;            
            try
            {
                retVal = System.Convert.ToBoolean(regKey.GetValue("GPM_State", true, RegistryValueOptions.None));
            }
            catch { };
            regKey.Close();
            return retVal;
        }

        /// <summary>
        /// The first failing check decides the result. Not rendering on the iGPU gives
        /// e_displayConnectFailed, and missing USB dynamic power support gives e_usbFail. Otherwise
        /// the GPM_Active value decides between e_ok and e_setZeroWattOff.
        /// </summary>
        public ZerowattFeatureStatus getZeroWattFeatureStatus()
        {
            ZerowattFeatureStatus status = ZerowattFeatureStatus.e_ok;
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (getMode() != ERenderMode.e_rm_iGpu)
                status = ZerowattFeatureStatus.e_displayConnectFailed;

            else if (!NativeMethods.isDynamicPowerSupportedInUSB())
                status =  ZerowattFeatureStatus.e_usbFail;
            else
            {
                RegistryKey regKey = null;
                try
                {
                    regKey = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\VirtuWDDM", RegistryKeyPermissionCheck.ReadSubTree);
                }
                catch { };

                if (regKey == null)
                {
                    Logger.Instance.write("can't create RegKey");
                }

                // If regKey is null or the value cannot be converted, the exception here is
                // swallowed and status stays e_ok.
                try
                {
                    bool c = System.Convert.ToBoolean(regKey.GetValue("GPM_Active", true, RegistryValueOptions.None));
                    if (c)
                        status = ZerowattFeatureStatus.e_ok;
                    else
                        status = ZerowattFeatureStatus.e_setZeroWattOff;
                }
                catch { };
                if (regKey != null)
                    regKey.Close();
            }
            return status;
        }

        /// <summary>
        /// For false, power is forced permanently on and then GPM control is turned off; for true,
        /// permanent power-off is requested and then control is turned on. The second native call
        /// runs only if the first returned true, so the result is true only when both succeed.
        /// </summary>
        public static bool setZeroWattFeatureStatus(bool zvStatus)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool retVal = false;
            if (!zvStatus)
            {
                retVal = NativeMethods.GPM_permanentPowerOn();
                if (retVal)
                    retVal = NativeMethods.GPM_control(false);
            }
            else
            {
                retVal = NativeMethods.GPM_permanentPowerOff(false);
                if (retVal)
                    retVal = NativeMethods.GPM_control(true);

            }
            return retVal;
        }

        /// <summary>
        /// Power management requires both the BelrirelGPM.dll file in the install directory and the
        /// license flag.
        /// </summary>
        public bool isPowerEnabled()
        {
            // Checks the file on each call, so deleting or adding the GPM DLL changes the answer
            // without a restart.
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            string dllModulePath = GeneralData.m_installDirectory + "\\BelrirelGPM.dll";

            return System.IO.File.Exists(dllModulePath) && m_powerMgmtEnabledByLicense;
        }

        

        /// <summary>
        /// Starts from no problem and ORs in each condition found; for example, a disallowed
        /// license on a one-GPU machine returns 0x5. ProblemRunning reduces the result to a bool.
        /// </summary>
        public EProblemMsg isProblemRunning()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            EProblemMsg retVal = EProblemMsg.e_pm_noProblem;
            
            if (!ShouldBelrirelRun)
            {
                retVal |= EProblemMsg.e_pm_licenseDisabled;
            }
            if (utils.onlyOneGPU == true)
            {
                retVal |= EProblemMsg.e_pm_only1GPU;
            }
            

            return retVal;
        }
        

        /// <summary>
        /// When the native side disables the icon and game-list group, this returns e_is_show
        /// before the stored mode is parsed. The mode match ignores case, and unknown values fall
        /// back to show with a log line.
        /// </summary>
        public EIconState getInGameIconState()
        {
            string readIconMode = ConfigData.getMainAttrib("in_game_icon_mode");
            EIconState iconState = EIconState.e_is_show;

            if (!inGameIconGroupAndGamesListEnabled())
            {
                return iconState;
            }

            switch (readIconMode.ToLowerInvariant())
            {
                case "hide":
                    iconState = EIconState.e_is_hide;
                    break;
                case "show":
                    iconState = EIconState.e_is_show;
                    break;
                case "timed":
                    iconState = EIconState.e_is_showForAShortTime;
                    break;
                default:
                    iconState = EIconState.e_is_show;
                    Logger.Instance.write("in_game_icon_mode has unknown value");
                    break;
            }


            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + iconState.ToString());
            return iconState;
        }

        /// <summary>
        /// Unknown enum values are written as "show". The file is saved only when the new string
        /// differs from the stored one, and the compare is case-sensitive: a stored "Show" with a
        /// new "show" causes a rewrite.
        /// </summary>
        public void setInGameIconState(EIconState newState)
        {
            string newString = null;
            switch (newState)
            {
                case EIconState.e_is_hide:
                    newString = "hide";
                    break;
                case EIconState.e_is_show:
                    newString = "show";
                    break;
                case EIconState.e_is_showForAShortTime:
                    newString = "timed";
                    break;
                default:
                    Logger.Instance.write("newState value is unknown. defaulting to 'show'");
                    newString = "show";
                    break;
            }


            string currentIconMode = ConfigData.getMainAttrib("in_game_icon_mode");
            if (currentIconMode != newString)
            {
                ConfigData.setMainAttrib("in_game_icon_mode", newString);
                ConfigData.SaveDataToFiles();
                Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " setting " + newString);
            }
        }

        /// <summary>
        /// The match ignores case, so "lr" gives e_il_lowerRight. Any unrecognised corner falls
        /// back to upper left and is logged.
        /// </summary>
        public EIconLocation getInGameIconLocation()
        {
            string currentCorner = ConfigData.getMainAttrib("in_game_icon_corner");
            EIconLocation currentIconLocation = EIconLocation.e_il_upperLeft;
            switch (currentCorner.ToUpperInvariant())
            {
                case "UL":
                    currentIconLocation = EIconLocation.e_il_upperLeft;
                    break;
                case "UR":
                    currentIconLocation = EIconLocation.e_il_upperRight;
                    break;
                case "LL":
                    currentIconLocation = EIconLocation.e_il_lowerLeft;
                    break;
                case "LR":
                    currentIconLocation = EIconLocation.e_il_lowerRight;
                    break;
                default:
                    currentIconLocation = EIconLocation.e_il_upperLeft;
                    Logger.Instance.write("in_game_icon_corner has unknown value");
                    break;
            }

            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentIconLocation.ToString());
            return currentIconLocation;
        }

        /// <summary>
        /// Same write-on-change rule as setInGameIconState. The log line runs even when nothing was
        /// saved.
        /// </summary>
        public void setInGameIconLocation(EIconLocation newLocation)
        {
            string newString = "UL";
            switch (newLocation)
            {
                case EIconLocation.e_il_upperLeft:
                    newString = "UL";
                    break;
                case EIconLocation.e_il_upperRight:
                    newString = "UR";
                    break;
                case EIconLocation.e_il_lowerLeft:
                    newString = "LL";
                    break;
                case EIconLocation.e_il_lowerRight:
                    newString = "LR";
                    break;
                default:
                    Logger.Instance.write("newLocation has unknown value");
                    newString = "UL";
                    break;
            }

            string currentCorner = ConfigData.getMainAttrib("in_game_icon_corner");
            if (currentCorner != newString)
            {
                ConfigData.setMainAttrib("in_game_icon_corner", newString);
                ConfigData.SaveDataToFiles();
            }
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " setting: " + newString);
        }

        
        

        /// <summary>
        /// Queries the native presenting GPU on every call and, as a side effect, refreshes
        /// ConfigData.RenderingOnGpu. A value that is neither dgpu nor igpu gives e_rm_auto.
        /// </summary>
        public ERenderMode getMode()
        {
            ERenderMode retVal = ERenderMode.e_rm_auto;

            Custom_enums.ERenderingGpu gpu = (Custom_enums.ERenderingGpu)NativeMethods.GUI_getPresentingGpu(); 
            ConfigData.RenderingOnGpu = utils.GpuConfigToModeString(gpu);
            if (gpu == Custom_enums.ERenderingGpu.dgpu)
            {
                retVal = ERenderMode.e_rm_dGpu;
            }
            else if (gpu == Custom_enums.ERenderingGpu.igpu)
            {
                retVal = ERenderMode.e_rm_iGpu;
            }
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return retVal;
        }

        /// <summary>
        /// use_virtual_vsync reads as on only when stored as exactly "1".
        /// </summary>
        public bool getVV()
        {
            string currentValue = ConfigData.getMainAttrib("use_virtual_vsync");
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentValue);
            return ("1" == currentValue);
        }

        /// <summary>
        /// Applies only while belrirel_active is on. The request is ANDed with the license flag, so
        /// isVVOn true with VV unlicensed stores "0". The file is saved only when the value
        /// changes.
        /// </summary>
        public void setVV(bool isVVOn)
        {
            if (getVirtu())
            {
                bool newvalue = isVVOn && VVEnabledByLicense;
                string currentValue = ConfigData.getMainAttrib("use_virtual_vsync");
                if (Convert.ToBoolean(Convert.ToInt32(currentValue)) != newvalue)
                {
                    ConfigData.setMainAttrib("use_virtual_vsync", utils.parseBool(newvalue));
                    ConfigData.SaveDataToFiles();
                }
                Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + newvalue);
            }
        }

        /// <summary>
        /// Writes and saves unconditionally, bypassing the belrirel_active and license checks.
        /// setGeneralHpAndVVLicenseFeatures uses it to force VV off even while belrirel is
        /// inactive.
        /// </summary>
        private void setVVInternal(bool isVVOn)
        {
            ConfigData.setMainAttrib("use_virtual_vsync", utils.parseBool(isVVOn));
            ConfigData.SaveDataToFiles();
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + isVVOn);
        }

        /// <summary>
        /// use_hyperformance reads as on only when stored as exactly "1".
        /// </summary>
        public bool getGeneralHP()
        {
            string currentValue = ConfigData.getMainAttrib("use_hyperformance");
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentValue);
            return ("1" == currentValue);
        }

        /// <summary>
        /// Same rules as setVV: active only while belrirel_active is on, ANDed with the HP license
        /// flag, and saved only on change.
        /// </summary>
        public void setGeneralHP(bool isHPOn)
        {
            if (getVirtu())
            {
                bool newvalue = isHPOn && HPEnabledByLicense;
                string currentValue = ConfigData.getMainAttrib("use_hyperformance");
                if (Convert.ToBoolean(Convert.ToInt32(currentValue)) != newvalue)
                {
                    ConfigData.setMainAttrib("use_hyperformance", utils.parseBool(newvalue));
                    ConfigData.SaveDataToFiles();
                }
                Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + newvalue);
            }
        }

        /// <summary>
        /// Unconditional write and save used to force general HP off when the license disallows it.
        /// </summary>
        private void setGeneralHPInternal(bool isHPOn)
        {
            ConfigData.setMainAttrib("use_hyperformance", utils.parseBool(isHPOn));
            ConfigData.SaveDataToFiles();
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + isHPOn);
        }
        /// <summary>
        /// Returns the live collection, not a copy. Inserts, removals, moves and reloads are
        /// visible to every holder, and reloads keep the same collection object.
        /// </summary>
        public ObservableCollection<GameItem> getGamesList()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return _gamesItems;
        }

        /// <summary>
        /// ConfigData.getGames fills four parallel lists in which index i describes the same game.
        /// GPU code "I" maps to iGpu, "D" to dGpu and anything else to auto. Any exception stops
        /// the load and is swallowed.
        /// </summary>
        private void loadGameListFromFiles()
        {
            try
            {
                // Items are built and sorted in a temporary collection, so _gamesItems receives
                // them only in their final order.
                ObservableCollection<GameItem> _gamesItemsTmp = new ObservableCollection<GameItem>();
                List<string> friednlyNames = new List<string>();
                List<bool> activeNames = new List<bool>();
                List<string> onGpuList = new List<string>();
                List<bool> isHpOnList = new List<bool>();

                ConfigData.getGames(friednlyNames, activeNames, onGpuList, isHpOnList);

                // The existing collection is cleared and reused rather than replaced, so
                // references handed out by getGamesList stay attached to the list.
                if (_gamesItems == null)
                {
                    _gamesItems = new ObservableCollection<GameItem>();
                }
                else
                {
                    _gamesItems.Clear();
                }

                for (int currentIndx = 0; currentIndx < friednlyNames.Count; currentIndx++)
                {
                    GameItem currentGameItem = new GameItem();
                    currentGameItem.FriendlyName = friednlyNames[currentIndx];
                    currentGameItem.ExactName = ConfigData.getExactName(currentGameItem.FriendlyName);
                    currentGameItem.IsHPOn = isHpOnList[currentIndx];
                    currentGameItem.RenderMode = ERenderMode.e_rm_auto;
                    if (onGpuList[currentIndx] == "I")
                    {
                        currentGameItem.RenderMode = ERenderMode.e_rm_iGpu;
                    }
                    else if (onGpuList[currentIndx] == "D")
                    {
                        currentGameItem.RenderMode = ERenderMode.e_rm_dGpu;
                    }
                    currentGameItem.IsGameActive = activeNames[currentIndx];

                    _gamesItemsTmp.Add(currentGameItem);
                }




                // Exchange sort over every (outer, inner) pair that swaps when the outer item
                // sorts before the inner one. Contents move through clone on a scratch item, while
                // the slots keep their objects. Trace for C, A, B: outer 0 swaps nothing; outer 1
                // swaps A and C, giving A, C, B; outer 2 finds B < C and swaps, giving A, B, C in
                // ascending order under GameItem's < operator.
                GameItem tmpGameItem = new GameItem();
                for (int outer = 0; outer < friednlyNames.Count; outer++)
                {
                    for (int inner = 0; inner < friednlyNames.Count; inner++)
                    {
                        if (_gamesItemsTmp[outer] < _gamesItemsTmp[inner])
                        {
                            tmpGameItem.clone(_gamesItemsTmp[outer]);
                            _gamesItemsTmp[outer].clone(_gamesItemsTmp[inner]);
                            _gamesItemsTmp[inner].clone(tmpGameItem);
                        }
                    }
                }

                // Adding one item at a time gives collection observers an add notification per
                // game, in sorted order.
                for (int i = 0; i < friednlyNames.Count; i++)
                { // put in sorted order 1 by one item 
                    _gamesItems.Add(_gamesItemsTmp[i]);
                }
            }
            catch (Exception){}
            
        }

        /// <summary>
        /// The status argument is only logged. The sole effect is turning belrirel_active off when
        /// ShouldBelrirelRun is false, so every call does the same thing whatever status it is
        /// given.
        /// </summary>
        void setLicenseStatus(Custom_enums.ELicenseStatus status)
        {
            Logger.Instance.write("setLicenseStatus " + status);
            if (!ShouldBelrirelRun)
            {
                setVirtu_WithoutLicenseChecking(false);
            }

        }

        /// <summary>
        /// Rewrites each game's attributes under its current exact name, with no rename because the
        /// old name is null. The file is not saved here.
        /// </summary>
        void saveGamesItemToXmlTree()
        {
            try
            {
                for (int i = 0; i < _gamesItems.Count; i++)
                {
                    saveGameItemToXmlTree(_gamesItems[i], null);
                }
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// With currentExName given, the entry is first renamed from currentExName to the new exact
        /// name, and every later lookup uses the new name, so this call order matters. With null,
        /// an entry must already exist under gameToUpdate.ExactName. Flags are written as "1" or
        /// "0", any exception goes to utils.ExitWithMessage, and saving is left to the caller.
        /// </summary>
        void saveGameItemToXmlTree(GameItem gameToUpdate, string currentExName)
        {
            try
            {
                if (currentExName != null)
                {
                    ConfigData.changeTreeViewByExactName(currentExName, null, "exact_name", gameToUpdate.ExactName);
                    ConfigData.changeTreeViewByExactName(gameToUpdate.ExactName, null, "friendly_name", gameToUpdate.FriendlyName);
                }
                string currentActive = gameToUpdate.IsGameActive ? "1" : "0";
                ConfigData.changeTreeViewByExactName(gameToUpdate.ExactName, null, "active", currentActive);
                string currentGpu = null;
                // Auto mode is stored as "D", the default rendering GPU, because only iGPU maps to
                // "I" (as in addGame).
                if (gameToUpdate.RenderMode == ERenderMode.e_rm_iGpu)
                {
                    currentGpu = "I";
                }
                else
                {
                    currentGpu = "D";
                }
                ConfigData.changeTreeViewByExactName(gameToUpdate.ExactName, null, "render_on_gpu", currentGpu);
                string enableHP = gameToUpdate.IsHPOn ? "1" : "0";
                ConfigData.changeTreeViewByExactName(gameToUpdate.ExactName, null, "use_hyperformance_for_this_game", enableHP);
                string checkAsDeleted = gameToUpdate.IsCheckdAsDeleted ? "1" : "0";
                ConfigData.changeTreeViewByExactName(gameToUpdate.ExactName, null, "checked_as_deleted", checkAsDeleted);
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Matches ignore case and run against every list item, including the one being edited. In
        /// add mode an existing exact name is reported first, then an existing friendly name. In
        /// edit mode a match with the game itself is tolerated: exact found alone is success, and a
        /// friendly match alone is success. Both found gives e_ge_friendlyNameAlreadyExists, as
        /// when renaming "game.exe"/"Game" to "Other" while "Other" exists.
        /// </summary>
        EGameError checkIfNamesExist(bool calledFromEditGame, GameItem newGame)
        {
            bool isExNameFound = _gamesItems.Count(x => x.ExactName.ToLowerInvariant() == newGame.ExactName.ToLowerInvariant()) > 0;
            bool isFrNameFound = _gamesItems.Count(x => x.FriendlyName.ToLowerInvariant() == newGame.FriendlyName.ToLowerInvariant()) > 0;
            if (isExNameFound)
            {
                if (calledFromEditGame)
                {
                    if (!isFrNameFound)
                    {
                        return EGameError.e_ge_successfull;
                    }
                    else
                    {
                        return EGameError.e_ge_friendlyNameAlreadyExists;
                    }
                }
                else
                {
                    return EGameError.e_ge_exactNameAlreadyExists;
                }
            }
            if (isFrNameFound)
            {
                if (calledFromEditGame)
                {
                    return EGameError.e_ge_successfull;
                }
                else
                {
                    return EGameError.e_ge_friendlyNameAlreadyExists;
                }
            }
            return EGameError.e_ge_successfull;
        }

        /// <summary>
        /// Returns the index of the first item that the new game sorts before, or Count when it
        /// sorts after every item.
        /// </summary>
        int placeToInsertGame(GameItem newGame)
        {
            // Linear scan; with list A, C, E and new item D, D < A and D < C are false and D < E
            // is true, so the result is 2.
            int indexToInsert = 0;
            for (; indexToInsert < _gamesItems.Count; indexToInsert++)
            {
                if (newGame < _gamesItems[indexToInsert])
                {
                    break;
                }
            }
            return indexToInsert;
        }

        /// <summary>
        /// Checks run in sequence and a later failure overwrites an earlier one. An invalid exact
        /// name beats an invalid friendly name, which beats a duplicate: a duplicate exact name
        /// with an invalid friendly name returns e_ge_friendlyNameIsInvalid. Nothing changes unless
        /// the final result is success.
        /// </summary>
        public EGameError addGame(GameItem newGame)
        {
            EGameError ret = checkIfNamesExist(false, newGame);

            if (!utils.validateFriendlyName(newGame.FriendlyName))
            {
                ret = EGameError.e_ge_friendlyNameIsInvalid;
            }

            if (!utils.validateExactName(newGame.ExactName))
            {
                ret = EGameError.e_ge_exactNameIsInvalid;
            }

            if (ret == EGameError.e_ge_successfull)
            {
                // For a default game, the existing tree entry, which removeGame keeps and only
                // marks deleted, is rewritten with the flag cleared. The whole list is then
                // reloaded from the files instead of inserting the item.
                if (!ConfigData.isDefault(newGame.ExactName))
                {

                    // The item goes to its sorted position. The tree entry uses the lower-cased
                    // exact name and is marked active, and its GPU code is "I" only for e_rm_iGpu,
                    // otherwise "D".
                    _gamesItems.Insert(placeToInsertGame(newGame), newGame);

                    string currentRender = "D";
                    if (newGame.RenderMode == ERenderMode.e_rm_iGpu)
                    {
                        currentRender = "I";
                    }

                    string currentActive = "1";
					string currentHP = utils.parseBool(newGame.IsHPOn);
                    ConfigData.addNewGameToXmlTree(newGame.ExactName.ToLowerInvariant(), newGame.FriendlyName, currentActive, currentHP, currentRender);

                }
                else
                {
                    newGame.IsCheckdAsDeleted = false;
                    saveGameItemToXmlTree(newGame, newGame.ExactName);
                    loadGameListFromFiles();
                }

                // A single save covers both the new-entry and the revived-default branches.
                ConfigData.SaveDataToFiles();
                Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return ret;
        }

        /// <summary>
        /// Finds the item by exact name with a case-sensitive compare, so the game must be in the
        /// list. Non-default games are removed from the tree by friendly name. Default games stay
        /// with checked_as_deleted set and "_Deleted" appended to the passed object's friendly name
        /// ("Game" becomes "Game_Deleted"), which lets addGame revive them. The result is always
        /// success.
        /// </summary>
        public EGameError removeGame(GameItem game)
        {
            bool isDefault = ConfigData.isDefault(game.ExactName);

            int removedGameIndex = _gamesItems.IndexOf(_gamesItems.Where(x => x.ExactName == game.ExactName).First());
            _gamesItems.RemoveAt(removedGameIndex);
            if (!isDefault)
            {
                ConfigData.removeGameFromXmlTree(game.FriendlyName);
            }
            else
            {
                game.IsCheckdAsDeleted = true;
                game.FriendlyName += "_Deleted";
                saveGameItemToXmlTree(game, game.ExactName);
            }

            ConfigData.SaveDataToFiles();
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);

            return EGameError.e_ge_successfull;
        }

        /// <summary>
        /// Three paths. A null oldGameInfo saves newGameInfo under its own exact name. Names that
        /// differ only in case are copied onto oldGameInfo, which is then saved. Real name changes
        /// are checked and validated; when either exact name is a default game, the edit becomes
        /// removeGame followed by addGame. The early validation returns happen before anything in
        /// the list or tree changes.
        /// </summary>
        public EGameError editGame(GameItem oldGameInfo, GameItem newGameInfo)
        {
            bool isFriendlyNameChanged = false;
            EGameError ret = EGameError.e_ge_successfull;
            if (oldGameInfo != null)
            {
                // Comparison ignores case; only a real name change needs the duplicate and
                // validity checks.
                if (newGameInfo.ExactName.ToLowerInvariant() != oldGameInfo.ExactName.ToLowerInvariant() ||
                    newGameInfo.FriendlyName.ToLowerInvariant() != oldGameInfo.FriendlyName.ToLowerInvariant())
                {
                    ret = checkIfNamesExist(true, newGameInfo);
                    if (ret == EGameError.e_ge_successfull)
                    {
                        // The active flag cannot be changed through an edit; it is carried over
                        // from the old entry.
                        newGameInfo.IsGameActive = oldGameInfo.IsGameActive;

                        if (newGameInfo.FriendlyName.ToLowerInvariant() != oldGameInfo.FriendlyName.ToLowerInvariant())
                        {
                            if (!utils.validateFriendlyName(newGameInfo.FriendlyName))
                            {
                                return EGameError.e_ge_friendlyNameIsInvalid;
                            }
                            // A new friendly name that any game already has belongs to another game.
                            if (_gamesItems.Any(x => x.FriendlyName.ToLowerInvariant() == newGameInfo.FriendlyName.ToLowerInvariant()))
                            {
                                return EGameError.e_ge_friendlyNameAlreadyExists;
                            }
                            isFriendlyNameChanged = true;
                        }

                        // An exact-name change between two non-default games falls through to the
                        // rename done by saveGameItemToXmlTree below.
                        if (newGameInfo.ExactName.ToLowerInvariant() != oldGameInfo.ExactName.ToLowerInvariant())
                        {
                            if (!utils.validateExactName(newGameInfo.ExactName))
                            {
                                return EGameError.e_ge_exactNameIsInvalid;
                            }

                            // When the old or new exact name belongs to a default game, the edit
                            // is done as a removal plus an addition, and addGame's result is
                            // returned as is.
                            if (ConfigData.isDefault(newGameInfo.ExactName) || ConfigData.isDefault(oldGameInfo.ExactName))
                            {
                                removeGame(oldGameInfo);
                                return addGame(newGameInfo);
                            }
                        }
                    }
                }
                else if (newGameInfo.ExactName != oldGameInfo.ExactName || newGameInfo.FriendlyName != oldGameInfo.FriendlyName)
                { //oldGameInfo has different case. should be stored as new
                    // The names match ignoring case but are spelled differently. The new spelling,
                    // GPU mode and HP flag are copied onto oldGameInfo, which is then saved in
                    // place of newGameInfo. The list position is not changed on this path.
                    oldGameInfo.ExactName = newGameInfo.ExactName;
                    oldGameInfo.FriendlyName = newGameInfo.FriendlyName;
                    oldGameInfo.RenderMode = newGameInfo.RenderMode;
                    oldGameInfo.IsHPOn = newGameInfo.IsHPOn;
                    newGameInfo = oldGameInfo;
                }
            }

            if (ret == EGameError.e_ge_successfull)
            {
                // oldExactName is the key of the existing tree entry that saveGameItemToXmlTree
                // renames from; without an old item, the entry is looked up under the new name.
                string oldExactName = "";
                if (oldGameInfo == null)
                {
                    oldExactName = newGameInfo.ExactName;
                }
                else
                {
                    oldExactName = oldGameInfo.ExactName;
                }
                if (isFriendlyNameChanged)
                {
                    //in order to move unmanged games
                    int oldPlace = _gamesItems.IndexOf(_gamesItems.Where(x => x.ExactName == oldExactName).First());
                    // The insertion point is computed while the item still sits at oldPlace, and
                    // Move takes it out first, so a target after the old place shifts down by one.
                    // For A, B, D with A at 0 renamed to C: C first sorts before D, giving 2; 0 −
                    // 2 < 0 makes it 1; Move(0, 1) gives B, C, D.
                    int newInsertPoint = placeToInsertGame(newGameInfo);
                    if (oldPlace - newInsertPoint < 0)
                    {
                        newInsertPoint--;
                    }
                    _gamesItems.Move(oldPlace, newInsertPoint);
                }
                // Exact names are stored lower-case, as in addGame; this also changes the caller's
                // object.
                newGameInfo.ExactName = newGameInfo.ExactName.ToLowerInvariant();
                saveGameItemToXmlTree(newGameInfo, oldExactName);

                ConfigData.SaveDataToFiles();
                Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return ret;
        }

        /// <summary>
        /// Returns a new GameItem with copies of five fields, without the deleted flag, so changes
        /// to it do not touch the list item. The lookup is case-sensitive and the name must exist.
        /// The result is always success.
        /// </summary>
        public EGameError getGameInfo(string exactGameName, out GameItem info)
        {
            GameItem item = _gamesItems.Where(x => x.ExactName == exactGameName).First();
            info = new GameItem();
            info.FriendlyName = item.FriendlyName;
            info.ExactName = item.ExactName;
            info.IsHPOn = item.IsHPOn;
            info.RenderMode = item.RenderMode;
            info.IsGameActive = item.IsGameActive;

            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return EGameError.e_ge_successfull;
        }
        /// <summary>
        /// Same as getGameInfo, but found by exact, case-sensitive friendly name.
        /// </summary>
        public EGameError getGameInfoByFriendlyName(string friendlyName, out GameItem info)
        {
            GameItem item = _gamesItems.Where(x => x.FriendlyName == friendlyName).First();
            info = new GameItem();
            info.FriendlyName = item.FriendlyName;
            info.ExactName = item.ExactName;
            info.IsHPOn = item.IsHPOn;
            info.RenderMode = item.RenderMode;
            info.IsGameActive = item.IsGameActive;

            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return EGameError.e_ge_successfull;
        }

        /// <summary>
        /// Two lines separated by CRLF: the "CORE" resource with the build version, then the
        /// "PROFILE" resource with the configuration's revision.
        /// </summary>
        public string getVersion()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return (utils.GetDynamicResource("CORE") + " " + VersionInfo.fullVersion + "\r\n" + utils.GetDynamicResource("PROFILE") + " " + ConfigData.getSvnVersion());
        }

        /// <summary>
        /// Describes one file of a product update; isUpdateNeeded returns a list of these and
        /// updateProduct takes one.
        /// </summary>
        public struct FileToUpdate
        {
            public string fileName;
            public string path;
            public string relativePath;
            public string postDLAction;
        }
        /// <summary>
        /// Returns an empty list, so callers see no file that needs an update.
        /// </summary>
        public List<FileToUpdate> isUpdateNeeded()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            List<FileToUpdate> fileArray = new List<FileToUpdate>();
            return fileArray;
        }
        /// <summary>
        /// Ignores the list, returns true and hands back a fixed changelog text.
        /// </summary>
        public bool updateProduct(List<FileToUpdate> filesToUpdateArray, out string changeLog)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            changeLog = "I'm a change-log!";
            return true;
        }
        /// <summary>
        /// Always reports success after logging.
        /// </summary>
        public bool reportProblem()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return true;
        }
        /// <summary>
        /// Returns fixed text made of four lines.
        /// </summary>
        public string getSummaryText()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return "summery text 1 \nsummery text 2 \nsummery text 3 \nsummery text 4";
        }
        /// <summary>
        /// The trial line is left out only when LicenseText is exactly "Disabled License" and
        /// TrialEvalText is exactly "Evaluation copy"; otherwise it comes first. ret starts null,
        /// and string += treats null as empty. The version, the license text and the activation key
        /// follow, each ending with "\n".
        /// </summary>
        public string getAboutText()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            string ret = null;
            if (!("Disabled License" == LicenseText) || !("Evaluation copy" == TrialEvalText))//no need to present trial if we are also inactive.
            {
                ret += TrialEvalText + "\n";
            }
            ret += getVersion() + "\n" + LicenseText + "\n" + utils.GetDynamicResource("ACTIVATION_KEY") + " " + utils.getCurrentActivationKey() + "\n";

            return ret;
        }

        /// <summary>
        /// "iGpu" gives the integrated GPU's name and driver. "dGpu" adds a power-state line when
        /// power management is available. "powerEnabled" gives a fixed title with ENABLED or
        /// UNAVAILABLE, and other names give empty strings and false. Exceptions from the GPU,
        /// registry or resource calls are logged and produce empty strings and false.
        /// </summary>
        public bool getToolTipText(string controlName, out string title, out string text)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool ret = false;
            try
            {
                switch (controlName)
                {
                    case "iGpu":
                        title = GpuEnumFuncs.getGpuName(Custom_enums.ERenderingGpu.igpu);
                        text = GpuEnumFuncs.getGpuDriver(Custom_enums.ERenderingGpu.igpu);
                        ret = true;
                        break;
                    case "dGpu":
                        {
                            title = GpuEnumFuncs.getGpuName(Custom_enums.ERenderingGpu.dgpu);
                            string power = "";

                            if ((isPowerEnabled()))
                            {
                                // getPowerStatus false gives the "OFF" resource; for example,
                                // GPM_State 0 shows OFF, while a missing key or value shows ON.
                                power = "\n" + utils.GetDynamicResource("POWER_STATE_TITLE") + ": " + utils.GetDynamicResource(!getPowerStatus() ? "OFF" : "ON");

                            }
                            text = GpuEnumFuncs.getGpuDriver(Custom_enums.ERenderingGpu.dgpu) + power;
                            ret = true;
                        }
                        break;
                    case "powerEnabled":
                        title = "Virtu-Watt:";
                        text = utils.GetDynamicResource((isPowerEnabled()) ? "ENABLED" : "UNAVAILABLE");
                        ret = true;
                        break;

                    default:
                        title = "";
                        text = "";
                        ret = false;
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.write("exception in getToolTipText: " + e.Message);
                title = "";
                text = "";
                ret = false;
            }

            return ret;
        }
        /// <summary>
        /// Returns the native activation status unchanged; the cached license fields are not
        /// refreshed here.
        /// </summary>
        public Custom_enums.ELicenseStatus manualActivate(string activationSerial)
        {
            Custom_enums.ELicenseStatus ret = NativeMethods.forceActivate(activationSerial);
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returns: " + ret);
            return ret;
        }

        /// <summary>
        /// minimize_gui_to_tray reads as on only when stored as exactly "1".
        /// </summary>
        public bool getMinimizeToTrayState()
        {
            string currentValue = ConfigData.getMainAttrib("minimize_gui_to_tray");
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentValue);
            return ("1" == currentValue);
        }

        /// <summary>
        /// Saves only when the parsed stored value differs from the request.
        /// </summary>
        public void setMinimizeToTrayState(bool shouldMinimize)
        {
            string currentValue = ConfigData.getMainAttrib("minimize_gui_to_tray");
            if (Convert.ToBoolean(Convert.ToInt32(currentValue)) != shouldMinimize)
            {
                ConfigData.setMainAttrib("minimize_gui_to_tray", utils.parseBool(shouldMinimize));
                ConfigData.SaveDataToFiles();
            }
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + shouldMinimize);
        }

        /// <summary>
        /// should_check_for_updates reads as on only when stored as exactly "1".
        /// </summary>
        public bool getShouldCheckForUpdates()
        {
            string currentValue = ConfigData.getMainAttrib("should_check_for_updates");
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returning: " + currentValue);
            return ("1" == currentValue);
        }

        /// <summary>
        /// The config value is written only on change, but the registry flag below is updated on
        /// every call.
        /// </summary>
        public void setShouldCheckForUpdates(bool shouldCheckForUpdates)
        {
            string currentValue = ConfigData.getMainAttrib("should_check_for_updates");
            if (Convert.ToBoolean(Convert.ToInt32(currentValue)) != shouldCheckForUpdates)
            {
                ConfigData.setMainAttrib("should_check_for_updates", utils.parseBool(shouldCheckForUpdates));
                ConfigData.SaveDataToFiles();
            }
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + ", new setting: " + shouldCheckForUpdates);
            setCheckUpdateNowKeyInRegistry(shouldCheckForUpdates);
        }

        /// <summary>
        /// Stores the inverse as neverCheckForUpdates; registry failures are ignored. The log line
        /// prints the requested setting, not the stored inverse.
        /// </summary>
        private void setCheckUpdateNowKeyInRegistry(bool shouldCheckForUpdates)
        {
            try
            {
                common.utils.setRegistryBoolean("neverCheckForUpdates", !shouldCheckForUpdates);
                Logger.Instance.write("neverCheckForUpdates registryKey =  " + shouldCheckForUpdates);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// When belrirel is active, the result has monitor, both GPUs and dGPU-to-iGPU set, plus
        /// iGpuToMonitor when RenderingOnGpu is "D" in any case, else dGpuToMonitor: 0x2F or 0x37.
        /// When inactive, it has monitor and both GPUs: 0x7.
        /// </summary>
        public EConnectivityBitFlag getConnectivityBitFlag()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);

            EConnectivityBitFlag ret = (getVirtu()) ? EConnectivityBitFlag.e_cbf_monitor : EConnectivityBitFlag.e_cbf_notConnected;

            if (ret != EConnectivityBitFlag.e_cbf_notConnected)
            {
                ret |= EConnectivityBitFlag.e_cbf_dGpuToiGpu | EConnectivityBitFlag.e_cbf_iGpu | EConnectivityBitFlag.e_cbf_dGpu;
                if (ConfigData.RenderingOnGpu.ToUpperInvariant() == "D")
                {
                    ret |= EConnectivityBitFlag.e_cbf_iGpuToMonitor;
                }
                else
                {
                    ret |= EConnectivityBitFlag.e_cbf_dGpuToMonitor;
                }
            }
            else
            {
                ret |= EConnectivityBitFlag.e_cbf_monitor | EConnectivityBitFlag.e_cbf_iGpu | EConnectivityBitFlag.e_cbf_dGpu;
            }
            return ret;
        }

        /// <summary>
        /// Forwards to the shared message-box settings.
        /// </summary>
        public bool shouldShowPopUp(string popupName)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            return common.MessageBoxWrapper.shouldShowMessageBox(popupName);
        }

        /// <summary>
        /// Only logs; no popup flag is reset here.
        /// </summary>
        public void resetAllPopUpsFlags()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Forwards to the shared message-box settings under the given popup name.
        /// </summary>
        public void setShowPopup(string popupName, bool value)
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            common.MessageBoxWrapper.sethowMessageBox(popupName, value);
        }

        /// <summary>
        /// Order: files are restored from backup, reloaded, and the game list is rebuilt from them.
        /// License state is then re-read and applied, and a full state snapshot is pushed last so
        /// the front end sees the restored values.
        /// </summary>
        public void restoreToDefault()
        {
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name);
            common.ConfigData.restorAllFilesFromBackup();
            common.ConfigData.LoadDataFromFiles();
            loadGameListFromFiles();

            handleLicenseChangeEvent();

            this.updateFront();
        }

        /// <summary>
        /// Returns the native license transfer result unchanged.
        /// </summary>
        public bool reserveKey()
        {
            return NativeMethods.TransferLicense();
        }

        /// <summary>
        /// Stores everything in static state shared by all callers, replacing earlier callbacks. It
        /// also installs the message-box and resource functions into common, which
        /// utils.GetDynamicResource uses in getVersion, getToolTipText and the expiration message.
        /// </summary>
        public static void setCallBacks(System.Action<string, string> openLicenseExpirationMsg, 
                                        System.Action<string[]> handlePromotionMsgFunc, 
                                        System.Action handleVersionUpdateFunc, 
                                        System.Action<Dictionary<string, object>> updateStatesFunc,
                                        System.Func<common.MessageBoxWrapper.MsgTexts, MessageBoxButtons, DialogResult> showMsgBoxFunc,
                                        System.Func<string, string> getDynamicResourceFunc)
        {
            s_openLicenseExpirationMsg = openLicenseExpirationMsg;
            s_handlePromotionMsgFunc = handlePromotionMsgFunc;
            s_handleVersionUpdateFunc = handleVersionUpdateFunc;
            s_updateStatesFunc = updateStatesFunc;
            common.MessageBoxWrapper.setShowMessageBoxFunc(showMsgBoxFunc);
            common.utils.GetDynamicResource = getDynamicResourceFunc;
        }

        /// <summary>
        /// License-related subset of the state. getMode here also refreshes
        /// ConfigData.RenderingOnGpu.
        /// </summary>
        public void UpdateFrontWithLicenseChange()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(c_renderingMode, getMode());
            dict.Add(c_license, LicenseText);
            dict.Add(c_vv, getVV());
            dict.Add(c_hp, getGeneralHP());
            dict.Add(c_GpuPower, getPowerStatus());

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

        /// <summary>
        /// Full snapshot. Each getter reads config or native state at call time; only LicenseText
        /// comes from the license cache.
        /// </summary>
        public void updateFront()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(c_virtuEnabled, getVirtu());
            dict.Add(c_inGameIconState, getInGameIconState());
            dict.Add(c_inGameIconLocation, getInGameIconLocation());
            dict.Add(c_vv, getVV());
            dict.Add(c_hp, getGeneralHP());
            dict.Add(c_minimizeToTrayState, getMinimizeToTrayState());
            dict.Add(c_renderingMode, getMode());
            dict.Add(c_periodicallyCheckForUpdates, getShouldCheckForUpdates());
            dict.Add(c_license, LicenseText);
            dict.Add(c_ProblemTriangle, ProblemRunning);

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

        /// <summary>
        /// Sends only the rendering mode, refreshing ConfigData.RenderingOnGpu on the way.
        /// </summary>
        public void handleRenderingOnGpuChanged()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(c_renderingMode, getMode());

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

        /// <summary>
        /// Sends only the cached license text; it does not refresh the cache.
        /// </summary>
        public void updateLicense()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(c_license, LicenseText);

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

        /// <summary>
        /// Sends whether utils reports a single GPU.
        /// </summary>
        public void updateGPUs()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(c_GPUs, utils.onlyOneGPU);

            if (s_updateStatesFunc != null)
            {
                s_updateStatesFunc(dict);
            }
        }

        /// <summary>
        /// Both error getters read from the activation worker created in init.
        /// </summary>
        public uint getLastLicenseErrorCode()
        {
            return m_activationWorker.getLastErrorCode();
        }

        public string getLastLicenseErrorStr()
        {
            return m_activationWorker.getLastLicenseErrorStr();
        }

        /// <summary>
        /// Cached values written by getCurrentLicenseInfo.
        /// </summary>
        public string LicenseText
        {
            get
            {
                return m_currentLicenseText;
            }
        }
        public string LicenseToolTipText
        {
            get
            {
                return m_currentLicenseTooTip;
            }
        }
        public Custom_enums.ELicenseStatus LicenseStatus
        {
            get
            {
                return m_currentLicenseStatus;
            }
        }

        /// <summary>
        /// Cached values written by getCurrentLicenseFeatures.
        /// </summary>
        public bool VVEnabledByLicense
        {
            get
            {
                return m_VVEnabledByLicense;
            }
        }

        public bool HPEnabledByLicense
        {
            get
            {
                return m_HPEnabledByLicense;
            }
        }

        /// <summary>
        /// Cached native decision on whether belrirel may run; setVirtu, setLicenseStatus and the
        /// completion handlers depend on it.
        /// </summary>
        public bool ShouldBelrirelRun
        {
            get
            {
                return m_shouldBelrirelRun;
            }
        }
        public string TrialEvalText
        {
            get
            {
                return m_statusLabelString;
            }
        }
        public string LastActivationString
        {
            get
            {
                return m_activationErrorStr;
            }
        }

        /// <summary>
        /// Clears the user-click flag before starting, so activation started here is recorded as
        /// not user-initiated.
        /// </summary>
        public void activateLicenseNow(string manualActivationKey, bool waitTillDone)
        {
            m_activationWorker.setActivateUserClickFlag(false);
            m_activationWorker.activateLicenseNow(manualActivationKey, waitTillDone);
        }

        /// <summary>
        /// e.Result must hold a boxed ELicenseStatus. A success is applied, then the license cache
        /// is refreshed and the status re-evaluated. Success turns belrirel_active on and may send
        /// full info. Error details are then stored, features re-applied and the front end updated.
        /// </summary>
        public void checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e, bool needToSendFullInfo)
        {
            Custom_enums.ELicenseStatus ret = (Custom_enums.ELicenseStatus)(e.Result as Nullable<Custom_enums.ELicenseStatus>);
            Logger.Instance.write("bgworker Completed - status 1 =" + Enum.GetName(typeof(Custom_enums.ELicenseStatus), ret));

            // This first call uses the ShouldBelrirelRun value cached before the refresh below.
            if (ret == Custom_enums.ELicenseStatus.e_ls_successfull)
            {
                setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_successfull);
            }
            Logger.Instance.write("bgworker Completed - status 2 =" + Enum.GetName(typeof(Custom_enums.ELicenseStatus), ret));
            

            // License info is refreshed before ShouldBelrirelRun is checked, so the status decision
            // uses the latest license data.
            getCurrentLicenseInfo();

            // After the refresh, a license that disallows running counts as not existing whatever
            // the worker returned.
            if (!ShouldBelrirelRun)
            {
                ret = Custom_enums.ELicenseStatus.e_ls_notExist;
            }

            switch (ret)
            {
                case Custom_enums.ELicenseStatus.e_ls_successfull:
                    {
                        setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_successfull);
                        
                        bool userActivated = m_activationWorker.getActivateUserClickFlag();
                        // A successful check turns belrirel_active on directly, bypassing the
                        // ShouldBelrirelRun gate in setVirtu.
                        setVirtu_WithoutLicenseChecking(true);
                        // If no send-info worker exists yet, one is created; otherwise the
                        // existing worker is asked to send immediately.
                        if (needToSendFullInfo)
                        {
                            if (m_sendInfoWorker == null)
                            {
                                m_sendInfoWorker = new common.SendInfoBGWorker(this);
                            }
                            else
                            {
                                m_sendInfoWorker.sendFullInfoWithoutTimer();
                            }
                        }
                        break;
                    }
                case Custom_enums.ELicenseStatus.e_ls_noInternetConnection:
                    {
                        setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_noInternetConnection);
                        break;
                    }
                default:
                    {
                        setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_notExist);
                        break;
                    }
            }
            // Error details are copied after the check so LastActivationString reflects this run.
            // Then the click flag is reset, and license features are re-applied and pushed to the
            // front end.
            m_activationErrorStr = getLastLicenseErrorStr();
            m_activationErrorCode = (UInt32)getLastLicenseErrorCode();
            m_activationWorker.setActivateUserClickFlag(false);
            handleLicenseChanges();
            GameItem.s_isHPEnabledByLicense = HPEnabledByLicense;

            // Error code 200 prompts for a restart and sets the restart registry key.
            if (m_activationErrorCode == c_ErrActivateCleaner)
            {
                common.utils.RestartMessageBox();
                common.utils.setRestartGuiRegKey();
            }
        }

        /// <summary>
        /// Asks the native side only while the license is not successful; otherwise the button
        /// stays hidden.
        /// </summary>
        public bool showManualActivationButton()
        {
            bool retVal = false;
            if(LicenseStatus != Custom_enums.ELicenseStatus.e_ls_successfull)
            {
                retVal = NativeMethods.isManualActivateButtonVisible();
            }
            return retVal;
        }

        /// <summary>
        /// Every branch ends in setLicenseStatus, so the net effect is turning belrirel_active off
        /// when ShouldBelrirelRun is false.
        /// </summary>
        public void updateLicenseStatus()
        {
            Custom_enums.ELicenseStatus status = LicenseStatus;
            if (status == Custom_enums.ELicenseStatus.e_ls_notExist || !ShouldBelrirelRun)
            {
                status = Custom_enums.ELicenseStatus.e_ls_notExist;
                setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_notExist);
            }

            switch (status)
            {
                case Custom_enums.ELicenseStatus.e_ls_successfull:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_successfull);
                    break;
                case Custom_enums.ELicenseStatus.e_ls_noInternetConnection:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_noInternetConnection);
                    break;
                default:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_notExist);
                    break;
            }
        }

        /// <summary>
        /// Returns the native answer unchanged.
        /// </summary>
        public bool EnableGamesListChange()
        {
            return (NativeMethods.AllowChangingGamesList());
                      
        }


        /// <summary>
        /// Refreshes the license cache first. On success, belrirel_active is turned back on only
        /// when the native device mode is inactive or lost-monitor; other modes leave the switch as
        /// it is.
        /// </summary>
        public void sendFullInfoPeriodicBGWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            
            getCurrentLicenseInfo();
            
            Logger.Instance.write("sendFullInfoPeriodicBGWorker_RunWorkerCompleted Completed - status 1 =" + Enum.GetName(typeof(Custom_enums.ELicenseStatus), LicenseStatus));
            if (LicenseStatus == Custom_enums.ELicenseStatus.e_ls_successfull)
            {
                setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_successfull);
            }
            Logger.Instance.write("bgworker Completed - status 2 =" + Enum.GetName(typeof(Custom_enums.ELicenseStatus), LicenseStatus));

            Custom_enums.ELicenseStatus status = LicenseStatus;
            if (!ShouldBelrirelRun)
            {
                status = Custom_enums.ELicenseStatus.e_ls_notExist;
            }

            Custom_enums.EDeviceMode deviceMode;
            switch (status)
            {
                case Custom_enums.ELicenseStatus.e_ls_successfull:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_successfull);

                    deviceMode = NativeMethods.getDeviceMode();
                    if (deviceMode == Custom_enums.EDeviceMode.e_dm_inActive || deviceMode == Custom_enums.EDeviceMode.e_dm_lostMonitor)
                        setVirtu_WithoutLicenseChecking(true);
                    break;
                case Custom_enums.ELicenseStatus.e_ls_noInternetConnection:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_noInternetConnection);
                    break;
                default:
                    setLicenseStatus(Custom_enums.ELicenseStatus.e_ls_notExist);
                    break;
            }

            handleLicenseChanges();
            GameItem.s_isHPEnabledByLicense = HPEnabledByLicense;
        }

        /// <summary>
        /// True when isProblemRunning reports any flag.
        /// </summary>
        public bool ProblemRunning
        {
            get
            {
                if (isProblemRunning() != EProblemMsg.e_pm_noProblem)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Calls the promotion callback without a null check, so setCallBacks must have run.
        /// </summary>
        public void presentPromotionMsg(string[] msg)
        {
            s_handlePromotionMsgFunc(msg);
        }

        /// <summary>
        /// The result is only logged; the license cache is not refreshed here.
        /// </summary>
        public void AutoActivate()
        {
            Custom_enums.ELicenseStatus ret = common.NativeMethods.AutoActivate(null);
            Logger.Instance.write(System.Reflection.MethodBase.GetCurrentMethod().Name + " returns: " + ret);
        }

        /// <summary>
        /// Inverts the native disabled flag.
        /// </summary>
        public bool inGameIconGroupAndGamesListEnabled()
        {
            return !(NativeMethods.isGameIconAndGameListGroupDisabled());

        }

        /// <summary>
        /// Any status other than e_ls_notExist enables the tab, including
        /// e_ls_noInternetConnection.
        /// </summary>
        public bool isAdvancedTabEnabled()
        {
            var retVal = !(common.Custom_enums.ELicenseStatus.e_ls_notExist == Main.Instance.LicenseStatus);
            return retVal;
        }

        /// <summary>
        /// Does nothing when the GPM DLL is missing. A licensed feature requests permanent
        /// power-off with false; an unlicensed one forces power permanently on.
        /// </summary>
        public void setPowerFeature()
        {
            Logger.Instance.write("I'm " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            string dllModulePath = common.GeneralData.m_installDirectory + "\\BelrirelGPM.dll";
            if (System.IO.File.Exists(dllModulePath))
            {
                if (m_powerMgmtEnabledByLicense)
                {
                    NativeMethods.GPM_permanentPowerOff(false);
                }
                else
                {
                    NativeMethods.GPM_permanentPowerOn();
                }
            }
        }

        /// <summary>
        /// The three flags are read inside padlock, so they change as one group with respect to
        /// getCurrentLicenseInfo.
        /// </summary>
        private void getCurrentLicenseFeatures()
        {
            lock (padlock)
            {
                m_powerMgmtEnabledByLicense = NativeMethods.isPowerMgmtEnabledByLicense();
                m_HPEnabledByLicense = NativeMethods.isHPEnabledByLicense();
                m_VVEnabledByLicense = NativeMethods.isVVEnabledByLicense();
            }
        }

        /// <summary>
        /// Reads the status first because the display texts are requested for it. The 512-character
        /// initial strings are replaced by the out arguments. The first successful status also
        /// creates the send-info worker.
        /// </summary>
        private void getCurrentLicenseInfo()
        {
            lock (padlock)
            {
                m_currentLicenseStatus = NativeMethods.GetLicenseStatus(null);
                string licText = new string('\0', 512);
                string toolTip = new string('\0', 512);
                NativeMethods.getCurrentLicenseDisplayText(m_currentLicenseStatus, out licText, out toolTip);
                m_currentLicenseText = licText;
                m_currentLicenseTooTip = toolTip;


                m_shouldBelrirelRun = NativeMethods.ShouldBelrirelRun();

                m_statusLabelString = NativeMethods.GetStatusLabelString();

                if (m_currentLicenseStatus == Custom_enums.ELicenseStatus.e_ls_successfull)
                {
                    if (m_sendInfoWorker == null)
                    {
                        m_sendInfoWorker = new common.SendInfoBGWorker(this);
                    }
                }
            }
        }

        /// <summary>
        /// Order: features are re-read, unlicensed VV and HP are forced off, the license subset is
        /// pushed to the front end, and the power feature is applied last.
        /// </summary>
        public void handleLicenseChanges()
        {
            getCurrentLicenseFeatures();
            setGeneralHpAndVVLicenseFeatures();

            UpdateFrontWithLicenseChange();
            setPowerFeature();
        }

        /// <summary>
        /// Refreshes the cached license texts, for example after a language switch, but pushes
        /// nothing to the front end.
        /// </summary>
        public void onSetCulture()//when switching to another language, also handle lincense text chenged
        {
            getCurrentLicenseInfo();
        }

        /// <summary>
        /// Unlike handleLicenseChanges, this refreshes license info first. It pushes a full
        /// updateFront only when belrirel must not run, after switching belrirel_active off.
        /// </summary>
        public void handleLicenseChangeEvent()
        {
            getCurrentLicenseInfo();

            getCurrentLicenseFeatures();
            setGeneralHpAndVVLicenseFeatures();

            setPowerFeature();
            if (!ShouldBelrirelRun)
            {
                setVirtu_WithoutLicenseChecking(false);
                updateFront();
            }
            
        }

        /// <summary>
        /// Only forces features off and never turns them on. Each unlicensed feature is written and
        /// saved on every call, even when already off.
        /// </summary>
        public void setGeneralHpAndVVLicenseFeatures()
        {
            if (!VVEnabledByLicense)
            {
                setVVInternal(false);
            }
            if (!HPEnabledByLicense)
            {
                setGeneralHPInternal(false);
            }
        }

        /// <summary>
        /// showLastErrStr is always true. Without internet or with invalid user info, it returns
        /// before any activation. An unlicensed machine always activates with the key. A licensed
        /// one with autoActivateOnly does nothing. Otherwise a complete-format key re-activates,
        /// and any other key sends full info, returning e_as_dontWaitForServer if sending fails.
        /// Every other path returns e_as_waitForServer.
        /// </summary>
        public EActivateStatus licenseCenterActivateClick(string actiationKey, out bool showLastErrStr, bool autoActivateOnly = false)
        {
            showLastErrStr = true;
            if (!utils.CheckForInternetConnection())
            {
                return EActivateStatus.e_as_NoInternet;
            }

            bool licenseSuccessfull = Custom_enums.ELicenseStatus.e_ls_successfull == LicenseStatus;
            bool keyCmpltFormat = utils.isNewActivationKey(actiationKey);
            bool isUserInfoValid = common.SystemInfo.checkUserInfoString();

            if (!isUserInfoValid)
            {
                return EActivateStatus.e_as_userInfoInvalid;
            }

            if (!licenseSuccessfull)
            {
                m_activationWorker.activateLicenseNow(actiationKey, true);
            }
            else if (!autoActivateOnly)
            {
                if (keyCmpltFormat)
                {
                    m_activationWorker.activateLicenseNow(actiationKey, true);
                }
                else
                {
                    if (m_sendInfoWorker == null)
                    {
                        m_sendInfoWorker = new common.SendInfoBGWorker(this);
                    }
                    bool ret = m_sendInfoWorker.sendFullInfoWithoutTimer();

                    if (!ret)
                    {
                        return EActivateStatus.e_as_dontWaitForServer;
                    }
                }
            }

            return EActivateStatus.e_as_waitForServer;
        }

        public void setStartActiveTime()
        {
            if (getVirtu())
            {
                common.SfiCounterUtils.updateActiveTimeRegKeys(true);
            }
        }

        public bool getIsBelrirelActive()
        {
            return getVirtu();
        }

        /// <summary>
        /// Triggers AutoActivate, then shows the message only when the native getDaysLeft is 21 or
        /// less: 21 shows it, 22 does not. The text uses the daysLeft argument, which can differ
        /// from getDaysLeft. Returns true only when the message was shown.
        /// </summary>
        public bool PopLicenseExpirationMsg(Int32 daysLeft)
        {
            if (common.utils.CheckForInternetConnection()) // do not pop any license-expiration msg if no internet, since this msgs are online license msgs.
            {
                common.NativeMethods.AutoActivate(null);
                if (common.NativeMethods.getDaysLeft() <= 21)
                {
                    string firstString = null;
                    if (Custom_enums.ELicenseStatus.e_ls_successfull == LicenseStatus)
                    {
                        firstString = utils.GetDynamicResource("LICENSE_EXPIRATION_MSG_PART11");
                    }
                    else
                    {
                        firstString = utils.GetDynamicResource("LICENSE_EXPIRATION_MSG_PART12");
                    }

                    firstString += " " + daysLeft.ToString() + " " + utils.GetDynamicResource("LICENSE_EXPIRATION_MSG_PART2");

                    s_openLicenseExpirationMsg(utils.GetDynamicResource("VIRTU_MVP"), firstString);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The flag is cleared after every call, so the callback fires once per time the flag is
        /// set.
        /// </summary>
        public void handleCheckForVersionUpdate()
        {
            if (common.utils.getRegistryBoolean("periodicUpdateCheckExpired"))
            {
                s_handleVersionUpdateFunc();
            }

            common.utils.setRegistryBoolean("periodicUpdateCheckExpired", false);
        }

        /// <summary>
        /// Needs setCallBacksSwDownload first. No update or no internet sets that status and
        /// reports completion at once. Any other check result starts handleUpdate; if it returns
        /// false, the status becomes e_downloadError and completion is reported. When handleUpdate
        /// returns true, completion is not reported here.
        /// </summary>
        public void StartUpdateDownload(object downloadWindow)
        {
            common.utils.makeSureVeltaLinIsUp("Virtu MVP");
            common.PartialUpdateChecker.EShouldUpdate res = m_versionUpdater.checkForUpdate();

            switch (res)
            {
                    case common.PartialUpdateChecker.EShouldUpdate.e_noUpdate:

                        Instance.SwUpdateDownloadStatus = DownloadCompletionStatusEnum.e_noUpdate;
                        m_versionUpdater.m_downloadCompleteFunc();
                        break;
                    case common.PartialUpdateChecker.EShouldUpdate.e_noInternet:
                        Instance.SwUpdateDownloadStatus = DownloadCompletionStatusEnum.e_noInternetConnection;
                        m_versionUpdater.m_downloadCompleteFunc();
                        break;
                    default:
                        if (!m_versionUpdater.handleUpdate())
                        {
                            Instance.SwUpdateDownloadStatus = DownloadCompletionStatusEnum.e_downloadError;
                            m_versionUpdater.m_downloadCompleteFunc();
                        }
                        break;

            }
        }

        /// <summary>
        /// Both the getter and the setter work on the current downloader's field. The setter
        /// cancels the download for no-internet, error and aborted, so StartUpdateDownload's
        /// failure paths cancel before the completion callback runs.
        /// </summary>
        public DownloadCompletionStatusEnum SwUpdateDownloadStatus
        {
            get
            {
                return m_versionUpdater.m_latestSwUpdateDownloadStatus;
            }

            set
            {
                m_versionUpdater.m_latestSwUpdateDownloadStatus = value;
                if (value == DownloadCompletionStatusEnum.e_noInternetConnection ||
                    value == DownloadCompletionStatusEnum.e_downloadError ||
                    value == DownloadCompletionStatusEnum.e_downloadAborted)
                {
                    m_versionUpdater.cancelFileDownload();
                }
            }
        }

        /// <summary>
        /// Creates a new downloader on every call, dropping the previous one along with its stored
        /// status.
        /// </summary>
        public void setCallBacksSwDownload(System.Action<string, int> onDownloadProgress, System.Action onDownloadComplete)
        {
            this.m_versionUpdater = new GuiLogicVersionUpdateDloader();

            this.m_versionUpdater.m_downloadCompleteFunc = onDownloadComplete;
            this.m_versionUpdater.m_downloadProgressFunc = onDownloadProgress;
        }

    }
}
