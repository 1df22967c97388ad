namespace MVPControlPanel20 {
    
    public class WindowLicense : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        public const int SUCCESS = 0;

        private GuiLogic.Main _main;


        internal System.Windows.Controls.Grid licenseGrid;

        internal System.Windows.Controls.TextBox txtLicense;

        internal System.Windows.Controls.Button buttonUC1;

        internal System.Windows.Controls.TextBlock workingTextBlock;

        private bool _contentLoaded;
        public WindowLicense() {
            this.InitializeComponent();
            this._main = GuiLogic.Main.Instance;
            
            this.workingTextBlock.Visibility = System.Windows.Visibility.Hidden;
        }
        
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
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
            this.Cursor = System.Windows.Input.Cursors.Wait;
            string LicenseKey = this.txtLicense.Text;
            LicenseKey = LicenseKey.ToUpperInvariant();
            LicenseKey = LicenseKey.Trim();
            // check if it is valid format before activating license key
            if (common.utils.validateActKey(LicenseKey))
            {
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

                this._main.activateLicenseNow(LicenseKey, true);
                // show message
                string message = this._main.getLastLicenseErrorStr();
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

                if (this._main.getLastLicenseErrorCode() == 0)
                {
                    this.Close();
                }               
                
            }
            else
            {
                MainWindow.showMessageBox((string)this.FindResource("INVLID_FORMAT"), (string)this.FindResource("Virtu_MVP") + " " + (string)this.FindResource("Activation"), System.Windows.Forms.MessageBoxButtons.OK, this);
            }
            
            this.workingTextBlock.Visibility = System.Windows.Visibility.Hidden;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        
        private void licenseKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MVPControlPanel20;component/windowlicense.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\WindowLicense.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 11 "..\..\WindowLicense.xaml"
            ((MVPControlPanel20.WindowLicense)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.licenseGrid = ((System.Windows.Controls.Grid)(target));
            
            #line 13 "..\..\WindowLicense.xaml"
            this.licenseGrid.KeyDown += new System.Windows.Input.KeyEventHandler(this.licenseKeyDown);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 25 "..\..\WindowLicense.xaml"
            ((System.Windows.Controls.Image)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseLeftButtonDown_1);
            
            #line default
            #line hidden
            return;
            case 4:
            this.txtLicense = ((System.Windows.Controls.TextBox)(target));
            
            #line 37 "..\..\WindowLicense.xaml"
            this.txtLicense.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtLicense_TextChanged);
            
            #line default
            #line hidden
            return;
            case 5:
            this.buttonUC1 = ((System.Windows.Controls.Button)(target));
            
            #line 39 "..\..\WindowLicense.xaml"
            this.buttonUC1.Click += new System.Windows.RoutedEventHandler(this.buttonUC1_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.workingTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
