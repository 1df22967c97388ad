/*
 * Collects a name, email address and note, then passes a prefilled mailto URI for a support
 * request to the shell. The request also carries the application's about text and user/system
 * information. Four static fields keep the typed text across window instances: Send and Cancel
 * store it, and the next window's constructor restores each non-null value. Send is enabled only
 * while first name, last name and email are all non-empty. That check is recomputed on key presses
 * and when focus leaves those boxes. Return moves focus down the fields and Escape closes the
 * window.
 */
namespace MVPControlPanel20 {
    
    
    /// <summary>
    /// WindowSupport
    /// </summary>
    public partial class WindowSupport : System.Windows.Window {
        
        /// <summary>
        /// A new Process is created for each send attempt and is used only to start the mailto URI.
        /// </summary>
        private System.Diagnostics.Process supporter;
        /// <summary>
        /// Because these fields are static, every WindowSupport in the process shares them, so a
        /// draft survives closing and reopening the window until the application exits.
        /// </summary>
        private static string m_FirstName;
        private static string m_LastName;
        private static string m_Email;
        private static string m_Note;
        public WindowSupport() {
            this.InitializeComponent();

            // Before the first Send or Cancel, all four fields are null, so the boxes keep their
            // XAML defaults.
            if (m_FirstName != null)
                this.FirstName.Text = m_FirstName;
            if (m_LastName != null)
                this.LastName.Text = m_LastName;
            if (m_Email != null)
                this.Email.Text = m_Email;
            if (m_Note != null)
                this.Note.Text = m_Note;

            // This text is shown to the user and is also appended to the mail body when sending.
            this.presentInfo.Text = GuiLogic.Main.Instance.getAboutText();
            this.presentInfo.Text += "\n" + common.SystemInfo.getUserInfoString();

            // check if there is no default mail client
            bool res = common.utils.CheckDefaultMailClient();
            // The mail-client notice is shown only when the check reports that no default mail
            // client exists.
            if( false == res)
            {
                this.mailClient.Visibility = System.Windows.Visibility.Visible;
            }
            else
                this.mailClient.Visibility = System.Windows.Visibility.Hidden;


            // The tooltip is attached once here; its text explains why the Send button may be
            // disabled.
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
            // All three required fields must be non-empty, while Note is optional. The comparison
            // is against "" only, so a name made of spaces counts as filled.
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);

            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;
                case System.Windows.Input.Key.Return:
                    // Return walks the fields in order: first name, last name, email, then note.
                    this.LastName.Focus();
                    break;
            }
        }
        
        /// <summary>
        /// Recomputes the Send state on leaving the box, using the same rule as the key handlers.
        /// </summary>
        private void textBoxFirstName_Leave(object sender, System.EventArgs e) {
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);
        }

        private void textBoxLastName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);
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
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);
        }

        private void textBoxEmail_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);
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
            btnSend.IsEnabled = ("" != this.FirstName.Text) && ("" != this.LastName.Text) && ("" != this.Email.Text);
        }

        /// <summary>
        /// Builds a PopUpUC2 tooltip with a transparent background, no border and no shadow, so
        /// only the user control itself is visible. Title and text come from dynamic resources.
        /// </summary>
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
            // The tooltip is first placed above the button, then these offsets shift it 90 units
            // down and 75 units left.
            tooltip.VerticalOffset = 90;
            tooltip.HorizontalOffset = -75;
            btnSend.ToolTip = tooltip; 
        }

        private void btnSend_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The draft is saved before any check, so it survives a disabled button, a missing
            // connection or a failed start.
            m_FirstName = this.FirstName.Text;
            m_LastName = this.LastName.Text;
            m_Email = this.Email.Text;
            m_Note = this.Note.Text;

            // Nothing is sent unless all three required fields are filled.
            if (this.btnSend.IsEnabled)
            {
              // check internetconnection
                bool connection = common.utils.CheckForInternetConnection();
                // Without a connection, a notice is shown and the window stays open with its text.
                if( false == connection)
                {
                    MainWindow.showMessageBox(common.utils.GetDynamicResource("IN_ORDER_TO_GET_SUPPORT"),
                        common.utils.GetDynamicResource( "Virtu_MVP"), System.Windows.Forms.MessageBoxButtons.OK, this);
                    return;
                }
                // The body holds both names on one line, then the email, the note and the system
                // info, each followed by ';'. Only the body goes through EscapeDataString, so
                // newlines become %0A and an '&' in the note becomes %26 instead of ending the
                // body early.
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
                    // A bare mailto URI as FileName depends on the shell resolving the handler; if
                    // starting fails, the exception is caught below.
                    this.supporter.Start();

                    // The window closes only after the mail program was started successfully.
                    this.Close();
                }
                catch (System.Exception ex)
                {
                    // The failure is logged and shown, and the window stays open with the entered
                    // text.
                    common.Logger.Instance.write("starting the support mail failed: " + ex.Message);
                    MainWindow.showMessageBox(ex.Message, (string)this.FindResource("GENERAL_EXCEPTION"), System.Windows.Forms.MessageBoxButtons.OK, this);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Cancel also stores the draft, so reopening the window restores it.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            m_FirstName = this.FirstName.Text;
            m_LastName = this.LastName.Text;
            m_Email = this.Email.Text;
            m_Note = this.Note.Text;
            this.Close();
        }
    }
}
