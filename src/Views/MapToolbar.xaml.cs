/*
 * Code-behind for the map toolbar user control, whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for MapToolbar.xaml
    /// </summary>
    public partial class MapToolbar : UserControl
    {
        #region Constructor
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public MapToolbar()
        {
            InitializeComponent();
        }
        #endregion
    }
}
