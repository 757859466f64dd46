using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.ViewModels;
using Xunit;

namespace IndoorPositioningSystem.Tests
{
    public class MapTests : TestSetup
    {
        private static Site SiteWith(params Beacon[] beacons)
        {
            var site = new Site(VariantType.Generic);
            site.SystemConfiguration.Beacons.AddRange(beacons);
            return site;
        }

        [Theory]
        [InlineData(false, new byte[] { 1, 2, 200 })]
        [InlineData(true, new byte[] { 1, 200 })]
        public void MapShowsTheSentBeaconsUpToIdentifier200(bool hideUnused, byte[] shown)
        {
            var map = new MapViewModel(null) { HideUnusedBeacons = hideUnused };

            // 201 is past the highest identifier shown, so it never appears. Beacon 2 does not
            // range, so it is hidden only when unused beacons are hidden.
            Messenger.Default.Send(SiteWith(
                new Beacon { FriendlyIdentifier = 1 },
                new Beacon { FriendlyIdentifier = 2, IsUsedForRanging = false },
                new Beacon { FriendlyIdentifier = 200 },
                new Beacon { FriendlyIdentifier = 201 }));

            Assert.Equal(shown, map.Beacons.Select(b => b.FriendlyIdentifier));
        }

        [Fact]
        public void CoverageIsTurnedOffWhenNoBeaconRanges()
        {
            var map = new MapViewModel(null);
            Messenger.Default.Send(SiteWith(new Beacon { FriendlyIdentifier = 1 }));
            // Coverage is turned on while one beacon ranges.
            map.ShowBeaconCoverage = DisplayBeaconCoverage.LowResolution;

            // A new site in which no beacon ranges must turn coverage back off.
            Messenger.Default.Send(SiteWith(new Beacon { FriendlyIdentifier = 1, IsUsedForRanging = false }));

            Assert.Equal(DisplayBeaconCoverage.Off, map.ShowBeaconCoverage);
        }

        [Fact]
        public void DopAtTheCentreOfFourBeaconsIsTheSameAlongBothAxes()
        {
            var dop = new DOPCalculator { height = 1.5 };
            // A square of beacons 20 apart, all 4 up, at height 1.5. By symmetry, the same offset
            // of 3 along X or along Y must give the same DOP.
            dop.setBeacons(SiteWith(
                new Beacon { XMetres = 0, YMetres = 0, UpMetres = 4 },
                new Beacon { XMetres = 20, YMetres = 0, UpMetres = 4 },
                new Beacon { XMetres = 0, YMetres = 20, UpMetres = 4 },
                new Beacon { XMetres = 20, YMetres = 20, UpMetres = 4 }).SystemConfiguration.Beacons);

            DOPCalculator.DOPValues centre = dop.DOPCalculate(10, 10);
            DOPCalculator.DOPValues alongX = dop.DOPCalculate(13, 10);
            DOPCalculator.DOPValues alongY = dop.DOPCalculate(10, 13);

            Assert.InRange(centre.HDOP, 0.1, 10);
            Assert.InRange(centre.VDOP, 0.1, 100);
            Assert.Equal(alongX.HDOP, alongY.HDOP, 9);
            Assert.Equal(alongX.VDOP, alongY.VDOP, 9);
            // The centre must differ from the offset point, which shows that the position affects
            // the result.
            Assert.NotEqual(centre.HDOP, alongX.HDOP, 9);
        }

        [Fact]
        public void DopIs999WhereTooFewBeaconsAreInRange()
        {
            var dop = new DOPCalculator { height = 1.5, maxRange = 30 };
            dop.setBeacons(SiteWith(new Beacon { UpMetres = 4 }, new Beacon { XMetres = 20, UpMetres = 4 }, new Beacon { YMetres = 20, UpMetres = 4 }).SystemConfiguration.Beacons);

            // With maxRange 30, every beacon is at least 128 from (100, 100), so none is in range.
            DOPCalculator.DOPValues far = dop.DOPCalculate(100, 100);

            // 999 in both values marks too few beacons in range.
            Assert.Equal((999.0, 999.0), (far.HDOP, far.VDOP));
        }
    }
}
