using System.IO;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.Properties;
using IndoorPositioningSystem.ViewModels;
using Xunit;

namespace IndoorPositioningSystem.Tests
{
    public class LiveDataTests : TestSetup
    {
        [Fact]
        public void FilterStartsAtTheFirstInputAndSettlesOnAStep()
        {
            // 3.5 is the same as the default SmoothingFilterFrequency.
            var filter = new Filter((int)FilterOrder.Second, 3.5f, 100);

            // The first input seeds the filter, so it comes back unchanged instead of rising from
            // zero.
            Assert.Equal(2.0, filter.addPoint(2), 9);
            double firstAfterStep = filter.addPoint(3);
            for (int i = 0; i < 200; i++)
                filter.addPoint(3);

            // One sample after the step of 1.0, the output has moved up, but by no more than half
            // the step.
            Assert.InRange(firstAfterStep, 2.0, 2.5);
            // After 200 more samples, it has settled to within six decimal places of the new
            // input.
            Assert.Equal(3.0, filter.value, 6);
        }

        [Fact]
        public void FilterOffPassesTheInputThrough()
        {
            var filter = new Filter((int)FilterOrder.Off, 3.5f, 100);

            // Off keeps no history: the second value comes straight back even after a different
            // first value.
            filter.addPoint(2);

            Assert.Equal(-7.25, filter.addPoint(-7.25), 9);
            Assert.Equal(-7.25, filter.value, 9);
        }

        [Fact]
        public void LiveSettingsAreSavedAndReadBack()
        {
            new LiveDataSettingViewModel
            {
                SmoothingFilterOrder = FilterOrder.Sixth,
                SmoothingFilterFrequency = 1.25f,
                ShowHeading = false,
                ShowPositionHistory = false,
                DisplayHistoryLength = 42
            }.Save();
            // Reload makes the reads below come from the stored settings.
            Settings.Default.Reload();

            var read = new LiveDataSettingViewModel();

            Assert.Equal((FilterOrder.Sixth, 1.25f, false, false, 42),
                (read.SmoothingFilterOrder, read.SmoothingFilterFrequency, read.ShowHeading, read.ShowPositionHistory, read.DisplayHistoryLength));
        }

        [Fact]
        public void LoggerWritesALineAPointWhileLogging()
        {
            bool portOpen = false;
            var logger = new LiveDataLogger(() => portOpen);
            string fileName = Path.GetTempFileName();
            // Answers the browse at once with the temporary file, as if it had been chosen in the
            // dialog.
            Messenger.Default.Register<FileBrowseMessageParam>(this, browse => browse.OnFileSelected(fileName), true);
            var point = new PositionOutputData { timeMS = 3723456, X = 1.5, Y = -2, Z = 0.25, heading = 90, speed = 1, Beacons = 5, dataType = PositionOutputData.RxMessageFormat.Universal };

            // While the port is closed, the command is disabled.
            Assert.False(logger.StartStopLogging.CanExecute(null));
            portOpen = true;
            logger.StartStopLogging.Execute(null);
            Assert.True(logger.IsLogging);
            logger.LogPoint(point, "Running");
            logger.StartStopLogging.Execute(null);
            // After stopping, points are dropped, so the file holds a single line.
            logger.LogPoint(point, "Not logged");

            Assert.False(logger.IsLogging);
            // The time is written as an integer, X, Y, Z and speed with three decimals, and the
            // heading with two.
            Assert.Equal(new[] { "3723456,1.500,-2.000,0.250,90.00,1.000,5,Universal,Running" }, File.ReadAllLines(fileName));
        }
    }
}
