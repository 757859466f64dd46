/*
 * Code-behind for the navigation user control, keeping a private CurrentView property alongside
 * the layout built from XAML.
 */
using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl
    {
        #region Properties
        private UserControl CurrentView { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// InitializeComponent builds the control from its markup.
        /// </summary>
        public NavigationView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
