using System;
using System.Globalization;
using Microsoft.Win32;

namespace common
{
    /// <summary>
    /// The active-time counters the full-info send (SFI) reports, on the shared registry key:
    /// SAT is when the current active period started, TAT the total active seconds so far and
    /// LSFI when the full info was last sent.
    /// </summary>
    public static class SfiCounterUtils
    {
        private static RegistryKey openKey()
        {
            return Registry.CurrentUser.CreateSubKey(GeneralData.c_BelrirelDriver_RegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        private static string now()
        {
            return DateTime.Now.ToString(GeneralData.c_dateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives the counters their first values: no active time yet, counted from now.
        /// </summary>
        public static void setFirstActiveTimeRegKeys()
        {
            using (RegistryKey key = openKey())
            {
                if (key.GetValue(GeneralData.c_totalActiveTimeRegKey) == null)
                {
                    key.SetValue(GeneralData.c_totalActiveTimeRegKey, "0");
                }
                if (key.GetValue(GeneralData.c_sfiSendDateRegKey) == null)
                {
                    key.SetValue(GeneralData.c_sfiSendDateRegKey, now());
                }
            }
        }

        /// <summary>
        /// Turning on starts an active period; turning off adds the period's seconds to TAT.
        /// </summary>
        public static void updateActiveTimeRegKeys(bool isActive)
        {
            using (RegistryKey key = openKey())
            {
                if (isActive)
                {
                    key.SetValue(GeneralData.c_startActiveTimeRegKey, now());
                    return;
                }
                string start = key.GetValue(GeneralData.c_startActiveTimeRegKey) as string;
                if (start != null)
                {
                    DateTime startTime = DateTime.ParseExact(start, GeneralData.c_dateTimeFormat, CultureInfo.InvariantCulture);
                    long seconds = readTotalActiveTimeSecs(key) + (long)(DateTime.Now - startTime).TotalSeconds;
                    key.SetValue(GeneralData.c_totalActiveTimeRegKey, seconds.ToString(CultureInfo.InvariantCulture));
                    key.DeleteValue(GeneralData.c_startActiveTimeRegKey, false);
                }
            }
        }

        public static long getTotalActiveTimeSecs()
        {
            using (RegistryKey key = openKey())
            {
                return readTotalActiveTimeSecs(key);
            }
        }

        private static long readTotalActiveTimeSecs(RegistryKey key)
        {
            long seconds;
            return long.TryParse(key.GetValue(GeneralData.c_totalActiveTimeRegKey) as string, out seconds) ? seconds : 0;
        }

        /// <summary>
        /// After a send the count starts again from zero.
        /// </summary>
        public static void setInfoSent()
        {
            using (RegistryKey key = openKey())
            {
                key.SetValue(GeneralData.c_totalActiveTimeRegKey, "0");
                key.SetValue(GeneralData.c_sfiSendDateRegKey, now());
            }
        }

        public static void clearRegKeys()
        {
            using (RegistryKey key = openKey())
            {
                key.DeleteValue(GeneralData.c_startActiveTimeRegKey, false);
                key.DeleteValue(GeneralData.c_totalActiveTimeRegKey, false);
                key.DeleteValue(GeneralData.c_sfiSendDateRegKey, false);
            }
        }
    }
}
