/*
 * Keeps a single control panel running per Windows user and manages its UI language and a few
 * registry values. The constructor claims a named mutex whose name carries the account name
 * without its domain. A second process sets the ControlPanelIsOpen registry flag to false and
 * exits. The first process may also exit if a hide switch was given and tray minimising is off.
 * Otherwise it publishes itself in the static Instance and the executable folder in Directory,
 * which later language switching depends on. SwitchLanguage sets the thread cultures, raises
 * LanguageChangedEvent, swaps the localization resource dictionary and then tells GuiLogic.Main to
 * refresh.
 */
using System;
using System.Globalization; // For CultureInfo
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading; // for Mutex and Thread

using System.Windows; // For Application

namespace MVPControlPanel20
{
    public partial class App
    {
        // Event that denotes the language was just changed
        public event EventHandler LanguageChangedEvent;

        public App()
        {
            // Now only allow one instance
            bool onlyInstance = false;
            // If reading the Windows identity throws, the mutex name has no user suffix, so every
            // process taking this path shares one name.
            try
            {
                string loginname = WindowsIdentity.GetCurrent().Name;
                loginname = loginname.Substring(loginname.LastIndexOf('\\') + 1);
                // onlyInstance is true only when this call created the mutex; the static field
                // keeps the handle open for the life of the process, so the name stays taken.
                mutex = new Mutex(false, "HydraControlPanelMutex_" + loginname, out onlyInstance);
            }
            catch (Exception)
            {
                mutex = new Mutex(false, "HydraControlPanelMutex", out onlyInstance);
            }

            // The result is stored in hasHide before the instance check, so a second process also
            // sets it before it exits.
            hasHide = common.utils.hasHideInCmdParam();
            if (onlyInstance)
            {
                if (hasHide)
                {                    
                    common.ConfigData.LoadDataFromFiles();
                    // Only the exact string "1" counts as enabled; a missing or different value
                    // makes a hidden start exit at once.
                    bool blnMinimizeGUIToTray = "1" == common.ConfigData.getMainAttrib("minimize_gui_to_tray");
                    if (blnMinimizeGUIToTray == false)
                        Environment.Exit(-1);
                }
                Instance = this;
                // Directory is set only on this path, and GetLocXAMLFilePath builds every language
                // path from it.
                Directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                common.utils.setRegistryBoolean("ControlPanelIsOpen", false);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// CultureInfo throws for a name it does not accept, before any culture or dictionary
        /// changes. Subscribers to LanguageChangedEvent run before the new dictionary is merged, so
        /// they still see the old strings.
        /// </summary>
        public void SwitchLanguage(string inFiveCharLang)
        {
            CultureInfo tCultureInfo = new CultureInfo(inFiveCharLang);

            // Only the calling thread gets the new cultures; other threads keep theirs.
            Thread.CurrentThread.CurrentCulture = tCultureInfo;
            Thread.CurrentThread.CurrentUICulture = tCultureInfo;


            // Let others who want to know know that we did the switch
            if (LanguageChangedEvent != null)
                LanguageChangedEvent.Invoke(this, new EventArgs());

            // Set up Culture here
            SetLanguageResourceDictionary(GetLocXAMLFilePath(inFiveCharLang));

            // Set the Culture in the main as well so that other supporting functions can get new resource value.
            GuiLogic.Main.Instance.onSetCulture();
        }

        public string GetLocXAMLFilePath(string inFiveCharLang)
        {
            string tResourceFileName = "LocalizationDictionary." + inFiveCharLang + ".xaml";
            // With Directory "C:\App" and "en-US" the result is
            // C:\App\LanguageResources\en-US\LocalizationDictionary.en-US.xaml.
            string locXAMLFile = System.IO.Path.Combine(Path.Combine(Directory + "\\LanguageResources", inFiveCharLang), tResourceFileName);

            return locXAMLFile;
        }

        public void SetLanguageResourceDictionary(string inFile)
        {
            // A missing file leaves the current dictionary in place without any error.
            if (File.Exists(inFile))
            {
                ResourceDictionary delta = new ResourceDictionary();
                // new Uri needs an absolute path, which holds because Directory comes from the
                // assembly location.
                delta.Source = new Uri(inFile);

                int locIdx = -1;
                // Finds the first merged dictionary whose "ResourceDictionaryName" entry starts
                // with "Loc-". Replacing it in place keeps its position in the merge order. The
                // loaded file must carry such a name itself, or the next switch appends rather
                // than replaces.
                for (int i = 0; i < Resources.MergedDictionaries.Count; i++)
                {
                    ResourceDictionary d = Resources.MergedDictionaries[i];
                    if (d.Contains("ResourceDictionaryName"))
                    {
                        string source = d["ResourceDictionaryName"].ToString();
                        if (source.StartsWith("Loc-"))
                        {
                            locIdx = i;
                            break;
                        }
                    }
                }

                if (locIdx == -1)
                    Resources.MergedDictionaries.Add(delta);
                else
                    Resources.MergedDictionaries[locIdx] = delta;
            }
        }

        // Static functions to read/write from/to Registry
        public static string ReadFromRegistry(string KeyName)
        {
            try
            {
                // Any exception from the registry read is turned into null.
                return common.utils.getRegistryString(KeyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool WriteToRegistry(string KeyName, object Value)
        {
            try
            {
                // A non-string Value makes the cast throw, which is caught and returned as false;
                // a null Value passes the cast.
                common.utils.setRegistryString(KeyName, (string)Value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Mutex mutex = null;

        public static App Instance;

        public static string Directory;

        public bool hasHide;
    }
}
