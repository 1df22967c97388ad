/*
 * Keeps the program's user settings in memory as an off-screen WinForms TreeView and moves them
 * between that tree and two XML files and two INI files in the user profile directory.
 * LoadDataFromFiles fills the tree from the default and local XML files first, then merges the INI
 * sections into the same tree, so the XML load must come before the INI load. Callers then read
 * and change game, default and general attributes through static accessors that all start from the
 * usersettings root node. SaveDataToFiles writes the INI, then the XML, then reloads the INI. A
 * named mutex guards INI access across processes, and padlock serializes some of the tree
 * accessors within one process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace common
{
    /// <summary>
    /// Contains all the caching of the configuration, and is the sole authority to load the xml and ini files
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Product name used in the error dialog title and in the English fallback text of
        /// HandleCorruptFile; it stays null until a caller assigns it.
        /// </summary>
        public static string s_GuiName = null;
        /// <summary>
        /// Names of tree nodes and INI keys. TreeNodeCollection lookups by string key and
        /// ContainsKey match the node Name ignoring case, so these lowercase names find nodes
        /// whatever case the stored Name has.
        /// </summary>
        public const string c_renderOnGpu = "render_on_gpu";
        /// <summary>
        /// Name of the root's child that holds the default attribute values. Callers also pass it
        /// as a friendly name to address those defaults instead of a game.
        /// </summary>
        public const string c_default = "default";
        public const string c_active = "active";
        /// <summary>
        /// Name of the single root node of the tree. getVictimNode, getDefaultNode and every main
        /// and general accessor start their lookups from it.
        /// </summary>
        public const string c_userSettings = "usersettings";

        /// <summary>
        /// Keys kept directly under the usersettings root or in the general node. belrirel_active
        /// is the one general INI key that LoadDataFromIni moves to the root instead of the general
        /// node.
        /// </summary>
        public const string c_belrirelActive = "belrirel_active";
        public const string c_guiLog = "gui_log";
        public const string c_useVirtualVSync = "use_virtual_vsync";
        public const string c_useHyperformance = "use_hyperformance";
        public const string c_minimizeGuiToTray = "minimize_gui_to_tray";
        public const string c_shouldCheckForUpdates = "should_check_for_updates";
        public const string c_language = "language";
        public const string c_license = "license";

        /// <summary>
        /// Per-game attribute names, stored as children of each game node under victims. A game
        /// whose checked_as_deleted value is "1" is skipped by getGames and is always written to
        /// the local INI by SaveDataToIni.
        /// </summary>
        public const string c_GPUs = "GPUs";
        public const string c_checkedAsDeleted = "checked_as_deleted";
        public const string c_useHyperformanceForThisGame = "use_hyperformance_for_this_game";

        /// <summary>
        /// INI section names. LoadDataFromIni skips the driver section, sends general keys to the
        /// tree's root and general node, and treats every other section as one game.
        /// </summary>
        public const string c_general = "general";
        public const string c_driver = "driver";
        /// <summary>
        /// exact_name holds the lowercased section name with '/' turned into '\'. friendly_name is
        /// the display text most public accessors use to find a game.
        /// </summary>
        public const string c_exactName = "exact_name";
        public const string c_friendlyName = "friendly_name";

        /// <summary>
        /// Value written for render_on_gpu when a game has none, both when the INI is merged and
        /// when games are listed.
        /// </summary>
        public const string c_defaultRenderingGpu = "D";
        /// <summary>
        /// Each checker is built from paths computed when the class is first initialized, so
        /// GeneralData.m_synozoUserProfileDirectory must already hold its value by then.
        /// UpdateTimeStamp is called on the INI checker after each INI load or save, and on the XML
        /// checker after each XML load or save.
        /// </summary>
        public static MultiFileTimeChecker m_IniUpdateChecker = new MultiFileTimeChecker(new List<string> { GetDefaultBelrirelIniPath(),
              GetLocalBelrirelIniPath() });
        public static MultiFileTimeChecker m_XmlUpdateChecker = new MultiFileTimeChecker(new List<string> { GetDefaultUserSettingsXmlPath(),
              GetLocalUserSettingsXmlPath() });

        /// <summary>
        /// The two mode values accepted by changeTreeView, removeAttribFromTree and the
        /// mode-specific lookups. Any other mode, including null, is treated as no mode, and the
        /// attribute then sits directly under the game node.
        /// </summary>
        public static string[] c_knownRenderingGpuValues = new string[] { "D", "I" };
        /// <summary>
        /// Current rendering GPU, used to filter games and to pick mode-specific attributes. The
        /// starting text "unknown" is not in c_knownRenderingGpuValues, so until it is set no mode
        /// node is consulted. The mode-filtered lists then match only games whose render_on_gpu is
        /// that same text.
        /// </summary>
        public static string m_renderingOnGpu = "unknown";
        public static string RenderingOnGpu
        {
            get { return ConfigData.m_renderingOnGpu; }
            set { ConfigData.m_renderingOnGpu = value; }
        }

        /// <summary>
        /// Named mutex, created without initial ownership, so every process that opens the same
        /// name shares it. It is taken around the INI reads and writes in restorAllFilesFromBackup,
        /// LoadDataFromIni, SaveDataToIni, getBelrirelActiveFromFile and setBelrirelActiveInFile.
        /// </summary>
        static Mutex belrirelLoaderMutex = new Mutex(false, "belrirelLoaderMutex");
        /// <summary>
        /// In-process lock taken by SaveDataToFiles and by the main, optional and general attribute
        /// accessors; other accessors touch the tree without it. Monitor locks are reentrant, so
        /// setMainAttrib called from LoadDataFromIni inside SaveDataToFiles does not block.
        /// </summary>
        static readonly object padlock = new object();
        /// <summary>
        /// Off-screen TreeView used as the in-memory settings store. Each node's Name is its key,
        /// and an attribute node's first child carries the value in both Name and Text. Only
        /// showTreeView ever puts it on a form.
        /// </summary>
        static System.Windows.Forms.TreeView dataTreeView = new System.Windows.Forms.TreeView();

        /// <summary>
        /// The default files are the ones refreshed from the program data directory. The local
        /// files are what SaveDataToIni and SaveDataToXml write.
        /// </summary>
        private static string GetDefaultBelrirelIniPath()
        {
            return GeneralData.m_synozoUserProfileDirectory + '\\' + "defaultLucidloader.ini";
        }

        private static string GetLocalBelrirelIniPath()
        {
            return GeneralData.m_synozoUserProfileDirectory + '\\' + "localLucidloader.ini";
        }

        private static string GetDefaultUserSettingsXmlPath()
        {
            return GeneralData.m_synozoUserProfileDirectory + '\\' + "defaultUserSettings.xml";
        }

        private static string GetLocalUserSettingsXmlPath()
        {
            return GeneralData.m_synozoUserProfileDirectory + '\\' + "localUserSettings.xml";
        }

        /// <summary>
        /// Opens the default and local INI pair through IniTwoFiles.SafeFactory on every call. The
        /// callers in this class that hold the INI mutex take it before calling.
        /// </summary>
        private static IConfigFile GetConfigFile()
        {
            return IniTwoFiles.SafeFactory(GetDefaultBelrirelIniPath(), GetLocalBelrirelIniPath());
        }

        //////////////////////////////////////////////////////////////////////////
        public static void restorAllFilesFromBackup()
        {
            // Drops both local override files and copies the two default files back from the
            // program data directory, all while holding the INI mutex. File.Delete does not throw
            // when a file is already absent, so a missing local file is accepted.
            belrirelLoaderMutex.WaitOne();

            File.Delete(GeneralData.m_synozoUserProfileDirectory + @"\localLucidloader.ini");
            File.Delete(GeneralData.m_synozoUserProfileDirectory + @"\localUserSettings.xml");
            copyFileFromBackup("defaultUserSettings.xml");
            copyFileFromBackup("defaultLucidloader.ini");
            belrirelLoaderMutex.ReleaseMutex();
        }

        //////////////////////////////////////////////////////////////////////////
        private static void HandleCorruptFile(string exceptionMsg, string fileName)
        {
            // Asks the user whether to restore the defaults after a load failure. Yes runs
            // restorAllFilesFromBackup and returns, so the caller's retry loop loads again. No
            // ends the process with exit code -1, so in that case this method never returns to its
            // caller.
            StringBuilder sb = new StringBuilder();

            // The four resource texts wrap the file name and the exception message in the same
            // order as the English fallback in the else branch.
            if (null != utils.GetDynamicResource)
            {
                sb.Append(utils.GetDynamicResource("HANDLE_CORRUPT_FILE_1"));
                sb.Append(fileName);
                sb.Append(utils.GetDynamicResource("HANDLE_CORRUPT_FILE_2"));
                sb.Append(exceptionMsg);
                sb.Append(utils.GetDynamicResource("HANDLE_CORRUPT_FILE_3"));
                sb.Append(utils.GetDynamicResource("HANDLE_CORRUPT_FILE_4"));
            }
            else
            {
                sb.Append("Problem occurred while loading " + fileName + ".\n\nThe error returned is: \n" + exceptionMsg);
                sb.Append("\n\nWould you like to restore files to default?\n");
                sb.Append("(Pressing \"No\" will quit " + s_GuiName + " Control Panel)");
            }

            // Button1 is the default button, so pressing Enter picks Yes and restores the files
            // rather than quitting.
            DialogResult dlgResult = MessageBoxWrapper.MessageBox(sb.ToString(), s_GuiName + " Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1);
            if (DialogResult.Yes == dlgResult)
            {
                restorAllFilesFromBackup();
            }
            else
            {
                Environment.Exit(-1);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// must be used for debuging only
        public static void showTreeView(string game)
        {
            // Puts the shared dataTreeView on a new 500 by 1000 form and shows it modally,
            // expanded to the given game or to the defaults. A control has one parent, so adding
            // it here takes it from any form it was on before.
            System.Windows.Forms.Form mainForm = new System.Windows.Forms.Form();
            mainForm.SetDesktopLocation(0, 0);
            mainForm.Size = new System.Drawing.Size(500, 1000);
            mainForm.Controls.Add(dataTreeView);
            dataTreeView.Location = new System.Drawing.Point(0, 0);
            dataTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            dataTreeView.Font = new System.Drawing.Font(dataTreeView.Font.FontFamily, 12.0f, System.Drawing.FontStyle.Regular);
            expandGameInTreeView(game);
            mainForm.ShowDialog();
        }

        //////////////////////////////////////////////////////////////////////////
        private static void expandGameInTreeView(string game)
        {
            // Expands the root, then either the default node (for null or "default") or the
            // victims node and the game found by friendly name. A friendly name that matches no
            // game throws.
            System.Windows.Forms.TreeNode treeNode = dataTreeView.Nodes[c_userSettings];
            treeNode.Expand();
            if ((null == game) || game.Equals(c_default))
                treeNode = getDefaultNode();
            else
            {
                treeNode = getVictimNode();
                treeNode.Expand();
                treeNode = findFriendlyNameInXmlTree(game, treeNode);
                if (null == treeNode)
                    throw new Exception("Can't find the game " + game + " in the XML tree. This should never happen.");
            }
            treeNode.Expand();
        }

        //////////////////////////////////////////////////////////////////////////
        public static void LoadDataFromFiles()
        {
            // Entry point for loading. A missing default XML is taken to mean a fresh profile, and
            // both default files are copied from the program data directory. The XML must load
            // before the INI because LoadDataFromIni looks up games in the tree by exact name. Any
            // exception here, including the duplicate check below, goes to utils.ExitWithMessage.
            try
            {
                // Only the existence of the default XML decides whether both default files are
                // copied.
                if (!File.Exists(GetDefaultUserSettingsXmlPath()))
                {
                    copyFileFromBackup("defaultUserSettings.xml");
                    copyFileFromBackup("defaultLucidloader.ini");
                }
                LoadDataFromXml();

                string[] duplicatedExactNames = findDuplicatedExactNameInXmlTree();
                if (duplicatedExactNames.Count() != 0)
                {
                    StringBuilder sb1 = new StringBuilder("localUserSettings.xml file contains duplicate application names:\n");
                    foreach (string name in duplicatedExactNames)
                    {
                        sb1.AppendLine(name);
                    }
                    // Thrown inside the try, so the catch below reports it through
                    // utils.ExitWithMessage. Duplicate exact names are not offered a restore.
                    throw new Exception(sb1.ToString());
                }

                // Only ensures the license messages file exists; nothing from it enters the tree.
                loadlicenseMesagesXML();
                LoadDataFromIni();
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        private static void LoadDataFromXml()
        {
            // Reads the default XML (second argument true) and the local XML (false), lets
            // ConfigXml build one root TreeNode from both, and replaces whatever the tree held. On
            // failure the user is asked to restore. After a restore the loop tries again, and a
            // refusal ends the process, so the loop only leaves once a tree is loaded.
            bool shouldContinue = true;
            while (shouldContinue)
            {
                try
                {
                    XmlNode defaultXmlRootNode = ConfigXml.GetXmlRootNode(GetDefaultUserSettingsXmlPath(), true);
                    XmlNode localXmlRootNode = ConfigXml.GetXmlRootNode(GetLocalUserSettingsXmlPath(), false);

                    TreeNode rootTreeNode = ConfigXml.LoadTreeNodeFromXmls(localXmlRootNode, defaultXmlRootNode);
                    // Clear before Add keeps exactly one usersettings root, which every lookup by
                    // c_userSettings relies on.
                    dataTreeView.Nodes.Clear();
                    dataTreeView.Nodes.Add(rootTreeNode);
                    shouldContinue = false;
                }
                catch (Exception e)
                {
                    // A failure in either XML file is reported under the default XML file name.
                    HandleCorruptFile(e.Message, @"defaultUserSettings.xml");
                }
            }
            m_XmlUpdateChecker.UpdateTimeStamp();
        }

        //////////////////////////////////////////////////////////////////////////
        private static string[] findDuplicatedExactNameInXmlTree()
        {
            // Collects the exact_name value of every game under victims, sorts the values and
            // compares neighbours. Example: a, b, a sorts to a, a, b and returns [a]; a name
            // present three times is returned twice. The == compare is ordinal and case-sensitive.
            // Games with no exact_name node are skipped.
            List<string> duplicatedStringList = new List<string>();

            List<string> exactNamesList = new List<string>();
            TreeNode victimsTreeNode = getVictimNode();
            foreach (TreeNode gameNode in victimsTreeNode.Nodes)
            {
                TreeNode exactNameNode = gameNode.Nodes[c_exactName];
                if (null != exactNameNode)
                    exactNamesList.Add(exactNameNode.FirstNode.Name);
            }
            exactNamesList.Sort();
            for (int i = 1; i < exactNamesList.Count; i++ )
            {
                if ( exactNamesList[i-1] == exactNamesList[i])
                {
                    duplicatedStringList.Add(exactNamesList[i]);
                }
            }

            return duplicatedStringList.ToArray();
        }

        //////////////////////////////////////////////////////////////////////////
        private static void LoadDataFromIni()
        {
            // Merges the INI sections into the tree already built from XML. Duplicate section
            // names abort the pass. The general section feeds setMainAttrib and setGeneralAttrib.
            // Every other section becomes a game, found or created under victims by exact name,
            // which then gets render_on_gpu, active and, when present, checked_as_deleted. A
            // failure goes to HandleCorruptFile and reloads the XML before another try.
            bool shouldContinue = true;
            while (shouldContinue)
            {
                try
                {
                    belrirelLoaderMutex.WaitOne();
                    // New games are added under this victims node from the XML load.
                    TreeNode victimNode = getVictimNode();

                    IConfigFile belrirelLoaderFile = GetConfigFile();
                    string[] iniSectionNames = belrirelLoaderFile.GetSectionNames();
                    StringBuilder sb = new StringBuilder("defaultLucidloader.ini file contains duplicate application names:\n");
                    List<string> iniSectionNameslist = new List<string>(iniSectionNames);
                    // Sorting puts equal section names next to each other, so one pass over
                    // neighbours finds them; the unsorted array is still the one loaded below.
                    iniSectionNameslist.Sort();
                    bool b_iniFileIsCorrupted = false;
                    for (int i = 1; i < iniSectionNameslist.Count; i++ )
                    {
                        if (iniSectionNameslist[i - 1] == iniSectionNameslist[i])
                        {
                            b_iniFileIsCorrupted = true;
                            sb.AppendLine(iniSectionNameslist[i]);
                        }
                    }
                    if (b_iniFileIsCorrupted)
                        throw new Exception(sb.ToString());

                    foreach (string iniSectionName in iniSectionNames)
                    {
                        string lower = iniSectionName.ToLowerInvariant();
                        // The driver section carries nothing into the tree; SaveDataToIni writes
                        // its header back empty.
                        if (c_driver == lower)
                        {
                        }
                        else if (c_general == lower)
                        {
                            // Load General attributes here
                            string[] iniSectionKeys = belrirelLoaderFile.GetKeyNames(c_general);
                            foreach (string key in iniSectionKeys)
                            {
                                string value = belrirelLoaderFile.getValue(c_general, key);
                                // Key names are compared lowercase, so BELRIREL_ACTIVE as written
                                // by SaveDataToIni matches. It goes to the root, and every other
                                // general key goes under the general node with its case as read.
                                if (key.ToLowerInvariant() == c_belrirelActive)
                                {
                                    setMainAttrib(c_belrirelActive, value);
                                }
                                else
                                {
                                    setGeneralAttrib(key, value);
                                }
                            }
                        }
                        else
                        {
                            // Load Victim attributes here
                            Dictionary<string, string> dictionaryOfAttributes = new Dictionary<string, string>();
                            string[] iniSectionKeys = belrirelLoaderFile.GetKeyNames(iniSectionName);
                            foreach (string key in iniSectionKeys)
                            {
                                // Keys are lowercased, so the later lookups by c_active,
                                // c_renderOnGpu, c_friendlyName and c_checkedAsDeleted find them
                                // whatever case the INI used. A key repeated in one section keeps
                                // its last value.
                                dictionaryOfAttributes[key.ToLowerInvariant()] = belrirelLoaderFile.getValue(iniSectionName, key);
                            }
                            // The section name itself becomes the exact name after lowercasing and
                            // turning '/' into '\'; for example C:/Games/Foo.exe becomes
                            // c:\games\foo.exe.
                            dictionaryOfAttributes[c_exactName] = lower.Replace('/', '\\');

                            // A game already in the XML keeps its node and its names; only games
                            // not found get a new node below.
                            TreeNode gameTreeNode = findExactNameInXmlTree(dictionaryOfAttributes[c_exactName], victimNode);
                            if (null == gameTreeNode)
                            {
                                if (!dictionaryOfAttributes.ContainsKey(c_friendlyName))
                                {
                                    // Without a friendly_name key the name is cut between the last
                                    // backslash and the last period. Example: C:/Games/Foo.exe
                                    // gives backslash 8 and period 12, so Substring(9, 3) returns
                                    // Foo. With no period, or one before the last backslash as in
                                    // c:\my.dir\game, the end is the length, giving game. With no
                                    // backslash the start is 0.
                                    int indexOfPeriod = dictionaryOfAttributes[c_exactName].LastIndexOf('.');
                                    int indexOfBackSlash = dictionaryOfAttributes[c_exactName].LastIndexOf('\\');
                                    if (indexOfPeriod == -1 || indexOfBackSlash > indexOfPeriod)
                                    {
                                        indexOfPeriod = dictionaryOfAttributes[c_exactName].Length;
                                    }
                                    dictionaryOfAttributes[c_friendlyName] = iniSectionName.Substring(indexOfBackSlash + 1,
                                        indexOfPeriod - (indexOfBackSlash + 1));
                                }
                                // The node Name and Text pass through
                                // utils.correctNameForNodeElement while friendly_name keeps the
                                // raw text. Lookups by friendly name therefore read the attribute,
                                // not the node name.
                                string correctName = utils.correctNameForNodeElement(dictionaryOfAttributes[c_friendlyName]);
                                gameTreeNode = addSonNode(correctName, victimNode);
                                // friendly_name and exact_name are added only for a game created
                                // here.
                                AddNewAttribToXmlTree(gameTreeNode, c_friendlyName, dictionaryOfAttributes[c_friendlyName]);
                                AddNewAttribToXmlTree(gameTreeNode, c_exactName, dictionaryOfAttributes[c_exactName]);
                            }
                            if (dictionaryOfAttributes.ContainsKey(c_renderOnGpu))
                            {
                                // ini already in the new format
                                AddNewAttribToXmlTree(gameTreeNode, c_renderOnGpu, dictionaryOfAttributes[c_renderOnGpu]);
                            }
                            else
                            {
                                // use default rendering GPU
                                AddNewAttribToXmlTree(gameTreeNode, c_renderOnGpu, c_defaultRenderingGpu);
                            }

                            // Now that we know in which mode to place the other attributes,
                            // the rest of the attributes are stored under the tree node for the mode
                            if (!dictionaryOfAttributes.ContainsKey(c_active))
                            {
                                // A game section without ACTIVE counts as a corrupt file, and the
                                // catch below offers a restore.
                                throw new Exception("Cannot find ACTIVE key for the game " +
                                    dictionaryOfAttributes[c_friendlyName]);
                            }
                            AddNewAttribToXmlTree(gameTreeNode, c_active, dictionaryOfAttributes[c_active]);
                            if (dictionaryOfAttributes.ContainsKey(c_checkedAsDeleted))
                            {
                                AddNewAttribToXmlTree(gameTreeNode, c_checkedAsDeleted, dictionaryOfAttributes[c_checkedAsDeleted]);
                            }
                        }
                    }
                    // Released on the success path; the catch releases it on the failing path.
                    belrirelLoaderMutex.ReleaseMutex();
                    shouldContinue = false;
                }
                catch (Exception e)
                {
                    // The mutex is taken first in the try, so it is held whenever this runs.
                    belrirelLoaderMutex.ReleaseMutex();
                    HandleCorruptFile(e.Message, @"defaultLucidloader.ini");
                    // The tree holds the replaced local XML and the values added before the
                    // failure, so it is loaded again from the restored files.
                    LoadDataFromXml();
                }
            }
            // Runs only after the loop has produced a complete merge.
            m_IniUpdateChecker.UpdateTimeStamp();
        }

        //////////////////////////////////////////////////////////////////////////
        public static void loadlicenseMesagesXML()
        {
            // Only makes sure licenseMessages.xml exists in the user profile, copying it from the
            // program data directory when it is missing.
            string filePath = GeneralData.m_synozoUserProfileDirectory + @"\licenseMessages.xml";
            if (!File.Exists(filePath))
            {
                copyFileFromBackup("licenseMessages.xml");
            }
 
        }

        //////////////////////////////////////////////////////////////////////////
        public static void SaveDataToFiles()
        {
            // Writes the local INI, then the local XML, while holding padlock. SaveDataToIni
            // removes the INI-held values from the tree first, so the XML written next does not
            // contain them, and they are kept only in the INI.
            lock (padlock)
            {
                SaveDataToIni();
                SaveDataToXml();
                // Saving the INI strips active, render_on_gpu, checked_as_deleted, belrirel_active
                // and the general values out of the tree. Reloading the INI afterwards puts them
                // back, so the in-memory tree stays complete after a save.
                LoadDataFromIni();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        private static void SaveDataToIni()
        {
            // Rebuilds the whole local INI from the tree as UTF-16 text, which is what
            // Encoding.Unicode writes. It writes the [driver] header, then [general] with
            // BELRIREL_ACTIVE and every general attribute, then one entry per game through
            // utils.writeGameInBelrirelLoader. Each value written is removed from the tree by
            // getValueAndRemoveAttribFromTree.
            belrirelLoaderMutex.WaitOne();

            IConfigFile defaultIniFile = new IniFile(GetDefaultBelrirelIniPath());
            // false means the file is overwritten, so the local INI holds only what this save
            // writes.
            TextWriter tw = new StreamWriter(GetLocalBelrirelIniPath(), false, Encoding.Unicode);
            tw.WriteLine("[driver]");
            tw.WriteLine("[general]");
            // Written in uppercase, for example BELRIREL_ACTIVE = 1, and removed from the root. If
            // the tree lacks it, concatenating null gives an empty value after the equals sign.
            tw.WriteLine(c_belrirelActive.ToUpperInvariant() + " = " +
                    getValueAndRemoveAttribFromTree(c_belrirelActive, dataTreeView.Nodes[c_userSettings]));
            // "usersettings" is the same text as c_userSettings, so this is the same root node.
            TreeNode generalNode = dataTreeView.Nodes["usersettings"].Nodes[c_general];
            if (null != generalNode)
            {
                // ToList copies the children first, because each iteration removes a node from
                // generalNode.Nodes. Keys are written uppercase; for example language becomes
                // LANGUAGE = value. The general node is left empty afterwards.
                foreach (TreeNode attribNode in generalNode.Nodes.Cast<TreeNode>().ToList())
                {
                    if (null != attribNode)
                    {
                        string attrib = attribNode.Text;
                        string value = getValueAndRemoveAttribFromTree(attrib, generalNode);
                        tw.WriteLine(attrib.ToUpperInvariant() + " = " + value);
                    }
                }
            }
            CheckedListBox gamesList = new CheckedListBox();
            // false lists every game whatever its mode. getGamesList also adds a missing
            // render_on_gpu D or active 1 to each game first, so the removals below find values.
            Dictionary<string, TreeNode> gameNameToNodeDictionary = getGamesList(ref gamesList, false);
            TreeNode victimNode = getVictimNode();
            foreach (string gameFriendlyName in gamesList.Items)
            {
                TreeNode attributesNode = gameNameToNodeDictionary[gameFriendlyName];
                if (null == attributesNode)
                    throw new Exception("Can't find the game " + gameFriendlyName + "in the XML tree. This should never happen.");
                // The exact name is lowercased again to match the lowercase section names that
                // LoadDataFromIni reads and isDefault compares.
                string gameExactName = attributesNode.Nodes[c_exactName].FirstNode.Text.ToLowerInvariant();
                string active = getValueAndRemoveAttribFromTree(c_active, attributesNode);
                string currentMode = getValueAndRemoveAttribFromTree(c_renderOnGpu, attributesNode);
                string checkedAsDeleted = getValueAndRemoveAttribFromTree(c_checkedAsDeleted, attributesNode);
                // A game with no render_on_gpu value is compared and written with D.
                if (null == currentMode)
                    currentMode = c_defaultRenderingGpu;
                if ("1" == checkedAsDeleted || !defaultIniFile.getValue(gameExactName, c_active.ToUpperInvariant()).Equals(active) ||
                        !defaultIniFile.getValue(gameExactName, c_renderOnGpu.ToUpperInvariant()).Equals(currentMode))
                {
                    utils.writeGameInBelrirelLoader(tw, gameExactName, active, currentMode, checkedAsDeleted);
                }
            }
            tw.WriteLine("\n");
            tw.Flush();
            // Closing the writer finishes the file before the mutex is released, so a process
            // waiting on the mutex reads the complete text.
            tw.Close();
            belrirelLoaderMutex.ReleaseMutex();
            m_IniUpdateChecker.UpdateTimeStamp();
        }

        //////////////////////////////////////////////////////////////////////////
        private static void SaveDataToXml()
        {
            // Writes the local XML as a declaration followed by the text
            // ConfigXml.SaveNodesToXmlFile builds from the tree and the default XML path. A null
            // result leaves only the declaration. WriteRaw does not escape or check that text.
            string xmlDefaultFilepath = GetDefaultUserSettingsXmlPath();

            string xmlLocalFilepath = GetLocalUserSettingsXmlPath();
            XmlTextWriter xmlWriter = new XmlTextWriter(xmlLocalFilepath, null);
            xmlWriter.WriteStartDocument();
            // Puts the root text on its own line after the declaration.
            xmlWriter.WriteRaw("\n");  

            string nodesStr = ConfigXml.SaveNodesToXmlFile(dataTreeView.Nodes, xmlDefaultFilepath);
            if (nodesStr != null)
            {
                xmlWriter.WriteRaw(nodesStr);
            }

            xmlWriter.Close();
            m_XmlUpdateChecker.UpdateTimeStamp();
        }

        //////////////////////////////////////////////////////////////////////////
        private static TreeNode findFriendlyNameInXmlTree(string friendlyGameName, TreeNode victimsTreeNode)
        {
            // Linear search of the games under victims for a friendly_name value equal to the
            // argument, with both sides lowered using the invariant culture. Returns the first
            // match, or null when nothing matches or the victims node is null.
            string sameButLower = friendlyGameName.ToLowerInvariant();
            if (null == victimsTreeNode || null == victimsTreeNode.Nodes)
            {
                return null;
            }
            foreach (TreeNode gameNode in victimsTreeNode.Nodes)
            {
                if (null != gameNode.Nodes)
                {
                    TreeNode friendlyNameNode = gameNode.Nodes[c_friendlyName];
                    // Skips game nodes whose friendly_name has no value child.
                    if (null != friendlyNameNode && null != friendlyNameNode.FirstNode &&
                        friendlyNameNode.FirstNode.Name.ToLowerInvariant() == sameButLower)
                    {
                        return gameNode;
                    }
                }
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        private static TreeNode addSonNode(string nodeName, TreeNode fatherNode)
        {
            // Appends a child whose Name and Text are both nodeName and returns it; it never
            // checks for an existing child with that name.
            TreeNode newNode = new TreeNode();
            newNode.Name = nodeName;
            newNode.Text = nodeName;
            fatherNode.Nodes.Add(newNode);
            return newNode;
        }

        /////////////////////////////////////////////////////////////////////////
        public static void copyFileFromBackup(string filename)
        {
            // Copies the named file from the program data directory into the user profile,
            // overwriting any copy already there. File.Copy throws if the source file is missing.
            string orig = GeneralData.m_programDataSynoZoDirectory + @"\" + filename;
            string dest = GeneralData.m_synozoUserProfileDirectory + @"\" + filename;
            File.Copy(orig, dest, true);
        }

        /////////////////////////////////////////////////////////////////////////
        public static void copyConfigFilesToUserProfile(bool forceFileUpdate = false)
        {                 
            // Copies every top-level file of the program data directory into the user profile.
            // Missing files are always copied. Existing ones are replaced only when
            // forceFileUpdate is true, by deleting and then copying.
            string[] filePaths = Directory.GetFiles(GeneralData.m_programDataSynoZoDirectory);
            foreach (string fullFilePath in filePaths)
            {
                string filename = Path.GetFileName(fullFilePath);               
                string synoZoFilePath = GeneralData.m_synozoUserProfileDirectory + @"\" + filename;
                if (File.Exists(synoZoFilePath) && forceFileUpdate != false)
                {

                    File.Delete(synoZoFilePath);
                    File.Copy(fullFilePath, synoZoFilePath);
                }
                else if (!File.Exists(synoZoFilePath))
                {
                    File.Copy(fullFilePath, synoZoFilePath);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static void changeTreeView(string friendlyName, string mode, string attribute, string value)
        {
            TreeNode treeNode = null;
            if (friendlyName.Equals(c_default))
                treeNode = getDefaultNode();
            else
            {
                treeNode = getVictimNode();
                treeNode = findFriendlyNameInXmlTree(friendlyName, treeNode);
                if (null == treeNode)
                    throw new Exception("Can't find the game " + friendlyName + " in the XML tree. This should never happen.");
            }
            if (c_knownRenderingGpuValues.Contains(mode))
            {
                // Use mode to differentiate between different gaels for the same applications (e.g. DX9 vs. Vulkan)
                if (!treeNode.Nodes.ContainsKey(mode))
                    addSonNode(mode, treeNode);
                treeNode = treeNode.Nodes[mode];
            }
            // An existing attribute keeps its node, and only its value child is renamed.
            if (treeNode.Nodes.ContainsKey(attribute))
            {
                treeNode = treeNode.Nodes[attribute];
                // Name and Text both change because the getters read Name, while SaveDataToIni and
                // isAttribSameAsDefault read Text.
                treeNode.FirstNode.Name = value;
                treeNode.FirstNode.Text = value;
            }
            else
            {
                treeNode = addSonNode(attribute, treeNode);
                treeNode = addSonNode(value, treeNode);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static void changeTreeViewByExactName(string exactName, string mode, string attribute, string value)
        {
            // Same steps as changeTreeView, but the game is found by exact_name.
            // addNewGameToXmlTree calls it with a null mode, so those values go straight under the
            // game node.
            TreeNode treeNode = null;
            if (exactName.Equals(c_default))
                treeNode = getDefaultNode();
            else
            {
                treeNode = getVictimNode();
                treeNode = findExactNameInXmlTree(exactName, treeNode);
                if (null == treeNode)
                    throw new Exception("Can't find the game " + exactName + " in the XML tree. This should never happen.");
            }
            if (c_knownRenderingGpuValues.Contains(mode))
            {
                // Use mode to differentiate between different gaels for the same applications (e.g. DX9 vs. Vulkan)
                if (!treeNode.Nodes.ContainsKey(mode))
                    addSonNode(mode, treeNode);
                treeNode = treeNode.Nodes[mode];
            }
            if (treeNode.Nodes.ContainsKey(attribute))
            {
                treeNode = treeNode.Nodes[attribute];
                treeNode.FirstNode.Name = value;
                treeNode.FirstNode.Text = value;
            }
            else
            {
                treeNode = addSonNode(attribute, treeNode);
                treeNode = addSonNode(value, treeNode);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        private static TreeNode findExactNameInXmlTree(string exactGameName, TreeNode victimsTreeNode)
        {
            // Returns the first game under victims whose exact_name value equals the argument
            // ignoring case, or null. Games without an exact_name node are skipped.
            string sameButLower = exactGameName.ToLowerInvariant();
            foreach (TreeNode gameNode in victimsTreeNode.Nodes)
            {
                TreeNode exactNameNode = gameNode.Nodes[c_exactName];
                if (null != exactNameNode && exactNameNode.FirstNode.Name.ToLowerInvariant() == sameButLower)
                {
                    return gameNode;
                }
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        /// optional attributes are one liners in the ini and xml files
        /// such as "Last_Used_version"
        public static string getOptionalAttrib(string attrib)
        {
            // Returns the value of a direct child of the root. Unlike getMainAttrib, a missing key
            // is thrown to the caller.
            lock (padlock)
            {
                System.Windows.Forms.TreeNode attributesNode = dataTreeView.Nodes[c_userSettings];
                if (!attributesNode.Nodes.ContainsKey(attrib))
                {
                    throw new Exception("Could not find the key " + attrib + " in userSettings.xml.");
                }
                attributesNode = attributesNode.Nodes[attrib];
                return attributesNode.FirstNode.Name;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static string getMainAttrib(string attrib)
        {
            // Reads the value of a direct child of the usersettings root, such as belrirel_active.
            // A missing key is reported through utils.ExitWithMessage with the current stack
            // trace, and null is returned if that call comes back.
            lock (padlock)
            {
            try
            {
                System.Windows.Forms.TreeNode attributesNode = dataTreeView.Nodes[c_userSettings];
                if (!attributesNode.Nodes.ContainsKey(attrib))
                {
                    throw new Exception("Could not find the key " + attrib + " in userSettings.xml.");
                }
                attributesNode = attributesNode.Nodes[attrib];
                return attributesNode.FirstNode.Name;
            }
            catch (Exception e)
            {
                StackTrace x = new StackTrace();
                string stackTrace = x.ToString();
                utils.ExitWithMessage(e.Message, stackTrace);
            }
            return null;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static void setMainAttrib(string attrib, string value)
        {
            // Sets a direct child of the root: it creates the key node and its value child when
            // absent, or renames the existing value child. Example:
            // setMainAttrib("belrirel_active", "0") on a tree holding 1 turns that value node's
            // Name and Text into 0.
            lock (padlock)
            {
                try
                {
                    System.Windows.Forms.TreeNode attributesNode = dataTreeView.Nodes[c_userSettings];
                    if (!attributesNode.Nodes.ContainsKey(attrib))
                    {
                        attributesNode = addSonNode(attrib, attributesNode);
                        attributesNode = addSonNode(value, attributesNode);

                    }
                    else
                    {
                        attributesNode = attributesNode.Nodes[attrib];
                        attributesNode.FirstNode.Name = value;
                        attributesNode.FirstNode.Text = value;
                    }
                }
                catch (Exception e)
                {
                    utils.ExitWithMessage(e.Message, e.StackTrace);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static void setGeneralAttrib(string attrib, string value)
        {
            // Same as setMainAttrib one level down, under the general node, which it creates when
            // missing. These values are later written to the [general] INI section and removed
            // from the tree by SaveDataToIni.
            lock (padlock)
            {
                try
                {
                    System.Windows.Forms.TreeNode attributesNode = dataTreeView.Nodes[c_userSettings];
                    if (attributesNode.Nodes.ContainsKey(c_general))
                    {
                        attributesNode = attributesNode.Nodes[c_general];
                    }
                    else
                    {
                        attributesNode = addSonNode(c_general, attributesNode);
                    }
                    if (!attributesNode.Nodes.ContainsKey(attrib))
                    {
                        attributesNode = addSonNode(attrib, attributesNode);
                        attributesNode = addSonNode(value, attributesNode);

                    }
                    else
                    {
                        attributesNode = attributesNode.Nodes[attrib];
                        attributesNode.FirstNode.Name = value;
                        attributesNode.FirstNode.Text = value;
                    }
                }
                catch (Exception e)
                {
                    utils.ExitWithMessage(e.Message, e.StackTrace);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static Dictionary<string, TreeNode> getGamesList(ref CheckedListBox gamesList, bool shouldFilterUsingMode)
        {
            // Fills the CheckedListBox with the friendly names of the games under victims and
            // returns a map from friendly name to game node. Missing render_on_gpu and active
            // values are added to the tree as D and 1. With shouldFilterUsingMode, only games
            // whose render_on_gpu equals RenderingOnGpu, ignoring case, are listed and mapped.
            TreeNode victimsNode = getVictimNode();
            Dictionary<string, System.Windows.Forms.TreeNode> gameNameToNodeDictionary =
                new Dictionary<string, System.Windows.Forms.TreeNode>(victimsNode.Nodes.Count + 10);
            try
            {
                gamesList.Items.Clear();
                if (victimsNode == null)
                    return gameNameToNodeDictionary;
                foreach (TreeNode gameAttributesNode in victimsNode.Nodes)
                {
                    TreeNode friendlyNameNode = gameAttributesNode.Nodes[c_friendlyName];
                    if (null == friendlyNameNode)
                    {
                        // A game without friendly_name is treated as corruption and reaches
                        // utils.ExitWithMessage through the catch.
                        throw new Exception("userSettings.xml is corrupted - the game " + gameAttributesNode.Name +
                            " has no friendly name");
                    }
                    TreeNode currentModeNode = gameAttributesNode.Nodes[c_renderOnGpu];
                    if (null == currentModeNode)
                    {
                        AddNewAttribToXmlTree(gameAttributesNode, c_renderOnGpu, c_defaultRenderingGpu);
                        currentModeNode = gameAttributesNode.Nodes[c_renderOnGpu];
                    }

                    bool shouldAddGameToCheckList = true;
                    if (shouldFilterUsingMode == true)
                    {
                        shouldAddGameToCheckList = (RenderingOnGpu.ToLowerInvariant() == currentModeNode.FirstNode.Name.ToLowerInvariant());
                    }
                    TreeNode activeNode = gameAttributesNode.Nodes[c_active];
                    if (null == activeNode)
                    {
                        AddNewAttribToXmlTree(gameAttributesNode, c_active, "1");
                        activeNode = gameAttributesNode.Nodes[c_active];
                    }
                    if (shouldAddGameToCheckList)
                    {
                        // Only the exact text "1" makes the item checked; 0, empty or any other
                        // text leaves it unchecked.
                        bool isActive = ("1" == activeNode.FirstNode.Name);
                        gamesList.Items.Add(friendlyNameNode.FirstNode.Name, isActive);
                        gameNameToNodeDictionary[friendlyNameNode.FirstNode.Name] = gameAttributesNode;
                    }
                }
            }

            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }

            return gameNameToNodeDictionary;
        }

        //////////////////////////////////////////////////////////////////////////
        /// The name of the game, assuming it's in the victim list, and if it is active
        public static void getGames(List<string> gamesList, List<bool> activeList, List<string> modeList, List<bool> HPList)
        {
            // Fills four parallel lists index for index: friendly name, active ("1" is true),
            // render_on_gpu text, and use_hyperformance_for_this_game ("1" is true). All four are
            // cleared first. Games whose checked_as_deleted is "1" are skipped. Missing
            // render_on_gpu, active and use_hyperformance_for_this_game values are added to the
            // tree as D, 1 and 0.
            try
            {
                gamesList.Clear();
                activeList.Clear();
                modeList.Clear();
                HPList.Clear();
                TreeNode victimsNode = getVictimNode();
                if (victimsNode == null)
                    return;
                foreach (TreeNode gameAttributesNode in victimsNode.Nodes)
                {
                    if (gameAttributesNode.Nodes[c_checkedAsDeleted] != null && "1" == gameAttributesNode.Nodes[c_checkedAsDeleted].FirstNode.Name)
                        continue;
                    TreeNode friendlyNameNode = gameAttributesNode.Nodes[c_friendlyName];
                    // A friendly_name node without a value child counts as corruption, as does a
                    // missing one.
                    if (null == friendlyNameNode || friendlyNameNode.Nodes.Count == 0)
                    {
                        throw new Exception("userSettings.xml is corrupted - the game " + gameAttributesNode.Name +
                            " has no friendly name");
                    }
                    TreeNode currentModeNode = gameAttributesNode.Nodes[c_renderOnGpu];
                    if (null == currentModeNode)
                    {
                        AddNewAttribToXmlTree(gameAttributesNode, c_renderOnGpu, c_defaultRenderingGpu);
                        currentModeNode = gameAttributesNode.Nodes[c_renderOnGpu];
                    }
                    TreeNode activeNode = gameAttributesNode.Nodes[c_active];
                    if (null == activeNode)
                    {
                        AddNewAttribToXmlTree(gameAttributesNode, c_active, "1");
                        activeNode = gameAttributesNode.Nodes[c_active];
                    }
                    gamesList.Add(friendlyNameNode.FirstNode.Name);
                    bool isActive = ("1" == activeNode.FirstNode.Name);
                    activeList.Add(isActive);
                    modeList.Add(currentModeNode.FirstNode.Name);
                    TreeNode useHyperformanceForThisGameNode = gameAttributesNode.Nodes[c_useHyperformanceForThisGame];
                    if (null == useHyperformanceForThisGameNode)
                    {
                        AddNewAttribToXmlTree(gameAttributesNode, c_useHyperformanceForThisGame, "0");
                        useHyperformanceForThisGameNode = gameAttributesNode.Nodes[c_useHyperformanceForThisGame];
                    }
                    bool useHyperformanceForThisGame = ("1" == useHyperformanceForThisGameNode.FirstNode.Name);
                    HPList.Add(useHyperformanceForThisGame);

                }
            }

            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
                return;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static Dictionary<string, string> getSpecificGameAttributes(string gameFriendlyName)
        {
            // Builds a map of a game's attributes, or of the defaults for "default". It first
            // takes the direct children except exact_name, friendly_name, active and
            // render_on_gpu. When RenderingOnGpu is D or I, it then overlays the attributes under
            // that mode node. Example: x = 1 on the game and x = 2 under D gives x = 2 while
            // RenderingOnGpu is D, and x = 1 while it is I.
            try
            {

                Dictionary<string, string> attribToValue = new Dictionary<string, string>();
                TreeNode attributesNode = null;
                if (gameFriendlyName.Equals(c_default))
                {
                    attributesNode = getDefaultNode();
                }
                else
                {
                    attributesNode = getVictimNode();
                    attributesNode = findFriendlyNameInXmlTree(gameFriendlyName, attributesNode);
                    if (null == attributesNode)
                    {
                        throw new Exception("Can't find the game " + gameFriendlyName + "in the XML tree. This should never happen.");
                    }
                }


                List<string> excludedAttribs = new List<string>();
                excludedAttribs.Add(c_exactName);
                excludedAttribs.Add(c_friendlyName);
                excludedAttribs.Add(c_active);
                excludedAttribs.Add(c_renderOnGpu);

                excludedAttribs.AddRange(c_knownRenderingGpuValues);

                // First, load the common attributes, i.e. those stored directly under the game's attributes node
                foreach (TreeNode attribNode in attributesNode.Nodes)
                {
                    // Names are lowered before the exclusion test, so an attribute stored as
                    // ACTIVE is skipped too.
                    if (!excludedAttribs.Contains(attribNode.Name.ToLowerInvariant()))
                    {
                        if (null == attribNode.FirstNode)
                        {
                            throw new Exception("userSettings.xml is corrupted - the node " + attribNode.Name + " has no value");
                        }
                        attribToValue[attribNode.Name] = attribNode.FirstNode.Name;
                    }
                }


                // Now, load the mode specific attributes, if they exist
                if (c_knownRenderingGpuValues.Contains(RenderingOnGpu))
                {
                    // Nodes[RenderingOnGpu] is null when the game has no node for that mode, and
                    // then the overlay loop is skipped.
                    attributesNode = attributesNode.Nodes[RenderingOnGpu];
                }
                else
                {
                    // An unknown GPU has no mode node; the game node itself was read above.
                    attributesNode = null;
                }
                if (null != attributesNode)
                {
                    foreach (TreeNode attribNode in attributesNode.Nodes)
                    {
                        if (null == attribNode.FirstNode)
                        {
                            throw new Exception("userSettings.xml is corrupted - the node " + attribNode.Name + " has no value");
                        }
                        attribToValue[attribNode.Name] = attribNode.FirstNode.Name;
                    }
                }

                return attribToValue;
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        public static string getRenderingGpuOfSpecificGame(string gameFriendlyName)
        {
            // Returns the render_on_gpu value of a game or of the defaults, or null when that node
            // has no such attribute. An unknown friendly name goes to utils.ExitWithMessage.
            try
            {
                TreeNode attributesNode = null;
                if (gameFriendlyName.Equals(c_default))
                {
                    attributesNode = getDefaultNode();
                }
                else
                {
                    attributesNode = getVictimNode();
                    attributesNode = findFriendlyNameInXmlTree(gameFriendlyName, attributesNode);
                    if (null == attributesNode)
                    {
                        throw new Exception("Can't find the game " + gameFriendlyName + "in the XML tree. This should never happen.");
                    }
                }


                foreach (TreeNode attribNode in attributesNode.Nodes)
                {
                    if (c_renderOnGpu == attribNode.Name.ToLowerInvariant())
                    {
                        return attribNode.FirstNode.Name;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool isGameExactNameExistsInXmlTree(string gameExactName)
        {
            // True only when a game with this exact name exists and its render_on_gpu matches
            // RenderingOnGpu ignoring case. A game stored for the other mode counts as absent, as
            // does one without render_on_gpu.
            TreeNode victimsNode = getVictimNode();
            if (victimsNode == null)
                return false;

            victimsNode = findExactNameInXmlTree(gameExactName, victimsNode);
            if (null == victimsNode)
            {
                return false;
            }

            if (victimsNode.Nodes.ContainsKey(c_renderOnGpu))
            {
                TreeNode renderingGpuNode = victimsNode.Nodes[c_renderOnGpu];
                string renderingGpu = renderingGpuNode.FirstNode.Text;
                if (renderingGpu.ToLowerInvariant() == RenderingOnGpu.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool isFriendlyNameExistsInXmlTree(string friendlyName)
        {
            // Same test as isGameExactNameExistsInXmlTree, with the game found by friendly name.
            TreeNode victimsNode = getVictimNode();
            if (victimsNode == null)
                return false;

            victimsNode = findFriendlyNameInXmlTree(friendlyName, victimsNode);
            if (null == victimsNode)
            {
                return false;
            }

            if (victimsNode.Nodes.ContainsKey(c_renderOnGpu))
            {
                TreeNode renderingGpuNode = victimsNode.Nodes[c_renderOnGpu];
                string renderingGpu = renderingGpuNode.FirstNode.Text;
                if (renderingGpu.ToLowerInvariant() == RenderingOnGpu.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool isGameExactNameExistsInXmlTree_IgnoringMode(string gameExactName)
        {
            // Existence by exact name alone, whatever the game's render_on_gpu.
            TreeNode victimsNode = getVictimNode();
            if (victimsNode == null)
                return false;

            victimsNode = findExactNameInXmlTree(gameExactName, victimsNode);
            return (null != victimsNode);
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool isFriendlyNameExistsInXmlTree_IgnoringMode(string friendlyName)
        {
            // Existence by friendly name alone, whatever the game's render_on_gpu.
            TreeNode victimsNode = getVictimNode();
            if (victimsNode == null)
                return false;

            victimsNode = findFriendlyNameInXmlTree(friendlyName, victimsNode);
            return (null != victimsNode);
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool addNewGameToXmlTree(string gameExactName, string gameFriendlyName, string mode = "CURRENT")
        {
            // Adds or updates a game keyed by exact name, and returns true only when a new node
            // was created. The mode is compared in uppercase. i or d pass through with the
            // caller's case, and CURRENT in any case becomes RenderingOnGpu. A new game gets
            // friendly_name, exact_name, active 1 and render_on_gpu.
            switch (mode.ToUpperInvariant())
            {
                case "I":
                case "D":
                    break;

                case "CURRENT":
                    mode = RenderingOnGpu;
                    break;

                default:
                    // For any other mode the switch only logs, and mode keeps the caller's text.
                    Logger.Instance.write("addNewGameToXmlTree failed, unknown mode");
                    break;
            }

            TreeNode victimsNode = getVictimNode();
            TreeNode gameNode = findExactNameInXmlTree(gameExactName, victimsNode);
            bool isNewNode = (null == gameNode);

            if ( isNewNode )
            {
                string correctName = utils.correctNameForNodeElement(gameFriendlyName);
                TreeNode newGameNode = addSonNode(correctName, victimsNode);
                AddNewAttribToXmlTree(newGameNode, c_friendlyName, gameFriendlyName);
                AddNewAttribToXmlTree(newGameNode, c_exactName, gameExactName);
                AddNewAttribToXmlTree(newGameNode, c_active, "1");
                AddNewAttribToXmlTree(newGameNode, c_renderOnGpu, mode);
            }
            else
            {
                // An existing game has render_on_gpu, active and friendly_name overwritten with a
                // null mode, so they stay direct children of the game node. The game node's own
                // name is not changed here; findAndCorrectGameNodeName does that.
                changeTreeViewByExactName(gameExactName, null, c_renderOnGpu, mode);
                changeTreeViewByExactName(gameExactName, null, c_active, "1");
                changeTreeViewByExactName(gameExactName, null, c_friendlyName, gameFriendlyName);
            }
            return isNewNode;
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool addNewGameToXmlTree(string gameExactName, string gameFriendlyName,
            string active, string hyperformanceEnable, string mode = "CURRENT")
        {
            // Same as the overload above, except that active and use_hyperformance_for_this_game
            // come from the caller instead of fixed values.
            switch (mode.ToUpperInvariant())
            {
                case "I":
                case "D":
                    break;

                case "CURRENT":
                    mode = RenderingOnGpu;
                    break;

                default:
                    Logger.Instance.write("addNewGameToXmlTree failed, unknown mode");
                    break;
            }

            TreeNode victimsNode = getVictimNode();
            TreeNode gameNode = findExactNameInXmlTree(gameExactName, victimsNode);
            bool isNewNode = (null == gameNode);

            if (isNewNode)
            {
                string correctName = utils.correctNameForNodeElement(gameFriendlyName);
                TreeNode newGameNode = addSonNode(correctName, victimsNode);
                AddNewAttribToXmlTree(newGameNode, c_friendlyName, gameFriendlyName);
                AddNewAttribToXmlTree(newGameNode, c_exactName, gameExactName);
                AddNewAttribToXmlTree(newGameNode, c_active, active);
                AddNewAttribToXmlTree(newGameNode, c_useHyperformanceForThisGame, hyperformanceEnable);
                AddNewAttribToXmlTree(newGameNode, c_renderOnGpu, mode);
            }
            else
            {
                changeTreeViewByExactName(gameExactName, null, c_renderOnGpu, mode);
                changeTreeViewByExactName(gameExactName, null, c_active, active);
                changeTreeViewByExactName(gameExactName, null, c_useHyperformanceForThisGame, hyperformanceEnable);
                changeTreeViewByExactName(gameExactName, null, c_friendlyName, gameFriendlyName);
            }
            return isNewNode;
        }

        //////////////////////////////////////////////////////////////////////////
        private static TreeNode getVictimNode()
        {
            // Returns the victims child of the root, which holds one node per game. It is null
            // when the root has no such child, and the lookup throws when the tree has no root.
            TreeNode victimsNode = dataTreeView.Nodes[c_userSettings];
            victimsNode = victimsNode.Nodes["victims"];
            return victimsNode;
        }

        //////////////////////////////////////////////////////////////////////////
        private static TreeNode getDefaultNode()
        {
            TreeNode defaultNode = dataTreeView.Nodes[c_userSettings];
            defaultNode = defaultNode.Nodes[c_default];
            return defaultNode;
        }

        //////////////////////////////////////////////////////////////////////////
        private static void AddNewAttribToXmlTree(TreeNode gameNode, string attribName, string attribValue)
        {
            // Appends an attribute node named attribName with one value child whose Name and Text
            // are attribValue. It does not look for an existing attribute of that name. Lookups by
            // key return the first match, so after a name is added twice the older value is the
            // one read.
            TreeNode newAttribNode = new System.Windows.Forms.TreeNode(attribName);
            newAttribNode.Name = attribName;
            gameNode.Nodes.Add(newAttribNode);
            TreeNode gameAttribValueNode = new System.Windows.Forms.TreeNode(attribValue);
            gameAttribValueNode.Name = attribValue;
            newAttribNode.Nodes.Add(gameAttribValueNode);
        }

        //////////////////////////////////////////////////////////////////////////
        public static string getExactName(string friendlyName)
        {
            // Maps a friendly name to its exact_name value. An unknown game, or one without
            // exact_name, goes to utils.ExitWithMessage, and null is returned if that call comes
            // back.
            try
            {
                System.Windows.Forms.TreeNode victimsNode = getVictimNode();
                System.Windows.Forms.TreeNode gameNode = findFriendlyNameInXmlTree(friendlyName, victimsNode);
                if (null == gameNode)
                    throw new Exception("userSettings.xml is corrupted - can't find the exact name of the 'friendly_name' " + friendlyName);
                TreeNode exactNameNode = gameNode.Nodes[c_exactName];
                if (null == exactNameNode)
                {
                    throw new Exception("userSettings.xml is corrupted - the node " +
                        gameNode.Name + " has no 'exact_name'");
                }

                return exactNameNode.FirstNode.Name;
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        public static void addExistingGameNodeToXmlTree(TreeNode gameNode)
        {
            // Appends an already built game node, such as one returned by removeGameFromXmlTree,
            // to the end of the victims list.
            System.Windows.Forms.TreeNode victimsNode = getVictimNode();
            victimsNode.Nodes.Add(gameNode);
        }
        
        //////////////////////////////////////////////////////////////////////////
        public static TreeNode removeGameFromXmlTree(string gameFriendlyName)
        {
            // Detaches the game found by friendly name and returns it with all its attribute
            // children, so a caller can put it back through addExistingGameNodeToXmlTree.
            System.Windows.Forms.TreeNode victimsNode = getVictimNode();
            System.Windows.Forms.TreeNode gameNode = findFriendlyNameInXmlTree(gameFriendlyName, victimsNode);
            gameNode.Parent.Nodes.Remove(gameNode);
            return gameNode;
        }

        //////////////////////////////////////////////////////////////////////////
        public static void findAndCorrectGameNodeName(string friendlyName)
        {
            // Renames a game's node to utils.correctNameForNodeElement of its friendly_name value.
            // This keeps the node name in step after a friendly name changes, such as the update
            // addNewGameToXmlTree makes on an existing game.
            try
            {
                TreeNode victimsNode = getVictimNode();
                TreeNode gameNode = findFriendlyNameInXmlTree(friendlyName, victimsNode);
                if (null == gameNode)
                {
                    throw new Exception("userSettings.xml is corrupted  - Cannot find the node with 'friendly_name'=" +
                        friendlyName + ". This should never happen");
                }
                TreeNode friendlyNameNode = gameNode.Nodes[c_friendlyName];
                // Name and Text are set in one statement; the friendly_name value itself is left
                // unchanged.
                gameNode.Name = gameNode.Text = utils.correctNameForNodeElement(friendlyNameNode.FirstNode.Text);
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// If a per-game attribute has the same value as the default, it can
        /// be deleted from the local victim list in the XML and INI files
        /// The default value should be the last value that was saved for the default 
        /// attribute in the default XML, i.e. not necessarely the same as the default attribute
        public static bool isAttribSameAsDefault(string attrib, string gameSpecificValue)
        {
            try
            {
                TreeNode defaultAttribNode = getDefaultNode();
                TreeNode valueNode = defaultAttribNode.Nodes[attrib];
                // If the default node lacks the attribute, valueNode is null here, the dereference
                // throws, and utils.ExitWithMessage is called.
                string valueGeneric = valueNode.FirstNode.Text;
                string valueModeSpecific = null;
                if (c_knownRenderingGpuValues.Contains(RenderingOnGpu))
                {
                    valueNode = defaultAttribNode.Nodes[RenderingOnGpu];
                    if (null != valueNode)
                    {
                        valueNode = valueNode.Nodes[attrib];
                        if (null != valueNode)
                        {
                            valueModeSpecific = valueNode.FirstNode.Text;
                        }
                    }
                }
                string finalDefaultValue = null;
                if (null == valueModeSpecific)
                {
                    finalDefaultValue = valueGeneric;
                }
                else
                {
                    finalDefaultValue = valueModeSpecific;
                }
                return (finalDefaultValue == gameSpecificValue);
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
            return false;
        }

        //////////////////////////////////////////////////////////////////////////
        public static void removeAttribFromTree(string FriendlyName, string mode, string attribName)
        {
            try
            {
                TreeNode victimsNode = getVictimNode();
                victimsNode = findFriendlyNameInXmlTree(FriendlyName, victimsNode);
                if (null == victimsNode)
                {
                    throw new Exception("userSettings.xml is corrupted  - Cannot find a node with 'friendly_name'="
                        + FriendlyName + ". This should never happen");
                }
                if (!c_knownRenderingGpuValues.Contains(mode))
                {
                    throw new Exception("userSettings.xml is corrupted  - this vendor is unknown: " + mode);
                }
                victimsNode = victimsNode.Nodes[mode];
                if (null != victimsNode)
                    getValueAndRemoveAttribFromTree(attribName, victimsNode);
            }
            catch (Exception e)
            {
                utils.ExitWithMessage(e.Message, e.StackTrace);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// getValueAndRemoveAttribFromTree is called only by SaveDataToIni
        /// after the data was correctly entered into treeView
        private static string getValueAndRemoveAttribFromTree(string attrib, TreeNode gameNode)
        {
            // Returns the attribute's value text and detaches the attribute node, or returns null
            // when the attribute is absent. SaveDataToIni turns a null render_on_gpu into D.
            TreeNode attributesNode = gameNode.Nodes[attrib];
            if (null != attributesNode)
            {
                string value = attributesNode.FirstNode.Text;
                attributesNode.Remove();
                return value;
            }
            else
            {
                return null;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool getBelrirelActiveFromFile()
        {
            // Reads belrirel_active from the general section of the default and local INI pair
            // while holding the INI mutex. Only the exact text "1" counts as true.
            belrirelLoaderMutex.WaitOne();

            IConfigFile linFile = GetConfigFile();

            string active = linFile.getValue(c_general, c_belrirelActive);
            belrirelLoaderMutex.ReleaseMutex();
            return ("1" == active);
        }

        //////////////////////////////////////////////////////////////////////////
        public static void setBelrirelActiveInFile(bool isBelrirelActive)
        {
            // Writes the text utils.parseBool gives for the flag into the general section of the
            // INI pair, while holding the INI mutex.
            belrirelLoaderMutex.WaitOne();
            IConfigFile linFile = GetConfigFile();
            linFile.WriteValue(c_general, c_belrirelActive, utils.parseBool(isBelrirelActive));
            belrirelLoaderMutex.ReleaseMutex();
        }

        //////////////////////////////////////////////////////////////////////////
        public static void setBelrirelActiveInFileGuest(bool isBelrirelActive)
        {
            // Same write as setBelrirelActiveInFile, but without the mutex, and after first
            // overwriting the user's default INI with the copy from the program data directory.
            copyFileFromBackup("defaultLucidloader.ini");
            IConfigFile linFile = GetConfigFile();
            linFile.WriteValue(c_general, c_belrirelActive, utils.parseBool(isBelrirelActive));
        }

        //////////////////////////////////////////////////////////////////////////
        public static bool isDefault(string exactName)
        {
            // True when the default INI has a section equal to the lowercased exact name. Only the
            // argument is lowered, so a section stored with capitals does not match. This opens
            // only the default file and does not take the mutex.
            IConfigFile defaultIniFile = new IniFile(GetDefaultBelrirelIniPath());
            string[] sections = defaultIniFile.GetSectionNames();
            string exactNameToLower = exactName.ToLowerInvariant();
            // Array.Find returns null when no element matches, which is what the return line
            // tests.
            string elem = Array.Find(sections, element => element == exactNameToLower);
            return (null != elem);
        }

        //////////////////////////////////////////////////////////////////////////
        public static int getSvnVersion()
        {
            // Reads the svn_number main attribute, trims spaces and the characters /, <, > and _
            // from both ends, and parses the rest as a decimal int. For example, " <1234/> "
            // becomes 1234. Any character other than those left in the text makes Convert.ToInt32
            // throw a FormatException.
            string svnVersion = getMainAttrib("svn_number");
            svnVersion = svnVersion.Trim(new Char[] { ' ', '/', '<', '>', '_' });
            return Convert.ToInt32(svnVersion);
        }
    }
}
