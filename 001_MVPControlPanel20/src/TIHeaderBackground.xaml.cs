/*
 * Tab-header background that switches between two grids. When IsSelected is true it shows
 * _grdSelected and collapses _grdNotSelected, and when false it does the reverse. Text is copied
 * into the txt element. Both properties act only through change callbacks, so the XAML's initial
 * visibility and text stay until a value differs from its default (false and "").
 */
using System.Windows;
using System.Windows.Controls;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for TIHeaderBackground.xaml
    /// </summary>
    public partial class TIHeaderBackground : UserControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TIHeaderBackground), new PropertyMetadata(false, new PropertyChangedCallback(changeIsSelected)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TIHeaderBackground), new PropertyMetadata("", new PropertyChangedCallback(textChanged)));

        public TIHeaderBackground()
        {
            InitializeComponent();
        }

        #region Properties

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// A null new value is ignored, so txt keeps its previous string.
        /// </summary>
        private static void textChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                (source as TIHeaderBackground).textSelected((string)e.NewValue);
            }
        }

        #endregion Events

        private void textSelected(string str)
        {
            txt.Text = str;
        }

        /// <summary>
        /// The cast relies on IsSelected being registered with TIHeaderBackground as its owner.
        /// </summary>
        private static void changeIsSelected(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as TIHeaderBackground).updateIsSelected((bool)e.NewValue);
        }

        /// <summary>
        /// Exactly one of the two grids is visible after each call, and Collapsed also frees the
        /// hidden grid's layout space.
        /// </summary>
        private void updateIsSelected(bool isSelected)
        {
            if (isSelected)
            {
                _grdNotSelected.Visibility = System.Windows.Visibility.Collapsed;
                _grdSelected.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _grdNotSelected.Visibility = System.Windows.Visibility.Visible;
                _grdSelected.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
