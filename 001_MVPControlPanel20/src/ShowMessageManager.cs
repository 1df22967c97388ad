using common;

namespace MVPControlPanel20
{
    /// <summary>
    /// The panel's "don't show this message again" choices, one per key name. They are kept with
    /// MessageBoxWrapper's flags in the registry, so resetting the warnings clears both.
    /// </summary>
    public static class ShowMessageManager
    {
        /// <summary>
        /// The names the panel itself stores choices under (the promotion window and the license
        /// window's message).
        /// </summary>
        private static readonly string[] s_panelKeyNames = { "DontShowMessageAgain_PromotionMsg", "License" };

        /// <summary>
        /// The message DontShowMessage reads and writes; set it before using DontShowMessage.
        /// </summary>
        public static string keyName;

        public static bool DontShowMessage
        {
            get { return !MessageBoxWrapper.shouldShowMessageBox(keyName); }
            set { MessageBoxWrapper.sethowMessageBox(keyName, !value); }
        }

        public static void ResetShowMessage()
        {
            MessageBoxWrapper.resetAllMessageBoxes();
            foreach (string name in s_panelKeyNames)
            {
                MessageBoxWrapper.sethowMessageBox(name, true);
            }
        }
    }
}
