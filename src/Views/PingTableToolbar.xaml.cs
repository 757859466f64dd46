/*
 * Code-behind for the ping table toolbar user control, whose content lives in its XAML markup.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for PingTableToolbar.xaml
    /// </summary>
    public partial class PingTableToolbar : UserControl
    {
        #region Constructors
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public PingTableToolbar()
        {
            InitializeComponent();
        }
        #endregion
    }
}
