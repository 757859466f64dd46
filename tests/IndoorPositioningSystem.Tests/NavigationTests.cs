using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.ViewModels;
using Xunit;

namespace IndoorPositioningSystem.Tests
{
    public class NavigationTests : TestSetup
    {
        [Theory]
        [InlineData(true, true, NavigationViewType.Map)]
        [InlineData(true, false, NavigationViewType.PingTable)]
        [InlineData(false, false, NavigationViewType.Map)]
        public void LeavingTheBeaconPageAfterABeaconMovedAsksToRecalculate(bool moved, bool answer, NavigationViewType shown)
        {
            Main.Site.SystemConfiguration.Beacons.AddRange(new[] { new Beacon { FriendlyIdentifier = 1 }, new Beacon { FriendlyIdentifier = 2, YMetres = 4 } });
            var navigation = new NavigationViewModel();
            bool asked = false;
            Messenger.Default.Register<YesNoQueryMessageParam>(this, query => { asked = true; query.OnAnswer(answer); }, true);

            navigation.CurrentView = NavigationViewType.Beacon;
            if (moved)
                Main.Site.SystemConfiguration.Beacons[1].YMetres = 5;
            navigation.CurrentView = NavigationViewType.Map;

            Assert.Equal(moved, asked);
            Assert.Equal(shown, navigation.CurrentView);
            Assert.Equal(moved && answer, Main.Site.PingTable != null);
        }
    }
}
