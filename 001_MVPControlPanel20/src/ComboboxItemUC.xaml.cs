/*
 * A combobox row control that copies its Text dependency property into the inner txt element. A
 * click handler on the row looks up the game whose friendly name matches that text and passes it
 * to Main for editing.
 */
using common;
using GuiLogic;
using System.Windows;
using System.Windows.Controls;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for ComboboxItemUC.xaml
    /// </summary>
    public partial class ComboboxItemUC : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
                typeof(ComboboxItemUC),
                new PropertyMetadata("", new PropertyChangedCallback(textChanged)));

        public string Text
        {

            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static void textChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            // A null new value is ignored, so txt keeps whatever it showed before.
            if (e.NewValue != null)
            {
                (source as ComboboxItemUC).textSelected((string)e.NewValue);
            }
        }
        private void textSelected(string str)
        {
            txt.Text = str;
        }
        public ComboboxItemUC()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The lookup uses the displayed text, so the row text must equal a game's friendly name.
        /// Null is passed as editGame's first argument.
        /// </summary>
        private void IsGameActive_Click(object sender, RoutedEventArgs e)
        {
            GameItem g;
            Main.Instance.getGameInfoByFriendlyName(txt.Text, out g);
            Main.Instance.editGame(null, g);
        }
    }
}
