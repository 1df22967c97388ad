/*
 * Small popup shown near the tray icon, offering shortcuts to open the control panel, check for
 * updates, toggle the product on or off, hide the tray icon and open the discount window. One
 * window is shared through the lazily created Instance. SetWindowState must run before any button
 * handler, because it stores the MainWindow and the power state they all use. Each action hands
 * the real work to MainWindow or Main and then collapses the popup instead of closing it. Losing
 * focus collapses it too, so the same window can be shown again.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using common;
using Custom_enums = common.Custom_enums;
using GuiLogic;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using System.Collections.Generic;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for WindowBalloon.xaml
    /// </summary>
    public partial class WindowBalloon : Window
    {
        #region singleton pattern
        private static WindowBalloon instance;
        public static WindowBalloon Instance
        {
            get
            {
                // Created on first access and reused afterwards. Collapsing the popup never clears
                // this field.
                if (instance == null)
                {
                    instance = new WindowBalloon();
                }
                return instance;
            }
        }
        #endregion
        private Main _main;
        MainWindow _mainWindow;
        /// <summary>
        /// Nullable to match the caller's value. btnMVP_Click treats anything other than true, null
        /// included, as off and switches it on.
        /// </summary>
        private bool? _powerState;
        private TaskBarLocation _tbl;

        public WindowBalloon()
        {
            InitializeComponent();
            this._main = Main.Instance;
            _tbl = new TaskBarLocation();
        }

        public void SetWindowState(bool? powerState, MainWindow mw, System.Drawing.Point mousePoint)
        {
            _mainWindow = mw;
            _powerState = powerState;
            Rect rcWorkArea;
            PresentationSource source;
            System.Windows.Media.Matrix matrix;
            // The work area excludes the taskbar, so aligning to its edges puts the popup flush
            // against the taskbar.
            rcWorkArea = SystemParameters.WorkArea;
            source = PresentationSource.FromVisual(_mainWindow);
            // TransformToDevice maps WPF units to device pixels. M11 and M22 are its horizontal
            // and vertical scale factors.
            matrix = source.CompositionTarget.TransformToDevice; //dpiFactor

            //our geometrical calculations to set the balloon windows attachment to MVP icon in the system tray.
            switch (_tbl.GetTaskBarPos())
            {
                // A position string other than these four leaves Left, Top and both visuals
                // unchanged.
                case "Bottom":
                    // Dividing by the scale turns the pointer's pixels into WPF units, and
                    // subtracting half the width centres the popup on the pointer. At 150%
                    // scaling, a click at X 1920 gives 1280, and a 300-wide popup gets Left 1130.
                    this.Left = mousePoint.X / matrix.M11 - 0.5 * Width;
                    this.Top = rcWorkArea.Bottom - Height;

                    // Sphitz is shown only for a bottom taskbar. Every other edge shows noSphitz
                    // instead.
                    Sphitz.Visibility = System.Windows.Visibility.Visible;
                    noSphitz.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Side taskbars pin the popup to that edge of the work area and centre it
                // vertically on the pointer.
                case "Right":
                    this.Left = rcWorkArea.Right - Width;
                    this.Top = mousePoint.Y / matrix.M22 - 0.5 * Height;

                    Sphitz.Visibility = System.Windows.Visibility.Collapsed;
                    noSphitz.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "Left":
                    this.Left = rcWorkArea.Left;
                    this.Top = mousePoint.Y / matrix.M22 - 0.5 * Height;

                    Sphitz.Visibility = System.Windows.Visibility.Collapsed;
                    noSphitz.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "Top":
                    this.Left = mousePoint.X / matrix.M11 - 0.5 * Width;
                    this.Top = rcWorkArea.Top;

                    Sphitz.Visibility = System.Windows.Visibility.Collapsed;
                    noSphitz.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        private void btnOpenControlPanel_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.updateControlPanel();
            // Collapsed rather than closed, so the shared Instance stays usable.
            this.Visibility = Visibility.Collapsed;
        }

        private void btnUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The check flag is set even when an update window is already open. The static
            // m_isWindowOpen only stops a second dialog from opening.
            _main.setShouldCheckForUpdates(true);
            if (!WindowUpdate.m_isWindowOpen)
	        {
                WindowUpdate updateDialog = new WindowUpdate();
                updateDialog.ShowDialog();
	        }
            this.Visibility = Visibility.Collapsed;                

            
        }

        private void btnMVP_Click(object sender, RoutedEventArgs e)
        {
            // ignore if no graphic cards
            if (!_mainWindow.btnPower.IsEnabled) { return; }
            _mainWindow.UpdateTrayIcon(MainWindow.EupdateTrayIconParams.e_param_virtu_state);

            // The state is read and written on the shared Instance. Turning off sets DISABLE_MVP
            // as the button content, and turning on sets ENABLE_MVP.
            if (Instance._powerState == true)
            {
                _main.setVirtu(false);

                _mainWindow.Icon = new BitmapImage(new Uri("pack://application:,,,/Images/TaskbarIcons/icon_off_32.ico"));
                _mainWindow.SetPowerState(false);
                Instance._powerState = false;
                this.btnMVP.Content = this.FindResource("DISABLE_MVP");
            }
            else
            {
                _main.setVirtu(true);

                _mainWindow.Icon = new BitmapImage(new Uri("pack://application:,,,/Images/TaskbarIcons/icon_on_32.ico"));
                _mainWindow.SetPowerState(true);
                Instance._powerState = true;
                this.btnMVP.Content = this.FindResource("ENABLE_MVP");
            }
            this.Visibility = Visibility.Collapsed;
        }

        private void btnTray_Click(object sender, RoutedEventArgs e)
        {
            // Hides the tray icon and records the minimize-to-tray setting as off, both in the
            // checkbox and in Main.
            _mainWindow._ni.Visible = false;

            _mainWindow.ckbTray.IsChecked = false;
            _main.setMinimizeToTrayState(false);

            this.Visibility = Visibility.Collapsed;

            // With the main window hidden too, nothing would remain on screen. So the app runs
            // Main's close step, writes ControlPanelIsOpen as false to the registry and exits with
            // code -1.
            if (!_mainWindow.IsVisible)
            {
                GuiLogic.Main.Instance.onClose();
                utils.setRegistryBoolean("ControlPanelIsOpen", false);
                Environment.Exit(-1);
            }
        }

        private void btnDiscount_Click(object sender, RoutedEventArgs e)
        {
            if (utils.CheckForInternetConnection())
            {
                List<object> l_dataList = new List<object>();
                // The bulk number is the only item in the list given to getUserInfoStringEnc,
                // whose result goes to the native eligibility check.
                int l_getBulkNum = NativeMethods.GUI_getBulkNum();
                l_dataList.Add(l_getBulkNum);
                bool l_isEligible = NativeMethods.isEligible(common.utils.getUserInfoStringEnc(l_dataList), null);
                                  
                WindowDiscount WD = new WindowDiscount(l_isEligible);
                WD.Owner = this;
                // ShowDialog blocks, so the popup collapses only after the discount window is
                // closed.
                WD.ShowDialog();
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWindow.showMessageBox(utils.GetDynamicResource("IN_ORDER_TO_CHECK"), utils.GetDynamicResource("VIRTU_MVP_DISCOUNT"), MessageBoxButtons.OK, this);
            }

        }

        /// <summary>
        /// Hides the popup when it loses focus, acting on the singleton field rather than on the
        /// sender.
        /// </summary>
        private void window_deactivated(object sender, EventArgs e)
        {
            instance.Visibility = Visibility.Collapsed;
        }

         public void btnUpdatesSetStatus()
         {
             Custom_enums.ELicenseStatus status = Main.Instance.LicenseStatus;
            // Only the in_valid status disables the updates button. Every other status enables it.
            switch (status)
            {
                case Custom_enums.ELicenseStatus.in_valid:
                    btnUpdates.IsEnabled = false;
                    break;
                
                default:
                    btnUpdates.IsEnabled = true;
                    break;
            }
        }
         
    }
}
