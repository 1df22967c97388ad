/*
 * Dialog that collects an executable name, a display name, a render mode and an HP flag, and
 * registers them as a new game through Main.Instance.addGame. The executable name can come from
 * the constructor's path, from the view model's file picker in openFileDialog, or from typing.
 * Leaving the exact-name box or pressing Enter in it seeds the display name. btnOK_Click is the
 * single submit path, reached from the OK button or from Enter in the display-name box. It closes
 * the window only when addGame reports OK, after putting the new item into the
 * ApplicationViewModel held in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using common;
using GuiLogic;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for WindowAddGame.xaml
    /// </summary>
    public partial class WindowAddGame : Window
    {
        private Main _mainModel;

        public WindowAddGame()
        {
            InitializeComponent();
        }

        public WindowAddGame(string actualPath, Main main)
            : this()
        {
            // A null or empty path leaves the exact-name box as the XAML set it.
            if (!string.IsNullOrEmpty(actualPath))
            {
                var s = actualPath;
                // Keeps only the part after the last backslash, so "C:\Games\Foo.exe" becomes
                // "Foo.exe". With no backslash, LastIndexOf gives -1 and the whole string stays.
                s = s.Substring(s.LastIndexOf('\\') + 1);
                this.txtFileName.Text = s;
            }

            MainModel = main;

        }
        #region Properties
        public Main MainModel
        {
            get
            {
                return _mainModel;
            }
            set
            {
                _mainModel = value;
            }
        }
        #endregion

        /// <summary>
        /// DragMove must be called while the left button is down, which this handler guarantees, so
        /// the user can drag the window from any spot that doesn't handle the click itself.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // ------------ parameters checking -------

            if (this.txtFileName.Text == "" || this.txtFriendlyName.Text == "")
            {
                // Both names are required before anything reaches addGame. The window stays open
                // so the user can fill them in.
                MainWindow.showMessageBox((string)this.FindResource("NO_NAME"), (string)this.FindResource("VIRTU_MVP"), MessageBoxButtons.OK, this);
                return;
            }

            // ------------ parameters checking -------

            GameItem new_game = new GameItem();

            // With neither radio button checked, the game takes whatever mode Main currently
            // reports instead of a fixed default.
            if (this.rbDmode.IsChecked == true)
                new_game.RenderMode = ERenderMode.DISCRETE_MODE;
            else if (this.rbImode.IsChecked == true)
                new_game.RenderMode = ERenderMode.INTEGRATED_MODE;
            else
                new_game.RenderMode = Main.Instance.getMode();

            new_game.ExactName = this.txtFileName.Text;
            new_game.FriendlyName = this.txtFriendlyName.Text;
            // New games start both active and selected.
            new_game.IsGameActive = true;
            new_game.IsHPOn = this.ckbHP.IsChecked == true;
            new_game.IsGameSelected = true;

            // addGame decides whether a name is a duplicate or invalid. Each non-OK code below
            // shows its own resource string and keeps the dialog open for correction, and a code
            // not listed here does nothing visible.
            Main.EGameError val = Main.Instance.addGame(new_game);

            // DataContext must be an ApplicationViewModel or the cast throws InvalidCastException.
            // The new item becomes the view model's current game before the window closes.
            if (val == Main.EGameError.OK)
            {
                ((ApplicationViewModel)this.DataContext).applicationsViewModel.CurrentGameItem = new_game;
                Close();
            }
            else if (val == Main.EGameError.APP_EXISTS)
            {
                MainWindow.showMessageBox((string)this.FindResource("ADD_ERROR_EXE"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_FRIENDLY_EXISTS)
            {
                MainWindow.showMessageBox((string)this.FindResource("ADD_ERROR_FRIENDLY"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_EXACT_INVALID)
            {
                MainWindow.showMessageBox((string)this.FindResource("ADD_ERROR_EXACT_INVALID"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_FRIENDLY_INVALID)
            {
                MainWindow.showMessageBox((string)this.FindResource("ADD_ERROR_FRIENDLY_INVALID"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hands the file choice to the view model, then reads its CurrentGameItem back. A non-null
        /// item fills both boxes and moves focus on to the display name.
        /// </summary>
        public void openFileDialog(object sender, RoutedEventArgs e)
        {
            ((ApplicationViewModel)this.DataContext).applicationsViewModel.OpenFDExecute();
            if (((ApplicationViewModel)this.DataContext).applicationsViewModel.CurrentGameItem != null)
            {
                this.txtFriendlyName.Text = ((ApplicationViewModel)this.DataContext).applicationsViewModel.CurrentGameItem.FriendlyName;
                this.txtFileName.Text = ((ApplicationViewModel)this.DataContext).applicationsViewModel.CurrentGameItem.ExactName;
                txtFriendlyName.Focus();
            }
            else
            {
                // the user didn't selected a file, stay in current window and focus on the exact name
                this.txtFileName.Focus();
            }

        }

        private void textBoxExactFileName_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
                // Enter copies the exact name unchanged, extension included, unlike the leave
                // handler, which drops a trailing .exe.
                case Key.Enter:
                    this.txtFriendlyName.Text = txtFileName.Text;
                    this.btnOK.IsEnabled = true;
                    txtFriendlyName.Focus();
                    break;
            }
        }

        private void textBoxFriendlyFileName_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
                // Case order inside a C# switch doesn't matter, so any key other than Escape and
                // Enter enables OK.
                default:
                    this.btnOK.IsEnabled = true;
                    break;
                case Key.Enter:
                    // Enter submits only when both boxes have text. KeyEventArgs derives from
                    // RoutedEventArgs, so it can be passed straight to btnOK_Click.
                    if ((this.txtFriendlyName.Text != "") && (this.txtFileName.Text != ""))
                    {
                        this.btnOK.IsEnabled = true;
                        btnOK_Click(sender, e);
                    }
                    break;
            }

        }

        private void textBoxExactFileName_Leave(object sender, EventArgs e)
        {
            // Runs only while the display name is empty, so a name the user has typed is never
            // overwritten.
            if (txtFriendlyName.Text == "")
            {
                // The test ignores case, so "Game.EXE" becomes "Game". A matching suffix
                // guarantees a dot for LastIndexOf to find.
                if (txtFileName.Text.ToLowerInvariant().EndsWith(".exe"))
                    txtFriendlyName.Text = txtFileName.Text.Substring(0, txtFileName.Text.LastIndexOf('.'));
                else
                    txtFriendlyName.Text = txtFileName.Text;

                this.txtFriendlyName.Focus();
                txtFriendlyName.SelectAll();
                this.btnOK.IsEnabled = true;
            }
        }

        private void addKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
            }
        }

    }
}
