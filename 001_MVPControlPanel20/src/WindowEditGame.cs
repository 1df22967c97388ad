/*
 * Dialog that edits an existing game's executable name, display name, render mode and HP flag. The
 * constructor copies the item into the controls and keeps it as GameItemLocal. btnOK_Click builds
 * a separate GameItem from the controls and passes both to Main.Instance.editGame. Only when that
 * returns OK are the values written back onto the original object, which then becomes the view
 * model's current game before the window closes. Any other result shows a message and leaves the
 * original untouched. browse_Click refills both name boxes from an .exe chosen on disk.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GuiLogic;
using common;
using Microsoft.Win32;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for WindowEditGame.xaml
    /// </summary>
    public partial class WindowEditGame : Window
    {
        string oldItemName;
        private GameItem _gameItem;
        private Main _mainModel;
               
        public WindowEditGame()
        {
            InitializeComponent();
        }

        public WindowEditGame(GameItem item, Main main):
            this()
        {
            // A null item gives the dialog a blank GameItem, so GameItemLocal is never null
            // afterwards and the controls keep their XAML defaults.
            if (item != null)
            {
                txtFileName.Text = item.ExactName;
                this.oldItemName = item.ExactName;
                txtFriendlyName.Text = item.FriendlyName;
                // Each radio button is checked only for its own mode. Any other mode leaves both
                // unchecked.
                rbDmode.IsChecked = (item.RenderMode == ERenderMode.DISCRETE_MODE);
                rbImode.IsChecked = (item.RenderMode == ERenderMode.INTEGRATED_MODE);
                ckbHP.IsChecked = item.IsHPOn;
                GameItemLocal = item;
            }
            else
            {
                GameItem item2 = new GameItem();
                GameItemLocal = item2;
            }

            MainModel = main;
            
        }
        #region Properties
        public GameItem GameItemLocal
        {
            get
            {
                return _gameItem;
            }
            set
            {
                _gameItem = value;
            }
        }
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
            // Unlike the add dialog, no empty-name check runs here, so editGame's result is the
            // only validation.
            GameItem newItem = new GameItem();
            newItem.ExactName = this.txtFileName.Text;
            newItem.FriendlyName = this.txtFriendlyName.Text;
            newItem.IsHPOn = this.ckbHP.IsChecked == true;
            // itemToEdit and GameItemLocal are the same object. Name, render mode and HP flag are
            // copied to it only on OK.
            GameItem itemToEdit = this.GameItemLocal;

            if (this.rbDmode.IsChecked == true)
            {
                newItem.RenderMode = ERenderMode.DISCRETE_MODE;
            }
            else if (this.rbImode.IsChecked == true)
            {
                newItem.RenderMode = ERenderMode.INTEGRATED_MODE;
            }
            else
            {
                // With neither button checked, the edit stores ERenderModeDefault, whereas the add
                // dialog asks Main for its current mode.
                newItem.RenderMode = ERenderMode.ERenderModeDefault;
            }

            Main.EGameError val = Main.Instance.editGame(itemToEdit, newItem);

            if (val == Main.EGameError.OK)
            {
                // These values are written onto the object the caller passed in, so anything else
                // holding that reference sees them.
                GameItemLocal.ExactName = this.txtFileName.Text;
                GameItemLocal.FriendlyName = this.txtFriendlyName.Text;
                GameItemLocal.IsHPOn = this.ckbHP.IsChecked == true;
                GameItemLocal.RenderMode = newItem.RenderMode;

                ((ApplicationViewModel)this.DataContext).applicationsViewModel.CurrentGameItem = GameItemLocal;
                Close();
            }
            else if (val == Main.EGameError.APP_EXISTS)
            {

                MainWindow.showMessageBox((string)this.FindResource("EDIT_ERROR_EXE"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_FRIENDLY_EXISTS)
            {
                MainWindow.showMessageBox((string)this.FindResource("EDIT_ERROR_FRIENDLY"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_EXACT_INVALID)
            {
                MainWindow.showMessageBox((string)this.FindResource("EDIT_ERROR_EXACT_INVALID"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
            else if (val == Main.EGameError.APP_FRIENDLY_INVALID)
            {
                MainWindow.showMessageBox((string)this.FindResource("EDIT_ERROR_FRIENDLY_INVALID"), (string)this.FindResource("VIRTU_MVP_ERROR"), MessageBoxButtons.OK, this);

            }
         }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void editKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;                
            }
        }

        public void browse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".exe";
            dlg.Filter = "Exe Files (.exe)|*.exe";

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string fileName = dlg.FileName;
                // The exact name drops the directory, so "C:\Games\Foo.exe" gives "Foo.exe".
                fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                txtFileName.Text = fileName;

                var s = dlg.FileName;
                // The display name is cut at the last dot first and then loses the directory, so
                // the same path gives "Foo".
                s = s.Substring(0, s.LastIndexOf('.'));
                s = s.Substring(s.LastIndexOf('\\') + 1);
                txtFriendlyName.Text = s;
            }

        }

    }
}
