/*
 * Code-behind for the position settings user control, whose content is defined entirely by its
 * XAML markup.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for PositionSettingsControl.xaml
    /// </summary>
    public partial class PositionSettingsControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public PositionSettingsControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
