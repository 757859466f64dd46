using System.Windows.Controls;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for BrowseView.xaml
    /// </summary>
    public partial class BrowseView : UserControl
    {
        #region Constructor
        /// <summary>
        /// Loads the XAML layout; this view has no code-behind logic of its own.
        /// </summary>
        public BrowseView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
