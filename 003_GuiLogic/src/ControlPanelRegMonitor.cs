using System;
using System.IO;
using Microsoft.Win32;
namespace GuiLogic {
    /// <summary>
    /// Watches the key the control panel shares with the updater and other programs and passes
    /// their requests to the window: bring the panel forward (ControlPanelIsOpen cleared), add a
    /// dropped game (dropedGame) and open the update window (periodicUpdateCheckExpired).
    /// </summary>
    public class ControlPanelRegMonitor {
        public static common.RegistryMonitor s_regMonitor;
        public static Action s_handleWindowFunc;
        public static Action s_handleDropedGameFunc;
        public static Action s_getVersionUpdateFunc;

        public static void StartMonitoringWindowState () {
            if (s_regMonitor == null) {
                s_regMonitor = new common.RegistryMonitor (RegistryHive.CurrentUser, common.GeneralData.c_BelrirelDriver_RegPath);
                s_regMonitor.RegChanged += new EventHandler (WindowStateMonitor);
                s_regMonitor.Error += new ErrorEventHandler (PowerRegMonitor.RegMonitorError);
                s_regMonitor.RegChangeNotifyFilter = common.RegChangeNotifyFilter.Value;
            }
            s_regMonitor.Start ();
        }

        /// <summary>
        /// The window function itself acts only when ControlPanelIsOpen is false; the other two run
        /// only while their flag is set.
        /// </summary>
        public static void WindowStateMonitor (object sender, EventArgs e) {
            if (s_handleWindowFunc != null) {
                s_handleWindowFunc ();
            }
            if (s_handleDropedGameFunc != null && common.utils.getRegistryBoolean ("dropedGame")) {
                s_handleDropedGameFunc ();
            }
            if (s_getVersionUpdateFunc != null && common.utils.getRegistryBoolean (common.GeneralData.c_periodicUpdateCheckExpired)) {
                s_getVersionUpdateFunc ();
            }
        }
    }
}
