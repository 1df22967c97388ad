/*
 * User control that shows a title and a message. The Title and Text dependency properties each
 * carry a change callback that copies the new string into txtTitle or txtMessage. Both default to
 * "", and WPF calls the callbacks only when the value actually changes, so the two text elements
 * keep their XAML content until a different value is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for PopupUC.xaml
    /// </summary>
    public partial class PopUpUC2 : UserControl
    {
        #region dependency properties

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(PopUpUC2), new PropertyMetadata("", new PropertyChangedCallback(changeTitle)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PopUpUC2), new PropertyMetadata("", new PropertyChangedCallback(changeText)));

        #endregion dependency properties

        #region Constructors

        public PopUpUC2()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion Properties

        #region private static methods

        /// <summary>
        /// The property is registered with PopUpUC2 as owner, so the source is always a PopUpUC2.
        /// </summary>
        private static void changeText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as PopUpUC2).UpdateText((string)e.NewValue);
        }

        #endregion private static methods

        private void UpdateText(string p)
        {
            txtMessage.Text = p;
        }

        /// <summary>
        /// Same pattern as changeText; the cast relies on Title being registered with PopUpUC2 as
        /// its owner.
        /// </summary>
        private static void changeTitle(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as PopUpUC2).UpdateTitle((string)e.NewValue);
        }

        private void UpdateTitle(string p)
        {
            txtTitle.Text = p;
        }
    }
}
