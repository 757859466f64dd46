/*
 * Code-behind for the beacon page user control; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for BeaconView.xaml
    /// </summary>
    public partial class BeaconView : UserControl
    {
        #region Constructor
        public BeaconView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
