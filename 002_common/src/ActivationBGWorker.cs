using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using common;
using common.Custom_enums;

/*
 *
 * This class implements periodic activation check.
 *
 * connect to the license server
 * and check if activation is need
 * also updates evaluation time
 *
 * also can be used for activation test on application start
 * 
 * interface is simple:
 * 
 * - init (call start() from constructor)
 * 
 * - start() - :)
 *     starts periodic check.
 * 
 * - checkLicensePeriodicBGWorker_RunWorkerCompleted()
 *     callback for MainForm or GuiLogic
 *     
 *      
 * - getLicenseStatus() - return enum status for your gui :)
 * 
 * - activateButtonClick() - call instead of checkLicensePeriodicBGWorker_RunWorkerCompleted - on manual activate button click
 * 
 * - activateLicenseNow() - call on activate license after we just got activation key
 * 
 * - getLastErrorCode() - used in conjunction with activateLicenseNow()
 *                        in order to determine if manual activation key was valid/network error/plugins error, etc
 * 
 */
namespace common {
    //--------------------------------------------------------------
    public class ActivationBGWorker {
        //--------------------------------------------------------------
        public const int c_intervalOnError = 3600;
        /// <summary>
        /// All intervals here are in seconds and are multiplied by 1000 before reaching the timer,
        /// which counts in milliseconds; 5 means the first check runs five seconds after Start.
        /// </summary>
        public const int c_intervalOnStart = 5;
        public const int c_updateBaloonTipDuration = 60 * 1000;

        public const int c_intervalNextCheck = 60 * 60;
        public const int c_intervalOnEvaluation = 60 * 60 * 24;
        /// <summary>
        /// A week in seconds, 604800, becomes 604800000 ms; this still fits in an int, but a much
        /// larger multiple would overflow before reaching the timer.
        /// </summary>
        public const int c_intervalOnFullLicense = 60 * 60 * 24 * 7;
        public const int c_intervalOnDisabled = 60 * 60 * 24;

        /// <summary>
        /// The {0} placeholder is meant for string.Format with the number of days left.
        /// </summary>
        public const string c_evalLicense = "License Not Activated - {0} days left.";
        public const string c_fullLicense = "License Activated";
        public const string c_fullLicenseTimeLimit = "License Activated - {0} days left.";
        public const string c_noLicense = "Disabled License";

        public const string c_evalLicense_toolTip = "Click on \"Activate\" to acquire a license";
        public const string c_fullLicense_toolTip = "";
        public const string c_noLicense_toolTip = "Click on \"Activate\" to acquire a license";

        private BackgroundWorker checkLicensePeriodicBGWorker;
        private System.Timers.Timer licenseTimer;

        //activation key is private - only s/doesn't/won't
        private string m_activationKey;

        private MainFormsInterface m_mainFormsInst = null;

        private GuiLogicInterface m_mainGuiLogicInterface = null;

        private bool m_activateUserClickFlag = false;
        //used when activation key entered manually
        //to distinguish betwen auto activation key - which has different alert messages
        private bool m_manualActivationKey = false;

        //--------------------------------------------------------------
        #region initialization
        public ActivationBGWorker(MainFormsInterface mainFormIn) {
            m_mainFormsInst = mainFormIn;
            Start();
        }

        public ActivationBGWorker(GuiLogicInterface mainGuiLogicInt) {
            m_mainGuiLogicInterface = mainGuiLogicInt;
            Start();
        }

        public void setActivateUserClickFlag(bool value) { m_activateUserClickFlag = value; }
        public bool getActivateUserClickFlag() { return m_activateUserClickFlag; }
        #endregion

        //--------------------------------------------------------------
        //layer over bg worker logic - periodically performs license check:
        #region bg worker

        //--------------------------------------------------------------
        //called from MainFormsInterface.cs, start BG Worker
        public void Start()
        {
            try
            {
                // Start builds a new worker and timer each time it is called, so calling it twice
                // leaves the first timer running with its own handler.
                checkLicensePeriodicBGWorker = new BackgroundWorker();
                //hook up DoWork?
                checkLicensePeriodicBGWorker.DoWork +=
                    new DoWorkEventHandler(checkLicensePeriodicBGWorker_DoWork);
                //hook up RunWorkerCompleted event[component task finished]
                checkLicensePeriodicBGWorker.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(checkLicensePeriodicBGWorker_RunWorkerCompleted);

                //start timer
                licenseTimer = new System.Timers.Timer();
                licenseTimer.Elapsed += new ElapsedEventHandler(licenseTimer_Elapsed);

                // The first check is scheduled shortly after construction instead of running
                // inside the constructor.
                licenseTimer.Interval = c_intervalOnStart * 1000;
                licenseTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.write("Exception thrown, in ActivationBGWorkerCtor, in BGWorker/Timer init .\n\t\tMsg is: " + e.Message);
            }
        }

        //--------------------------------------------------------------
        #region bg worker Events


        //--------------------------------------------------------------
        //on next update timer event
        public void licenseTimer_Elapsed(Object source, ElapsedEventArgs e)
        {
            // The timer is stopped before the check so it cannot fire again while the worker is
            // busy; RunWorkerAsync throws if called on a busy worker. The completed handler
            // restarts it.
            licenseTimer.Stop();
            // A timer-driven check is always an automatic activation, never a forced one.
            m_activateUserClickFlag = false;
            //perform activation check in a background thread
            checkLicensePeriodicBGWorker.RunWorkerAsync();
        }

        //--------------------------------------------------------------
        //redistribute code to proper sections here! - don't do UI in DoWork, only in Completed
        //([1] status = e_ls_disabled NEVER RECOVERABLE [2] status = e_ls_not_activated activation timed out)
        public void checkLicensePeriodicBGWorker_DoWork(object sender, DoWorkEventArgs e) {
            Custom_enums.ELicenseStatus licenseStatus =
                Custom_enums.ELicenseStatus.e_ls_disabled;

            // The flag is read on the worker thread; it is set just before RunWorkerAsync so the
            // chosen path matches the caller.
            if (m_activateUserClickFlag == true) {
                    //user pressed activate button
                    licenseStatus = NativeMethods.forceActivate(m_activationKey);
            } else {
                    licenseStatus = NativeMethods.AutoActivate(m_activationKey);
            }

            // The result is read back as ELicenseStatus in the completed handler; if DoWork
            // throws, reading e.Result there throws instead.
            e.Result = licenseStatus;
        }

        //--------------------------------------------------------------
        //and do UI here!!!
        //doesn't do any time related calculations, just result timer appropriately
        public void checkLicensePeriodicBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Runs on the thread that started the worker, which is where UI work belongs, as long
            // as that was a UI thread.
            ELicenseStatus status = (ELicenseStatus)e.Result;
            Logger.Instance.write("bgworker Completed - status 1 =" + Enum.GetName(typeof(ELicenseStatus), status));

            switch(status) {
                case ELicenseStatus.e_ls_activated:
                    //full license, not that important
                    licenseTimer.Interval = c_intervalOnFullLicense * 1000; //seconds * 1000
                    break;

                case ELicenseStatus.e_ls_not_activated:
                    // A not-activated licence is checked again after a day, the same interval as a
                    // disabled one.
                    licenseTimer.Interval = c_intervalOnDisabled * 1000; //seconds * 1000
                    break;

                case ELicenseStatus.e_ls_disabled:
                    licenseTimer.Interval = c_intervalOnDisabled * 1000; //seconds * 1000
                    break;

                default:
                    //bug - assume disabled
                    Logger.Instance.write("UNKNOWN LICENSE_STATUS!! treating as disabled!");
                    // Any unknown value is treated as disabled, but e still carries the original
                    // result passed on below.
                    status = ELicenseStatus.e_ls_disabled;
                    licenseTimer.Interval = c_intervalOnDisabled * 1000; //seconds * 1000
                    break;
            }

            //prepare license update timer, safe to start form GUI thread
            licenseTimer.Start();
            // Only one listener is notified; a worker built from a form never reaches the GUI
            // logic interface.
            if(m_mainFormsInst != null){
                m_mainFormsInst.checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(e);
            } 
            else if(m_mainGuiLogicInterface != null){
                m_mainGuiLogicInterface.checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(e, true);
            }
           
        }
        #endregion

        //--------------------------------------------------------------
        #region getters/setters

        //--------------------------------------------------------------
        //synchronous, sends request to NativeMethods
        public Custom_enums.ELicenseStatus getLicenseStatus() {
            // Calls the native side directly on the calling thread, without the background worker.
            ELicenseStatus status = NativeMethods.GetLicenseStatus(m_activationKey);
            return status;
        }

        //--------------------------------------------------------------
        public bool isVVSyncOnimodeEnabled() {
            ELicenseStatus status = getLicenseStatus();

            // Evaluation (not activated) counts as enabled; only disabled and unknown statuses
            // turn the mode off.
            switch (status) {
                case Custom_enums.ELicenseStatus.e_ls_disabled:
                    return false;

                case Custom_enums.ELicenseStatus.e_ls_not_activated:
                    return true;

                case Custom_enums.ELicenseStatus.e_ls_activated:
                    return true;

                default:
                    return false;
            }
        }

        //--------------------------------------------------------------
        public void setManualActKey(bool value) { m_manualActivationKey = value; }
        public bool isManualActivation() { return m_manualActivationKey; }

        public void setUserActivationKey(string key) {
            // Invalid keys are dropped without notice and the previous key stays in place.
            if (!utils.validateActKey(key))
            {
                return;
            }

            if (key != null) {
                m_activationKey = key;
            }
        }
        public string getUserActivationKey() { return m_activationKey; }

        public uint getLastErrorCode() {
            return NativeMethods.getActivationLastErrorCode();
        }
        public string getLastLicenseErrorStr() {
            return NativeMethods.getActivationLastErrorStr();
        }
        #endregion

        //--------------------------------------------------------------
        //call when user click activate button
        public void activateButtonClick()
        {
            // Cleared first so the flag can never be left set while the click does nothing.
            m_activateUserClickFlag = false;
            licenseTimer.Stop();

            // If a check is already running, the click is ignored and the timer stays stopped
            // until that check completes and restarts it.
            if (!checkLicensePeriodicBGWorker.IsBusy)
            {
                m_activateUserClickFlag = true;
                checkLicensePeriodicBGWorker.RunWorkerAsync();
            }
        }

        //--------------------------------------------------------------
        //used to activate - after user obtained a key
        public void activateLicenseNow(string manualActivationKey, bool waitTillDone) {
            // A null key keeps the previous manual flag and reuses the last stored key.
            if(manualActivationKey != null) { setManualActKey(true); }
            
            m_activateUserClickFlag = false;
            licenseTimer.Stop();


            //wait for current transaction to finish
            //otherwise, doesn't always work from first time
            while (isBusy() == true) {
                Application.DoEvents();
            }

            //add key as activation key
            m_activateUserClickFlag = true;
            // The flag is set before storing the key so the worker forces activation with the new
            // key.
            setUserActivationKey(manualActivationKey);
            checkLicensePeriodicBGWorker.RunWorkerAsync();

            // With waitTillDone the call returns only after the completed handler has run, so
            // getLastErrorCode reflects this attempt.
            if (waitTillDone) {
                while (isBusy() == true) {
                    Application.DoEvents();
                }
            }
        }

        //--------------------------------------------------------------
        public bool isBusy() {
            return checkLicensePeriodicBGWorker.IsBusy;
        }
        #endregion
    }
}
