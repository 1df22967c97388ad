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
    /// Interaction logic for CBUpperUC.xaml
    /// </summary>
    public partial class CBUpperUC : UserControl
    {
        public CBUpperUC()
        {
            InitializeComponent();
        }
    }
}
