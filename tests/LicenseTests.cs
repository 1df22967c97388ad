using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using common;
using common.Custom_enums;
using GuiLogic;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// License, activation and About, behind the driver stand-in that refuses every activation.
    /// </summary>
    public class LicenseTests
    {
        private readonly Main m_main = TestEnvironment.StartMain();

        /// <summary>
        /// Records what the license workers hand back to the GUI logic.
        /// </summary>
        private class RecordingGuiLogic : GuiLogicInterface
        {
            public readonly List<int> ExpirationMessages = new List<int>();
            public int ActivationResults;
            public bool ShowExpirationMessages = true;

            public void handleRenderingOnGpuChanged() { }
            public void updateGPUs() { }
            public void checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e, bool needToSendFullInfo) { ActivationResults++; }
            public void sendFullInfoPeriodicBGWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e) { }
            public void handleLicenseChangeEvent() { }
            public void setStartActiveTime() { }
            public bool getIsBelrirelActive() { return false; }
            public bool PopLicenseExpirationMsg(int daysLeft) { ExpirationMessages.Add(daysLeft); return ShowExpirationMessages; }
            public void presentPromotionMsg(string[] msg) { }
        }

        [Fact]
        public void AboutTextShowsTheVersionTheLicenseAndTheStoredKey()
        {
            // The key is stored encoded with getStringEnc; the About text must show it decoded.
            utils.setRegistryString("ActivationKey", utils.getStringEnc("ABCDE-12345-FGHIJ-67890-KLMNO"));

            string about = m_main.getAboutText();

            Assert.Contains(VersionInfo.fullVersion, about);
            Assert.Contains("License Not Activated - 0 days left.", about);
            Assert.Contains("ACTIVATION_KEY ABCDE-12345-FGHIJ-67890-KLMNO", about);
        }

        [Fact]
        public void KeysInAWrongFormatAreRefusedBeforeActivation()
        {
            // Hyphen-joined groups such as ABCD-1234-EFGH pass validateActKey; a space, a leading
            // hyphen or null fail. isNewActivationKey takes five groups of five, lower case
            // included, but not the three-group key.
            Assert.True(utils.validateActKey("ABCD-1234-EFGH"));
            Assert.False(utils.validateActKey("ABCD 1234"));
            Assert.False(utils.validateActKey("-ABCD-1234"));
            Assert.False(utils.validateActKey(null));
            Assert.True(utils.isNewActivationKey("abcde-12345-FGHIJ-67890-KLMNO"));
            Assert.False(utils.isNewActivationKey("ABCD-1234-EFGH"));
        }

        [Fact]
        public void ActivationReachesTheDriverWhichRefusesIt()
        {
            // UpdateServer makes the server reachable, so activation goes on to wait for it;
            // without one the click gives e_as_NoInternet.
            using (new UpdateServer())
            {
                bool showLastError;
                Assert.Equal(Main.EActivateStatus.e_as_waitForServer, m_main.licenseCenterActivateClick("ABCDE-12345-FGHIJ-67890-KLMNO", out showLastError));
            }
            // The refusal leaves a non-zero error code other than c_ErrActivateCleaner, and an
            // error text.
            Assert.NotEqual(0u, m_main.getLastLicenseErrorCode());
            Assert.NotEqual(Main.c_ErrActivateCleaner, (int)m_main.getLastLicenseErrorCode());
            Assert.NotEmpty(m_main.getLastLicenseErrorStr());

            m_main.activateLicenseNow("ABCDE-12345-FGHIJ-67890-KLMNO", true);
            // activateLicenseNow finishes in the background; wait until it has set
            // LastActivationString.
            Assert.True(TestEnvironment.WaitFor(() => m_main.LastActivationString != null && m_main.LastActivationString.Length > 0));
            Assert.Equal(ELicenseStatus.e_ls_not_activated, m_main.LicenseStatus);
            Assert.False(m_main.getVirtu());

            // the start-up check, not a user click, left a retry a day later
            object worker = typeof(Main).GetField("m_activationWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_main);
            System.Timers.Timer retry = (System.Timers.Timer)typeof(ActivationBGWorker2).GetField("licenseTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(worker);
            Assert.True(retry.Enabled);
            Assert.Equal(ActivationBGWorker2.c_day, retry.Interval);
        }

        [Fact]
        public void WithoutInternetActivationReportsItAndNoReminderPops()
        {
            bool showLastError;
            Assert.Equal(Main.EActivateStatus.e_as_NoInternet, m_main.licenseCenterActivateClick("ABCDE-12345-FGHIJ-67890-KLMNO", out showLastError));
            // Without a server no reminder pops; with one the same call returns true.
            Assert.False(m_main.PopLicenseExpirationMsg(0));

            using (new UpdateServer())
            {
                Assert.True(m_main.PopLicenseExpirationMsg(0));
            }
        }

        [Fact]
        public void ExpirationRemindersShowOnTheFirstCheckAndWhenADayMarkIsCrossed()
        {
            RecordingGuiLogic guiLogic = new RecordingGuiLogic();
            ActivationBGWorker2 worker = new ActivationBGWorker2(guiLogic);
            Assert.True(TestEnvironment.WaitFor(() => guiLogic.ActivationResults > 0));
            // Constructing the worker starts a check at once, and that first check pops a reminder
            // with 0 days.
            Assert.Equal(new[] { 0 }, guiLogic.ExpirationMessages);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GeneralData.c_BelrirelDriver_RegPath))
            {
                key.SetValue("DM", "10");
            }
            // Of 9, 7, 6, 3 and 2 days, only 7, 3 and 2 add a reminder.
            worker.popMsg(9);
            worker.popMsg(7);
            worker.popMsg(6);
            worker.popMsg(3);
            worker.popMsg(2);
            Assert.Equal(new[] { 0, 7, 3, 2 }, guiLogic.ExpirationMessages);
        }
    }
}
