using System.Windows.Input;
using GuiLogic;

namespace MVPControlPanel20
{
    /// <summary>
    /// View model behind the About page: it opens the activation window and the support mail
    /// window, and shows the license text again after an activation attempt.
    /// </summary>
    class AboutViewModel
    {
        private Main _main;
        private MainWindow _mainWindow;

        public AboutViewModel(Main _main)
        {
            this._main = _main;
        }

        /// <summary>
        /// The windows this page opens are owned by the main window, so this must run before the
        /// commands do.
        /// </summary>
        public void SetMainWindowMember(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        private void ActivateExecute()
        {
            WindowLicense win = new WindowLicense();
            win.Owner = _mainWindow;
            win.ShowDialog();
            _mainWindow.UpdateLicenseTextAndButtons();
        }

        public ICommand Activate
        {
            get
            {
                return new RelayCommand(ActivateExecute);
            }
        }

        private void SupportExecute()
        {
            WindowSupport win = new WindowSupport();
            win.Owner = _mainWindow;
            win.ShowDialog();
        }

        public ICommand Support
        {
            get
            {
                return new RelayCommand(SupportExecute);
            }
        }
    }
}
