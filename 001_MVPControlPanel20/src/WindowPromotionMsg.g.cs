namespace MVPControlPanel20 {
    
    
    /// <summary>
    /// WindowPromotionMsg
    /// </summary>
    public class WindowPromotionMsg : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private System.Windows.Media.Imaging.BitmapImage imgSource;
        private string click;


        internal WindowPromotionMsg window;

        internal System.Windows.Controls.Grid MsgGrid;

        internal System.Windows.Controls.Image imgClose;

        internal System.Windows.Controls.Image line;

        internal System.Windows.Controls.Image windowImage;

        internal System.Windows.Controls.Image msg;

        internal System.Windows.Controls.CheckBox neverShow;

        private bool _contentLoaded;
        public WindowPromotionMsg(string[] data, System.Windows.Visibility checkBoxVisibility)
        {
            this.InitializeComponent();
            string url = data[0];
            string click = data[1];

            int height = System.Convert.ToInt32(data[3]);
            int width = System.Convert.ToInt32(data[4]);

            imgSource = new System.Windows.Media.Imaging.BitmapImage();
            imgSource.BeginInit();
            imgSource.UriSource = new System.Uri(url, System.UriKind.Absolute);
            imgSource.EndInit();
            this.msg.Source = imgSource;

                this.msg.Height = height;
                this.msg.Width = width;
                this.window.Height = 130 + height;
                this.window.Width = 45 + width;
                // close/win - blackForm height properties
                this.imgClose.Margin = new System.Windows.Thickness(width - 33, 3, 5, 1);
                this.line.Margin = new System.Windows.Thickness(width - 70, 9, 0, 4);
                // identical image height/witdh to its original picture (begind the black form)
                this.windowImage.Height = height + 100;

            this.neverShow.Visibility = checkBoxVisibility;
            // marging for neverShow to be 20pix below the img height
            this.neverShow.Margin = new System.Windows.Thickness(22, height + 20, 0, 0);

            this.click = click;
        }
        
        private void promotionImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            System.Uri target;
            if (System.Uri.TryCreate(this.click, System.UriKind.Absolute, out target)
                && (target.Scheme == System.Uri.UriSchemeHttp || target.Scheme == System.Uri.UriSchemeHttps)
                && common.utils.CheckForInternetConnection())
                System.Diagnostics.Process.Start(target.AbsoluteUri);
            this.Close();
        }
        
        private void DontShowMessage_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessageManager.keyName = "DontShowMessageAgain_PromotionMsg";
            ShowMessageManager.DontShowMessage = !ShowMessageManager.DontShowMessage;
        }
        
        private void msgKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    this.Close();
                    break;                
            }
        }
        
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
            this.DragMove();
        }
        
        private void imgClose_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            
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
            System.Uri resourceLocater = new System.Uri("/MVPControlPanel20;component/windowpromotionmsg.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\WindowPromotionMsg.xaml"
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
            this.window = ((MVPControlPanel20.WindowPromotionMsg)(target));
            
            #line 18 "..\..\WindowPromotionMsg.xaml"
            this.window.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.MsgGrid = ((System.Windows.Controls.Grid)(target));
            
            #line 19 "..\..\WindowPromotionMsg.xaml"
            this.MsgGrid.KeyDown += new System.Windows.Input.KeyEventHandler(this.msgKeyDown);
            
            #line default
            #line hidden
            return;
            case 3:
            this.imgClose = ((System.Windows.Controls.Image)(target));
            
            #line 24 "..\..\WindowPromotionMsg.xaml"
            this.imgClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imgClose_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 4:
            this.line = ((System.Windows.Controls.Image)(target));
            return;
            case 5:
            this.windowImage = ((System.Windows.Controls.Image)(target));
            return;
            case 6:
            this.msg = ((System.Windows.Controls.Image)(target));
            
            #line 38 "..\..\WindowPromotionMsg.xaml"
            this.msg.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.promotionImg_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 7:
            this.neverShow = ((System.Windows.Controls.CheckBox)(target));
            
            #line 40 "..\..\WindowPromotionMsg.xaml"
            this.neverShow.Click += new System.Windows.RoutedEventHandler(this.DontShowMessage_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
