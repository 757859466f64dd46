/*
 * Appends one comma-separated line per decoded position to a text file while logging is on. The
 * start/stop command either closes the open writer or asks through the messenger for a file, which
 * is opened in append mode in the callback. The writer field is the logging state: non-null means
 * logging. A lock on it keeps writing a point from overlapping with opening or closing the writer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.Properties;
using Racelogic.Core.Win;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Writes each decoded position to a text file, one line a point, while logging is on.
    /// </summary>
    public class LiveDataLogger : ViewModelBase
    {
        /// <summary>
        /// Decides whether the start/stop command is enabled; supplied by the owner.
        /// </summary>
        private readonly Func<bool> canLog;
        private readonly object writerLock = new object();
        private StreamWriter writer;

        public LiveDataLogger(Func<bool> canLog)
        {
            this.canLog = canLog;
            StartStopLogging = new RacelogicCommand(ExecuteStartStopLogging, CanStartStopLogging);
        }

        public ICommand StartStopLogging { get; private set; }

        /// <summary>
        /// Read without the lock; property change notifications are raised after each open and
        /// close.
        /// </summary>
        public bool IsLogging => writer != null;

        /// <summary>
        /// Time, X, Y, Z, heading, speed, beacons, format and status.
        /// </summary>
        internal void LogPoint(PositionOutputData point, string status)
        {
            lock (writerLock)
            {
                // Does nothing while logging is off. Numbers use the invariant culture, so the
                // decimal separator is always a point; for example, an X of 1.23456 is written as
                // 1.235.
                writer?.WriteLine(string.Join(",",
                    point.timeMS.ToString(CultureInfo.InvariantCulture),
                    point.X.ToString("0.000", CultureInfo.InvariantCulture),
                    point.Y.ToString("0.000", CultureInfo.InvariantCulture),
                    point.Z.ToString("0.000", CultureInfo.InvariantCulture),
                    point.heading.ToString("0.00", CultureInfo.InvariantCulture),
                    point.speed.ToString("0.000", CultureInfo.InvariantCulture),
                    point.Beacons.ToString(CultureInfo.InvariantCulture),
                    PositionOutputData.GetFormatName(point.dataType),
                    status));
            }
        }

        private bool CanStartStopLogging(object param)
        {
            return canLog();
        }

        private void ExecuteStartStopLogging(object param)
        {
            if (IsLogging)
            {
                lock (writerLock)
                {
                    writer.Dispose();
                    writer = null;
                }
                RaisePropertyChanged(nameof(IsLogging));
            }
            else
            {
                // Only asks for a file; logging starts when the browse callback delivers a name.
                // If the dialog is cancelled, OnFileSelected is never called and logging stays
                // off.
                Messenger.Default.Send(new FileBrowseMessageParam(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.LogFileFilter, OnFileSelected, true));
            }
        }

        private void OnFileSelected(string fileName)
        {
            lock (writerLock)
            {
                // Append mode, so choosing an existing log adds lines after its content.
                writer = new StreamWriter(fileName, true);
            }
            RaisePropertyChanged(nameof(IsLogging));
        }
    }
}
