using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

// The messenger and the service locator are shared by the whole program, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IndoorPositioningSystem.Tests
{
    /// <summary>
    /// Each test starts with no receivers registered and the main view model behind the locator,
    /// as the program joins them.
    /// </summary>
    public abstract class TestSetup
    {
        protected TestSetup()
        {
            Messenger.Reset();
            SimpleIoc.Default.Reset();
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<ViewModels.MainViewModel>();
            Main = SimpleIoc.Default.GetInstance<ViewModels.MainViewModel>();
        }

        protected ViewModels.MainViewModel Main { get; }
    }
}
