/*
 * Code-behind for the smoothing filter settings user control, whose content is defined entirely by
 * its XAML markup.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for SmoothingFilterSettingsControl.xaml
    /// </summary>
    public partial class SmoothingFilterSettingsControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public SmoothingFilterSettingsControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
