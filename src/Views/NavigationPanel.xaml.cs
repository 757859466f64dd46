/*
 * Code-behind for the navigation panel user control, whose content is declared entirely in its
 * XAML.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for NavigationPanel.xaml
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        #region Constructors
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public NavigationPanel()
        {
            InitializeComponent();
        }
        #endregion
    }
}
