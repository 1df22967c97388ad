using System;
using System.Diagnostics;
using System.Threading;
using common;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class UpdaterTests : IDisposable
    {
        public UpdaterTests()
        {
            TestEnvironment.EnsureInstalled();
        }

        public void Dispose()
        {
            TestEnvironment.KillUpdaters();
        }

        [Fact]
        public void TheServersDocumentDecidesBetweenFullPartialAndNoUpdate()
        {
            using (new UpdateServer())
            {
                PartialUpdateChecker.getServerUrl("mvp");
                Assert.Equal(PartialUpdateChecker.EShouldUpdate.FullUpdate, PartialUpdateChecker.checkForUpdate());
                // A full update lists a single file.
                Assert.Single(PartialUpdateChecker.s_lastFileList);

                PartialUpdateChecker.getServerUrl("mvp2");
                Assert.Equal(PartialUpdateChecker.EShouldUpdate.PartialUpdate, PartialUpdateChecker.checkForUpdate());
                Assert.Equal(2, PartialUpdateChecker.s_lastFileList.Count);
                Assert.Equal(UpdateFile.EPostAction.Nothing, PartialUpdateChecker.s_lastFileList[0].PostAction);

                PartialUpdateChecker.getServerUrl("green");
                Assert.Equal(PartialUpdateChecker.EShouldUpdate.NoNeedToUpdate, PartialUpdateChecker.checkForUpdate());
            }
            // Outside the server block the URL is unreachable.
            PartialUpdateChecker.getServerUrl("mvp");
            Assert.Equal(PartialUpdateChecker.EShouldUpdate.ConnectionError, PartialUpdateChecker.checkForUpdate());
            Assert.Equal(VersionUpdateChecker.EShouldUpdate.e_su_error, VersionUpdateChecker.checkForUpdate(UpdateServer.UnreachableAddress()));
        }

        [Fact]
        public void CheckNowSchedulesTheNextCheckByItsResult()
        {
            using (UpdateServer server = new UpdateServer())
            {
                // The expected delays are 24 h after mvp, 7 days after virtu and 1 h when
                // unreachable; ±0.1 h (6 min) covers the run time.
                Assert.InRange(HoursToNextCheckAfterCheckNow("mvp", server.Address), 23.9, 24.1);
                Assert.InRange(HoursToNextCheckAfterCheckNow("virtu", server.Address), 7 * 24 - 0.1, 7 * 24 + 0.1);
                // a check asked for now runs even while the scheduled one is days away
                Assert.InRange(HoursToNextCheckAfterCheckNow("mvp", server.Address, 10 * 24), 23.9, 24.1);
            }
            Assert.InRange(HoursToNextCheckAfterCheckNow("mvp", UpdateServer.UnreachableAddress()), 0.9, 1.1);
        }

        [Fact]
        public void AnUnknownProductEndsTheUpdaterWithMinusOne()
        {
            using (Process updater = TestEnvironment.StartUpdater("office"))
            {
                Assert.True(updater.WaitForExit(30000));
                // An exit status keeps only its low 8 bits, so -1 is seen as 255.
                Assert.Equal(-1 & 0xFF, updater.ExitCode);
            }
        }

        /// <summary>
        /// Runs "VeltaLin.exe product checknow" against the server with no check scheduled yet (or
        /// one scheduled hoursAhead) and returns how far ahead it schedules the next check once the
        /// requested one is done.
        /// </summary>
        private static double HoursToNextCheckAfterCheckNow(string product, string serverAddress, int hoursAhead = 0)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GeneralData.c_BelrirelDriver_RegPath))
            {
                // false: a missing value is not an error.
                key.DeleteValue(PartialUpdateChecker.c_timeToCheckUpdate_RegKey, false);
                key.SetValue(PartialUpdateChecker.c_updateServerUrl_RegKey, serverAddress);
                // The updater starts with no restart request pending.
                key.SetValue(GeneralData.c_restartGui, utils.parseBool(false));
            }
            if (hoursAhead > 0)
            {
                // Hours to milliseconds: 240 h is 864,000,000 ms.
                PartialUpdateChecker.setNextTimeToCheckForUpdate(hoursAhead * 3600000.0);
            }
            using (Process updater = TestEnvironment.StartUpdater(product + " checknow"))
            {
                try
                {
                    // Polls for up to 300 × 100 ms = 30 s.
                    for (int i = 0; i < 300; i++)
                    {
                        Thread.Sleep(100);
                        double hours = TestEnvironment.HoursToNextCheck();
                        // The window 0.5 h to 8 days excludes 0 (none stored) and the 240 h
                        // preset, so only a newly written time is accepted.
                        if (hours > 0.5 && hours < 8 * 24)
                        {
                            // The check-now request has been taken once the new time is written.
                            Assert.False(PartialUpdateChecker.getCheckUpdateNowKey());
                            return hours;
                        }
                    }
                    // 0 is outside every expected range, so the caller's InRange fails.
                    return 0;
                }
                finally
                {
                    Thread.Sleep(1000); // lets the updater finish writing the registry before it is killed
                    updater.Kill();
                    updater.WaitForExit();
                }
            }
        }
    }
}
