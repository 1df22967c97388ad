namespace MVPControlPanel20 {
    
    
    /// <summary>
    /// WindowPromotionMsg
    /// </summary>
    public partial class WindowPromotionMsg : System.Windows.Window {
        
        private System.Windows.Media.Imaging.BitmapImage imgSource;
        private string click;
        public WindowPromotionMsg(string[] data, System.Windows.Visibility checkBoxVisibility)
        {
            this.InitializeComponent();
            // data is in GetPromotionMsg's order: image address, click address, balloon text,
            // height, width. Index 2 is not read here.
            string url = data[0];
            string click = data[1];

            // Throws FormatException when the height or width text is not a whole number.
            int height = System.Convert.ToInt32(data[3]);
            int width = System.Convert.ToInt32(data[4]);

            imgSource = new System.Windows.Media.Imaging.BitmapImage();
            imgSource.BeginInit();
            // An empty or relative address throws here, so open this window only when a promotion
            // image address exists.
            imgSource.UriSource = new System.Uri(url, System.UriKind.Absolute);
            imgSource.EndInit();
            this.msg.Source = imgSource;

                this.msg.Height = height;
                this.msg.Width = width;
                // Window size is the image plus fixed margins: 130 taller and 45 wider. For
                // example, a 300-high, 200-wide image gives a 430 by 245 window, the close image
                // 167 from the left and the checkbox 320 from the top.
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
            // The click address opens only if it is an absolute http or https address and a
            // connection is found. The window closes either way.
            if (System.Uri.TryCreate(this.click, System.UriKind.Absolute, out target)
                && (target.Scheme == System.Uri.UriSchemeHttp || target.Scheme == System.Uri.UriSchemeHttps)
                && common.utils.CheckForInternetConnection())
                System.Diagnostics.Process.Start(target.AbsoluteUri);
            this.Close();
        }
        
        private void DontShowMessage_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Same name as in ShowMessageManager's panel list, so resetting the warnings clears
            // it.
            ShowMessageManager.keyName = "DontShowMessageAgain_PromotionMsg";
            // Each click flips the stored value instead of reading the checkbox, so the two stay
            // in step only if they start out matching.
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
    }
}
