/*
 * Schedules version checks through registry values and checks a server text file for a newer
 * version. The next check time and a check-now flag are stored as strings under one current-user
 * key, and the getters create missing values with defaults. A RegistryMonitor can pass value
 * changes under that key to a caller's handler. checkForUpdate fetches the version text and maps
 * it to error, no update or update by comparing its three numeric parts with a fixed version.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using VeltaLin.Utils;

namespace common
{
    public class VersionUpdateChecker
    {
        public enum EShouldUpdate { e_su_error, e_su_noUpdate, e_su_update };

        /// <summary>
        /// Day/month/year, two spaces, then 24-hour time, with quoted separators written literally.
        /// Reads and writes use the same format with the invariant culture, so a stored value in
        /// any other layout makes ParseExact throw.
        /// </summary>
        public const string c_dateTimeFormat = "dd'/'MM'/'yyyy  HH':'mm':'ss";
        public const string c_updateNeeded = "There is a new version available. Please download it from: http://www.vendor.example/";
        public const string c_updateUrl = "http://www.vendor.example/";
        public const string c_noUpdateNeeded = "The version installed is the most recent.";
        public const string c_updateError = "Error happened when trying to check for updates. Please check the Internet connection.";

        /// <summary>
        /// All intervals are in milliseconds, the unit setNextTimeToCheckForUpdate expects; the
        /// weekly one, 604,800,000, still fits below int.MaxValue.
        /// </summary>
        public const int c_updateBaloonTipDuration = 60 * 1000;
        public const int c_nextCheckOnUpdate = 1000 * 60 * 60 * 24; //check once a day if a new version exists
        public const int c_nextCheckOnNoUpdate = 1000 * 60 * 60 * 24 * 7; //check once a week if a new version is not available
        public const int c_nextCheckOnError = 1000 * 60 * 60; //error happened, try again in an hour

        public const string c_updateServerUrlFormat = "http://www.vendor.example/virtu-version/{0}_version.txt";

        public const string c_timeToCheckUpdate_RegKey = "TimeToCheckUpdate";
        public const string c_checkUpdateNow_RegKey = "CheckUpdateNow";

        private static RegistryMonitor s_regMonitor;

        /// <summary>
        /// Each call replaces the static monitor. The Value filter makes it report value changes
        /// under the key to the given handler, and monitor errors are logged.
        /// </summary>
        public static void StartRegMonitoring(EventHandler regChangedEH)
        {
            s_regMonitor = new RegistryMonitor(RegistryHive.CurrentUser, "SOFTWARE\\SynoZo\\MiviFen");
            s_regMonitor.RegChanged += regChangedEH;
            s_regMonitor.Error += new ErrorEventHandler(s_regMonitor_Error);
            s_regMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
            s_regMonitor.Start();
        }

        //event handler for reg monitor error
        static void s_regMonitor_Error(object sender, ErrorEventArgs e)
        {
            Logger.Instance.write(e.GetException().Message);
        }

        public static void openUpdateVersionUrl() {
            System.Diagnostics.Process.Start(c_updateUrl);
        }

        /// <summary>
        /// Returns how many seconds remain until the stored check time. When no time is stored yet,
        /// the current time is written first, so the first call reports a check due now.
        /// </summary>
        public static double getNextTimeToCheckForUpdateInSecs()
        {
            RegistryKey rkey = null;
            rkey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);

            string timeToCheckUpdateString = (string)rkey.GetValue(VersionUpdateChecker.c_timeToCheckUpdate_RegKey);
            if (timeToCheckUpdateString == null)
            {
                timeToCheckUpdateString = DateTime.Now.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture);
                rkey.SetValue(VersionUpdateChecker.c_timeToCheckUpdate_RegKey, timeToCheckUpdateString);
            }
            rkey.Close();

            DateTime timeToCheckUpdate = DateTime.ParseExact(timeToCheckUpdateString, c_dateTimeFormat, CultureInfo.InvariantCulture);

            // Stays at one second when the stored time is now or past, so an overdue check runs
            // almost at once instead of getting a zero or negative delay.
            double dif = 1;
            if (timeToCheckUpdate > DateTime.Now)
            {
                dif = (timeToCheckUpdate - DateTime.Now).TotalSeconds;
            }

            Logger.Instance.write("getNextTimeToCheckForUpdateInSecs, next time in " + dif + " secs");

            return dif;
        }

        /// <summary>
        /// Takes milliseconds: c_nextCheckOnUpdate, 86,400,000 ms, becomes 86,400 seconds, one day
        /// after the current time.
        /// </summary>
        public static void setNextTimeToCheckForUpdate(double msNextTime)
        {
            DateTime date = DateTime.Now.AddSeconds(msNextTime / 1000);

            RegistryKey rkey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);
            rkey.SetValue(c_timeToCheckUpdate_RegKey, date.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture));
            rkey.Close();
            Logger.Instance.write("setting next time to : " + date.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture));
        }

        public static void setCheckUpdateNowKey(bool val)
        {
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);
            rkey.SetValue(c_checkUpdateNow_RegKey, utils.parseBool(val));
            rkey.Close();
            Logger.Instance.write("setCheckUpdateNowKey=" + utils.parseBool(val));
        }

        /// <summary>
        /// A missing value is created as false. Otherwise only the string "1" counts as true.
        /// </summary>
        public static bool getCheckUpdateNowKey()
        {
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);
            bool toCheckForUpdates = false;

            string timeToCheckUpdateString = (string)rkey.GetValue(VersionUpdateChecker.c_checkUpdateNow_RegKey);
            if (timeToCheckUpdateString == null)
            {
                rkey.SetValue(VersionUpdateChecker.c_checkUpdateNow_RegKey, utils.parseBool(toCheckForUpdates));
            }
            else
            {
                toCheckForUpdates = (timeToCheckUpdateString == "1") ? true : false;
            }
            rkey.Close();

            Logger.Instance.write("getCheckUpdateNowKey will return: " + toCheckForUpdates);
            return toCheckForUpdates;
        }

        /// <summary>
        /// Returns an error when the request returns -1 or yields no string. An empty response
        /// means no update. Any other text goes through updateNeeded.
        /// </summary>
        public static EShouldUpdate checkForUpdate(string serverUrl)
        {
            HttpClient httpClient = new HttpClient();

            string checkedUpdateValue = null;
            if (-1 != httpClient.doRequest(serverUrl))
            {
                checkedUpdateValue = httpClient.getResponseString();
            }

            if (checkedUpdateValue == null)
            {
                return EShouldUpdate.e_su_error;
            }
            else if (checkedUpdateValue.Length == 0)
            {
                Logger.Instance.write("Could not find version file in site , returning no update required");
                return EShouldUpdate.e_su_noUpdate;
            }
            else if (updateNeeded(checkedUpdateValue) == true)
            {
                return EShouldUpdate.e_su_update;
            }
            else
            {
                return EShouldUpdate.e_su_noUpdate;
            }
        }

        /// <summary>
        /// Reads the server text as three dot-separated integers and reports true only if they form
        /// a higher version than the fixed one. Wrong length, a part count other than three, or a
        /// non-numeric part all give false.
        /// </summary>
        private static bool updateNeeded(string updatedVer)
        {
            // Text longer than 11 characters, e.g. "100.200.3000" at 12, is treated as no update.
            if (updatedVer.Length == 0 || updatedVer.Length > 11)
            {
                return false;
            }

            string[] buildNumStr = updatedVer.Split('.');
            if (buildNumStr.Length != 3)
            {
                return false;
            }

            // actualVersion holds the server's parts and checkedVersion the fixed version they are
            // compared against.
            int[] actualVersion = new int[3], checkedVersion = new int[3];
            try
            {
                actualVersion[0] = Convert.ToInt32(buildNumStr[0]);
                actualVersion[1] = Convert.ToInt32(buildNumStr[1]);
                actualVersion[2] = Convert.ToInt32(buildNumStr[2]);

                checkedVersion[0] = Convert.ToInt32("3");
                checkedVersion[1] = Convert.ToInt32("0");
                checkedVersion[2] = Convert.ToInt32("109");
            }
            catch
            {
                return false;
            }

            // Compares part by part from the left, and the first unequal part decides. "3.0.110"
            // returns true at the third part, "2.9.999" returns false at the first, and an equal
            // version falls through to false.
            for (int i = 0; i < 3; i++)
            {
                if (actualVersion[i] > checkedVersion[i])
                {
                    return true;
                }
                if (actualVersion[i] < checkedVersion[i])
                {
                    return false;
                }
            }

            return false;
        }
    }
}
