using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using common;
using GuiLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Downloading and installing what the update server lists: the updater's dialog and the
    /// control panel's download.
    /// </summary>
    public class UpdateDownloadTests : IDisposable
    {
        private readonly string m_machineDirectory;

        public UpdateDownloadTests()
        {
            TestEnvironment.EnsureInstalled();
            // Same directory that ReinstallDefaults copies into.
            m_machineDirectory = Path.Combine(TestEnvironment.Root, "programdata", "Lucidlogix");
        }

        public void Dispose()
        {
            // Updaters are killed first, so none is still running while the defaults are copied
            // back.
            TestEnvironment.KillUpdaters();
            TestEnvironment.ReinstallDefaults();
        }

        private static Label DownloadWithTheUpdaterDialog(string product)
        {
            // checkForUpdate takes no product; getServerUrl selects it beforehand.
            PartialUpdateChecker.getServerUrl(product);
            PartialUpdateChecker.checkForUpdate();
            UpdateDownloadForm form = new UpdateDownloadForm(product);
            form.Show();
            ((Button)form.Controls["YesButton"]).PerformClick();
            // Found by the name the form gives it; Controls yields null for any other name.
            Label status = (Label)form.Controls["statusaLabel"];
            Assert.True(TestEnvironment.WaitFor(() => status.Visible));
            form.Close();
            return status;
        }

        [Fact]
        public void UpdaterDialogInstallsAPartialUpdateAndKeepsTheOldConfigFiles()
        {
            // Read before the download, to compare with the backup the update leaves.
            string oldDefaults = File.ReadAllText(Path.Combine(m_machineDirectory, GeneralData.c_defaultUserSettingsXML));
            using (new UpdateServer())
            {
                Assert.Equal("Download completed successfully", DownloadWithTheUpdaterDialog("mvp2").Text);
            }

            Assert.Contains("racer.exe", File.ReadAllText(Path.Combine(m_machineDirectory, GeneralData.c_defaultLucidloaderIni)));
            Assert.Contains("<svn_number>29400</svn_number>", File.ReadAllText(Path.Combine(m_machineDirectory, GeneralData.c_defaultUserSettingsXML)));
            Assert.Equal(oldDefaults, File.ReadAllText(Path.Combine(m_machineDirectory, "backup", GeneralData.c_defaultUserSettingsXML)));
            Assert.False(File.Exists(TestEnvironment.UserFile(GeneralData.c_defaultUserSettingsXML)));
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), GeneralData.c_partialUpdateDirectory)));
        }

        [Fact]
        public void UpdaterDialogPutsAFullUpdatesSetupInTempAndStartsIt()
        {
            string setupLog = Path.Combine(Path.GetTempPath(), "BelrirelSetup.log");
            // File.Delete does nothing for a missing file. Deleting first means the wait below
            // only sees this run's log.
            File.Delete(setupLog);
            using (new UpdateServer())
            {
                Assert.Equal("Download completed successfully", DownloadWithTheUpdaterDialog("mvp").Text);
            }

            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), GeneralData.c_softwareUpdateDirectory, "BelrirelSetup.exe")));
            Assert.True(TestEnvironment.WaitFor(() => File.Exists(setupLog)));
            Assert.Contains("/sp- /verysilent", File.ReadAllText(setupLog));
        }

        [Fact]
        public void NeverCheckBoxStopsTheUpdatersScheduledChecks()
        {
            // The choice is in the registry by the time the form is disposed.
            using (UpdateDownloadForm form = new UpdateDownloadForm("mvp"))
            {
                ((CheckBox)form.Controls["neverCheckForUpdates"]).Checked = true;
            }
            Assert.True(PartialUpdateChecker.getNeverCheckForUpdates());

            using (UpdateServer server = new UpdateServer())
            {
                // 0 makes a check due at once, so only the never setting keeps the updater from
                // asking the server.
                PartialUpdateChecker.setNextTimeToCheckForUpdate(0);
                using (Process updater = TestEnvironment.StartUpdater("mvp"))
                {
                    Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.HoursToNextCheck() > 24));
                    Thread.Sleep(1000); // lets the updater finish writing the registry before it is killed
                }
                Assert.Equal(0, server.RequestCount);
            }
            // The registry is shared by the whole run, so the setting is put back for later tests.
            utils.setNeverCheckForUpdate(false);
        }

        [Fact]
        public void ControlPanelDownloadsAPartialUpdateThatTheUpdaterItStartsRestartsItFor()
        {
            Main main = TestEnvironment.StartMain();
            Main.DownloadCompletionStatusEnum? reported = null;
            int lastPercent = 0;
            // Both flags start in a known state, so the final wait sees the updater's own changes.
            utils.setRegistryBoolean(GeneralData.c_restartGui, false);
            utils.setRegistryBoolean(GeneralData.c_openPanel, true);
            // a check is due, so the updater the panel starts writes its next check at once and
            // so notices the restart request the download leaves
            PartialUpdateChecker.setNextTimeToCheckForUpdate(0);
            using (new UpdateServer())
            {
                main.setCallBacksSwDownload((text, percent) => lastPercent = percent, () => reported = main.SwUpdateDownloadStatus);
                // a cancel asked for earlier does not stop the next download after its first file
                main.SwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.CancelCompleted;
                main.StartUpdateDownload(null);
                Assert.True(TestEnvironment.WaitFor(() => reported != null));
            }

            Assert.Equal(Main.DownloadCompletionStatusEnum.PartialSuccess, reported);
            Assert.Equal(100, lastPercent);
            Assert.Contains("racer.exe", File.ReadAllText(Path.Combine(m_machineDirectory, GeneralData.c_defaultLucidloaderIni)));
            Assert.True(File.Exists(Path.Combine(m_machineDirectory, "backup", GeneralData.c_defaultLucidloaderIni)));
            // the updater the panel started takes the restart request and ends
            Assert.True(TestEnvironment.WaitFor(() => !utils.getRegistryBoolean(GeneralData.c_openPanel) &&
                !utils.getRegistryBoolean(GeneralData.c_restartGui) && TestEnvironment.UpdaterProcesses().Length == 0, 30000));

            // The server is gone and the URL is unreachable, so the second download reports no
            // connection.
            reported = null;
            main.setCallBacksSwDownload((text, percent) => lastPercent = percent, () => reported = main.SwUpdateDownloadStatus);
            main.StartUpdateDownload(null);
            Assert.True(TestEnvironment.WaitFor(() => reported != null));
            Assert.Equal(Main.DownloadCompletionStatusEnum.NoInternetConnection, reported);
            Thread.Sleep(3000); // lets the updater started again finish its start before it is killed
        }

        [Fact]
        public void RestartRequestIsTakenOnceAndEndsTheParentProcess()
        {
            // A copy of sleep under this name stands as the parent that the updater's third
            // argument names.
            string parentCopy = Path.Combine(TestEnvironment.Root, "mvpguistandin");
            File.Copy("/bin/sleep", parentCopy, true);
            utils.setRegistryBoolean(GeneralData.c_restartGui, false);
            // Sleeps 600 s, so it only ends in time if the updater ends it.
            using (Process parent = TestEnvironment.Start(parentCopy, "600"))
            using (Process updater = TestEnvironment.StartUpdater("mvp 2 mvpguistandin"))
            {
                // Gives the updater time to start before the restart request is written.
                Thread.Sleep(3000);
                utils.setRestartGuiRegKey();

                Assert.True(updater.WaitForExit(20000));
                Assert.True(parent.WaitForExit(5000));
            }
            // Both flags cleared shows the request was taken once.
            Assert.False(utils.getRegistryBoolean(GeneralData.c_restartGui));
            Assert.False(utils.getRegistryBoolean(GeneralData.c_openPanel));
        }
    }
}
