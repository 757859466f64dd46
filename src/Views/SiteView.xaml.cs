using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for SiteView.xaml
    /// </summary>
    public partial class SiteView : UserControl
    {
        #region Constructor
        /// <summary>
        /// Loads the XAML layout; this view has no code-behind logic of its own.
        /// </summary>
        public SiteView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
