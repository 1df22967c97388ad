/*
 * Watches a registry key under the local machine hive for value changes and, on each change, asks
 * the main window to refresh its GPU power state display. Monitor errors go to the logger.
 * StartMonitoringPowerState wires that refresh handler into one shared static monitor and starts
 * it.
 */
using System;
using System.IO;
using Microsoft.Win32;
namespace GuiLogic {
    public class PowerRegMonitor {
        public const string c_powerActive = "GPM_Active";
        public static common.RegistryMonitor s_regMonitor;

        public static void StartRegMonitoring (EventHandler regChangedEH) {
            // The monitor is built only on the first call, so a handler passed on any later call
            // is never attached; later calls only restart it.
            if (s_regMonitor == null) {
                s_regMonitor = new common.RegistryMonitor (RegistryHive.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\VirtuWDDM");
                s_regMonitor.RegChanged += regChangedEH;
                s_regMonitor.Error += new ErrorEventHandler (RegMonitorError);
                // Only value changes under the key raise notifications.
                s_regMonitor.RegChangeNotifyFilter = common.RegChangeNotifyFilter.Value;
            }
            s_regMonitor.Start ();
        }

        public static void RegMonitorError (object sender, ErrorEventArgs e) {
            common.Logger.Instance.write (e.GetException ().Message);
        }

        public static void StartMonitoringPowerState () {
            EventHandler e = new EventHandler (WindowStateMonitor);
            StartRegMonitoring (e);
        }

        public static void WindowStateMonitor (object sender, EventArgs e) {
            Main.Instance.updateFront_GpuPowerState ();
        }
    }
}
