using System.Windows;
using System.Windows.Forms;

namespace MVPControlPanel20
{
    /// <summary>
    /// The panel's own message box (MessageBoxWrapper shows it through
    /// MainWindow.callCreateAndShowMessageBox). The first button accepts, the second declines; a
    /// checked "don't show again" box is stored under the message's name.
    /// </summary>
    public partial class WindowMessageBox : Window
    {
        private readonly WindowMessageBoxData _data;

        /// <summary>
        /// The buttons carry the texts the MessageBoxButtons value names (OK and Cancel, or Yes
        /// and No); a single OK hides the second one.
        /// </summary>
        public WindowMessageBox(string title, string notification, string checkBoxText, string messageName, MessageBoxButtons buttons)
            : this(title, notification, checkBoxText, ButtonText(buttons, true), ButtonText(buttons, false))
        {
        }

        public WindowMessageBox(string title, string notification, string checkBoxText, string button1Text, string button2Text)
        {
            InitializeComponent();
            _data = new WindowMessageBoxData(title, notification, checkBoxText, button1Text, button2Text);
            DataContext = _data;
        }

        private static string ButtonText(MessageBoxButtons buttons, bool first)
        {
            bool yesNo = (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel);
            if (first)
            {
                return (string)System.Windows.Application.Current.FindResource(yesNo ? "YES" : "OK");
            }
            if (buttons == MessageBoxButtons.OK)
            {
                return "";
            }
            return (string)System.Windows.Application.Current.FindResource(yesNo ? "NO" : "CANCEL");
        }

        public static System.Windows.Forms.DialogResult CreateAndShowMessageBox(string title, string notification, string checkBoxText, string messageName, MessageBoxButtons buttons)
        {
            WindowMessageBox win = new WindowMessageBox(title, notification, checkBoxText, messageName, buttons);
            bool accepted = (win.ShowDialog() == true);
            if (win._data.IsChecked && !string.IsNullOrEmpty(messageName))
            {
                ShowMessageManager.keyName = messageName;
                ShowMessageManager.DontShowMessage = true;
            }
            if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
            {
                return accepted ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.No;
            }
            return accepted ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
