using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.ViewModels;
using Xunit;

namespace IndoorPositioningSystem.Tests
{
    public class SiteTests : TestSetup
    {
        [Fact]
        public void SiteSavedThroughTheMessageIsReadBack()
        {
            var site = new Site(VariantType.Generic) { LatitudeRadians = 0.9, LongitudeRadians = -0.02, AltitudeMetres = 12.5 };
            site.SystemConfiguration.Beacons.Add(new Beacon { FriendlyIdentifier = 3, XMetres = 1.5, YMetres = -2, UpMetres = 2.5 });
            Messenger.Default.Send(site);
            string fileName = Path.GetTempFileName();
            Messenger.Default.Register<FileBrowseMessageParam>(this, browse => browse.OnFileSelected(fileName), true);
            string listed = null;
            Messenger.Default.Register<UpdateRecentFileListMessage>(this, update => listed = update.FileName, true);

            Messenger.Default.Send(new SaveSiteMessageParam(true));

            Site loaded = Site.LoadConfigurationFile(fileName);
            Assert.Equal((0.9, -0.02, 12.5), (loaded.LatitudeRadians, loaded.LongitudeRadians, loaded.AltitudeMetres));
            Beacon beacon = Assert.Single(loaded.SystemConfiguration.Beacons);
            Assert.Equal((3, 1.5, -2.0, 2.5), (beacon.FriendlyIdentifier, beacon.XMetres, beacon.YMetres, beacon.UpMetres));
            Assert.Equal(fileName, listed);
        }

        [Fact]
        public void PlainSaveNeedsAFileAndWritesToIt()
        {
            bool canSave = true;
            Messenger.Default.Send(new CanSaveSiteMessageParam(false, answer => canSave = answer));
            Assert.False(canSave);

            string fileName = Path.GetTempFileName();
            Messenger.Default.Register<FileBrowseMessageParam>(this, browse => browse.OnFileSelected(fileName), true);
            Messenger.Default.Send(new SaveSiteMessageParam(false));
            Messenger.Default.Unregister<FileBrowseMessageParam>(this);
            Main.Site.AltitudeMetres = 7;

            Messenger.Default.Send(new CanSaveSiteMessageParam(false, answer => canSave = answer));
            Messenger.Default.Send(new SaveSiteMessageParam(false));

            Assert.True(canSave);
            Assert.Equal(7, Site.LoadConfigurationFile(fileName).AltitudeMetres);
        }

        [Fact]
        public void PingTableListsEachRangingBeaconThenTheOthersNearestFirst()
        {
            var site = new Site(VariantType.Generic);
            site.SystemConfiguration.Beacons.AddRange(new[]
            {
                new Beacon { FriendlyIdentifier = 1 },
                new Beacon { FriendlyIdentifier = 2, XMetres = 10 },
                new Beacon { FriendlyIdentifier = 3, XMetres = 3, UpMetres = 1 },
                new Beacon { FriendlyIdentifier = 4, XMetres = 1, IsUsedForRanging = false },
            });
            Messenger.Default.Send(site);
            string changed = null;
            site.PropertyChanged += (sender, e) => changed = e.PropertyName;
            IList<Beacon> sent = null;
            Messenger.Default.Register<IList<Beacon>>(this, beacons => sent = beacons, true);

            Messenger.Default.Send(new CalculatePingTableParam());

            Assert.Equal(new[] { new byte[] { 1, 3, 2 }, new byte[] { 2, 3, 1 }, new byte[] { 3, 1, 2 } },
                Main.Site.PingTable.Select(row => row.ToArray()));
            Assert.Equal("PingTable", changed);
            Assert.Same(site.SystemConfiguration.Beacons, sent);
        }
    }
}
