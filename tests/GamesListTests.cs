using System.IO;
using System.Linq;
using common;
using GuiLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Applications tab's jobs, through Main as the window calls it.
    /// </summary>
    public class GamesListTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own started Main.
        /// </summary>
        private readonly Main m_main = TestEnvironment.StartMain();

        private static GameItem Game(string exactName, string friendlyName, ERenderMode mode = ERenderMode.e_rm_dGpu, bool hp = false)
        {
            return new GameItem(exactName, friendlyName, mode, hp, true);
        }

        private GameItem Listed(string friendlyName)
        {
            return m_main.getGamesList().FirstOrDefault(g => g.FriendlyName == friendlyName);
        }

        private static string LocalIni()
        {
            return File.ReadAllText(TestEnvironment.UserFile(GeneralData.c_localLucidloaderIni));
        }

        private static string LocalXml()
        {
            return File.ReadAllText(TestEnvironment.UserFile(GeneralData.c_localUserSettingsXML));
        }

        [Fact]
        public void AddedGamesAreStoredAndTheListStaysSortedByFriendlyName()
        {
            // The exact name is stored lower-case: "Zork.EXE" becomes "zork.exe" in the list and
            // as the ini section.
            Assert.Equal(Main.EGameError.OK, m_main.addGame(Game("Zork.EXE", "Zork", ERenderMode.e_rm_iGpu)));
            Assert.Equal(Main.EGameError.OK, m_main.addGame(Game("alpha.exe", "Alpha")));
            string[] expected = { "Alpha", "Crysis", "Half-Life 2", "Media Player", "Zork" };
            Assert.Equal(expected, m_main.getGamesList().Select(g => g.FriendlyName));

            // Reloading from the files proves the games were stored, not only kept in memory.
            m_main.loadConfigurationFiles();

            Assert.Equal(expected, m_main.getGamesList().Select(g => g.FriendlyName));
            Assert.Equal("zork.exe", Listed("Zork").ExactName);
            Assert.Equal(ERenderMode.e_rm_iGpu, Listed("Zork").RenderMode);
            Assert.Contains("[zork.exe]", LocalIni());
        }

        [Fact]
        public void InvalidOrTakenNamesAreRefusedAndNothingIsStored()
        {
            // Refused: a blank friendly name, a .bat exact name, and exact or friendly names
            // already taken in another case. Nothing is written, so the local XML never appears.
            string iniBefore = LocalIni();
            Assert.Equal(Main.EGameError.APP_FRIENDLY_INVALID, m_main.addGame(Game("new.exe", "  ")));
            Assert.Equal(Main.EGameError.APP_EXACT_INVALID, m_main.addGame(Game("new.bat", "New")));
            Assert.Equal(Main.EGameError.APP_EXISTS, m_main.addGame(Game("CRYSIS.exe", "Another")));
            Assert.Equal(Main.EGameError.APP_FRIENDLY_EXISTS, m_main.addGame(Game("other.exe", "crysis")));

            Assert.Equal(3, m_main.getGamesList().Count);
            Assert.Equal(iniBefore, LocalIni());
            Assert.False(File.Exists(TestEnvironment.UserFile(GeneralData.c_localUserSettingsXML)));
        }

        [Fact]
        public void EditingChangesNameGpuActiveAndHpAndSurvivesAReload()
        {
            GameItem crysis = Listed("Crysis");
            Assert.Equal(Main.EGameError.OK, m_main.editGame(crysis, Game("crysis.exe", "Crysis Warhead", ERenderMode.e_rm_iGpu, true)));
            m_main.loadConfigurationFiles();
            GameItem media = Listed("Media Player");
            media.IsGameActive = false;
            GameItem info;
            m_main.getGameInfoByFriendlyName(media.FriendlyName, out info);
            // Passing null as the old game still applies the edit: Media Player reads back
            // inactive after the reload.
            Assert.Equal(Main.EGameError.OK, m_main.editGame(null, info));
            // a rename in case only keeps the GPU and HP chosen with it
            Assert.Equal(Main.EGameError.OK, m_main.editGame(Listed("Half-Life 2"), Game("HL2.exe", "Half-Life 2", ERenderMode.e_rm_iGpu, true)));

            m_main.loadConfigurationFiles();

            GameItem edited = Listed("Crysis Warhead");
            Assert.NotNull(edited);
            Assert.Null(Listed("Crysis"));
            Assert.Equal(ERenderMode.e_rm_iGpu, edited.RenderMode);
            Assert.True(edited.IsHPOn);
            Assert.True(edited.IsGameActive);
            Assert.False(Listed("Media Player").IsGameActive);
            Assert.Equal(ERenderMode.e_rm_iGpu, Listed("Half-Life 2").RenderMode);
            Assert.True(Listed("Half-Life 2").IsHPOn);
        }

        [Fact]
        public void EditingTheExactNameOfADefaultGameReplacesIt()
        {
            // A default game's old exact name stays in the local ini marked CHECKED_AS_DELETED = 1
            // instead of being removed.
            Assert.Equal(Main.EGameError.OK, m_main.editGame(Listed("Half-Life 2"), Game("hl2_new.exe", "Half-Life 2 New")));
            m_main.loadConfigurationFiles();

            Assert.Equal("hl2_new.exe", Listed("Half-Life 2 New").ExactName);
            Assert.Null(m_main.getGamesList().FirstOrDefault(g => g.ExactName == "hl2.exe"));
            Assert.Contains("CHECKED_AS_DELETED = 1", LocalIni());
        }

        [Fact]
        public void RemovingDeletesAUserGameAndHidesADefaultOneUntilItIsAddedAgain()
        {
            // A user game leaves both files; a removed default keeps its ini section, is hidden
            // from the list, and returns when added again.
            m_main.addGame(Game("mine.exe", "Mine"));
            Assert.Equal(Main.EGameError.OK, m_main.removeGame(Listed("Mine")));
            Assert.Equal(Main.EGameError.OK, m_main.removeGame(Listed("Crysis")));
            m_main.loadConfigurationFiles();

            Assert.DoesNotContain("mine", LocalIni());
            Assert.DoesNotContain("Mine", LocalXml());
            Assert.Null(Listed("Crysis"));
            Assert.Contains("[crysis.exe]", LocalIni());

            Assert.Equal(Main.EGameError.OK, m_main.addGame(Game("crysis.exe", "Crysis")));
            m_main.loadConfigurationFiles();
            Assert.Equal("crysis.exe", Listed("Crysis").ExactName);
        }
    }
}
