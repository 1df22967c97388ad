/*
 * Holds constant names for settings files, registry paths, registry values and flag strings,
 * together with directory paths worked out once when the class is first used. The static
 * constructor reads the install directory from HKLM, derives a copy without a trailing x86 folder,
 * makes sure a folder under the user profile exists and builds paths under ProgramData.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace common
{
    public static class GeneralData
    {
        /// <summary>
        /// const members are copied into callers at compile time, so reading them does not run the
        /// static constructor.
        /// </summary>
        public const string c_enableLoggingFileName = @"c:\EL";
        public const string c_localUserSettingsXML = @"localUserSettings.xml";
        public const string c_defaultUserSettingsXML = @"defaultUserSettings.xml";
        public const string c_defaultLucidloaderIni = @"defaultLucidloader.ini";
        public const string c_localLucidloaderIni = @"localLucidloader.ini";
        public const string c_licenseMessagesXml = "licenseMessages.xml";        
        public const string c_minimizeNotifiedValName = "cpl_minimizeNotified";        
        public const string c_BelrirelDriver_RegPath = @"SOFTWARE\SynoZo\BelrirelDriver";
        public const string c_gpuPower_RegPath = @"SYSTEM\CurrentControlSet\Services\VirtuWDDM";
        public const string c_registryValueForInstallDir = @"InstallDirectory";
        public const string c_registryValueForIsFirstTime = "IsFirstTime";
        public const string c_registryValueForEula       = "eula";
        /// <summary>
        /// Windows Run key path; a value under it names a command started at logon.
        /// </summary>
        public const string c_registryPathForStartup = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string c_registryValueForStartUpCommand = "HYDRALOGIX";
        public const string c_userprofile = "USERPROFILE";
        public const string c_programdata = "PROGRAMDATA";
        public const string c_ServicesProcName = "veltalin";
        public const string c_showLicenseDisabledMessageBox = "ShowLicenseDisableMsg";
        public const string c_partialUpdateDirectory = "belrirelPartialUpdate";
        public const string c_softwareUpdateDirectory = "belrirelSoftwareUpdate";
        public const string c_periodicUpdateCheckExpired = "periodicUpdateCheckExpired";
        public const string c_neverCheckForUpdates = "neverCheckForUpdates";
        public const string c_restartGui = "restartGui";
        public const string c_openPanel = "ControlPanelIsOpen";

        /// <summary>
        /// Reading any static field runs the static constructor first; if that throws, every later
        /// use of the type fails with TypeInitializationException.
        /// </summary>
        public static String m_installDirectory;
        public static String m_installDirectoryNoX86;
        public static String m_synozoUserProfileDirectory;
        public static string m_programDataDirectory;
        public static string m_programDataSynoZoDirectory;
        public static string m_programDataMvpDirectory;
        /// <summary>
        /// These are static fields rather than const despite the c_ prefix, so reading them runs
        /// the static constructor and they can be reassigned.
        /// </summary>
        public static int c_baloonTipDuration = 20000;
        public static string c_sfiSendDate      = "SAVE_SFI_SEND_DATE";
        public static string c_belrirelActiveStart = "BELRIREL_ACTIVE_START";
        public static string c_totalActiveTime  = "TOTAL_ACTIVE_TIME";
        public static string c_zeroRegKeys      = "ZERO_REG_KEYS";
        public static string c_exit             = "EXIT";
        public static string c_statistic        = "STATISTICS";
        public static string c_statisticSent    = "DELETE_FILE";
        public static string c_sfiSendDateRegKey    = "LSFI";
        public static string c_totalActiveTimeRegKey= "TAT";
        public static string c_startActiveTimeRegKey= "SAT";
        public static string c_currentProcess = "CurrentProcess";
        public static string c_deleteFile = "DeleteFile";
        /// <summary>
        /// The separators are quoted literals, so '/' and ':' appear as written whatever the
        /// culture; the day comes before the month, and two spaces separate the date from the time.
        /// </summary>
        public static string c_dateTimeFormat = "dd'/'MM'/'yyyy  HH':'mm':'ss";

        static GeneralData()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(c_BelrirelDriver_RegPath);
            if (regKey == null)
            {
                throw new Exception("Cannot find correct Registry entry.");
            }

            // The cast throws InvalidCastException if the value is not a string; a missing value
            // gives null.
            m_installDirectory      = (String)regKey.GetValue(c_registryValueForInstallDir);
            regKey.Close();
            if (m_installDirectory == null)
            {
                throw new Exception("Cannot find correct Registry entry.");
            }

            // Strips four characters, the length of \x86, so a path ending in \x86 loses that
            // folder.
            if (m_installDirectory.EndsWith(@"x86"))
            {
                m_installDirectoryNoX86 = m_installDirectory.Substring(0, (m_installDirectory.Length - (@"\x86".Length)));
            }
            else
            {
                m_installDirectoryNoX86 = m_installDirectory;
            }

            String userProfilePath  = Environment.GetEnvironmentVariable(c_userprofile);
            if (userProfilePath == null)
            {
                throw new Exception("Cannot find USERPROFILE environment variable.");
            }

            m_synozoUserProfileDirectory = userProfilePath + @"\" + "synozo";
            // First use of the class creates this folder if it is absent.
            if (!Directory.Exists(m_synozoUserProfileDirectory))
            {
                Directory.CreateDirectory(m_synozoUserProfileDirectory);
            }

            // Not checked like USERPROFILE; if unset, null concatenates as empty and both derived
            // paths start with a backslash.
            m_programDataDirectory = Environment.GetEnvironmentVariable(c_programdata);
            m_programDataSynoZoDirectory = m_programDataDirectory + @"\Lucidlogix";
            m_programDataMvpDirectory = m_programDataDirectory + @"\mvp";
        }
    }
}
