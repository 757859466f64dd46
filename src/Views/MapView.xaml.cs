/*
 * Code-behind for the map view user control, whose layout is defined in its markup.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for MapView.xaml
    /// </summary>
    public partial class MapView : UserControl
    {
        #region Constructor
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public MapView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
