/*
 * Takes a license key typed by the user, normalises and format-checks it, and asks the shared
 * GuiLogic.Main instance to activate it. The activate handler reads Main's LicenseStatus twice:
 * before activation, to decide whether the user must first confirm, and after it, together with
 * Main's last error string and code, to pick the message and decide whether the window closes. The
 * other handlers drag, minimise or close the window.
 */
namespace MVPControlPanel20 {
    
    public partial class WindowLicense : System.Windows.Window {

        public const int SUCCESS = 0;

        /// <summary>
        /// Taken from Main.Instance once in the constructor; every license query and the activation
        /// call go through it.
        /// </summary>
        private GuiLogic.Main _main;
        public WindowLicense() {
            this.InitializeComponent();
            this._main = GuiLogic.Main.Instance;
            
            // Stays hidden until a key passes the format check; the activate handler shows it just
            // before activation and hides it again at its end.
            this.workingTextBlock.Visibility = System.Windows.Visibility.Hidden;
        }
        
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
            // WPF's DragMove moves the window while the left button stays pressed, so the window
            // can be dragged from any spot that does not handle the press itself.
            this.DragMove();
        }
        
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        
        private void Image_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
            this.Close();
        }
        
        private void txtLicense_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            
        }
        
        private void buttonUC1_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The wait cursor covers format checking and activation; the last lines of this
            // handler set it back to the arrow.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            string LicenseKey = this.txtLicense.Text;
            // Uppercasing comes before trimming and validation, so " abcd-1234 " is checked and
            // activated as "ABCD-1234".
            LicenseKey = LicenseKey.ToUpperInvariant();
            LicenseKey = LicenseKey.Trim();
            // check if it is valid format before activating license key
            if (common.utils.validateActKey(LicenseKey))
            {
                // A confirmation step applies only while the current status is LICENSE_INVALID.
                // When DontShowMessage is set, the window closes without activating; otherwise a
                // Yes/No box is shown and No also closes without activating.
                if (this._main.LicenseStatus == common.Custom_enums.ELicenseStatus.LICENSE_INVALID)
                {
                    if (MVPControlPanel20.ShowMessageManager.DontShowMessage )
                    {
                        this.Close();
                        return;
                    }
                    else
                    {
                        System.Windows.Forms.DialogResult boxRes = common.MessageBoxWrapper.MessageBox((string)this.FindResource("VIRTU_MVP")
                    , (string)this.FindResource("NEW_LICENSE"), (string)this.FindResource("NEVER_SHOW")
                    , "License", System.Windows.Forms.MessageBoxButtons.YesNo);

                        if (boxRes == System.Windows.Forms.DialogResult.No)
                        {
                            this.Close();
                            return;
                        }                       
                    }
                }
                this.workingTextBlock.Visibility = System.Windows.Visibility.Visible;

                // When this call returns, the status, error string and error code read below
                // describe this attempt.
                this._main.activateLicenseNow(LicenseKey, true);
                // show message
                string message = this._main.getLastLicenseErrorStr();
                // All three known statuses show Main's own error text, padded with four spaces.
                // Any other status shows the generic unknown-error text instead.
                switch (this._main.LicenseStatus)
                {                    
                    case common.Custom_enums.ELicenseStatus.TRIAL_VALID:
                    case common.Custom_enums.ELicenseStatus.LICENSE_VALID:
                    case common.Custom_enums.ELicenseStatus.LICENSE_INVALID:
                        MainWindow.showMessageBox(message + "    ", (string)this.FindResource("Virtu_MVP") + " " + (string)this.FindResource("Activation"), System.Windows.Forms.MessageBoxButtons.OK, this);
                        break;

                    default:
                        MainWindow.showMessageBox((string)this.FindResource("UNKNOWN_ERROR"), (string)this.FindResource("Virtu_MVP") + " " + (string)this.FindResource("Activation"), System.Windows.Forms.MessageBoxButtons.OK, this);
                        break;
                }

                // The window closes only when the error code is 0, the same value as SUCCESS. On
                // any other code it stays open, so the user can correct the key and try again.
                if (this._main.getLastLicenseErrorCode() == 0)
                {
                    this.Close();
                }               
                
            }
            else
            {
                // No activation is attempted when the key fails the format check.
                MainWindow.showMessageBox((string)this.FindResource("INVLID_FORMAT"), (string)this.FindResource("Virtu_MVP") + " " + (string)this.FindResource("Activation"), System.Windows.Forms.MessageBoxButtons.OK, this);
            }
            
            this.workingTextBlock.Visibility = System.Windows.Visibility.Hidden;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        
        /// <summary>
        /// Escape closes the window without activating.
        /// </summary>
        private void licenseKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
            }
        }
    }
}
