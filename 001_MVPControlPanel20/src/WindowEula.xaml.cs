using System.Windows;
using common;

namespace MVPControlPanel20
{
    /// <summary>
    /// The end user license agreement, shown until the user accepts it once.
    /// </summary>
    public partial class WindowEula : Window
    {
        public WindowEula()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once the user has accepted the EULA (the shared key's "eula" value).
        /// </summary>
        public bool eulaRegisterd()
        {
            return utils.getRegistryBoolean(GeneralData.c_registryValueForEula);
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            utils.setRegistryBoolean(GeneralData.c_registryValueForEula, true);
            Close();
        }

        private void btnDecline_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
