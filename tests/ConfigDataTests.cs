using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test starts from reset settings and Dispose
    /// runs after each one.
    /// </summary>
    public class ConfigDataTests : IDisposable
    {
        public ConfigDataTests()
        {
            TestEnvironment.ResetSettings();
        }

        public void Dispose()
        {
            TestEnvironment.FailOnMessageBox();
        }

        /// <summary>
        /// getGames fills parallel lists; a name listed twice keeps its last mode here.
        /// </summary>
        private static Dictionary<string, string> GamesByMode()
        {
            List<string> names = new List<string>(), modes = new List<string>();
            ConfigData.getGames(names, new List<bool>(), modes, new List<bool>());
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < names.Count; i++)
            {
                result[names[i]] = modes[i];
            }
            return result;
        }

        [Fact]
        public void ChangedSettingsAndGamesSurviveASaveAndReload()
        {
            Assert.Equal("show", ConfigData.getMainAttrib("in_game_icon_mode"));
            Assert.Equal("D", GamesByMode()["Half-Life 2"]);

            ConfigData.setMainAttrib("in_game_icon_mode", "hide");
            ConfigData.changeTreeView("Half-Life 2", null, ConfigData.c_renderOnGpu, "I");
            // The &, < and > in the friendly name check that saving escapes XML and loading reads
            // it back unchanged.
            ConfigData.addNewGameToXmlTree("tj.exe", "Tom & Jerry: <2>", "1", "0", "D");
            // Crysis is already a default game; adding it again with active "0" and HP "1" must
            // read back inactive with HP on.
            ConfigData.addNewGameToXmlTree("crysis.exe", "Crysis", "0", "1", "I");
            ConfigData.SaveDataToFiles();
            ConfigData.LoadDataFromFiles();

            Assert.Equal("hide", ConfigData.getMainAttrib("in_game_icon_mode"));
            Dictionary<string, string> games = GamesByMode();
            Assert.Equal("I", games["Half-Life 2"]);
            Assert.Equal("D", games["Tom & Jerry: <2>"]);
            Assert.Equal("tj.exe", ConfigData.getExactName("Tom & Jerry: <2>"));
            List<string> names = new List<string>();
            List<bool> active = new List<bool>(), hp = new List<bool>();
            ConfigData.getGames(names, active, new List<string>(), hp);
            Assert.False(active[names.IndexOf("Crysis")]);
            Assert.True(hp[names.IndexOf("Crysis")]);
            Assert.Contains("[hl2.exe]", File.ReadAllText(TestEnvironment.UserFile("localLucidloader.ini")));
            Assert.Contains("hide", File.ReadAllText(TestEnvironment.UserFile("localUserSettings.xml")));
        }

        [Fact]
        public void CorruptSettingsFileIsRestoredFromTheDefaultsWhenTheUserAgrees()
        {
            string question = null;
            MessageBoxWrapper.setShowMessageBoxFunc((texts, buttons) => { question = texts.Caption; return DialogResult.Yes; });
            // Unclosed elements make the defaults file fail to parse, which raises the question.
            File.WriteAllText(TestEnvironment.UserFile("defaultUserSettings.xml"), "<usersettings><victims>");

            ConfigData.LoadDataFromFiles();

            Assert.Contains("defaultUserSettings.xml", question);
            Assert.Equal("show", ConfigData.getMainAttrib("in_game_icon_mode"));
        }

        [Fact]
        public void CorruptIniIsRestoredWithItsXmlAndFreesTheIniMutex()
        {
            ConfigData.setMainAttrib("in_game_icon_mode", "hide");
            ConfigData.SaveDataToFiles();
            MessageBoxWrapper.setShowMessageBoxFunc((texts, buttons) => DialogResult.Yes);
            File.AppendAllText(TestEnvironment.UserFile("defaultLucidloader.ini"), "[noactive.exe]\r\nRENDER_ON_GPU = D\r\n");

            ConfigData.LoadDataFromFiles();

            Assert.Equal("show", ConfigData.getMainAttrib("in_game_icon_mode"));
            // The mutex is tried from another thread because a mutex is re-entrant: a WaitOne on
            // this thread succeeds even if this thread still owned it.
            bool taken = false;
            Thread other = new Thread(() =>
            {
                using (Mutex mutex = new Mutex(false, "belrirelLoaderMutex"))
                {
                    taken = mutex.WaitOne(1000);
                    if (taken)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            });
            other.Start();
            other.Join();
            Assert.True(taken);
        }

        [Fact]
        public void CommentsAndSplitTextInTheSettingsLoad()
        {
            // Two comment nodes in a row must be skipped so the value after them is still read.
            File.WriteAllText(TestEnvironment.UserFile("localUserSettings.xml"),
                "<usersettings><!-- one --><!-- two --><in_game_icon_mode>hide</in_game_icon_mode></usersettings>");

            ConfigData.LoadDataFromFiles();

            Assert.Equal("hide", ConfigData.getMainAttrib("in_game_icon_mode"));
        }

        [Fact]
        public void DuplicateExactNamesInTheSettingsEndTheProgramWithTheirNames()
        {
            File.WriteAllText(TestEnvironment.UserFile("localUserSettings.xml"),
                "<usersettings><victims><Copy><friendly_name>Copy</friendly_name><exact_name>crysis.exe</exact_name></Copy></victims></usersettings>");
            // Throwing with the caption carries the message text out of LoadDataFromFiles, so the
            // test can read which names were duplicated.
            MessageBoxWrapper.setShowMessageBoxFunc((texts, buttons) => { throw new InvalidOperationException(texts.Caption); });

            InvalidOperationException shown = Assert.Throws<InvalidOperationException>(() => ConfigData.LoadDataFromFiles());

            Assert.Contains("duplicate application names", shown.Message);
            Assert.Contains("crysis.exe", shown.Message);
        }
    }
}
