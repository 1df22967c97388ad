/*
 * Builds the tray context menu with three items wired to Program's statics: check at once, hide
 * the icon, or push the next check as far as an int allows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace VeltaLin
{
    class VeltaLinContextMenu
    {
        static private ContextMenu contextMenu;
        static private MenuItem menuItem_CheckNow;
        static private MenuItem menuItem_RemoveIcon;
        static private MenuItem menuItem_DontCheckAnymore;

        static public ContextMenu generateContextMenu()
        {
            menuItem_CheckNow = new MenuItem("Check now", CheckNow);
            menuItem_RemoveIcon = new MenuItem("Remove icon", RemoveIcon);
            menuItem_DontCheckAnymore = new MenuItem("Don't check anymore", DontCheckAnymore);

            contextMenu = new ContextMenu();
            contextMenu.MenuItems.AddRange(new MenuItem[] { menuItem_CheckNow, menuItem_RemoveIcon, menuItem_DontCheckAnymore });

            return contextMenu;
        }

        /// <summary>
        /// scheduleNextCheck(1) stores 1 ms and, by integer division, restarts the timer with 0
        /// seconds.
        /// </summary>
        static void CheckNow(object sender, EventArgs e)
        {
            Program.scheduleNextCheck(1);
        }

        /// <summary>
        /// Hides the icon and detaches its close handler without clearing any stored click handler.
        /// </summary>
        private static void RemoveIcon(object sender, EventArgs e)
        {
            Program.notifyIcon.Visible = false;
            Program.notifyIcon.BalloonTipClosed -= Program.notifyIcon_BalloonTipClosed;
        }

        /// <summary>
        /// int.MaxValue ms becomes 2147483 seconds, about 24.8 days; the icon is also hidden and
        /// its close handler detached.
        /// </summary>
        private static void DontCheckAnymore(object sender, EventArgs e)
        {
            Program.notifyIcon.Visible = false;
            Program.notifyIcon.BalloonTipClosed -= Program.notifyIcon_BalloonTipClosed;
            Program.scheduleNextCheck(int.MaxValue);
        }
    }
}
