/*
 * Code-behind for the control showing the beacon selected on the map, with everything defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for MapViewSelectedBeaconControl.xaml
    /// </summary>
    public partial class MapViewSelectedBeaconControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public MapViewSelectedBeaconControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
