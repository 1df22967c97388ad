/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using common;
using GuiLogic;
using System.Windows;
using System.Windows.Controls;

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for CBLowerUC.xaml
    /// </summary>
    public partial class CBLowerUC : UserControl
    {
        public CBLowerUC()
        {
            InitializeComponent();
        }
    }
}
