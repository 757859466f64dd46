using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using IndoorPositioningSystem.ViewModels;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Reference to the application ViewModels to allow access to all ViewModels
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Must come before any accessor below, since every one resolves through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<IRecentFiles, RecentFileSettings>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<FilesViewModel>();
            SimpleIoc.Default.Register<NavigationViewModel>();
            // true creates the MessageHandler at registration instead of on first request.
            SimpleIoc.Default.Register<MessageHandler>(true);
            // These factories resolve through the accessors, so MainViewModel must be registered
            // before LiveDataViewModel, and LiveDataViewModel before MapViewModel.
            SimpleIoc.Default.Register<LiveDataViewModel>(() => new LiveDataViewModel(Main));
            SimpleIoc.Default.Register<MapViewModel>(() => new MapViewModel(LiveData));
        }

        /// <summary>
        /// Accessor for the files ViewModel
        /// </summary>
        public FilesViewModel Files
        {
            get
            {
                // Without a key, SimpleIoc returns the same cached instance on every call, so each
                // factory above runs once.
                return ServiceLocator.Current.GetInstance<FilesViewModel>();
            }
        }

        /// <summary>
        /// Accessor for the main ViewModel
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Accessor for the Message Handler ViewModel
        /// </summary>
        public MessageHandler Messages
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MessageHandler>();
            }
        }

        /// <summary>
        /// Accessor for the Navigation ViewModel
        /// </summary>
        public NavigationViewModel Navigation
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NavigationViewModel>();
            }
        }

        /// <summary>
        /// Accessor for the Map ViewModel
        /// </summary>
        public MapViewModel Map
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MapViewModel>();
            }
        }

        /// <summary>
        /// Accessor for the LiveData ViewModel
        /// </summary>
        public LiveDataViewModel LiveData
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LiveDataViewModel>();
            }
        }

        /// <summary>
        /// Calls cleanup functions when the program is being closed: FilesViewModel writes the
        /// recent files back, then the settings are saved.
        /// </summary>
        public static void Cleanup()
        {
            // Files cleanup runs first so the recent files it writes back are in Settings when
            // Save runs. This static method still needs a locator instance to have been
            // constructed to set the provider.
            ServiceLocator.Current.GetInstance<FilesViewModel>().Cleanup();
            Properties.Settings.Default.Save();
        }
    }
}
