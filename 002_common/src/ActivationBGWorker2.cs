/*
 * Runs license activation in the background. A timer decides when to check, a BackgroundWorker
 * calls the native activation, and the completion handler reschedules, reports failed attempts and
 * passes the result to whichever GUI object built the instance. Each constructor calls Start, so
 * the first tick follows almost at once; after that the timer is re-armed one day ahead while the
 * license is not activated. The activation key field is shared by the tick, the worker, the
 * completion handler and the user-triggered path. Values under the current user's registry key
 * hold the first-run time, a restart request and the last expiry reminder shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Timers;
using common;
using Microsoft.Win32;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// Exactly one of the two interface fields is set, depending on which constructor ran. The
    /// completion handler prefers the GUI logic one, and expiry reminders are only shown through
    /// it.
    /// </summary>
    public class ActivationBGWorker2 
    {
        public const int c_intervalOnError = 3600; // 1 hour in Seconds
        /// <summary>
        /// Used as System.Timers.Timer.Interval, which is in milliseconds, so the first tick comes
        /// about 10 ms after Start.
        /// </summary>
        public const int c_intervalOnStart = 10;
        public const int c_updateBaloonTipDuration = 60 * 1000; // 1 Minute

        /// <summary>
        /// Registry value name for the encoded first-run timestamp, written when none exists and
        /// read by ShouldActivateNow.
        /// </summary>
        const string c_belrirelActivation_Regkey = "LA"; // BelrirelActivation
        /// <summary>
        /// Registry value name for the days-left count at which the last expiry reminder was
        /// accepted; popMsg compares new counts against it.
        /// </summary>
        const string c_dayMark_Regkey = "DM"; // DayMark

        /// <summary>
        /// The quoted '/' and ':' stay literal in every culture, and the same pattern, two spaces
        /// included, is used for writing and for ParseExact. If it changes, stored values no longer
        /// parse, ShouldActivateNow catches the exception and returns true.
        /// </summary>
        const string c_dateTimeFormat = "dd'/'MM'/'yyyy  HH':'mm':'ss";
        /// <summary>
        /// When this value is "1", ShouldActivateNow forces an attempt, and the worker deletes the
        /// value and loads the key from the backup file, so one run consumes the request.
        /// </summary>
        const string c_cleanerActivateAfterRestart_RegKey = "activateLicenseAfterRestart";  //!!! its in BelrirelCleaner *Constructor too!!! (registrationRegHandler.cs)

        
        
        public const int c_intervalNextCheck = 3600; // one hour in Seconds
        public const int c_3_Days = 3;
        public const int c_7_Days = 7;
        public const int c_14_Days = 14;
        public const int c_21_Days = 21;
        public const int c_28_Days = 28;
        public const int c_30_Days = 30;
        public const int c_0_days = 0;
        /// <summary>
        /// 24*60*60*1000 = 86,400,000 ms, used directly as the timer interval for daily re-checks.
        /// </summary>
        public const int c_day = (24 * 60 * 60 * 1000); // one day (24h,60m,60s,1000Ms millisecond) in milliseconds



        public const string c_evalLicense = "License Not Activated - {0} days left.";
        public const string c_fullLicense = "License Activated";
        public const string c_fullLicenseTimeLimit = "License Activated - {0} days left.";
        public const string c_noLicense = "Disabled License";



        public const string c_evalLicense_toolTip = @"Click on ""Activate"" to acquire a license";
        public const string c_fullLicense_toolTip = "";
        public const string c_noLicense_toolTip = @"Click on ""Activate"" to acquire a license";


        /// <summary>
        /// RunWorkerAsync on a busy worker throws, which is why the launch paths check isBusy or
        /// hold padlock.
        /// </summary>
        private System.ComponentModel.BackgroundWorker checkLicensePeriodicBGWorker;
        /// <summary>
        /// Ticks run on a thread-pool thread; the handler stops the timer first and re-arms it only
        /// where the license is still not activated.
        /// </summary>
        private System.Timers.Timer licenseTimer;

        /// <summary>
        /// Passed to every native status and activation call; null means no user key.
        /// setUserActivationKey turns "" into null, and a failed attempt clears it.
        /// </summary>
        private string m_activationKey;
        /// <summary>
        /// activateLicenseNow sets this true just before launching the worker, so a failed
        /// user-triggered attempt does not re-arm the daily timer; each timer tick resets it to
        /// false.
        /// </summary>
        private bool m_activateUserClickFlag;
        private bool m_manualActivationKey;

        private MainFormsInterface m_mainFormsInst;
        private GuiLogicInterface m_mainGuiLogicInterface;



        /// <summary>
        /// Static, so every instance shares it; it keeps a status check and the worker launch
        /// together between timer ticks and activateLicenseNow.
        /// </summary>
        private static readonly object padlock = new object();

        public ActivationBGWorker2(MainFormsInterface mainFormIn)   // from Gui
        {
            m_mainFormsInst = mainFormIn;
            Start();
        }
        
        public ActivationBGWorker2(GuiLogicInterface mainGuiLogicInt)// from GUILogic
        {
            m_mainGuiLogicInterface = mainGuiLogicInt;
            Start();
        }


        public void setActivateUserClickFlag(bool value)
        {
            m_activateUserClickFlag = value;
        }

        public bool getActivateUserClickFlag()
        {
            return m_activateUserClickFlag;
        }

        /// <summary>
        /// If creating the worker or the timer throws, the exception is only logged, and later
        /// calls that use them will fail.
        /// </summary>
        public void Start()
        {
            try
            {
                checkLicensePeriodicBGWorker = new BackgroundWorker();
                checkLicensePeriodicBGWorker.DoWork += new DoWorkEventHandler(checkLicensePeriodicBGWorker_DoWork);
                checkLicensePeriodicBGWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(checkLicensePeriodicBGWorker_RunWorkerCompleted);

                licenseTimer = new System.Timers.Timer();
                licenseTimer.Elapsed += new System.Timers.ElapsedEventHandler(licenseTimer_Elapsed);
                licenseTimer.Interval = c_intervalOnStart;
                licenseTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.write("Exception thrown, in ActivationBGWorkerCtor, in BGWorker/Timer init .\n\t\tMsg is: " + e.Message);
            }




           
        }

        // timer locked
        public void licenseTimer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps a slow tick from overlapping the next one; each later branch
            // decides whether to re-arm.
            licenseTimer.Stop();
            // Marks this run as timer-driven, so the completion handler re-arms the daily timer
            // after a failed attempt.
            m_activateUserClickFlag = false;
            Custom_enums.ELicenseStatus licStatus;

            lock (padlock)
            {
                 licStatus = getLicenseStatus(); 

                // When an attempt starts, the timer stays stopped and the completion handler
                // re-arms it on failure. When the license is activated and no attempt is due,
                // neither branch runs and the timer is not restarted.
                if (ShouldActivateNow())
                {
                    checkLicensePeriodicBGWorker.RunWorkerAsync();
                }
                else if (licStatus != Custom_enums.ELicenseStatus.e_ls_activated)
                {
                    licenseTimer.Interval = c_day; // 24h
                    licenseTimer.Start();
                }

                //SRV local check days to License expiration 
                if ((Custom_enums.ELicenseStatus.e_ls_activated == licStatus) || (Custom_enums.ELicenseStatus.e_ls_not_activated == licStatus))
                {
                    // Only activated and not-activated states get expiry reminders; a disabled
                    // license gets none.
                    ShouldPopMsg();
                }
            }
        }
 
        // this is for new cmd system
        public void checkLicensePeriodicBGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. Any exception, from the registry or from native code,
            // becomes a disabled result, so the completion handler's cast always has a value.
            try
            {
                bool hasLic = getLicenseStatus() == Custom_enums.ELicenseStatus.e_ls_activated;
                // utils.SetInfo gets the activation state from before this attempt.
                utils.SetInfo(hasLic);

                Custom_enums.ELicenseStatus actRes = Custom_enums.ELicenseStatus.e_ls_disabled;



                #region tries to activate on BackupFile if BelrirelCleaner restarted Handling

                // CreateSubKey opens the key, or creates it if it is missing, so reading the
                // restart value does not fail on a missing key.
                RegistryKey baseRegistryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\BelrirelDriver", RegistryKeyPermissionCheck.ReadWriteSubTree);
                string activateLicenseAfterRestart = (string)baseRegistryKey.GetValue(c_cleanerActivateAfterRestart_RegKey);

                if (activateLicenseAfterRestart == "1") // were really Restarted
                {
                    // delete restart regKey
                    baseRegistryKey.DeleteValue(c_cleanerActivateAfterRestart_RegKey);
                    // Replaces any key set earlier, so after a restart the backup-file key is the
                    // one activated.
                    m_activationKey = utils.getActivationKeyFromBackupFile();

                }
                baseRegistryKey.Close();
                #endregion tries to activate on BackupFile if BelrirelCleaner restarted Handling
                // forceActivate is called even when m_activationKey is null; its status is what
                // the completion handler receives.
                actRes = NativeMethods.forceActivate(m_activationKey);

                e.Result = actRes;
            }
            catch (Exception)
            {
                e.Result = Custom_enums.ELicenseStatus.e_ls_disabled;
            }
        }

        // this is for new cmd system
        public void checkLicensePeriodicBGWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            bool success = true;
            Custom_enums.ELicenseStatus activStatus = (Custom_enums.ELicenseStatus)e.Result;

            Logger.Instance.write("bgworker Completed - status 1 =" + Enum.GetName(activStatus.GetType(), activStatus));

            if (activStatus != Custom_enums.ELicenseStatus.e_ls_activated)
            {
                // After a user-triggered failure this handler leaves the timer stopped.
                if (!m_activateUserClickFlag)
                {
                    licenseTimer.Interval = c_day; // 24h

                    licenseTimer.Start();
                }
            }

            // Read after the attempt, so it reflects this forceActivate call.
            uint lastError = NativeMethods.getActivationLastErrorCode();
            //cause error - send server info
            if ((activStatus != Custom_enums.ELicenseStatus.e_ls_activated) || (lastError != 0))
            {

                // A report goes out only when a key was tried. It carries the bulk number, a
                // literal "0", the key and the error code, encoded by utils.getUserInfoStringEnc.
                // An activated status with a non-zero error code still sends a report and passes
                // success=false.
                if (m_activationKey != null && m_activationKey != "")
                {
                    int bulk_num = GpuEnumFuncs.getBulkNum();

                    NativeMethods.SendBadActivationInfo(
                        utils.getUserInfoStringEnc(
                        new System.Collections.Generic.List<System.Object>() { bulk_num, "0", m_activationKey, lastError }
                        )
                    );
                    success = false;
                }
            }

            // After a failure the next periodic attempt and every status check run with a null
            // key.
            if (activStatus != Custom_enums.ELicenseStatus.e_ls_activated && getUserActivationKey() != null)
            {
                clearUserActivationKey();
            }

            if (activStatus == Custom_enums.ELicenseStatus.e_ls_activated)
            {
                //if client was succuessfully activated, there is not need to reminder him to activete loater
                SendInfoBGWorker.clearRegKey();
            }

            // GUI logic gets the success flag, which is false only when a bad-activation report
            // was sent; the form variant only gets the event args.
            if (m_mainGuiLogicInterface != null)
            {
                m_mainGuiLogicInterface.checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(e, success);
            }
            else if (m_mainFormsInst != null)
            {
                m_mainFormsInst.checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(e);
            }
        }

        public Custom_enums.ELicenseStatus getLicenseStatus()
        {
            return NativeMethods.GetLicenseStatus(m_activationKey);
        }


        /// <summary>
        /// True for the activated and not-activated states; false for disabled and any other value.
        /// </summary>
        public bool isVVSyncOnimodeEnabled()
        {

            Custom_enums.ELicenseStatus status = getLicenseStatus();

            switch (status)
            {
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

        #region Utils

        public void setManualActKey(bool value)
        {
            m_manualActivationKey = value;
        }

        public bool isManualActivation()
        {
            return m_manualActivationKey;
        }


        /// <summary>
        /// Turns "" into null, so the completion handler's null check treats an empty key as no
        /// key.
        /// </summary>
        public void setUserActivationKey(String key)
        {
            m_activationKey = key;
            if (key == "")
            {
                m_activationKey = null; // this is a problem in lic which saved from atchivated lic bat file;
            }
        }

        public String getUserActivationKey()
        {
            return m_activationKey;
        }
        public void clearUserActivationKey()
        {
            m_activationKey = null;
        }

        public uint getLastErrorCode()
        {
            return NativeMethods.getActivationLastErrorCode();
        }

        public string getLastLicenseErrorStr()
        {
            return NativeMethods.getActivationLastErrorStr();
        }

        /// <summary>
        /// Blocks the caller while pumping Windows messages with Application.DoEvents until any
        /// running attempt ends, then starts one. A non-null key always starts an attempt. A null
        /// key clears the stored key, and an attempt starts only if the license is not activated.
        /// </summary>
        public void activateLicenseNow(string manualActivationKey, bool waitTillDone)
        {
            if (manualActivationKey != null)
            {
                // The manual flag is set here and is not cleared anywhere in this class.
                setManualActKey(true);
            }

            m_activateUserClickFlag = false;
            while (isBusy())
            {
                Application.DoEvents();
            }
            // Set before the launch, so the completion handler treats a failure as user-driven and
            // leaves the daily timer stopped.
            m_activateUserClickFlag = true;


            setUserActivationKey(manualActivationKey);
            
            lock (padlock)
            {
                if (manualActivationKey != null)
                {
                    checkLicensePeriodicBGWorker.RunWorkerAsync();
                }
                else if (getLicenseStatus() != Custom_enums.ELicenseStatus.e_ls_activated) 
                {
                    checkLicensePeriodicBGWorker.RunWorkerAsync();
                }
            }
            // Pumps messages again until the worker no longer reports busy.
            if (waitTillDone)
            {
                while (isBusy())
                {
                    Application.DoEvents();
                }
            }
        }

        #endregion Utils
        public bool isBusy()
        {
            return checkLicensePeriodicBGWorker.IsBusy;
        }

        public void setBelrirelActivationRegKey(DateTime firstActivationTime)
        {
            try
            {
                // The invariant culture keeps digits and separators identical to what
                // ShouldActivateNow parses.
                string firstActivationTimeStr = (firstActivationTime).ToString(c_dateTimeFormat, CultureInfo.InvariantCulture);

                RegistryKey baseRegistryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\BelrirelDriver", RegistryKeyPermissionCheck.ReadWriteSubTree);
                // Stored encoded; ShouldActivateNow decodes it with utils.getStringDec before
                // parsing. Exceptions are swallowed, so after a failed write the next check tries
                // to store the time again.
                string firstActivationTimeStrAsStored = utils.getStringEnc(firstActivationTimeStr);
                baseRegistryKey.SetValue(c_belrirelActivation_Regkey, firstActivationTimeStrAsStored);
                baseRegistryKey.Close();
                Logger.Instance.write("setting activation registry key  : " + firstActivationTimeStr);
            }
            catch (Exception) 
            {
            }
        }

        /// <summary>
        /// Never true when activated. Otherwise true on the first run (no stored timestamp), on
        /// native day counts 0, 7, 14 or 28, once 30 days have passed since the first run while not
        /// activated, or when a restart asked for it. Any exception returns true, so a failure
        /// leads to an attempt.
        /// </summary>
        bool ShouldActivateNow()
        {
            try
            {
                bool result = true;
                Custom_enums.ELicenseStatus actStatus = getLicenseStatus();
                if(actStatus == Custom_enums.ELicenseStatus.e_ls_activated)
                {
                    return false;
                }

                int dayCount = NativeMethods.GetDayCount();
                DateTime currentTime = DateTime.Now;

                RegistryKey baseRegistryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\BelrirelDriver", RegistryKeyPermissionCheck.ReadWriteSubTree);
                string firstActivationTimeStrAsStored = (string)baseRegistryKey.GetValue(c_belrirelActivation_Regkey);
                
                string activateLicenseAfterRestart = (string)baseRegistryKey.GetValue(c_cleanerActivateAfterRestart_RegKey);

                if (firstActivationTimeStrAsStored != null)
                {
                    string firstActivationTimeStr = utils.getStringDec(firstActivationTimeStrAsStored);
                    DateTime firstActivationTime = DateTime.ParseExact(firstActivationTimeStr, c_dateTimeFormat, CultureInfo.InvariantCulture);

                    switch (dayCount)
                    {
                        case 0:
                            break;
                        case 7:
                            break;
                        case 14:
                            break;
                        case 28:
                            break;
                        default:
                            result = false;
                            break;
                    }

                    // Compares against today's midnight. A first run at 10:00 on day 0 gives a
                    // threshold of day 30 at 10:00, which midnight reaches only on day 31; from
                    // then on every tick starts an attempt.
                    if(firstActivationTime.AddDays(c_30_Days) <= currentTime.Date && actStatus == Custom_enums.ELicenseStatus.e_ls_not_activated)
                    {
                       result = true;
                    }
                }
                else
                {
                    // The first tick stores the current time and keeps result true, so the very
                    // first run always attempts activation.
                    setBelrirelActivationRegKey(currentTime);
                }

                
                // Only read here; the worker's DoWork deletes this value after loading the backup
                // key.
                if (activateLicenseAfterRestart == "1") // were really Restarted
                {
                    result = true;
                }


                baseRegistryKey.Close();
                return result;
            }
            catch (Exception)
            {
                Logger.Instance.write("ShouldActivateNow failed!");
                return true;
            }


        }

        /// <summary>
        /// Let the User (promptly) know when there are only a few (up to 21) days left till expiration (it doesn't matter what Activation level they have)
        /// </summary>
        public void ShouldPopMsg()
        {
            // The range is 0 to 21 inclusive; a negative count shows nothing. For example, 22 is
            // skipped and 21 goes to popMsg.
            int daysLeft = NativeMethods.getDaysLeft();
            if (-1 < daysLeft && daysLeft <= c_21_Days)
            {
                this.popMsg(daysLeft);
            }
        }

        /// <summary>
        /// Shows at most one reminder per threshold crossing and keeps the last accepted count in
        /// the registry. With no mark, any count pops. A mark above 14 pops once the count reaches
        /// 14, above 7 at 7, above 3 at 3, and from 3 down every further drop pops. Example: with
        /// mark 21, a count of 15 shows nothing, 14 shows and stores 14, and 10 then shows nothing.
        /// </summary>
        public void popMsg(int daysLeft)
        {
            bool dayMarkIs3 = false;

            try
            {
                RegistryKey baseRegistryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\BelrirelDriver", RegistryKeyPermissionCheck.ReadWriteSubTree);
                object dayMarkValue = baseRegistryKey.GetValue(c_dayMark_Regkey);
                // Written with SetValue(int), so it reads back as a boxed int and is parsed from
                // its string form; an unparsable value throws, and the catch drops the reminder.
                string dayMark = (dayMarkValue != null) ? dayMarkValue.ToString() : null;
                if (dayMark != null)
                {
                    int marked_daysLeft = int.Parse(dayMark);
                    if ((marked_daysLeft <= c_3_Days && daysLeft <= (marked_daysLeft - 1))
                            || (marked_daysLeft > c_3_Days && daysLeft <= c_3_Days)
                            || (marked_daysLeft > c_7_Days && daysLeft <= c_7_Days)
                            || (marked_daysLeft > c_14_Days && daysLeft <= c_14_Days))
                    {
                        dayMarkIs3 = true;
                    }
                }
                else
                {
                    dayMarkIs3 = true;
                }


                // The mark is updated only when a GUI logic interface exists and
                // PopLicenseExpirationMsg returns true; otherwise the same reminder is offered
                // again on the next tick.
                if (dayMarkIs3 && m_mainGuiLogicInterface != null && m_mainGuiLogicInterface.PopLicenseExpirationMsg(daysLeft))
                {
                    // Re-queried after the message. If days left went up in the meantime, the mark
                    // is deleted so reminders start again from scratch; otherwise the shown count
                    // is stored.
                    if (NativeMethods.getDaysLeft() <= daysLeft)  //Also in case  empty page mistake
                    {
                        baseRegistryKey.SetValue(c_dayMark_Regkey, daysLeft);
                    }
                    else
                    {
                        baseRegistryKey.DeleteValue(c_dayMark_Regkey, false);
                    }
                }
                // Any registry or parse exception is swallowed, leaving the mark unchanged.
                baseRegistryKey.Close();
            }
            catch (Exception) 
            {
            }


        }

    } // ActivationBGWorker2
} // common
