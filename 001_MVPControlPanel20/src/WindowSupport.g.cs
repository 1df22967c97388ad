namespace MVPControlPanel20 {
    
    
    /// <summary>
    /// WindowSupport
    /// </summary>
    public class WindowSupport : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private System.Diagnostics.Process supporter;
        private static string m_FirstName;
        private static string m_LastName;
        private static string m_Email;
        private static string m_Note;
        
        internal System.Windows.Controls.Grid SupportGrid;
        
        internal System.Windows.Controls.Image supportClose;
        
        internal System.Windows.Controls.TextBlock lMessageTitle;
        
        internal System.Windows.Controls.Button btnSend;
        
        internal System.Windows.Controls.Button btnCancel;
        
        internal System.Windows.Controls.TextBox intro;
        
        internal System.Windows.Controls.TextBox FName;
        
        internal System.Windows.Controls.TextBox FirstName;
        
        internal System.Windows.Controls.TextBox LName;
        
        internal System.Windows.Controls.TextBox LastName;
        
        internal System.Windows.Controls.TextBox email;
        
        internal System.Windows.Controls.TextBox Email;
        
        internal System.Windows.Controls.TextBox emailMessage;
        
        internal System.Windows.Controls.TextBox info;
        
        internal System.Windows.Controls.TextBox presentInfo;
        
        internal System.Windows.Controls.TextBox note;
        
        internal System.Windows.Controls.TextBox Note;
        
        internal System.Windows.Controls.TextBox noteTxt;
        
        internal System.Windows.Controls.TextBox ending;
        
        internal System.Windows.Controls.TextBox mailClient;
        
        internal System.Windows.Controls.TextBox mandatory;
        
        private bool _contentLoaded;
        public WindowSupport() {
            this.InitializeComponent();

            if (m_FirstName != null)
                this.FirstName.Text = m_FirstName;
            if (m_LastName != null)
                this.LastName.Text = m_LastName;
            if (m_Email != null)
                this.Email.Text = m_Email;
            if (m_Note != null)
                this.Note.Text = m_Note;

            this.presentInfo.Text = GuiLogic.Main.Instance.getAboutText();
            this.presentInfo.Text += "\n" + common.SystemInfo.getUserInfoString();

            // check if there is no default mail client
            bool res = common.utils.CheckDefaultMailClient();
            if( false == res)
            {
                this.mailClient.Visibility = System.Windows.Visibility.Visible;
            }
            else
                this.mailClient.Visibility = System.Windows.Visibility.Hidden;


            this.btnSend_SetTooltip();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void supportClose_MouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void msgKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
            }
        }
        
        private void textBoxFirstName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;           

            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
                case System.Windows.Input.Key.Return:
                    this.LastName.Focus();
                    break;
            }
        }
        
        private void textBoxFirstName_Leave(object sender, System.EventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;
        }

        private void textBoxLastName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
                case System.Windows.Input.Key.Return:
                    this.Email.Focus();
                    break;
            }
        }
        
        private void textBoxLastName_Leave(object sender, System.EventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;
        }

        private void textBoxEmail_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
                case System.Windows.Input.Key.Return:
                    this.Note.Focus();
                    break;
            }            
        }
        
        private void textBoxEmail_Leave(object sender, System.EventArgs e) {
            if (("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text))
                btnSend.IsEnabled = true;
        }

        private void btnSend_SetTooltip()
        {
            string ToolTipTitle = common.utils.GetDynamicResource("VIRTU_MVP");
            string ToolTipTxt = common.utils.GetDynamicResource("SUPPORT_BTN_DISABLED");

            System.Windows.Controls.ToolTip tooltip = new System.Windows.Controls.ToolTip();
            tooltip.Content = new MVPControlPanel20.PopUpUC2();
            tooltip.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            tooltip.BorderThickness = new System.Windows.Thickness(0);
            tooltip.HasDropShadow = false;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            (tooltip.Content as MVPControlPanel20.PopUpUC2).Title = ToolTipTitle;
            (tooltip.Content as MVPControlPanel20.PopUpUC2).Text = ToolTipTxt;
            tooltip.VerticalOffset = 90;
            tooltip.HorizontalOffset = -75;
            btnSend.ToolTip = tooltip; 
        }

        private void btnSend_Click(object sender, System.Windows.RoutedEventArgs e) {
            m_FirstName = this.FirstName.Text;
            m_LastName = this.LastName.Text;
            m_Email = this.Email.Text;
            m_Note = this.Note.Text;

            if (this.btnSend.IsEnabled)
            {
              // check internetconnection
                bool connection = common.utils.CheckForInternetConnection();
                if( false == connection)
                {
                    MainWindow.showMessageBox(common.utils.GetDynamicResource("IN_ORDER_TO_GET_SUPPORT"),
                        common.utils.GetDynamicResource( "Virtu_MVP"), System.Windows.Forms.MessageBoxButtons.OK, this);
                    return;
                }
                try
                {
                    // get email text (name , email , text , systeminfo)
                    string mailBody = this.FirstName.Text + "  " + this.LastName.Text + ";\n " + this.Email.Text + ";\n" + this.Note.Text + ";\n " + this.presentInfo.Text;
                    this.supporter = new System.Diagnostics.Process();

                    // get email parts (to , email subject, email body)
                    string mailTo = "support@vendor.example";
                    string mailSubject = "Support request"; // text's subject

                    // combine the email string for process to send
                    string mailText = "mailto:" + mailTo + "?subject=" + mailSubject + "&body=" + System.Uri.EscapeDataString(mailBody);

                    // define and send the mail
                    this.supporter.StartInfo.FileName = mailText;
                    this.supporter.Start();

                    this.Close();
                }
                catch (System.Exception)
                {
                    return;
                }
            }
        }
        
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            m_FirstName = this.FirstName.Text;
            m_LastName = this.LastName.Text;
            m_Email = this.Email.Text;
            m_Note = this.Note.Text;
            this.Close();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MVPControlPanel20;component/windowsupport.xaml", System.UriKind.Relative);
            
#line 1 "..\..\WindowSupport.xaml"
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
            
#line 22 "..\..\WindowSupport.xaml"
            ((MVPControlPanel20.WindowSupport)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseLeftButtonDown);
            
#line default
#line hidden
            return;
            case 2:
            this.SupportGrid = ((System.Windows.Controls.Grid)(target));
            
#line 23 "..\..\WindowSupport.xaml"
            this.SupportGrid.KeyDown += new System.Windows.Input.KeyEventHandler(this.msgKeyDown);
            
#line default
#line hidden
            return;
            case 3:
            this.supportClose = ((System.Windows.Controls.Image)(target));
            
#line 29 "..\..\WindowSupport.xaml"
            this.supportClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.supportClose_MouseLeftButtonDown);
            
#line default
#line hidden
            return;
            case 4:
            this.lMessageTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.btnSend = ((System.Windows.Controls.Button)(target));
            
#line 82 "..\..\WindowSupport.xaml"
            this.btnSend.Click += new System.Windows.RoutedEventHandler(this.btnSend_Click);
            
#line default
#line hidden
            return;
            case 6:
            this.btnCancel = ((System.Windows.Controls.Button)(target));
            
#line 83 "..\..\WindowSupport.xaml"
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);
            
#line default
#line hidden
            return;
            case 7:
            this.intro = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            this.FName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 9:
            this.FirstName = ((System.Windows.Controls.TextBox)(target));
            
#line 53 "..\..\WindowSupport.xaml"
            this.FirstName.KeyDown += new System.Windows.Input.KeyEventHandler(this.textBoxFirstName_KeyDown);
            
#line default
#line hidden
            
#line 54 "..\..\WindowSupport.xaml"
            this.FirstName.LostFocus += new System.Windows.RoutedEventHandler(this.textBoxFirstName_Leave);
            
#line default
#line hidden
            return;
            case 10:
            this.LName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 11:
            this.LastName = ((System.Windows.Controls.TextBox)(target));
            
#line 57 "..\..\WindowSupport.xaml"
            this.LastName.KeyDown += new System.Windows.Input.KeyEventHandler(this.textBoxLastName_KeyDown);
            
#line default
#line hidden
            
#line 58 "..\..\WindowSupport.xaml"
            this.LastName.LostFocus += new System.Windows.RoutedEventHandler(this.textBoxLastName_Leave);
            
#line default
#line hidden
            return;
            case 12:
            this.email = ((System.Windows.Controls.TextBox)(target));
            return;
            case 13:
            this.Email = ((System.Windows.Controls.TextBox)(target));
            
#line 61 "..\..\WindowSupport.xaml"
            this.Email.KeyDown += new System.Windows.Input.KeyEventHandler(this.textBoxEmail_KeyDown);
            
#line default
#line hidden
            
#line 62 "..\..\WindowSupport.xaml"
            this.Email.LostFocus += new System.Windows.RoutedEventHandler(this.textBoxEmail_Leave);
            
#line default
#line hidden
            return;
            case 14:
            this.emailMessage = ((System.Windows.Controls.TextBox)(target));
            return;
            case 15:
            this.info = ((System.Windows.Controls.TextBox)(target));
            return;
            case 16:
            this.presentInfo = ((System.Windows.Controls.TextBox)(target));
            return;
            case 17:
            this.note = ((System.Windows.Controls.TextBox)(target));
            return;
            case 18:
            this.Note = ((System.Windows.Controls.TextBox)(target));
            return;
            case 19:
            this.noteTxt = ((System.Windows.Controls.TextBox)(target));
            return;
            case 20:
            this.ending = ((System.Windows.Controls.TextBox)(target));
            return;
            case 21:
            this.mailClient = ((System.Windows.Controls.TextBox)(target));
            return;
            case 22:
            this.mandatory = ((System.Windows.Controls.TextBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
