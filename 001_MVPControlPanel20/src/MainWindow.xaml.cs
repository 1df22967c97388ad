/*
 * Runs the main window of a tray-resident control panel. It reflects license, GPU, power and
 * per-game state in the window's controls and in the tray icon. The constructor hands callbacks to
 * Main so background threads can run work on the UI thread through Dispatcher. Background updates
 * arrive as a dictionary of named states, and updateStates_Impl switches on each key to set
 * buttons, radio buttons and visibilities. The registry values ControlPanelIsOpen and dropedGame
 * act as signals: the window writes them, and the callbacks it registers on ControlPanelRegMonitor
 * restore the window and add the stored dropped files. Game edits go through modal windows and are
 * saved through Main.Instance, after which the combobox is refreshed and a row reselected.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using common;
using System.Collections.Generic;
using Microsoft.Win32;
using GuiLogic;
using MVPControlPanel20.Properties;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using ToolTip = System.Windows.Controls.ToolTip;
using TextBox = System.Windows.Controls.TextBox;
using RadioButton = System.Windows.Controls.RadioButton;
using TabControl = System.Windows.Controls.TabControl;
using Panel = System.Windows.Controls.Panel;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using DragEventArgs = System.Windows.DragEventArgs;
using DataFormats = System.Windows.DataFormats;

namespace MVPControlPanel20
{
    public partial class MainWindow : Window
    {
        #region public_static_ members
        /// <summary>
        /// While the backing field still holds -1, the getter asks the WPF designer on every read.
        /// Once the field has been set, the getter answers from the stored 1 or 0, so the
        /// constructor's assignment fixes the value for the rest of the process.
        /// </summary>
        public static bool IsDesignMode {
            get {
                if (-1 == m_IsRunningInDesignMode)
                {
                    return DesignerProperties.GetIsInDesignMode(new DependencyObject());
                }
                else {
                    if (m_IsRunningInDesignMode == 1)return true;
                    else return false;
                }
            }
            // Stores 1 for true and 0 for false. The value -1 is never written back, so after the
            // first set the designer query is no longer made.
            set { m_IsRunningInDesignMode = value ? 1: 0; }
        }

        /// <summary>
        /// Selects which cached tray-icon state UpdateTrayIcon re-reads from Main, and e_param_all
        /// re-reads all three. Values start at 1, so a default 0 matches no member and only
        /// re-reads states that are still null.
        /// </summary>
        public enum EupdateTrayIconParams {
            e_param_power_state = 1,
            e_param_problem_running,
            e_param_virtu_state,
            e_param_all
        }
        #endregion

        #region public members
        /// <summary>
        /// Tray icon created in the constructor. Its visibility follows the tray checkbox at start,
        /// it is forced visible when the panel starts hidden, and it is hidden on close and while
        /// the license agreement dialog is open.
        /// </summary>
        public NotifyIcon _ni;
        #endregion

        #region private members
        /// <summary>
        /// Balloon window shown beside the tray icon. It is re-read from WindowBalloon.Instance on
        /// every tray click and closed when the window unloads, if a click ever created it.
        /// </summary>
        private WindowBalloon _wb;
        private string _version;
        /// <summary>
        /// Replaced as a whole by updateStates on each call, and updateStates_Impl iterates this
        /// field.
        /// </summary>
        private Dictionary<string, object> _sd;//current states waiting to be updated in the front

        /// <summary>
        /// True while the settings grid is slid open. Arrow_MouseLeftButtonDown flips it after
        /// starting its storyboards, and the arrow hover handlers read it to pick which arrow image
        /// to show.
        /// </summary>
        private bool isPanelOpen = false;

        /// <summary>
        /// Cached tray-icon states, each holding "on" or "off" exactly as used in the icon file
        /// name. Null means the state was never read, which makes UpdateTrayIcon read it whatever
        /// parameter it gets.
        /// </summary>
        private string m_productOn;
        private string m_powerOn;
        private string m_problemRunning;
        /// <summary>
        /// Paths from the last file drop, kept until addDropedGame processes them and sets the
        /// field back to null.
        /// </summary>
        private string[] m_droppedFilePaths;

        /// <summary>
        /// Holds -1 until IsDesignMode is assigned, then 1 or 0.
        /// </summary>
        private static int m_IsRunningInDesignMode = -1;

        /// <summary>
        /// Last license status handled by handleLicenseChanges. It is static and starts at UNKNOWN,
        /// so the first call with any other status runs that method's switch.
        /// </summary>
        private static common.Custom_enums.ELicenseStatus s_currentLicenseStatus = common.Custom_enums.ELicenseStatus.UNKNOWN;

        #endregion

        /// <summary>
        /// Order matters here. The design-mode flag and the callbacks into Main are set before
        /// InitializeComponent. The tray icon, which reads the view model through DataContext, and
        /// every named control are used only after the XAML has been loaded.
        /// </summary>
        public MainWindow()
        {
            bool isDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
            IsDesignMode = isDesignMode;
            Main.SetDesignMode(isDesignMode);
            InvokeSetCallBacks();

            InitializeComponent();

            // A hide switch on the command line keeps the window collapsed from the start.
            if (common.utils.hasHideInCmdParam())
                this.Visibility = Visibility.Collapsed;

            if (_ni == null)
            {
                _ni = new NotifyIcon();
                // The tray icon starts visible only when the main view model's tray checkbox is
                // checked. Clicks on it go to ni_Click.
                _ni.Visible = ((ApplicationViewModel)DataContext).mainViewModel.ckbTrayIsChecked;

                _ni.MouseClick += new System.Windows.Forms.MouseEventHandler(ni_Click);
                _ni.Text = "Virtu MVP 2.0";
            }
            
            // Insert code required on object creation below this point.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);

            // Fills the game combobox and marks a current game. It reads at least row 0, so the
            // game list must hold at least one item at this point.
            readGameListFromBelrirel();

            AboutVersionText.Text = IsDesignMode ? "About Version" : Main.Instance.getAboutText();
            // The add, edit and remove game buttons start disabled when Main forbids game list
            // changes. AppActivated can enable them again later.
            if (!Main.Instance.EnableGamesListChange())
            {
                SetApplicationsTabButtons(false);
            }

            if (common.NativeMethods.singleGPUDescriptor())
            {
                this.DRB.Visibility = Visibility.Hidden;
                this.IRB.Visibility = Visibility.Hidden;
            }

            //Hook up callback methods
            ControlPanelRegMonitor.s_handleWindowFunc = updatePanelAboutRegChanges;
            // The callbacks are assigned before monitoring starts, so a registry change seen right
            // away already finds its handlers.
            ControlPanelRegMonitor.s_handleDropedGameFunc = updatePanelAboutDropedGame;
            ControlPanelRegMonitor.s_getVersionUpdateFunc = Main.Instance.handleCheckForVersionUpdate;
                       
            // Marks the panel as shown. updatePanelAboutRegChanges restores the window only while
            // this value is false, so clearing it from elsewhere acts as a request to show the
            // panel.
            common.utils.setRegistryBoolean("ControlPanelIsOpen", true);//we should always open panel outside
            //Start monitoring for registry changes
            ControlPanelRegMonitor.StartMonitoringWindowState();
                      

            // Power-state monitoring starts only when power is enabled, and either the green or
            // the greenOff indicator is shown to match.
            if (Main.Instance.isPowerEnabled())
            {
                PowerRegMonitor.StartMonitoringPowerState();
                green.Visibility = System.Windows.Visibility.Visible;
                greenOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                green.Visibility = System.Windows.Visibility.Collapsed;
                greenOff.Visibility = System.Windows.Visibility.Visible;
            }
            
            // CBH is hidden without HP in the license. The "HP" case in updateStates_Impl sets its
            // visibility again each time that state arrives.
            if (!Main.Instance.HPEnabledByLicense)
            {
                CBH.Visibility = Visibility.Hidden;
            }

            if (!Main.Instance.isAdvancedTabEnabled())
            {
                SetAdvancedTabButtons(false);
            }

            //disable MVP if no GPUs
            if (common.utils.onlyOneGPU)
            {
                // With onlyOneGPU set, the game buttons, the advanced buttons and the power toggle
                // are all turned off, overriding the earlier enables.
                SetApplicationsTabButtons(false);
                SetAdvancedTabButtons(false);
                SetPowerState(false);
            }
        }

        /// <summary>
        /// Refreshes the license display first. One Main check then enables the three in-game icon
        /// radio buttons and the game buttons together. The advanced buttons can only be disabled
        /// here, never enabled.
        /// </summary>
        public void AppActivated(object sender, System.EventArgs e)
        {
            updateLicense();
            bool enable = Main.Instance.inGameIconGroupAndGamesListEnabled();
            show.IsEnabled = enable;
            show_few.IsEnabled = enable;
            hide.IsEnabled = enable;
            SetApplicationsTabButtons(enable);
            if (!Main.Instance.isAdvancedTabEnabled())
            {
                SetAdvancedTabButtons(false);
            }
        }

        /// <summary>
        /// Enables or disables the add, edit and remove game buttons as one group.
        /// </summary>
        public void SetApplicationsTabButtons(bool value)
        {
            btnAddUC1.IsEnabled = value;
            btnEditUC1.IsEnabled = value;
            btnRemoveUC1.IsEnabled = value;
        }

        /// <summary>
        /// Enables or disables the updates, warnings and restore buttons as one group.
        /// </summary>
        public void SetAdvancedTabButtons(bool value)
        {
            btnUpdates.IsEnabled = value;
            btnWarnings.IsEnabled = value;
            btnRestore.IsEnabled = value;
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            onMainWindowClose();
        }
        /// <summary>
        /// WPF reports Alt+F4 as a system key, so e.SystemKey is tested rather than e.Key. The
        /// handler runs the shared close steps and then ends the process with exit code -1.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {//handle alt+F4
                onMainWindowClose();
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Shared close steps. Main's close handling runs first, and then the tray icon is hidden.
        /// </summary>
        private void onMainWindowClose()
        {
            Main.Instance.onClose();
            _ni.Visible = false;
        }

        //if the icon in the system tray is clicked
        private void ni_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A right click shows the balloon at the mouse position, with its power button
            // labelled to match the power toggle. Any other button restores the main panel and
            // hides the balloon.
            _wb = WindowBalloon.Instance;
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                var p = System.Windows.Forms.Control.MousePosition;
                _wb.SetWindowState(btnPower.IsChecked, this, p);

                // IsChecked is a nullable bool, so only true gives the disable label; false and
                // null both give the enable label.
                if (btnPower.IsChecked == true)
                    _wb.btnMVP.Content = FindResource("DISABLE_MVP");
                else
                    _wb.btnMVP.Content = FindResource("ENABLE_MVP");

                _wb.Visibility = System.Windows.Visibility.Visible;
                _wb.Activate();
                _wb.btnUpdatesSetStatus();
            }
            else
            {
                updateControlPanel();
                _wb.Visibility = System.Windows.Visibility.Hidden;
            }

            _wb.Focus();
        }

        //Invokes to main window thread the function to create the promotion msg , called form backGround
        private void callGetPromotionMsg(string[] msg)
        {
            // Invoke blocks the calling background thread until GetPromotionMsg returns, which
            // includes the time its modal dialog stays open.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() {
                GetPromotionMsg(msg);
            }));
        }

        //Invokes to main window thread the function to get the software version , called form bacground
        private void callGetVersion()
        {
            // The update window is handled synchronously. The version text is then fetched with
            // BeginInvoke, so _version may still hold its old value when this method returns.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                handleSWVersionUpdate();
            }));

            this.Dispatcher.BeginInvoke(new Action(delegate(){
                _version = IsDesignMode ? "Version" : Main.Instance.getVersion();
            }));
        }

        //Invokes to main window thread the function that updates the given states, called form bacground
        private void updateStates(Dictionary<string, object> sd)
        {
            // Each of the three steps is a separate synchronous Invoke. The background thread
            // therefore waits for each one in turn, so the arrows are refreshed first, the states
            // are applied next, and the game list is re-read last.
            this._sd = sd;

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { SetConnectivityArrows(); } ));
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { updateStates_Impl(sd); }));
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { readGameListFromBelrirel(); }));
        }
        
        //Invokes to main window thread the function to create a message box, called form bacground
        private DialogResult callCreateAndShowMessageBox(common.MessageBoxWrapper.MsgTexts mt, MessageBoxButtons buttons)
        {
            // The delegate captures retVal. Invoke is synchronous, so retVal is filled before the
            // cast below.
            object retVal = null;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                retVal = WindowMessageBox.CreateAndShowMessageBox(mt.Text, mt.Caption, mt.CheckBoxText, mt.MessageName, buttons);
            }));
            return (DialogResult)retVal;
        }

        //Creats a custom message box
        public static DialogResult showMessageBox(string notification, string title, MessageBoxButtons buttons, Window owner)
        {
            // Only Yes or No comes back, whatever buttons are requested. A dialog result of true
            // maps to Yes, and false or null map to No.
            DialogResult retVal;
            WindowMessageBox win = new WindowMessageBox(title, notification, "", "", buttons);
            win.Owner = owner;
            if (win.ShowDialog() == true)
                retVal = System.Windows.Forms.DialogResult.Yes;
            else
                retVal = System.Windows.Forms.DialogResult.No;
            return retVal;
        }


        //Invokes to main window thread the function to create license expiration msg , called from backGround
        private void callOpenLicenseExpirationMsg(string title, string notification)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                OpenLicenseExpirationMsg(title, notification);
            }));
        }

        //Creats the custom license expiration message
        private void OpenLicenseExpirationMsg(string title, string notification)
        {
            // The two button texts are the buy-now and remind-later resources. Accepting starts
            // the shop web page through the shell, which opens it in the default browser; the
            // other button does nothing further.
            WindowMessageBox win = new WindowMessageBox(title, notification, "", common.utils.GetDynamicResource("BUY_NOW"), common.utils.GetDynamicResource("REMIND_ME_LATER"));
            win.Owner = this;
            if (win.ShowDialog() == true)
            {
                Process.Start("http://www.vendor.example/eshop.shtml");
            }
        }

        //Updates the control panel if request from outside
        private void updatePanelAboutRegChanges()
        {
            // Shows the panel only while ControlPanelIsOpen is false. updateControlPanel sets the
            // value back to true, so one request restores the window once.
            if (!common.utils.getRegistryBoolean("ControlPanelIsOpen"))
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() {                 
                    updateControlPanel();
                }));
            }
        }

        //Adds droped files if request from outside
        private void updatePanelAboutDropedGame()
        {
            // Moves addDropedGame onto the UI thread, because it opens modal windows and changes
            // the combobox.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                addDropedGame();
            }));
        }


        //Invokes to main window thread the function set_dynamic_resources, called form bacground
        private string callDynamicResources(string key)
        {
            // The resource lookup runs on the UI thread and its result is cast to string.
            // FindResource throws when the key is missing.
            object retVal = null;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                retVal=this.FindResource(key);
            }));
            return (string)retVal;
        }

        /// <summary>
        /// SetCulture runs first, so the license and about texts it refreshes use the chosen
        /// language. The view models get this window before it may be hidden. The EULA check comes
        /// last and can end the process.
        /// </summary>
        private void MainWindow_Loaded(object sender, EventArgs e)
        {
            SetCulture();
            SetConnectivityArrows();            
            SetInGameIconRB();
            SetInGameIconPosRB();
            UpdateTrayIcon(EupdateTrayIconParams.e_param_all);            
            ((ApplicationViewModel)DataContext).mainViewModel.SetMainWindowMember(this);
            ((ApplicationViewModel)DataContext).aboutViewModel.SetMainWindowMember(this);

            cbMode.Text = ((ApplicationViewModel)DataContext).mainViewModel.ModeStatusText;
            // When the panel starts hidden, the tray icon is forced visible so the panel can still
            // be reached.
            if (!IsDesignMode && App.Instance.hasHide)
            {
                _ni.Visible = true;
                this.Visibility = Visibility.Hidden;//the cp starts hidden in the background
            }
            handleEula();
        }

        //update Tray Icon logic - update parameters
        public void UpdateTrayIcon(EupdateTrayIconParams param)
        {
            // The icon is cleared first, so a failure below leaves no icon and is logged after the
            // catch. In design mode the method returns from inside the try, which skips that log.
            // The cleared icon is disposed, so its handle is not held until finalization.
            System.Drawing.Icon previousIcon = _ni.Icon;
            _ni.Icon = null;
            if (previousIcon != null)
            {
                previousIcon.Dispose();
            }
            try
            {
                if (IsDesignMode) return;

                //we dont need virtu states for one gpu, but we still wante to show the tray icon
                if (!common.utils.onlyOneGPU)
                {
                    // Each state is re-read from Main only when its own parameter or e_param_all
                    // asks for it, or when it was never read. Otherwise the cached string is
                    // reused. Example: e_param_power_state after a full refresh re-reads only
                    // m_powerOn.
                    if ((param == EupdateTrayIconParams.e_param_virtu_state) || (param == EupdateTrayIconParams.e_param_all) || (m_productOn == null))
                        m_productOn = Main.Instance.getVirtu() ? "on" : "off";

                    if ((param == EupdateTrayIconParams.e_param_power_state) || (param == EupdateTrayIconParams.e_param_all) || (m_powerOn == null))
                        m_powerOn = Main.Instance.getPowerStatus() ? "on" : "off";

                    if ((param == EupdateTrayIconParams.e_param_problem_running) || (param == EupdateTrayIconParams.e_param_all) || (m_problemRunning == null))
                        m_problemRunning = Main.Instance.ProblemRunning ? "on" : "off";
                }
                else
                {
                    // With onlyOneGPU set, the states are fixed, so the icon always shows product
                    // off, problem on and power off.
                    m_productOn = "off";
                    m_powerOn = "off";
                    m_problemRunning = "on";
                }

                    System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
                    // The folder is taken from the file of the process's first module, and the
                    // icon files are looked up under it.
                    string rootPath = System.IO.Path.GetDirectoryName(process.Modules[0].FileName);

                    // Example: product on, problem off and power on give
                    // Images\TrayIcons\Main_on_Problem_off_Power_on.ico under that folder. A
                    // missing file makes the Icon constructor throw, and the exception goes to the
                    // catch below.
                    string iconPath = rootPath + "\\Images\\TrayIcons\\Main_" + m_productOn + "_Problem_" + m_problemRunning + "_Power_" + m_powerOn + ".ico";

                    _ni.Icon = new System.Drawing.Icon(iconPath);

            }
            catch (Exception e)
            {
                // Errors are shown in a modal box owned by this window and are not rethrown.
                showMessageBox(e.ToString(), (string)FindResource("GENERAL_EXCEPTION"), MessageBoxButtons.OK, this);
            }

            if (_ni.Icon == null)
                Logger.Instance.write("Problem in UpdateTrayIcon(): no icon was set");
        }

        //set the inGameIcon pos radio buttons
        private void SetInGameIconPosRB()
        {
            // Design mode keeps the default location 0 and does not call Main.
            Main.EIconLocation location = 0;
            if (!IsDesignMode)
                location = Main.Instance.getInGameIconLocation();

            SetInGameIconPosRB(location);
        }

        //set the inGameIcon state radio buttons
        private void SetInGameIconRB()
        {
            // Design mode keeps the default state 0 and does not call Main.
            Main.EIconState iconState = 0;
            if (!IsDesignMode)
                iconState = Main.Instance.getInGameIconState();

            SetInGameIconRB(iconState);
        }

        //set the inGameIcon pos radio buttons
        private void SetInGameIconPosRB(Main.EIconLocation location)
        {
            // Checks the radio button for the location. A value with no matching case checks
            // nothing and leaves the previous choice in place.
            switch (location)
            {
                case Main.EIconLocation.upLeft:
                    u_l.IsChecked = true;
                    break;
                case Main.EIconLocation.upRight:
                    u_r.IsChecked = true;
                    break;
                case Main.EIconLocation.bottomLeft:
                    b_l.IsChecked = true;
                    break;
                case Main.EIconLocation.bottomRight:
                    b_r.IsChecked = true;
                    break;
            }
        }

        //set the inGameIcon state radio buttons
        private void SetInGameIconRB(Main.EIconState state)
        {
            // Checks the radio button for the state. A value with no matching case leaves the
            // previous choice in place.
            switch (state)
            {
                case Main.EIconState.show:
                    show.IsChecked = true;
                    break;
                case Main.EIconState.show_few:
                    show_few.IsChecked = true;
                    break;
                case Main.EIconState.hide:
                    hide.IsChecked = true;
                    break;
            }
        }

        //Sets the connectivity arrows
        public void SetConnectivityArrows()
        {
            // The fixed value is used only in design mode; otherwise Main supplies the bits.
            Main.EConnectivityBitFlag ConnectivityBitFlag = (Main.EConnectivityBitFlag)11; //for test
            
            if (!IsDesignMode)
                ConnectivityBitFlag = Main.Instance.getConnectivityBitFlag();

            // Hides the three connection arrows first, and each one is shown again only if its bit
            // is set.
            resetConnectionAndGpus();

            // Each test masks the whole flag value with a member and compares the result to that
            // member, so a member made of several bits counts only when all of its bits are
            // present.
            bool Dgpu_Igpu = ((ConnectivityBitFlag & Main.EConnectivityBitFlag.MONITOR_CONNECTED_IGPU_DGPU) == Main.EConnectivityBitFlag.MONITOR_CONNECTED_IGPU_DGPU) ? true : false;
            connection_D_I_on.Visibility = Dgpu_Igpu ? Visibility.Visible : Visibility.Hidden;
            
            bool Dgpu_Comp = ((ConnectivityBitFlag & Main.EConnectivityBitFlag.MONITOR_CONNECTED_DGPU_COMP) == Main.EConnectivityBitFlag.MONITOR_CONNECTED_DGPU_COMP) ? true : false;
            connection_comp_D_on.Visibility = Dgpu_Comp ? Visibility.Visible : Visibility.Hidden;
                        
            bool Igpu_Comp = ((ConnectivityBitFlag & Main.EConnectivityBitFlag.MONITOR_CONNECTED_IGPU_COMP) == Main.EConnectivityBitFlag.MONITOR_CONNECTED_IGPU_COMP) ? true : false;
            connection_comp_I_on.Visibility = Igpu_Comp ? Visibility.Visible : Visibility.Hidden;

            bool igpu = ((ConnectivityBitFlag & Main.EConnectivityBitFlag.MONITOR_ENABLED_IGPU) == Main.EConnectivityBitFlag.MONITOR_ENABLED_IGPU) ? true : false;
            I_on.Visibility = igpu ? Visibility.Visible : Visibility.Hidden;

            bool dgpu = ((ConnectivityBitFlag & Main.EConnectivityBitFlag.MONITOR_ENABLED_DGPU) == Main.EConnectivityBitFlag.MONITOR_ENABLED_DGPU) ? true : false;
            D_on.Visibility = dgpu ? Visibility.Visible : Visibility.Hidden;

            // The mode text is refreshed here too, so it follows each connectivity update.
            cbMode.Text = ((ApplicationViewModel)DataContext).mainViewModel.ModeStatusText;
        }

        //resets the connectivity arrows
        private void resetConnectionAndGpus()
        {
            // Only the connection arrows are reset. SetConnectivityArrows always sets I_on and
            // D_on explicitly.
            connection_D_I_on.Visibility = System.Windows.Visibility.Hidden;
            connection_comp_D_on.Visibility = System.Windows.Visibility.Hidden;
            connection_comp_I_on.Visibility = System.Windows.Visibility.Hidden;
        }

        //sets the callback methods the GuiLogic can invoke 
        private void InvokeSetCallBacks()
        {
            // The explicit Action<string, string> variable gives this method group a delegate type
            // before it is passed. The other five handlers are passed directly as method groups.
            Action<string, string> ToCreateDialog = callOpenLicenseExpirationMsg;
            Main.setCallBacks(ToCreateDialog, callGetPromotionMsg, callGetVersion, updateStates, callCreateAndShowMessageBox, callDynamicResources);
        }
        
        //Sets the culture if there's no user selected language
        private void SetCulture()
        {
            // A stored user choice takes precedence. Otherwise the OS culture is cut to two
            // letters, widened by the advanced view model, and replaced by en-US if the result is
            // unsupported. Example: fr-CA gives fr, and the five-letter code the view model
            // returns for fr is used only if it is supported.
            string lang = common.utils.getRegistryString("UserChoiceCulture");
            if (string.IsNullOrEmpty(lang))//no user selected language
            {
                //get the language from the current culture info
                string culture = CultureInfo.CurrentCulture.Name;
                string lang2Letters = culture.Substring(0, 2);
                culture = ((ApplicationViewModel)DataContext).advancedViewModel.getFiveLettersLang(lang2Letters);
                bool isLanguageSupported = ((ApplicationViewModel)DataContext).advancedViewModel.IsLanguageSupported(culture);
                if (isLanguageSupported)//check the five letters language is supported
                    lang = culture;
                else
                    lang = "en-US"; //English

                // Only the derived culture is written, and it goes under a key separate from the
                // user's choice, so UserChoiceCulture stays empty.
                common.utils.setRegistryString("OsCurrentCulture", lang);
            }
            // Resources, the app language and Main are switched before UpdateLicenseTextAndButtons
            // re-reads its texts.
            Properties.Resources.Culture = new CultureInfo(lang);
            App.Instance.SwitchLanguage(lang);
            Main.Instance.onSetCulture();
            UpdateLicenseTextAndButtons();
        }

        //Updates the license text and buttons
        public void UpdateLicenseTextAndButtons()
        {
            // Takes the same three steps as updateLicense.
            txtLicenseActivated.Text = IsDesignMode ? "License text" : Main.Instance.LicenseText;
            AboutVersionText.Text = IsDesignMode ? "About Version" : Main.Instance.getAboutText();
            handleLicenseChanges();
        }

        #region about_panel_logic
        //left slide arrow defenitions - On up down sets: over arrow->not over arrow->game 
        private void Arrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The open branch also makes grdMain visible before animating it in, while the close
            // branch leaves visibility to the completion handlers below. Begin does not wait, so
            // each group of storyboards runs together.
            if (isPanelOpen)//Close RightGrid and show leftGrid
            {
                Storyboard s1 = this.FindResource("RightGridClose") as Storyboard;
                Storyboard s2 = this.FindResource("MainGridClose") as Storyboard;
                Storyboard s3 = this.FindResource("OpacityMainGridDisAppear") as Storyboard;
                Storyboard s4 = this.FindResource("OpacityBoardAppear") as Storyboard;
                Storyboard s5 = this.FindResource("OpacityCheckBoxsGridAppear") as Storyboard;

                s1.Begin();
                s2.Begin();
                s3.Begin();
                s5.Begin();
                s4.Begin();
            }

            else //show RightGrid and Close LeftGrid
            {
                grdMain.Visibility = Visibility.Visible;
                Storyboard s1 = this.FindResource("OpacityBoardDisappear") as Storyboard;
                Storyboard s2 = this.FindResource("OpacityMainGridAppear") as Storyboard;
                Storyboard s5 = this.FindResource("OpacityCheckBoxsGridDisAppear") as Storyboard;


                Storyboard sb = this.FindResource("RightGridFly") as Storyboard;
                Storyboard s4 = this.FindResource("MainGridFly") as Storyboard;

                s5.Begin();
                s1.Begin();
                s2.Begin();
                sb.Begin();
                s4.Begin();
            }
            // The flag flips after the storyboards start, so later hover events show the arrow for
            // the new state.
            this.isPanelOpen = !this.isPanelOpen;
        }

        private void Arrow_MouseEnter(object sender, EventArgs e)
        {
            // Of the four arrow images, only the hover image for the current direction stays
            // visible.
            if (this.isPanelOpen) //hide close arrow not over and show close arrow over
            {
                closeArrow.Visibility = Visibility.Collapsed;
                closeArrowOver.Visibility = Visibility.Visible;
                openArrow.Visibility = Visibility.Collapsed;
                openArrowOver.Visibility = Visibility.Collapsed;
            }
            else //hide open (not over) arrow and show open (over) arrow
            {
                openArrow.Visibility = Visibility.Collapsed;
                openArrowOver.Visibility = Visibility.Visible;
                closeArrow.Visibility = Visibility.Collapsed;
                closeArrowOver.Visibility = Visibility.Collapsed;
            }
        }

        private void Arrow_MouseLeave(object sender, EventArgs e)
        {
            // Shows the plain arrow image for the current direction again.
            if (this.isPanelOpen) //hide close arrow over and show close arrow not over
            {
                closeArrow.Visibility = Visibility.Visible;
                closeArrowOver.Visibility = Visibility.Collapsed;
                openArrow.Visibility = Visibility.Collapsed;
                openArrowOver.Visibility = Visibility.Collapsed;
            }
            else
            {
                openArrow.Visibility = Visibility.Visible;
                openArrowOver.Visibility = Visibility.Collapsed;
                closeArrow.Visibility = Visibility.Collapsed;
                closeArrowOver.Visibility = Visibility.Collapsed;
            }
        }

        //when open settings - cp becomes smaller
        private void sbExpand_Completed(object sender, EventArgs e)
        {
            // After the expand animation, only the plain close arrow remains visible, and the
            // closed-state grid and the checkbox grid are collapsed.
            closeArrow.Visibility = Visibility.Visible;
            closeArrowOver.Visibility = Visibility.Collapsed;
            openArrow.Visibility = Visibility.Collapsed;
            openArrowOver.Visibility = Visibility.Collapsed;
            grdClosed.Visibility = Visibility.Collapsed;

            CheckBoxsGrid.Visibility = Visibility.Collapsed;

        }
        //when open expand - cp becomes bigger
        private void sbCollapse_Completed(object sender, EventArgs e)
        {
             // After the collapse animation, the checkbox and closed-state grids return and only
             // the plain open arrow is visible.
             CheckBoxsGrid.Visibility = Visibility.Visible;
            grdClosed.Visibility = Visibility.Visible;
            openArrow.Visibility = Visibility.Visible;
            openArrowOver.Visibility = Visibility.Collapsed;
            closeArrow.Visibility = Visibility.Collapsed;
            closeArrowOver.Visibility = Visibility.Collapsed;
            
        }

        #endregion

        private void Minimize_MouseEnter(object sender, EventArgs e)
        {
            // Hovering swaps the plain minimize image for its highlight image, and
            // Minimize_MouseLeave swaps it back.
            btnMinimize.Visibility = Visibility.Collapsed;
            btnMinimizeOver.Visibility = Visibility.Visible;
        }

        private void Minimize_MouseLeave(object sender, EventArgs e)
        {
            btnMinimize.Visibility = Visibility.Visible;
            btnMinimizeOver.Visibility = Visibility.Collapsed;
        }
        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            // Hovering swaps the plain close image for its highlight image, and
            // btnClose_MouseLeave swaps it back.
            btnClose.Visibility = Visibility.Collapsed;
            btnCloseOver.Visibility = Visibility.Visible;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.Visibility = Visibility.Visible;
            btnCloseOver.Visibility = Visibility.Collapsed;
        }

        #region tooltips
        private void I_on_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The tooltip is rebuilt on every hover from Main's iGpu text. With onlyOneGPU set,
            // nothing is assigned and any earlier tooltip stays in place.
            if (!common.utils.onlyOneGPU)
            {
                string headerText;
                string txt;
                Main.Instance.getToolTipText("iGpu", out headerText, out txt);
                ToolTip tt = new ToolTip();

                tt.Content = new PopUpUC2();
                tt.Background = new SolidColorBrush(Colors.Transparent);
                tt.BorderThickness = new Thickness(0);
                tt.HasDropShadow = false;
                tt.Placement = PlacementMode.Top;

                (tt.Content as PopUpUC2).Title = headerText;

                string strNone = "None";
                // Text that equals "None" exactly gives a blank body in a fixed 250 by 225
                // tooltip. Any other text keeps the default width and uses a height of 270.
                if (txt.Equals(strNone))
                {
                    (tt.Content as PopUpUC2).Text = " ";
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -60;
                    tt.Width = 250;
                    tt.Height = 225;
                }
                else
                {
                    (tt.Content as PopUpUC2).Text = txt;
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -100;
                    tt.Height = 270;
                }

                ToolTipService.SetToolTip(sender as Image, tt);
            }
        }
        #endregion

        //Smoothly closes the Balloon if exists
        private void main_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closes the balloon only if a tray click has created it.
            if (_wb != null)
                _wb.Close();
        }

        //sets the power button state
        public void SetPowerState(bool state) {
            // Sets only the checked state of the power toggle, not whether it is enabled.
            btnPower.IsChecked = state;
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            // The hover image is reset first. With minimize-to-tray checked, the window is
            // collapsed and the process keeps running. Otherwise Main closes and the process exits
            // with code -1, without the tray-icon hiding that onMainWindowClose does.
            btnClose.Visibility = Visibility.Visible;
            btnCloseOver.Visibility = Visibility.Collapsed;
            
            if (ckbTray.IsChecked == true)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                Main.Instance.onClose();
                Environment.Exit(-1);
            }  
        }

        private void btnMinimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            // Restores the plain minimize image before the window is minimized.
            btnMinimize.Visibility = Visibility.Visible;
            btnMinimizeOver.Visibility = Visibility.Collapsed;

             WindowState = WindowState.Minimized;

        }

        private void ProblemTriangle_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Problem flags are combined bit by bit, and design mode uses 0. Example: with both
            // VIRTU_DISABLED and WRONG_GPU_CONFIG set, the body is the first text, a newline and
            // then the second text. WRONG_GPU_CONFIG alone gives a body that starts with a
            // newline.
            Main.EProblemMsg flag = IsDesignMode ? 0 : Main.Instance.isProblemRunning();
            if (flag != Main.EProblemMsg.NO_PROBLEM)
            {
                string headerText = common.utils.GetDynamicResource("VIRTU_MVP");
                string txt = "";
                if ((flag & Main.EProblemMsg.VIRTU_DISABLED) == Main.EProblemMsg.VIRTU_DISABLED)
                    txt+= common.utils.GetDynamicResource("VIRTU_DISABLED");
                if ((flag & Main.EProblemMsg.WRONG_GPU_CONFIG) == Main.EProblemMsg.WRONG_GPU_CONFIG)
                    txt += "\n"+common.utils.GetDynamicResource("WRONG_GPU_CONFIG");

                ToolTip tt = new ToolTip();

                tt.Content = new PopUpUC2();
                tt.Background = new SolidColorBrush(Colors.Transparent);
                tt.BorderThickness = new Thickness(0);
                tt.HasDropShadow = false;
                tt.Placement = PlacementMode.Top;
                (tt.Content as PopUpUC2).Title = headerText;
                (tt.Content as PopUpUC2).Text = txt;
                tt.VerticalOffset = 90;
                tt.HorizontalOffset = -111;

                ToolTipService.SetToolTip(sender as Image, tt);
            }
        }

        #region drag n drop
        /// <summary>
        /// The drop only records the paths and raises the dropedGame registry flag. Games are added
        /// later by addDropedGame, which is the dropped-game callback registered with
        /// ControlPanelRegMonitor. Drops are ignored when Main forbids game list changes, and a
        /// drop without a file list still sets the flag.
        /// </summary>
        private void appsBG_Drop(object sender, DragEventArgs e)
        {
            if (!Main.Instance.EnableGamesListChange())
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {                
                m_droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            }
            common.utils.setRegistryBoolean("dropedGame", true);
        }

        //Adds the drop files to the application tabs games list
        public void addDropedGame()
        {
            // Each valid path opens its own modal add-game window in turn. A shortcut counts only
            // if it resolves to an .exe target, and an .exe path is used as it is. EndsWith here
            // is case-sensitive, so an upper-case extension is skipped. The flag and the paths are
            // cleared afterwards even when no path was valid.
            if (m_droppedFilePaths != null)
            {
                foreach (string filePath in m_droppedFilePaths)
                {
                    bool isValid = false;
                    string finalFilePath = "";
                    if (filePath.EndsWith(".lnk"))
                    {
                        finalFilePath = ShlGuidHolder.ResolveShortcut(filePath);
                        if (finalFilePath.EndsWith(".exe"))
                        {
                            isValid = true;
                        }
                    }

                    if (filePath.EndsWith(".exe"))
                    {
                        finalFilePath = filePath;
                        isValid = true;
                    }
                    if (isValid)
                    {                   
                            WindowAddGame win = new WindowAddGame(finalFilePath, Main.Instance);
                            win.Owner = this;
                            win.ShowDialog();
                            cb.SelectedItem = null;
                            cb.Items.Refresh();
                            // Clearing the selection and refreshing makes the combobox re-read its
                            // items, and then the last row is selected as the newly added game.
                            cb.SelectedIndex = (((ApplicationViewModel)DataContext).applicationsViewModel.CbItems.Count) - 1;  // select the new game item                 
                    }
                }
            }
            common.utils.setRegistryBoolean("dropedGame", false);
            m_droppedFilePaths = null;
           
        }
        #endregion

        #region application tab events
        //adds a game to the games list (Add button)
        private void btnAddUC1_Click(object sender, RoutedEventArgs e)
        {
            // An empty path opens a blank add window. If its view model then holds a current game,
            // the render radios are set from that game's mode, the last combobox row is selected,
            // and the game's IsGameSelected flag is cleared.
            WindowAddGame win = new WindowAddGame("", Main.Instance);
            win.Owner = this;
            win.ShowDialog();
            if (((ApplicationViewModel)win.DataContext).applicationsViewModel.CurrentGameItem != null)
            {
                DRB.IsChecked = (((ApplicationViewModel)win.DataContext).applicationsViewModel.CurrentGameItem.RenderMode == ERenderMode.DGPU_RENDER_MODE);
                IRB.IsChecked = (((ApplicationViewModel)win.DataContext).applicationsViewModel.CurrentGameItem.RenderMode == ERenderMode.IGPU_RENDER_MODE);
                cb.SelectedItem = null;
                cb.Items.Refresh();
                cb.SelectedIndex = (((ApplicationViewModel)DataContext).applicationsViewModel.CbItems.Count) - 1;  // select the new game item
                ((ApplicationViewModel)win.DataContext).applicationsViewModel.CurrentGameItem.IsGameSelected = false;  
            }
        }
 
        //edits a game in the games list (Edit button)
        private void btnEditUC1_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection, which is SelectedIndex -1. After editing, the
            // same index is selected again, so the edited game stays selected if the list order
            // has not changed.
            int index = cb.SelectedIndex;
            if (index > -1)
            {
                GameItem ci = ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem;
                WindowEditGame win = new WindowEditGame(ci, Main.Instance);
                win.Owner = this;
                win.ShowDialog();
                cb.SelectedItem = null;
                cb.Items.Refresh();
                cb.SelectedIndex = index;
            }
        }

        //Removes a game from the games list (Remove button)
        private void btnRemoveUC1_Click(object sender, RoutedEventArgs e)
        {
            // Removal needs confirmation. Since showMessageBox returns only Yes or No, any answer
            // other than acceptance returns here. Example: removing row 2 selects row 1
            // afterwards, and removing row 0 selects the new row 0.
            if (((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem != null)
            {
                System.Windows.Forms.DialogResult Res;
                int index = cb.SelectedIndex;
                Res = showMessageBox((string)FindResource("REMOVE_THIS_GAME") + " " + ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem.FriendlyName + "?", (string)FindResource("VIRTU_MVP"), MessageBoxButtons.OKCancel, this);
                if ((Res == System.Windows.Forms.DialogResult.Cancel) ||(Res == System.Windows.Forms.DialogResult.No))
                    return;

                Main.Instance.removeGame(((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem);

                cb.SelectedItem = null;
                cb.Items.Refresh();
                // Select the right App after delete
                if (index > 0)
                    cb.SelectedIndex = index - 1;
                else
                    cb.SelectedIndex = 0;
            }
        }
        #endregion

        //make the gui draggable -> http://social.msdn.microsoft.com/Forums/expression/en-US/7d51030d-7749-40ca-88a9-7272109ef782/draggable-chromeless-windows?forum=wpf
        private void main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // DragMove throws unless the left button is down, hence the check. It lets the window
            // be dragged from any spot whose press reaches this handler.
            if (e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        //handle tab selecion changes - http://stackoverflow.com/questions/8050198/tabcontrol-how-to-properly-change-the-z-order-of-my-tab-headers-while-maintain
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from child selectors, so only events whose source is a
            // TabControl are handled. The selected tab gets the highest z-index and the others
            // decrease from first to last. Example: with three tabs and the last one selected,
            // that tab gets 4, the first gets 3 and the second gets 2.
            if (e.Source is TabControl)
            {
                var tabControl = sender as TabControl;

                var generator = tabControl.ItemContainerGenerator;
                // Tab containers exist only after generation; before that, the z-order is left as
                // it is.
                if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (var item in tabControl.Items)
                    {
                        var element = generator.ContainerFromItem(item) as UIElement;
                        Panel.SetZIndex(
                            element,
                            item == tabControl.SelectedItem
                            ? tabControl.Items.Count + 1
                            : tabControl.Items.Count - tabControl.Items.IndexOf(item));
                    }
                }
            }
        }
        /// <summary>
        /// Works like the iGpu tooltip but uses Main's dGpu text and a height of 280, and sets the
        /// tooltip on a Rectangle.
        /// </summary>
        private void D_on_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!common.utils.onlyOneGPU)
            {
                string headerText;
                string txt;
                Main.Instance.getToolTipText("dGpu", out headerText, out txt);
                ToolTip tt = new ToolTip();

                tt.Content = new PopUpUC2();
                tt.Background = new SolidColorBrush(Colors.Transparent);
                tt.BorderThickness = new Thickness(0);
                tt.HasDropShadow = false;
                tt.Placement = PlacementMode.Top;

                (tt.Content as PopUpUC2).Title = headerText;

                string strNone = "None";
                if (txt.Equals(strNone))
                {
                    (tt.Content as PopUpUC2).Text = " ";
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -60;
                    tt.Width = 250;
                    tt.Height = 225;
                }
                else
                {
                    (tt.Content as PopUpUC2).Text = txt;
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -100;
                    tt.Height = 280;
                }

                ToolTipService.SetToolTip(sender as System.Windows.Shapes.Rectangle, tt);
            }
        }

        private void green_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!common.utils.onlyOneGPU)
            {
                string headerText;
                string txt;
                Main.Instance.getToolTipText("powerEnabled", out headerText, out txt);
                // Empty power text builds no tooltip, so any earlier tooltip stays in place.
                if (txt != "")
                {
                    ToolTip tt = new ToolTip();

                    tt.Content = new PopUpUC2();
                    tt.Background = new SolidColorBrush(Colors.Transparent);
                    tt.BorderThickness = new Thickness(0);
                    tt.HasDropShadow = false;
                    tt.Placement = PlacementMode.Top;

                    (tt.Content as PopUpUC2).Title = headerText;

                    (tt.Content as PopUpUC2).Text = txt;
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -100;
                    tt.Height = 270;

                    ToolTipService.SetToolTip(sender as System.Windows.Shapes.Rectangle, tt);
                }
            }
        }
        

        #region applications tab events
        //handle single per game checkbox change
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            // Flips IsHPOn on the current game, then looks the game up in Main by friendly name.
            // It saves the result with editGame, passing null as the first argument, and makes the
            // matching row current again.
            var gamesList = ((ApplicationViewModel)DataContext).applicationsViewModel.CbItems;
            GameItem gameItem = ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem;

            if (gameItem.IsHPOn)
                gameItem.IsHPOn = false;
            else
                gameItem.IsHPOn = true;
          
            GameItem gameInfo;
            Main.Instance.getGameInfoByFriendlyName(gameItem.FriendlyName, out gameInfo);


            //save to backend
            Main.Instance.editGame(null, gameInfo);

            //refresh in guiItem
            setCurrentGameItem(gameInfo.FriendlyName);

                
        }

        //handle single per game render gpu change
        private void RenderGPURadio_click(object sender, RoutedEventArgs e)
        {
            var gamesList = ((ApplicationViewModel)DataContext).applicationsViewModel.CbItems;
            GameItem gameItem = ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem;

            // The render mode comes from the Name of the clicked radio button. A source with any
            // other name leaves the mode unchanged but still runs the save.
            RadioButton rb = e.Source as RadioButton;
            if (rb.Name == "DRB")
                gameItem.RenderMode = ERenderMode.DGPU_RENDER_MODE;
            else if(rb.Name=="IRB")
                gameItem.RenderMode = ERenderMode.IGPU_RENDER_MODE;


            GameItem gameInfo;
            Main.Instance.getGameInfoByFriendlyName(gameItem.FriendlyName, out gameInfo);


            //save to backend
            Main.Instance.editGame(null, gameInfo);

            //refresh in guiItem
            setCurrentGameItem(gameInfo.FriendlyName);
        }
        #endregion

        private void main_Loaded(object sender, RoutedEventArgs e)
        {
            // The main grid starts fully transparent and shifted 381 units left and 32 down from
            // its resting position.
            grdMain.Opacity = 0;
            grdMain.Margin = new Thickness(-381, 32, 381,-32);
        }

        #region update_states
        //updates states comes from Monitor object via the main logic thread. 
        //Must be run in gui thread
        private void updateStates_Impl(Dictionary<string, object> sd)
        {
            // Runs on the UI thread. Each known key sets its controls from the boxed value, and
            // unknown keys are ignored. The casts must match the stored types: bool for Virtu,
            // gpuPower and alert, bool? for the checkbox states, and the enums for the two icon
            // keys.
            foreach (KeyValuePair<string, object> e in _sd)
            {
                switch (e.Key)
                {
                    case "Virtu":
                        btnPower.IsChecked = (bool)e.Value;
                        break;
                    case "InGameIconState":
                        SetInGameIconRB((Main.EIconState)e.Value);
                        break;
                    case "InGameIconLocation":
                        SetInGameIconPosRB((Main.EIconLocation)e.Value);
                        break;
                    case "VV":
                        btnVS.IsChecked = (bool?)e.Value;
                        // The enabled state follows IsButtonVVEnabled, so the button is disabled
                        // whenever the main view model's power toggle is off.
                        btnVS.IsEnabled = IsButtonVVEnabled();
                        break;
                    case "HP":
                        btnHF.IsChecked = (bool?)e.Value;
                        btnHF.IsEnabled = IsButtonHPEnabled();
                        // The HP checkbox's visibility is set from the license on every HP update.
                        if (!Main.Instance.HPEnabledByLicense)
                        {
                            CBH.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            CBH.Visibility = Visibility.Visible;
                        }
                        break;
                    case "MinimizeToTrayState":
                        ckbTray.IsChecked = (bool?)e.Value;
                        break;
                    case "PeriodicallyCheckForUpdates":
                        checkBoxUpdates.IsChecked = (bool?)e.Value;
                        break;
                    case "language":
                        SetCulture();
                        break;
                    case "license":
                        UpdateLicenseTextAndButtons();
                        // NOT_EXPIRED enables both button groups, NONE disables only the advanced
                        // buttons, and any other status leaves both unchanged. With onlyOneGPU
                        // set, no buttons change here.
                        common.Custom_enums.ELicenseStatus s = Main.Instance.LicenseStatus;
                        if (!common.utils.onlyOneGPU)
                        {
                            if (common.Custom_enums.ELicenseStatus.NOT_EXPIRED == s)
                            {
                                SetApplicationsTabButtons(true);
                                SetAdvancedTabButtons(true);
                                             
                            }
                            else if (common.Custom_enums.ELicenseStatus.NONE == s)
                            {
                                SetAdvancedTabButtons(false);                   
                            }
                        }
                        break;
                    case "gpuPower":
                        // True shows D_vent_on and false collapses it. Only the power part of the
                        // tray icon is re-read.
                        bool bActive = (bool)e.Value;
                        Image gpuIdle = D_vent_on;
                        gpuIdle.Visibility = bActive ? Visibility.Visible : Visibility.Collapsed;
                        UpdateTrayIcon(EupdateTrayIconParams.e_param_power_state);
                        break;
                    // With onlyOneGPU set, the power toggle is unchecked and disabled, both button
                    // groups are off and the triangle is shown. Otherwise all of these are enabled
                    // again and the triangle follows ProblemRunning.
                    case "GPUs":
                        //we must to disable MVP if GPUs are not good
                        if (common.utils.onlyOneGPU)
                        {
                            ((ApplicationViewModel)DataContext).mainViewModel.BtnONOFFIsChecked = false;

                            btnPower.IsEnabled = false;
                            SetApplicationsTabButtons(false);
                            SetAdvancedTabButtons(false);
                            SetPowerState(false);
                            ProblemTriangle.Visibility = Visibility.Visible;
                            UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                        }
                        else
                        {
                            ((ApplicationViewModel)DataContext).mainViewModel.BtnONOFFIsChecked = true;

                            btnPower.IsEnabled = true;
                            SetApplicationsTabButtons(true);
                            SetAdvancedTabButtons(true);
                            SetPowerState(true);
                            ProblemTriangle.Visibility = Main.Instance.ProblemRunning ? Visibility.Visible : Visibility.Collapsed;
                            UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                        }
                        break;
                    case "alert":                       
                        // The alert value drives the triangle directly and re-reads the problem
                        // part of the tray icon.
                        ProblemTriangle.Visibility = (bool)e.Value ? Visibility.Visible : Visibility.Collapsed;
                        UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                        break;

                    default:
                        break;

                }
            }

        }
        #endregion update_states

        //read the Games List - and put it in the combobox
        private void readGameListFromBelrirel(bool fromFront = false)
        {
            // The index is captured before the selection is cleared. The index is kept only while
            // it is above 0 and below the item count. Example: index 3 with three games falls back
            // to 0, and index 0 or -1 also gives 0. The list needs at least one game, since the
            // chosen row is read.
            int index = cb.SelectedIndex;

            // Get the Game List
            ObservableCollection<GameItem> gamesList = ((ApplicationViewModel)DataContext).applicationsViewModel.CbItems;
            
            // Clearing the selection and refreshing makes the combobox rebuild its shown items
            // from the collection.
            cb.SelectedItem = null;
            cb.Items.Refresh();
            // The selection made before the refresh is kept while the list still has that row.
            cb.SelectedIndex = (index > 0 && index < gamesList.Count) ? index : 0;
            ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem = gamesList[cb.SelectedIndex]; //some hack...
            ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem.IsGameSelected = true;

        }

        //Updates the control panel
        public void updateControlPanel() 
        {
            // Makes the window visible, restores and shows it through the native handle, brings it
            // to the foreground, and records in the registry that the panel is open.
            this.Visibility = System.Windows.Visibility.Visible;
            common.NativeMethods.ShowWindow(new WindowInteropHelper(this).Handle, (int)common.NativeMethods.ShowWindowState.SW_RESTORE);
            common.NativeMethods.ShowWindow(new WindowInteropHelper(this).Handle, (int)common.NativeMethods.ShowWindowState.SW_SHOW);
            common.NativeMethods.SetForegroundWindow(new WindowInteropHelper(this).Handle);
            common.utils.setRegistryBoolean("ControlPanelIsOpen", true);
        }

        //updates license text and button
        public void updateLicense()
        {
            // Identical to UpdateLicenseTextAndButtons; AppActivated calls this one.
            txtLicenseActivated.Text = IsDesignMode ? "License text" : Main.Instance.LicenseText;
            AboutVersionText.Text = IsDesignMode ? "About Version" : Main.Instance.getAboutText();
            handleLicenseChanges();
        }

        //Handles the license status changes
        private void handleLicenseChanges()
        {
            // Acts only when the status differs from the last one handled, so repeated calls with
            // the same status do not reset the power toggle. NONE shows the triangle and turns
            // power off. NOT_EXPIRED and EXPIRED are handled the same way, and only when
            // onlyOneGPU is false. The new status is stored even when its case does nothing.
            common.Custom_enums.ELicenseStatus currLicenseStatus = Main.Instance.LicenseStatus;
            if (currLicenseStatus != s_currentLicenseStatus)
            {
                switch (currLicenseStatus)
                {
                    case common.Custom_enums.ELicenseStatus.NONE:
                        ProblemTriangle.Visibility = Visibility.Visible;
                        UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                        SetPowerState(false);
                        break;
                    case common.Custom_enums.ELicenseStatus.NOT_EXPIRED:
                        if (!common.utils.onlyOneGPU)
                        {
                            ProblemTriangle.Visibility = Main.Instance.ProblemRunning ? Visibility.Visible : Visibility.Collapsed;
                            UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                            SetPowerState(true);
                        }
                        break;
                    case common.Custom_enums.ELicenseStatus.EXPIRED:
                        if (!common.utils.onlyOneGPU)
                        {
                            ProblemTriangle.Visibility = Main.Instance.ProblemRunning ? Visibility.Visible : Visibility.Collapsed;
                            UpdateTrayIcon(EupdateTrayIconParams.e_param_problem_running);
                            SetPowerState(true);
                        }
                        break;
                    default:
                        break;
                }
                s_currentLicenseStatus = currLicenseStatus;
            }
        }
        

        //Handles the mouse over events for the license area
        private void LicenseStatus_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A license tooltip is shown only for NOT_EXPIRED or EXPIRED with tooltip text
            // present. In every other case the tooltip is cleared, and the return inside skips
            // that clearing.
            if ((Main.Instance.LicenseStatus == common.Custom_enums.ELicenseStatus.NOT_EXPIRED)
                || (Main.Instance.LicenseStatus == common.Custom_enums.ELicenseStatus.EXPIRED))
            {
                if (Main.Instance.LicenseToolTipText != null)
                {
                    ToolTip tt = new ToolTip();
                    tt.Content = new PopUpUC2();
                    tt.Background = new SolidColorBrush(Colors.Transparent);
                    tt.BorderThickness = new Thickness(0);
                    tt.HasDropShadow = false;
                    tt.Placement = PlacementMode.Top;
                    (tt.Content as PopUpUC2).Text = Main.Instance.LicenseToolTipText;
                    (tt.Content as PopUpUC2).Title = common.utils.GetDynamicResource("VIRTU_MVP");
                    tt.VerticalOffset = 100;
                    tt.HorizontalOffset = -100;
                    ToolTipService.SetToolTip(sender as TextBox, tt);
                    return;
                }
            }
            ToolTipService.SetToolTip(sender as TextBox, null);
        }
        //get the mode (I/D)
        private void I_or_D_mode(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ERenderMode mode = Main.Instance.getMode();
            string text;
            string headerText;

            ToolTip tt = new ToolTip();

            tt.Content = new PopUpUC2();
            tt.Background = new SolidColorBrush(Colors.Transparent);
            tt.BorderThickness = new Thickness(0);
            tt.HasDropShadow = false;
            tt.Placement = PlacementMode.Top;
            tt.VerticalOffset = 100;
            tt.HorizontalOffset = -100;
            tt.Height = 270;

            headerText = ((ApplicationViewModel)DataContext).mainViewModel.ModeStatusText;
            if (mode == ERenderMode.DGPU_RENDER_MODE)
                text= (string) FindResource("D_TOOLTIP");
            else
                text = (string)FindResource("I_TOOLTIP");
             (tt.Content as PopUpUC2).Title = headerText;
             (tt.Content as PopUpUC2).Text = text;

            ToolTipService.SetToolTip(sender as TextBlock, tt);
        }

        #region Virtu Per Game - disable
        //handle single per game checkbox change
        private void checkBoxVirtuPerGame_Click(object sender, RoutedEventArgs e)
        {
            var gamesList = ((ApplicationViewModel)DataContext).applicationsViewModel.CbItems;
            GameItem gameItem = ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem;

            // Flips IsGameActive on the current game, then saves it and selects it again the same
            // way checkBox_Click does.
            if (gameItem.IsGameActive)
                gameItem.IsGameActive = false;
            else
                gameItem.IsGameActive = true;




            GameItem gameInfo;
            Main.Instance.getGameInfoByFriendlyName(gameItem.FriendlyName, out gameInfo);


            //save to backend
            Main.Instance.editGame(null, gameInfo);

            //refresh in guiItem
            setCurrentGameItem(gameInfo.FriendlyName);
        }
        #endregion

        //Sets the current game item
        private void setCurrentGameItem(string currentGameFriendlyName)
        {
            // Makes current the first game whose friendly name matches. First throws when no game
            // has that name.
            var gamesList = ((ApplicationViewModel)DataContext).applicationsViewModel.CbItems;
            var cur = gamesList.Where(x => (x.FriendlyName == currentGameFriendlyName)).First();
            int curIndex = gamesList.IndexOf(cur);
            ((ApplicationViewModel)DataContext).applicationsViewModel.CurrentGameItem = gamesList[curIndex];

        }

        //Gets the promotion message
        private void GetPromotionMsg(string[] msg)
        {

            try
            {
                // keyName is set before DontShowMessage is read. The window opens when the message
                // is not suppressed, or whenever LicenseExpiration returns true, in which case it
                // receives Hidden instead of Visible. Any exception is swallowed, so no failure
                // here reaches the caller.
                ShowMessageManager.keyName = "DontShowMessageAgain_PromotionMsg";
                bool fd = common.NativeMethods.LicenseExpiration();
                if (!ShowMessageManager.DontShowMessage || fd == true)
                {
                    System.Windows.Visibility visibility;
                    if (fd)
                        visibility = System.Windows.Visibility.Hidden;
                    else
                        visibility = System.Windows.Visibility.Visible;

                    WindowPromotionMsg win = new WindowPromotionMsg(msg, visibility);
                    win.ShowDialog();
                }

            }
            catch (Exception)
            {
                ;
            }
                      
        }

        //Handles the sw version update
        private void handleSWVersionUpdate()
        {
            // The static m_isWindowOpen flag prevents a second update window. The window is shown
            // modeless and owned by this one.
            if (!WindowUpdate.m_isWindowOpen)
            {
                WindowUpdate wd = new WindowUpdate();
                wd.Owner = this;
                wd.Show();
            }
         }

        #region eulaStuff
        void handleEula()
        {
            // Does anything only when the agreement is not yet registered. While the modal
            // agreement is open, the tray icon and the window are hidden and the active flag in
            // the config file is cleared. The flag is then written from the registration result.
            // Declining closes Main and exits with -1, and accepting restores the saved
            // visibilities.
            WindowEula eula = new WindowEula();
            if (!eula.eulaRegisterd())
            {
                bool visibility = _ni.Visible;
                _ni.Visible = false;
                System.Windows.Visibility winVis = this.Visibility;
                this.Visibility = System.Windows.Visibility.Hidden;

                common.ConfigData.setBelrirelActiveInFile(false);
                
                eula.ShowDialog();
                bool isReg = eula.eulaRegisterd();
                common.ConfigData.setBelrirelActiveInFile(isReg);
                
                if (!isReg)
                {
                    Main.Instance.onClose();                    
                    Environment.Exit(-1);
                }

                this.Visibility = winVis;
                _ni.Visible = visibility;
            }
        }
        #endregion eulaStuff
        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on every selection change, including the ones the code above makes when it
            // selects rows again.
            cb.Items.Refresh(); //else binding does not work!!!
        }

        //Checks the state of the button HP
        public bool IsButtonHPEnabled()
        {
            // Returns true only when the performance view model allows HP and the main power
            // toggle is on. Example: allowed but with power off gives false.
            bool isPowerStatus = ((ApplicationViewModel)DataContext).mainViewModel.BtnONOFFIsChecked;
            bool isBtnEnabled = ((ApplicationViewModel)DataContext).performanceViewModel.btnHPIsEnabled;
            if (isBtnEnabled)
            {
                return isPowerStatus;
            }
            else
            {
                return false;
            }
        }

        //Checks the state of the button VV
        public bool IsButtonVVEnabled()
        {
            // Same rule as IsButtonHPEnabled, but using the VV permission from the performance
            // view model.
            bool isPowerStatus = ((ApplicationViewModel)DataContext).mainViewModel.BtnONOFFIsChecked;
            bool isBtnEnabled = ((ApplicationViewModel)DataContext).performanceViewModel.btnVVIsEnabled;
			if (isBtnEnabled)
			{
				return isPowerStatus;
			}
			else
			{
				return false;

			}
        }
    }

}
