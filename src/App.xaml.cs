/*
 * Calls ViewModelLocator.Cleanup when the application exits, then lets the base class finish its
 * exit handling.
 */
using System.Windows;
using IndoorPositioningSystem.ViewModels;

namespace IndoorPositioningSystem
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
