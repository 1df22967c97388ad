using System;
using System.ComponentModel;
using System.Timers;

namespace common
{
    /// <summary>
    /// Sends the full usage information (bulk number, license state, active time) through the
    /// driver's services once a day, or at once on request, and reports back to the GUI logic.
    /// </summary>
    public class SendInfoBGWorker
    {
        public const double c_sendInterval = 24 * 60 * 60 * 1000; // one day in milliseconds

        private readonly GuiLogicInterface m_guiLogic;
        private readonly BackgroundWorker m_worker = new BackgroundWorker();
        private readonly Timer m_timer = new Timer(c_sendInterval);

        public SendInfoBGWorker(GuiLogicInterface guiLogic)
        {
            m_guiLogic = guiLogic;
            m_worker.DoWork += sendFullInfo_DoWork;
            m_worker.RunWorkerCompleted += sendFullInfo_RunWorkerCompleted;
            m_timer.Elapsed += (sender, e) => sendFullInfoWithoutTimer();
            m_timer.Start();
        }

        /// <summary>
        /// Starts a send now; false when one is already running.
        /// </summary>
        public bool sendFullInfoWithoutTimer()
        {
            if (m_worker.IsBusy)
            {
                return false;
            }
            m_worker.RunWorkerAsync();
            return true;
        }

        private void sendFullInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isActive = m_guiLogic.getIsBelrirelActive();
            if (isActive)
            {
                // closes the running active period so TAT holds it
                SfiCounterUtils.updateActiveTimeRegKeys(false);
            }
            bool sent = utils.SetInfo(NativeMethods.GetLicenseStatus(null) == Custom_enums.ELicenseStatus.e_ls_activated);
            if (sent)
            {
                SfiCounterUtils.setInfoSent();
            }
            m_guiLogic.setStartActiveTime();
            e.Result = sent;
        }

        private void sendFullInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.Instance.write("sendFullInfo completed: " + (e.Error == null ? e.Result : e.Error.Message));
            m_guiLogic.sendFullInfoPeriodicBGWorker_RunWorkerCompleted(e);
        }

        /// <summary>
        /// Once the license is activated the usage counters are no longer needed.
        /// </summary>
        public static void clearRegKey()
        {
            SfiCounterUtils.clearRegKeys();
        }
    }
}
