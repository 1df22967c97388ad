using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace common
{
    /// <summary>
    /// Asks the update server whether a newer version exists and which files it takes, and keeps
    /// the updater's schedule on the shared registry key (GeneralData.c_BelrirelDriver_RegPath).
    /// The server publishes one JSON document per product key: the newest version and its files;
    /// one file is a full update (a setup program), several are a partial update (config files).
    /// </summary>
    public static class PartialUpdateChecker
    {
        public enum EShouldUpdate
        {
            FullUpdate,
            PartialUpdate,
            NoNeedToUpdate,
            ConnectionError,
            e_noUpdate = NoNeedToUpdate,
            e_noInternet = ConnectionError,
            e_serverNotAccessible = ConnectionError
        }

        /// <summary>
        /// The document the server publishes for a product key.
        /// </summary>
        public class UpdateInfo
        {
            public string Version { get; set; }
            public List<UpdateFile> Files { get; set; }
        }

        public const string c_defaultServerAddress = "http://www.vendor.example/";
        public const string c_updateDocumentPathFormat = "virtu-version/{0}_update.json";
        public const string c_updateServerUrl_RegKey = "UpdateServerUrl";
        public const string c_timeToCheckUpdate_RegKey = "TimeToCheckUpdate";
        public const string c_checkUpdateNow_RegKey = "CheckUpdateNow";

        public static List<UpdateFile> s_lastFileList = new List<UpdateFile>();
        public static string s_currentSessionUpdateUrl = null;
        private static RegistryMonitor s_regMonitor;

        /// <summary>
        /// The server's address: the shared key's UpdateServerUrl value, the vendor's server when
        /// unset.
        /// </summary>
        public static string getServerAddress()
        {
            return utils.getRegistryString(c_updateServerUrl_RegKey) ?? c_defaultServerAddress;
        }

        /// <summary>
        /// Points this session's checks at the product's update document and returns its address.
        /// </summary>
        public static string getServerUrl(string productKey)
        {
            s_currentSessionUpdateUrl = getServerAddress().TrimEnd('/') + "/" + string.Format(c_updateDocumentPathFormat, productKey);
            return s_currentSessionUpdateUrl;
        }

        public static EShouldUpdate checkForUpdate()
        {
            UpdateInfo info;
            try
            {
                info = JsonService<UpdateInfo>.Read<UpdateInfo>(s_currentSessionUpdateUrl);
            }
            catch (Exception e)
            {
                Logger.Instance.write("checkForUpdate of " + s_currentSessionUpdateUrl + " failed: " + e.Message);
                return EShouldUpdate.ConnectionError;
            }

            Version newest;
            s_lastFileList = new List<UpdateFile>();
            if (info == null || info.Files == null || !System.Version.TryParse(info.Version, out newest) ||
                newest <= new Version(VersionInfo.fullVersion))
            {
                return EShouldUpdate.NoNeedToUpdate;
            }
            s_lastFileList = info.Files;
            switch (s_lastFileList.Count)
            {
                case 0:
                    return EShouldUpdate.NoNeedToUpdate;
                case 1:
                    return EShouldUpdate.FullUpdate;
                default:
                    return EShouldUpdate.PartialUpdate;
            }
        }

        /// <summary>
        /// Seconds until the stored check time, at least 1; a missing time is stored as now.
        /// </summary>
        public static double getNextTimeToCheckForUpdateInSecs()
        {
            string stored = utils.getRegistryString(c_timeToCheckUpdate_RegKey);
            if (stored == null)
            {
                stored = DateTime.Now.ToString(GeneralData.c_dateTimeFormat, CultureInfo.InvariantCulture);
                utils.setRegistryString(c_timeToCheckUpdate_RegKey, stored);
            }
            DateTime timeToCheckUpdate = DateTime.ParseExact(stored, GeneralData.c_dateTimeFormat, CultureInfo.InvariantCulture);

            double dif = 1;
            if (timeToCheckUpdate > DateTime.Now)
            {
                dif = (timeToCheckUpdate - DateTime.Now).TotalSeconds;
            }
            Logger.Instance.write("getNextTimeToCheckForUpdateInSecs, next time in " + dif + " secs");
            return dif;
        }

        public static void setNextTimeToCheckForUpdate(double msNextTime)
        {
            string date = DateTime.Now.AddSeconds(msNextTime / 1000).ToString(GeneralData.c_dateTimeFormat, CultureInfo.InvariantCulture);
            utils.setRegistryString(c_timeToCheckUpdate_RegKey, date);
            Logger.Instance.write("setting next time to : " + date);
        }

        public static void setCheckUpdateNowKey(bool val)
        {
            utils.setRegistryBoolean(c_checkUpdateNow_RegKey, val);
            Logger.Instance.write("setCheckUpdateNowKey=" + utils.parseBool(val));
        }

        public static bool getCheckUpdateNowKey()
        {
            return utils.getRegistryBoolean(c_checkUpdateNow_RegKey);
        }

        public static bool getNeverCheckForUpdates()
        {
            return utils.getRegistryBoolean(GeneralData.c_neverCheckForUpdates);
        }

        /// <summary>
        /// Calls regChangedEH on every value change of the shared key.
        /// </summary>
        public static void StartRegMonitoring(EventHandler regChangedEH)
        {
            s_regMonitor = new RegistryMonitor(RegistryHive.CurrentUser, GeneralData.c_BelrirelDriver_RegPath);
            s_regMonitor.RegChanged += regChangedEH;
            s_regMonitor.Error += (sender, e) => Logger.Instance.write(e.GetException().Message);
            s_regMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
            s_regMonitor.Start();
        }
    }
}
