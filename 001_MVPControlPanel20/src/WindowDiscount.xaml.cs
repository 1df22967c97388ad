using System.Windows;

namespace MVPControlPanel20
{
    /// <summary>
    /// Tells the user whether this machine is eligible for the upgrade discount.
    /// </summary>
    public partial class WindowDiscount : Window
    {
        public WindowDiscount(bool isEligible)
        {
            InitializeComponent();
            txtMessage.Text = (string)FindResource(isEligible ? "DISCOUNT_ELIGIBLE" : "DISCOUNT_NOT_ELIGIBLE");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
