/*
 * Backs the Advanced settings page: language choice, the update-check setting and commands for
 * update checks, warning resets and a full restore. Language is handled through two parallel
 * lists, display names and culture codes in the same order, and the two mapping methods convert
 * between them. SelectedLanguage reads the saved code from the registry on every get, falling back
 * to the system culture. Its setter stores, applies and announces the new code. The settings and
 * actions go to the shared Main instance, and most of them are skipped in design mode so the
 * designer never touches the registry or Main.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using common;
using GuiLogic;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Timers;
using System.Windows.Threading;



namespace MVPControlPanel20
{
    class AdvancedViewModel : INotifyPropertyChanged
    {
        //chinese simplified ANSI code page, see for more info:
        //https://msdn.microsoft.com/en-us/library/windows/desktop/dd317756%28v=vs.85%29.aspx
        private const int chsANSI = 936;
        //chinese traditional ANSI code page, see for more info:
        //https://msdn.microsoft.com/en-us/library/windows/desktop/dd317756%28v=vs.85%29.aspx
        private const int chtANSI = 950;

        /// <summary>
        /// Injected by the constructor and used only by the SelectedLanguage setter to refresh the
        /// license after a language change; the other members call Main.Instance directly.
        /// </summary>
        private GuiLogic.Main _main;
        /// <summary>
        /// Display names bound through Languages; index i matches index i of _languagesCodes.
        /// </summary>
        private ObservableCollection<string> _languages;
        /// <summary>
        /// Culture codes matching _languages by position; IsLanguageSupported checks membership
        /// against this list only.
        /// </summary>
        private ObservableCollection<string> _languagesCodes;
        /// <summary>
        /// Refreshed from Main.Instance on every CanCheckUpdates read, so its stored value never
        /// outlives one get.
        /// </summary>
        private bool _canCheckUpdates;


        private ObservableCollection<UpdatesItem> _updateFiles;
        public AdvancedViewModel(Main _main)
        {
            this._main = _main;
            _languages = new ObservableCollection<string>();
            _languages.Add(Properties.Resources.English_l);
            _languages.Add(Properties.Resources.Traditional_Chinese_l);
            _languages.Add(Properties.Resources.Simplified_chinese_l);
            _languages.Add(Properties.Resources.Japanese_l);
            _languages.Add(Properties.Resources.French_l);
            _languages.Add(Properties.Resources.German_l);
            _languages.Add(Properties.Resources.Russian_l);
            _languages.Add(Properties.Resources.Spanish_l);

            _languagesCodes = new ObservableCollection<string>();
            _languagesCodes.Add(Properties.Resources.English);
            _languagesCodes.Add(Properties.Resources.Traditional_Chinese);
            _languagesCodes.Add(Properties.Resources.Simplified_Chinese);
            _languagesCodes.Add(Properties.Resources.Japanese);
            _languagesCodes.Add(Properties.Resources.French);
            _languagesCodes.Add(Properties.Resources.German);
            _languagesCodes.Add(Properties.Resources.Russian);
            _languagesCodes.Add(Properties.Resources.Spanish);

            _updateFiles = new ObservableCollection<UpdatesItem>();
        }
        public ObservableCollection<string> Languages
        {
            get 
            {
                return _languages;
            }
        }
        /// <summary>
        /// Nothing is cached: each get re-reads "UserChoiceCulture" from the registry, so a value
        /// written by the setter shows up on the next read.
        /// </summary>
        public string SelectedLanguage
        {
            get
            {
                // An empty string means either no saved choice or a saved code that matches none
                // of the eight resource codes; both fall through to the system culture.
                string selectedLang = fiveLetters2LanguageName(utils.getRegistryString("UserChoiceCulture"));
                if (string.IsNullOrEmpty(selectedLang))
                {
                    // Example: a system culture of "de-AT" gives "de", then "de-DE", then whatever
                    // display name the German resource code maps to.
                    string lng = CultureInfo.CurrentCulture.Name;
                    //get first two characters of the language, for e.g en-US=en 
                    string currCul = lng.Substring(0, 2);

                    lng = getFiveLettersLang(currCul);
                    selectedLang = fiveLetters2LanguageName(lng);
                    //if language is not supported by the system, the default culture is English.
                    if(selectedLang == "")
                    {
                        // Reached when the mapped code, often the "en-US" fallback, doesn't equal
                        // any resource code, so the list still shows a valid entry.
                        selectedLang = Properties.Resources.English_l;
                    }
                    return selectedLang;
                }
                return selectedLang;
            }
            set 
            {
                // An unknown display name maps to "", which is replaced by "en-US" when it is not
                // in the code list.
                string newLang = LanguageName2fiveLetters(value);
                
                if (!IsLanguageSupported(newLang))
                {
                    newLang = "en-US";
                }

                // The code is saved to the registry before the language is switched, so the getter
                // called after RaisePropertyChanged reads the new value.
                utils.setRegistryString("UserChoiceCulture", newLang);
                App.Instance.SwitchLanguage(newLang);
                App.WriteToRegistry("Culture", newLang);


                RaisePropertyChanged("SelectedLanguage");
                // Runs last so that the license refresh happens after the new culture is active.
                _main.updateLicense();
            }
        }
        /// <summary>
        /// Linear lookup against the resource display names; null, empty or unmatched input returns
        /// "". The order of the branches has no effect because each branch compares a different
        /// string.
        /// </summary>
        public string LanguageName2fiveLetters(string lang)
        {
            string newLang = "";
            if (!string.IsNullOrEmpty(lang))
            {
                if(lang == Properties.Resources.English_l)
                    newLang = Properties.Resources.English;
                else if(lang == Properties.Resources.Traditional_Chinese_l)
                    newLang = Properties.Resources.Traditional_Chinese;
                else if(lang == Properties.Resources.Simplified_chinese_l)
                    newLang = Properties.Resources.Simplified_Chinese;
                else if(lang == Properties.Resources.Japanese_l)
                    newLang = Properties.Resources.Japanese;
                else if(lang == Properties.Resources.French_l)
                    newLang = Properties.Resources.French;
                else if(lang == Properties.Resources.German_l)
                    newLang = Properties.Resources.German;
                else if(lang == Properties.Resources.Russian_l)
                    newLang = Properties.Resources.Russian;
                else if(lang == Properties.Resources.Spanish_l)
                    newLang = Properties.Resources.Spanish;
            }
            return newLang;
        }
        /// <summary>
        /// Inverse of LanguageName2fiveLetters, comparing exact strings, so a code such as "de-de"
        /// that differs only in case returns "".
        /// </summary>
        public string fiveLetters2LanguageName(string lang)
        {
            string newLang = "";
            if (!string.IsNullOrEmpty(lang))
            {
                if(lang == Properties.Resources.English)
                    newLang = Properties.Resources.English_l;
                else if(lang == Properties.Resources.Traditional_Chinese)
                    newLang = Properties.Resources.Traditional_Chinese_l;
                else if(lang == Properties.Resources.Simplified_Chinese)
                    newLang = Properties.Resources.Simplified_chinese_l;
                else if(lang == Properties.Resources.Japanese)
                    newLang = Properties.Resources.Japanese_l;
                else if(lang == Properties.Resources.French)
                    newLang = Properties.Resources.French_l;
                else if(lang == Properties.Resources.German)
                    newLang = Properties.Resources.German_l;
                else if(lang == Properties.Resources.Russian)
                    newLang = Properties.Resources.Russian_l;
                else if(lang == Properties.Resources.Spanish)
                    newLang = Properties.Resources.Spanish_l;

            }
            return newLang;
        }
        /// <summary>
        /// In design mode it always reports false and the setter skips Main, so the designer never
        /// calls into the running application.
        /// </summary>
        public bool CanCheckUpdates
        {
            get 
            {
                if (MainWindow.IsDesignMode)
                {
                    _canCheckUpdates = false;
                    
                }
                else
                {
                    _canCheckUpdates = Main.Instance.getShouldCheckForUpdates();
                }
                return _canCheckUpdates; 
            }
            set 
            {
                _canCheckUpdates = value;
                if (!MainWindow.IsDesignMode)
                {                    
                    Main.Instance.setShouldCheckForUpdates(value);
                }
                   
                RaisePropertyChanged("CanCheckUpdates");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call can't leave a null to invoke.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
       
        public bool IsLanguageSupported(string langCulture)
        {
            bool isLangSupported = false;
            if (_languagesCodes.Contains(langCulture))
            {
                isLangSupported = true;
            }

            return isLangSupported;
        }

        /// <summary>
        /// Expects the two-letter prefix from SelectedLanguage. Any prefix not listed, including
        /// "zh" with a code page other than 936 or 950, yields "en-US".
        /// </summary>
        public string getFiveLettersLang(string culture)
        {
            if (culture.Equals("de"))
            {
                return "de-DE";
            }
            else if (culture.Equals("en"))
            {
                return "en-US";
            }
            else if (culture.Equals("fr"))
            {
                return "fr-FR";
            }
            else if (culture.Equals("ja"))
            {
                return "ja-JP";
            }
            else if (culture.Equals("ru"))
            {
                return "ru-RU";
            }
            else if (culture.Equals("es"))
            {
                return "es-ES";
            }
            else if (culture.Equals("zh"))
            {
                // Chinese is told apart by the current culture's ANSI code page, not by the
                // region: 936 gives the simplified code and 950 the traditional one.
                if (chsANSI == CultureInfo.CurrentCulture.TextInfo.ANSICodePage)
                {
                    return "zh-CHS";
                }
                else if (chtANSI == CultureInfo.CurrentCulture.TextInfo.ANSICodePage)
                {
                    return "zh-CHT";
                }
            }
                       
            return "en-US";

        }
        /// <summary>
        /// True only when the current Windows identity holds the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            
          WindowsIdentity identity = WindowsIdentity.GetCurrent();
          WindowsPrincipal principal = new WindowsPrincipal(identity);
          return principal.IsInRole(WindowsBuiltInRole.Administrator);

        }
       
        private void CheckForUpdatesExecute()
        {
            // The WindowUpdate static flag blocks a second update dialog while one is open.
            // ShowDialog is modal, so this call returns only after that window closes.
            if (!WindowUpdate.m_isWindowOpen)
            {

                WindowUpdate win = new WindowUpdate();
                win.ShowDialog();
            }
            
        }

        private bool CanCheckForUpdatesExecute()
        {
            return true;
        }

        public ICommand CheckForUpdates
        {
            get
            {
                // Each read builds a new RelayCommand. The can-execute check always returns true,
                // so the button is never disabled by the command.
                return new RelayCommand(CheckForUpdatesExecute, CanCheckForUpdatesExecute);
            }
        }
        private void ResetWarningsExecute()
        {
            if (!MainWindow.IsDesignMode)
            {
                GuiLogic.Main.Instance.resetAllPopUpsFlags();              
            }

        }

        private bool CanResetWarningsExecute()
        {
            return true;
        }

        public ICommand ResetWarnings
        {
            get
            {
                // The bound action is ShowMessageManager.ResetShowMessage, not
                // ResetWarningsExecute.
                return new RelayCommand(ShowMessageManager.ResetShowMessage, CanResetWarningsExecute);
            }
        }

        private void RestoreDefaultsExecute()
        {
            if (!MainWindow.IsDesignMode)
            {
                string caption = null;
                string message = null;
                // The dynamic resource delegate may be absent, and then fixed English text is
                // shown instead.
                if (utils.GetDynamicResource != null)
                {
                    caption = utils.GetDynamicResource("VIRTU_MVP");
                    message = utils.GetDynamicResource("RESTORE_TO_DEFAULT_MB");
                }
                else
                {
                    caption = "VIRTU MVP 2.0";
                    message = "Are you sure you want to restore to default? All your changes will be lost.\nThis may take a few seconds";
                }

                var confirmation = MessageBoxWrapper.MessageBox(caption, message, "", "", System.Windows.Forms.MessageBoxButtons.OKCancel);
                // Anything other than Cancel or No, which for an OK/Cancel box means OK, goes
                // ahead with the restore.
                if (confirmation == System.Windows.Forms.DialogResult.Cancel || confirmation == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
                // The suppressed-message flags are cleared before Main restores its defaults, so
                // both run after a single confirmation.
                ShowMessageManager.ResetShowMessage();
                GuiLogic.Main.Instance.restoreToDefault();
            }
        }

        private bool CanRestoreDefaultsExecute()
        {
            return true;
        }

        public ICommand RestoreDefaults
        {
            get
            {
                return new RelayCommand(RestoreDefaultsExecute, CanRestoreDefaultsExecute);
            }
        }
     
    }
}
