using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using common;
using common.Custom_enums;
using GuiLogic;
using Xunit;

namespace Tests
{
    public class MainTests
    {
        private readonly Main m_main = TestEnvironment.StartMain();

        [Fact]
        public void StartReadsTheCopiedSettingsTheGpusAndTheLicense()
        {
            Assert.True(File.Exists(TestEnvironment.UserFile(GeneralData.c_defaultUserSettingsXML)));
            Assert.Equal(3, m_main.getGamesList().Count);
            Assert.Equal(ERenderMode.e_rm_iGpu, m_main.getMode());
            Assert.False(utils.onlyOneGPU);
            Assert.Equal(ELicenseStatus.e_ls_not_activated, m_main.LicenseStatus);
            Assert.Equal("License Not Activated - 0 days left.", m_main.LicenseText);
        }

        [Fact]
        public void ProductStaysOffWhileTheLicenseSaysItShouldNotRun()
        {
            // setVirtu(true) is refused while the license is not activated, and the refusal shows
            // as e_pm_licenseDisabled.
            m_main.setVirtu(true);

            Assert.False(m_main.getVirtu());
            Assert.Equal(Main.EProblemMsg.e_pm_licenseDisabled, m_main.isProblemRunning());
            Assert.True(m_main.ProblemRunning);
        }

        [Fact]
        public void VirtualVSyncChangesOnlyWhileTheProductIsOnAndThenOnlyAsTheLicenseAllows()
        {
            // Worked case: with the product off ("0"), setVV(false) is ignored and VV stays on as
            // stored; with it on, setVV(true) still reads false, as the license does not allow it.
            ConfigData.setMainAttrib(ConfigData.c_useVirtualVSync, "1");
            ConfigData.setMainAttrib(ConfigData.c_belrirelActive, "0");
            m_main.setVV(false);
            Assert.True(m_main.getVV());

            ConfigData.setMainAttrib(ConfigData.c_belrirelActive, "1");
            m_main.setVV(true);
            Assert.False(m_main.getVV());
        }

        [Fact]
        public void InGameIconStateAndCornerAreStoredInTheSettingsFiles()
        {
            m_main.setInGameIconState(Main.EIconState.e_is_hide);
            m_main.setInGameIconLocation(Main.EIconLocation.e_il_lowerRight);
            // Reloading shows the state and corner were written to the files, not only held in
            // Main.
            m_main.loadConfigurationFiles();

            Assert.Equal(Main.EIconState.e_is_hide, m_main.getInGameIconState());
            Assert.Equal(Main.EIconLocation.e_il_lowerRight, m_main.getInGameIconLocation());
        }

        [Fact]
        public void TrayAndPeriodicCheckSettingsAreStoredAndTheUpdaterIsTold()
        {
            m_main.setMinimizeToTrayState(false);
            m_main.setShouldCheckForUpdates(false);
            m_main.loadConfigurationFiles();

            Assert.False(m_main.getMinimizeToTrayState());
            Assert.False(m_main.getShouldCheckForUpdates());
            // Turning the periodic check off also sets PartialUpdateChecker's never-check flag,
            // and turning it on clears it.
            Assert.True(PartialUpdateChecker.getNeverCheckForUpdates());

            m_main.setShouldCheckForUpdates(true);
            Assert.False(PartialUpdateChecker.getNeverCheckForUpdates());
        }

        [Fact]
        public void ConnectivityAndGpuTooltipsFollowTheDriver()
        {
            Assert.Equal(Main.EConnectivityBitFlag.e_cbf_monitor | Main.EConnectivityBitFlag.e_cbf_iGpu | Main.EConnectivityBitFlag.e_cbf_dGpu,
                m_main.getConnectivityBitFlag());

            string title, text;
            Assert.True(m_main.getToolTipText("iGpu", out title, out text));
            Assert.Equal(GpuEnumFuncs.getGpuName(gpu_index.e_gpu_primary), title);
            Assert.True(m_main.getToolTipText("dGpu", out title, out text));
            Assert.Equal(GpuEnumFuncs.getGpuName(gpu_index.e_gpu_first_aux), title);
            Assert.Equal(GpuEnumFuncs.getGpuDriver(gpu_index.e_gpu_first_aux), text);
            Assert.True(m_main.getToolTipText("powerEnabled", out title, out text));
            Assert.Equal("UNAVAILABLE", text);
            // getGpuInfo joins the adapter name and driver with ", ".
            Assert.Equal(GpuEnumFuncs.getGpuName(gpu_index.e_gpu_first_aux) + ", " + GpuEnumFuncs.getGpuDriver(gpu_index.e_gpu_first_aux),
                m_main.getGpuInfo(ERenderMode.e_rm_dGpu));
        }

        [Fact]
        public void RequestsOnTheSharedKeyReachTheWindowOnce()
        {
            ManualResetEventSlim bringForward = new ManualResetEventSlim(), droppedGame = new ManualResetEventSlim(), openUpdate = new ManualResetEventSlim();
            int updateWindows = 0;
            // The message-box callback throws with its text, so any message box during the test
            // fails it.
            Main.setCallBacks((title, text) => { }, msg => { }, () => { updateWindows++; openUpdate.Set(); }, states => { },
                (texts, buttons) => { throw new InvalidOperationException(texts.Text); }, key => key);
            // Set before monitoring starts, so the window is brought forward only when the flag
            // later turns false.
            utils.setRegistryBoolean(GeneralData.c_openPanel, true);
            ControlPanelRegMonitor.s_handleWindowFunc = () => { if (!utils.getRegistryBoolean(GeneralData.c_openPanel)) bringForward.Set(); };
            // The handler clears dropedGame itself so the next drop can set it again.
            ControlPanelRegMonitor.s_handleDropedGameFunc = () => { utils.setRegistryBoolean("dropedGame", false); droppedGame.Set(); };
            ControlPanelRegMonitor.s_getVersionUpdateFunc = m_main.handleCheckForVersionUpdate;
            ControlPanelRegMonitor.StartMonitoringWindowState();

            utils.setRegistryBoolean("dropedGame", true);
            Assert.True(droppedGame.Wait(5000));
            utils.setRegistryBoolean(GeneralData.c_periodicUpdateCheckExpired, true);
            Assert.True(openUpdate.Wait(5000));
            // The earlier flag changes must not bring the window forward.
            Assert.False(bringForward.IsSet);
            utils.setRegistryBoolean(GeneralData.c_openPanel, false);
            Assert.True(bringForward.Wait(5000));

            // One expired check opens the update window once, and the flag is cleared after it is
            // handled.
            Assert.Equal(1, updateWindows);
            Assert.False(utils.getRegistryBoolean(GeneralData.c_periodicUpdateCheckExpired));
        }

        [Fact]
        public void RestoreToDefaultDropsTheUsersChangesAndGames()
        {
            m_main.setInGameIconState(Main.EIconState.e_is_hide);
            m_main.addGame(new GameItem("mine.exe", "Mine", ERenderMode.e_rm_dGpu, false, true));

            m_main.restoreToDefault();

            Assert.Equal(Main.EIconState.e_is_show, m_main.getInGameIconState());
            Assert.Equal(3, m_main.getGamesList().Count);
            Assert.DoesNotContain("Mine", File.ReadAllText(TestEnvironment.UserFile(GeneralData.c_localUserSettingsXML)));
        }

        [Fact]
        public void ResettingTheWarningsShowsEverySuppressedMessageAgain()
        {
            m_main.setShowPopup(MessageBoxWrapper.c_removeGameButtonClickMsgBox, false);
            Assert.False(m_main.shouldShowPopUp(MessageBoxWrapper.c_removeGameButtonClickMsgBox));

            MessageBoxWrapper.resetAllMessageBoxes();

            Assert.True(m_main.shouldShowPopUp(MessageBoxWrapper.c_removeGameButtonClickMsgBox));
        }

        [Fact]
        public void DriverPowerStateChangesReachTheWindow()
        {
            ManualResetEventSlim powerOff = new ManualResetEventSlim();
            int frontUpdates = 0;
            Main.setCallBacks((title, text) => { }, msg => { }, () => { },
                states =>
                {
                    if (states.ContainsKey(Main.c_GpuPower) && !(bool)states[Main.c_GpuPower]) powerOff.Set();
                    // Interlocked because the count is written from the monitor's callback and
                    // read on the test thread.
                    if (states.ContainsKey(Main.c_virtuEnabled)) Interlocked.Increment(ref frontUpdates);
                },
                (texts, buttons) => { throw new InvalidOperationException(texts.Text); }, key => key);
            PowerRegMonitor.StartMonitoringPowerState();

            using (RegistryKey driverKey = Registry.LocalMachine.CreateSubKey(GeneralData.c_gpuPower_RegPath))
            {
                // GPM_State 0 as a DWORD is the value that reports the GPU powered off.
                driverKey.SetValue("GPM_State", 0, RegistryValueKind.DWord);
            }

            Assert.True(powerOff.Wait(5000));
            Assert.False(m_main.getPowerStatus());

            // the driver's key also reaches RegWatcher, which re-reads the license and saves the
            // settings: wait for that before the next test reloads them
            int updatesBefore = frontUpdates;
            using (RegistryKey driverKey = Registry.LocalMachine.CreateSubKey(GeneralData.c_gpuPower_RegPath))
            {
                driverKey.DeleteValue("GPM_State");
            }
            // The wait's result is not asserted: it only holds the test until the save is done,
            // and the sleep adds a margin.
            TestEnvironment.WaitFor(() => frontUpdates > updatesBefore, 5000);
            Thread.Sleep(500);
        }
    }
}
