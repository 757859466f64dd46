/*
 * Reads a positioning stream from a serial port, decodes framed messages, smooths the positions
 * and publishes display text, a position track and markers to a WPF view. The port's DataReceived
 * handler appends bytes to SerialBuffer and signals AutoEvent. The ReadVIPSSerial thread then
 * scans for headers, decodes with DecodeSerialPacket, queues valid packets in LatestResults and
 * compacts the buffer. The UpdateScreen thread drains that queue every 100 ms, feeds the filters,
 * extends and trims PositionHistory and raises property changes through the dispatcher. Connect
 * sets the origin and starts both threads; Disconnect stops them in a fixed order. Shared state is
 * guarded by locks on SerialBuffer, LatestResults, PositionHistory, Markers and GlobalOrigin.
 */
using GalaSoft.MvvmLight;
using IndoorPositioningSystem.Properties;
using IndoorPositioningSystem.Views;
using Racelogic.Core;
using Racelogic.Core.Win;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using static IndoorPositioningSystem.Properties.Settings;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged directly, and every setter sends its notification through
    /// the UI dispatcher, so the worker threads can set these properties.
    /// </summary>
    public class LiveDataViewModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// First byte of a binary frame. DecodeSerialPacket compares the second byte with
        /// Vb3i_messageLen or KfDebugLen to pick the layout, and the reader's header scan stops on
        /// this byte.
        /// </summary>
        private const int BinMessageHeader = 42;
        private const int KfDebugLen = 100;
        /// <summary>
        /// The reader decodes only when at least this many bytes lie at or after the candidate
        /// start, so no parser reads past collected data; a shorter message waits until later bytes
        /// arrive.
        /// </summary>
        private const int MaxMessageSize = 160;
        /// <summary>
        /// Start byte shared by the two-byte binary header (with NewMessageHeader2) and the text
        /// headers tested in DecodeSerialPacket; the header scan also stops on it.
        /// </summary>
        private const int NewMessageHeader1 = 36;
        private const int NewMessageHeader2 = 217;
        /// <summary>
        /// Passes per second of the display loop: it sleeps 1000 / 10 = 100 ms per pass, and
        /// Disconnect polls UpdateScreenRunning at the same interval.
        /// </summary>
        private const int ScreenUpdateRate = 10;
        private const int Vb3i_messageLen = 60;

        #endregion Constants

        #region Fields

        #region Private Fields

        /// <summary>
        /// The reader blocks on this between batches. The receive handler sets it when bytes
        /// arrive, and Disconnect sets it so that a blocked reader wakes, sees Running false and
        /// exits.
        /// </summary>
        private AutoResetEvent AutoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Count of valid bytes at the front of SerialBuffer. The handler adds to it under the
        /// SerialBuffer lock, and the reader reads it in loop conditions outside that lock.
        /// </summary>
        private volatile int BytesWaiting = 0;
        /// <summary>
        /// When true, valid VB3i binary packets are also passed through ConvertToLocalCoordinates.
        /// </summary>
        private bool ConverVB3iToMeters = false;
        private SerialPort DataPort = null;
        private Thread DisplayUpdateThread = null;
        private string distanceToMarker = "----";
        private string fizDisplay = null;
        /// <summary>
        /// Reference point for turning lat/long/alt into local east/north/up metres. Its LLAKnown
        /// flag decides whether the next global fix becomes the origin. It also serves as its own
        /// lock.
        /// </summary>
        private Location GlobalOrigin = new Location();
        private string kalmanFilterStatus = null;
        private Location ManualOrigin;
        private MainViewModel Main;
        private string orientationDisplay = null;
        private bool isLive = false;
        private bool IsManualOrigin = false;
        /// <summary>
        /// Hand-off queue between the threads: the reader appends decoded packets and the display
        /// loop removes them from index 0 on each pass.
        /// </summary>
        private List<PositionOutputData> LatestResults = new List<PositionOutputData>();
        private LiveDataSettingViewModel settings = null;
        private PositionOutputData.RxMessageFormat messageFormat = PositionOutputData.RxMessageFormat.waiting;
        /// <summary>
        /// Site rotation in radians, applied to converted positions only when the site supplied a
        /// manual origin.
        /// </summary>
        private double OriginRotation = 0;
        private bool running = false;
        /// <summary>
        /// Receive buffer of 1 MiB. The handler appends at BytesWaiting, and the reader consumes
        /// from the front and moves the rest down. Both use it as the lock for these changes.
        /// </summary>
        private byte[] SerialBuffer = new byte[1024 * 1024];
        private Thread SerialReadThread = null;
        /// <summary>
        /// True while the display loop runs. Disconnect waits for it to fall before it wakes and
        /// joins the reader and closes the port.
        /// </summary>
        private bool UpdateScreenRunning = false;
        /// <summary>
        /// Each filter smooths one coordinate. The constructor's CreateFilters call replaces these
        /// initial instances with ones built from the saved order and frequency.
        /// </summary>
        private Filter xFilter = new Filter(2, 3.5f, 100);
        private Filter yFilter = new Filter(2, 3.5f, 100);
        private Filter zFilter = new Filter(2, 3.5f, 100);
        private Filter latFilter = new Filter(2, 3.5f, 100);
        private Filter lonFilter = new Filter(2, 3.5f, 100);
        private Filter altFilter = new Filter(2, 3.5f, 100);

        #endregion Private Fields

        #endregion Fields

        #region Properties

        #region Public Properties

        /// <summary>
        /// Points copied from LastLocation by AddMarker. The UI commands and the display loop both
        /// lock this list.
        /// </summary>
        public List<PointF> Markers { get; private set; } = new List<PointF>();
        /// <summary>
        /// Filtered track in local metres. The display loop appends to it only on noticeable
        /// movement and trims it by age on each pass.
        /// </summary>
        public List<VIPSPoint> PositionHistory { get; private set; } = new List<VIPSPoint>();
        /// <summary>
        /// Read on each display pass to choose whether the shown x/y/z strings come from the
        /// lat/long/alt filters or the metre filters.
        /// </summary>
        public bool ShowLivePostionAsLatLong { get; set; } = false;

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Newest point of PositionHistory, written by the display loop under the PositionHistory
        /// lock; AddMarker adds it to Markers.
        /// </summary>
        private PointF LastLocation = new PointF();

        #endregion Private Properties

        #endregion Properties

        #region Constructor

        public LiveDataViewModel(MainViewModel main)
        {
            // The logger gets IsPortOpen as a callback so that it can query the port state later.
            // UpdateSettings runs before Main is set and raises ShowHeading through the
            // dispatcher.
            Logger = new LiveDataLogger(IsPortOpen);
            CreateFilters();
            UpdateSettings();
            Main = main;
            // The port is 115200 baud, 8 data bits, no parity and one stop bit, with DTR raised
            // and no handshake. A threshold of one byte makes DataReceived fire as soon as any
            // data arrives.
            DataPort = new SerialPort();
            DataPort.BaudRate = 115200;
            DataPort.DataBits = 8;
            DataPort.StopBits = StopBits.One;
            DataPort.Parity = Parity.None;
            DataPort.DtrEnable = true;
            DataPort.Handshake = Handshake.None;
            DataPort.ReceivedBytesThreshold = 1;
            DataPort.ReadBufferSize = 128;
            // AddMarker, ClearMarkers and ConfigureSettings are enabled only while Running;
            // CloseConfigureSettings only while a Settings view model exists. The Running and
            // Settings setters invalidate requery so that these states refresh.
            AddMarker = new RacelogicCommand(ExecuteAddMarker, CanAddMarker);
            ClearMarkers = new RacelogicCommand(ExecuteClearMarkers, CanClearMarkers);
            ConfigureSettings = new RacelogicCommand(ExecuteConfigureSettings, CanConfigureSettings);
            CloseConfigureSettings = new RacelogicCommand(ExecuteCloseConfigureSettings, CanCloseConfigureSettings);
        }

        #endregion Constructor

        #region Destructor

        /// <summary>
        /// If the object is finalized while still running, Disconnect is queued; that call returns
        /// once its task is started.
        /// </summary>
        ~LiveDataViewModel()
        {
            if (Running)
                Disconnect();
        }

        #endregion Destructor

        #region Commands

        public ICommand AddMarker { get; private set; }
        public ICommand ClearMarkers { get; private set; }
        public ICommand CloseConfigureSettings { get; private set; }
        public ICommand ConfigureSettings { get; private set; }

        #endregion Commands

        #region Properties

        #region Public Properties

        public LatestData Data { get; private set; }
        public LiveDataLogger Logger { get; }
        public DebugData DebugData { get; private set; }
        public PositionHistoryCanvas PositionCanvas { get; set; }

        public string DistanceToMarker
        {
            get => distanceToMarker;
            private set
            {
                if (value != distanceToMarker)
                {
                    distanceToMarker = value;
                    RaisePropertyChangedOnUi();
                }
            }
        }
        public string FizDisplay
        {
            get => fizDisplay;
            private set
            {
                if (value != fizDisplay)
                {
                    fizDisplay = value;
                    RaisePropertyChangedOnUi();
                }
            }
        }
        /// <summary>
        /// IsLive and Running raise a notification on every assignment, even an unchanged one,
        /// unlike the other setters, which compare first.
        /// </summary>
        public bool IsLive
        {
            get => isLive;
            private set
            {
                isLive = value;
                RaisePropertyChangedOnUi();
            }
        }
        public bool Running
        {
            get => running;
            private set
            {
                running = value;
                RaisePropertyChangedOnUi(invalidateRequery: true);
            }
        }
        public bool ShowHeading { get; set; }
        public string KalmanFilterStatus
        {
            get => kalmanFilterStatus;
            private set
            {
                if (value != kalmanFilterStatus)
                {
                    kalmanFilterStatus = value;
                    RaisePropertyChangedOnUi();
                }
            }
        }
        /// <summary>
        /// Non-null only while the settings dialog is open. Disconnect with configureFilterRequired
        /// creates it, and ExecuteCloseConfigureSettings sets it back to null.
        /// </summary>
        public LiveDataSettingViewModel Settings
        {
            get => settings;
            private set
            {
                if (value != settings)
                {
                    settings = value;
                    RaisePropertyChangedOnUi(invalidateRequery: true);
                }
            }
        }
        public PositionOutputData.RxMessageFormat MessageFormat
        {
            get => messageFormat;
            private set
            {
                if (value != messageFormat)
                {
                    messageFormat = value;
                    RaisePropertyChangedOnUi();
                }
            }
        }
        public string OrientationDisplay
        {
            get { return orientationDisplay; }
            private set
            {
                if (value != orientationDisplay)
                {
                    orientationDisplay = value;
                    RaisePropertyChangedOnUi();
                }
            }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Age limit compared against VIPSPoint.ageSeconds when history is trimmed; it is used only
        /// when ShowHistory is true, and otherwise the limit is 0.
        /// </summary>
        private int HistoryLength { get; set; }
        private bool ShowHistory { get; set; }

        #endregion Private Properties

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        #region Internal Methods

        internal bool Connect(string portName)
        {
            try
            {
                // The origin is set before the port opens, so the first decoded packet already
                // sees it. Without site coordinates IsManualOrigin is false and GlobalOrigin is
                // left alone, so a later fix can become the origin.
                OriginRotation = Main.Site.RotationAngleRadians;
                ManualOrigin = new Location();
                // A site with a global origin fixes the local frame there, rotated by the site's angle.
                IsManualOrigin = GetGlobalCoordinates(Main.Site, out var globalOrigin);
                if (IsManualOrigin)
                {
                    ManualOrigin.SetDecimalDegrees(globalOrigin.latitude, globalOrigin.longitude, globalOrigin.altitude);
                    lock (GlobalOrigin)
                    {
                        GlobalOrigin = new Location(ManualOrigin);
                    }
                }
                // Any exception here, such as a missing or busy port, goes to Disconnect. Running
                // stays false, so Connect then returns false.
                DataPort.PortName = portName;
                DataPort.Open();
                if (DataPort.IsOpen)
                {
                    IsLive = true;
                    Running = true;
                    // The handler is attached only after Running is true, because it discards
                    // nothing but also reads nothing while Running is false.
                    DataPort.DataReceived += DataPort_DataReceived;
                    // The reader starts before the display loop. Both are background threads, so
                    // they do not keep the process alive.
                    SerialReadThread = new Thread(ReadVIPSSerial) { IsBackground = true };
                    SerialReadThread.Start();
                    StartDisplayUpdate();
                }
            }
            catch
            {
                Disconnect();
            }
            // Requery is refreshed on the success and the failure path so that command buttons
            // match the new state.
            CommandManager.InvalidateRequerySuggested();
            return Running;
        }

        internal void Disconnect(bool configureFilterRequired = false)
        {
            // All stopping work runs on a task, so the caller returns at once. The setters inside
            // it wait on the dispatcher, so they need the UI thread to be free.
            Task.Factory.StartNew(() =>
            {
                // When not running, only the continuation below runs.
                if (Running)
                {
                    // Clearing Running first stops both loops and makes the receive handler ignore
                    // further data.
                    Running = false;
                    // The display loop is waited out first; it finishes its current pass and then
                    // clears UpdateScreenRunning.
                    while (UpdateScreenRunning)
                        Thread.Sleep(1000 / ScreenUpdateRate);
                    // Wakes a reader blocked in WaitOne so that it can observe Running false and
                    // return before the join.
                    AutoEvent.Set();
                    SerialReadThread?.Join();
                    DataPort.DataReceived -= DataPort_DataReceived;
                    DataPort.DiscardInBuffer();
                    if (DataPort.IsOpen)
                        DataPort.Close();
                    DisplayUpdateThread?.Join();
                    // Packets still queued are dropped, so a later Connect starts with an empty
                    // queue.
                    LatestResults.Clear();
                    CommandManager.InvalidateRequerySuggested();
                    IsLive = false;
                }
            }).ContinueWith(x =>
            {
                // The settings path opens a new Settings view model and keeps the markers. A plain
                // disconnect clears both the markers and the history.
                if (configureFilterRequired)
                {
                    Settings = new LiveDataSettingViewModel();
                }
                else
                {
                    ClearMarkers.Execute(null);
                }
            });
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// These three commands are enabled only while connected.
        /// </summary>
        private bool CanAddMarker(object param)
        {
            return Running;
        }

        private bool CanClearMarkers(object param)
        {
            return Running;
        }

        private bool CanConfigureSettings(object param)
        {
            return Running;
        }

        private bool CanCloseConfigureSettings(object param)
        {
            return Settings != null;
        }

        /// <summary>
        /// The parsers leave geodetic values in X/Y/Z. This copies them into Lat/Lon/Alt and then
        /// overwrites X/Y/Z with ENU metres from GlobalOrigin. With an automatic origin, a point
        /// more than 500 m away becomes the new origin. With a manual origin, the result is rotated
        /// by the site angle instead.
        /// </summary>
        private void ConvertToLocalCoordinates(ref PositionOutputData point)
        {
            // The copy must happen first because GetENU writes straight into X/Y/Z.
            point.Lat = point.X;
            point.Lon = point.Y;
            point.Alt = point.Z;

            lock (GlobalOrigin)
            {
                if (GlobalOrigin.LLAKnown)
                {
                    Location newLocation = new Location();
                    newLocation.SetReferancePosition(GlobalOrigin);
                    newLocation.SetDecimalDegrees(point.Lat, point.Lon, point.Alt);
                    newLocation.GetENU(out point.X, out point.Y, out point.Z);
                    if (!IsManualOrigin)
                    {
                        // If we're looking more than 500m away change the origin of the local coordinate space.
                        if ((point.X * point.X + point.Y * point.Y) > (500 * 500))
                        {
                            GlobalOrigin.SetDecimalDegrees(point.Lat, point.Lon, point.Alt);
                            point.X = 0;
                            point.Y = 0;
                            point.Z = 0;
                        }
                    }
                    else
                    {
                        // Example with a rotation of π/2: cos is 0 and sin(-π/2) is -1, so (1, 0)
                        // becomes X = 0, Y = 1, and heading drops by 90.
                        if (OriginRotation != 0)
                        {
                            var newX = point.X;
                            var newY = point.Y;
                            // newX and newY hold the unrotated values because Y is overwritten
                            // before X is computed from it.
                            point.Y = ((newY * Math.Cos(-OriginRotation)) - (newX * Math.Sin(-OriginRotation)));
                            point.X = ((newX * Math.Cos(-OriginRotation)) + (newY * Math.Sin(-OriginRotation)));
                            point.heading -= OriginRotation * (180 / Math.PI);
                        }
                    }
                }
                else
                {
                    // The first fix with no known origin becomes the origin and is reported as
                    // 0,0,0.
                    GlobalOrigin.SetDecimalDegrees(point.Lat, point.Lon, point.Alt);
                    point.X = 0;
                    point.Y = 0;
                    point.Z = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds all six filters from the saved smoothing order and frequency, which discards
        /// their smoothing history. It is called from the constructor and after settings are saved.
        /// </summary>
        private void CreateFilters()
        {
            var filterOrder = (int)Default.SmoothingFilterOrder;
            var filterFrequency = Default.SmoothingFilterFrequency;
            lock (xFilter)
            {
                xFilter = new Filter(filterOrder, filterFrequency, 100);
            }
            lock (yFilter)
            {
                yFilter = new Filter(filterOrder, filterFrequency, 100);
            }
            lock (zFilter)
            {
                zFilter = new Filter(filterOrder, filterFrequency, 100);
            }
            lock (latFilter)
            {
                latFilter = new Filter(filterOrder, filterFrequency, 100);
            }
            lock (lonFilter)
            {
                lonFilter = new Filter(filterOrder, filterFrequency, 100);
            }
            lock (altFilter)
            {
                altFilter = new Filter(filterOrder, filterFrequency, 100);
            }
        }

        /// <summary>
        /// Appends whatever the port holds at the current end of the buffer, under the same lock
        /// the reader uses for compaction, then wakes the reader. Nothing is read once Running is
        /// cleared: Disconnect clears it first and waits out the display loop before closing the port.
        /// </summary>
        private void DataPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!Running)
                return;
            lock (SerialBuffer)
            {
                // Read returns the count actually copied, which can be fewer than requested.
                // Adding that count keeps the next append directly after these bytes.
                BytesWaiting += DataPort.Read(SerialBuffer, BytesWaiting, DataPort.BytesToRead);
            }
            AutoEvent.Set();
        }

        /// <summary>
        /// The arguments are ordered (x1, x2, y1, y2), not as point pairs; for example, DeltaPos(3,
        /// 0, 4, 0) is 5.
        /// </summary>
        private double DeltaPos(double x1, double x2, double y1, double y2)
        {
            return Math.Sqrt(((x1 - x2) * (x1 - x2)) + ((y1 - y2) * (y1 - y2)));
        }

        /// <summary>
        /// Chooses a parser from the leading bytes at offset. The packet starts invalid with type
        /// unknown, so an unrecognized header or layout comes back invalid and the reader moves one
        /// byte on. The local-layout packets ('L' and KF debug) skip conversion, while the global
        /// layouts are converted to local metres.
        /// </summary>
        private PositionOutputData DecodeSerialPacket(byte[] messageBuffer, int offset = 0)
        {
            PositionOutputData latestPacket = new PositionOutputData { valid = false, dataType = PositionOutputData.RxMessageFormat.unknown };
            if (messageBuffer[offset] == BinMessageHeader)
            {
                if (messageBuffer[offset + 1] == Vb3i_messageLen)
                {
                    latestPacket.ParseVB3iFormatMessage(messageBuffer, offset);
                    if (ConverVB3iToMeters && latestPacket.valid)
                        ConvertToLocalCoordinates(ref latestPacket);
                }
                else if (messageBuffer[offset + 1] == KfDebugLen)
                {
                    latestPacket.ParseKFDebugFormatMessage(messageBuffer, offset);
                }
            }
            else if (messageBuffer[offset] == NewMessageHeader1 && messageBuffer[offset + 1] == NewMessageHeader2)
            {
                // Conversion needs both the packet's valid flag and the out flag from the parser.
                latestPacket.ParseNewFormatMessage(messageBuffer, offset, out var valid);
                if (latestPacket.valid && valid)
                {
                    ConvertToLocalCoordinates(ref latestPacket);
                }
            }
            else if (messageBuffer[offset] == NewMessageHeader1 && messageBuffer[offset + 1] == 'V' && messageBuffer[offset + 2] == 'I' && messageBuffer[offset + 3] == 'P')
            {
                // The fifth byte selects the local, global or VB3i global layout. Any other value
                // calls no parser and leaves the packet invalid.
                if (messageBuffer[offset + 4] == 'L')
                {
                    latestPacket.parseVIPSLocalFormatMessage(messageBuffer, offset);
                }
                else
                {
                    if (messageBuffer[offset + 4] == 'G')
                    {
                        latestPacket.ParseVIPSGlobalFormatMessage(messageBuffer, offset);
                    }
                    else if (messageBuffer[offset + 4] == 'S') // VB3i
                    {
                        latestPacket.ParseVB3iGlobalFormatMessage(messageBuffer, offset);
                    }
                    if (latestPacket.valid)
                    {
                        ConvertToLocalCoordinates(ref latestPacket);
                    }
                }
            }
            else if (messageBuffer[offset] == NewMessageHeader1 && messageBuffer[offset + 1] == 'G' && messageBuffer[offset + 3] == 'G' && messageBuffer[offset + 4] == 'G' && messageBuffer[offset + 5] == 'A')
            {
                latestPacket.ParseGGAFormatMessage(messageBuffer, offset);
                if (latestPacket.valid)
                {
                    ConvertToLocalCoordinates(ref latestPacket);
                }
            }
            // Example: a log time of 13:45:30.250 gives 49530 s, which becomes 49530000 + 250 =
            // 49530250 ms. A full day fits easily in an int.
            if (latestPacket.valid && latestPacket.timeMS == 0)
            {
                // Doesn't exist in the data input, but calculate it for sanity.
                int RecordTime = latestPacket.logTime.Hour * 60 * 60;
                RecordTime += latestPacket.logTime.Minute * 60;
                RecordTime += latestPacket.logTime.Second;
                RecordTime *= 1000;
                RecordTime += latestPacket.logTime.Millisecond;
                latestPacket.timeMS = RecordTime;
            }
            return latestPacket;
        }

        /// <summary>
        /// Adds the newest track point, so markers are in the same filtered local metres as the
        /// history.
        /// </summary>
        private void ExecuteAddMarker(object param)
        {
            lock (Markers)
            {
                Markers.Add(LastLocation);
            }
        }

        /// <summary>
        /// Clearing also empties the position history, so the track restarts together with the
        /// markers.
        /// </summary>
        private void ExecuteClearMarkers(object param)
        {
            lock (Markers)
            {
                Markers.Clear();
            }
            lock (PositionHistory)
            {
                PositionHistory.Clear();
            }
        }

        private void ExecuteConfigureSettings(object param)
        {
            // Disconnect's continuation creates the Settings view model once the threads have
            // stopped.
            Disconnect(configureFilterRequired: true);
        }

        private void ExecuteCloseConfigureSettings(object param)
        {
            // Only a true boolean saves the settings, rebuilds the filters and reloads the display
            // options. Any other value discards the edits, but the port is reopened in both cases.
            if (param is bool saveSettings && saveSettings)
            {
                Settings.Save();
                CreateFilters();
                UpdateSettings();
            }
            Settings = null;
            Connect(DataPort.PortName);
        }

        private bool GetGlobalCoordinates(Site site, out (double latitude, double longitude, double altitude, double rotation) globalOrigin)
        {
            globalOrigin = (0.0, 0.0, 0.0, 0.0);
            if (!IsGlobalCoordinates(site.LatitudeRadians, site.LongitudeRadians))
                return false;

            // 'Take a copy of the original coordinates before converting to local ENU coordinates'
            globalOrigin = (site.LatitudeRadians * (180 / Math.PI), site.LongitudeRadians * (180 / Math.PI), site.AltitudeMetres, site.RotationAngleRadians);
            return true;
        }

        private bool IsGlobalCoordinates(double latitudeRadians, double longitudeRadians)
        {
            // A site at exactly 0,0 is treated as having no global coordinates.
            return latitudeRadians != 0 || longitudeRadians != 0;
        }

        /// <summary>
        /// Passed to the logger as its way to query the port state.
        /// </summary>
        private bool IsPortOpen()
        {
            return DataPort.IsOpen;
        }

        /// <summary>
        /// Strict bounds: 1000 on any axis is rejected. Out-of-range packets still count toward
        /// numResults and the type and ID updates, but they skip the filters and history.
        /// </summary>
        private bool IsResultValid(double x, double y, double z)
        {
            return x < 1000 && y < 1000 && z < 1000 && x > -1000 && y > -1000 && z > -1000;
        }

        /// <summary>
        /// The first three tests compare the raw status, and the rest use the masked value. The
        /// first match wins, so a masked value with bit 0x0400 set reports ZUPT before any later
        /// pattern is tried.
        /// </summary>
        private string KfStatusToText(uint status)
        {
            uint temp = status & 0xE63C; // Mask ZUPT and Static bits
            if (status == 0b0000_0000_0100_0000) { return Resources.KF_ResetStartup; } // Just after powerup, not contained in enum as it's not even started, therefore can't be logged.
            if (status == 0b0000_0000_0111_1110) { return Resources.KF_Disabled; } // IMU Heading enabled off. Has had a reset elsewhere.
            if (status == 0b0000_0000_0111_1111) { return Resources.KF_LookingForImu; }
            if (temp == 0b0000_0000_0001_0100) { return Resources.KF_WaitingForVips; }
            if ((temp & 0b0000_0100_0000_0000) == 0b0000_0100_0000_0000) { return Resources.KF_ZuptActive; }
            if (temp == 0b0000_0000_0000_0100 || temp == 0b0000_0000_0010_0100) { return Resources.KF_NoImuData; }
            if (temp == 0b0000_0000_0011_0100) { return Resources.KF_StaticInitialisation; }
            if (temp == 0b0000_0010_0011_0100) { return Resources.KF_ReadyForMotion; }
            if (temp == 0b0010_0010_0011_0100 || temp == 0b0100_0010_0011_0100) { return Resources.KF_Starting; }
            if ((temp & 0b1000_1111_1111_1111) == 0b1000_0000_0011_0100) { return Resources.KF_Running; }
            return Resources.KF_Unknown;
        }

        private void ReadVIPSSerial()
        {
            // Scan position within SerialBuffer. It is reset to 0 after each decoded packet and
            // after the compaction at the end of every wake.
            int SerialStart = 0;
            while (Running)
            {
                AutoEvent.WaitOne();
                // Decoding is tried only while a maximum-size message fits after SerialStart;
                // fewer bytes wait for the next signal.
                while (BytesWaiting >= SerialStart + MaxMessageSize)
                {
                    // Find the header
                    while ((SerialBuffer[SerialStart] != BinMessageHeader) && (SerialBuffer[SerialStart] != NewMessageHeader1) && (SerialStart < BytesWaiting))
                    {
                        SerialStart++;
                    }

                    // Checked again because the header scan may have moved SerialStart too close
                    // to the end.
                    if (BytesWaiting >= SerialStart + MaxMessageSize)
                    {
                        // The lock covers decoding and compaction, so the handler cannot append
                        // while bytes are being moved.
                        lock (SerialBuffer)
                        {
                            PositionOutputData latestPacket = DecodeSerialPacket(SerialBuffer, SerialStart);
                            if (latestPacket.valid)
                            {
                                // Store it off in another thread.
                                lock (LatestResults)
                                {
                                    LatestResults.Add(latestPacket);
                                }

                                if (Logger.IsLogging)
                                {
                                    Logger.LogPoint(latestPacket, KfStatusToText(latestPacket.kfStatus));
                                }

                                // Example: with 300 bytes waiting, a header at 10 and a 60-byte
                                // packet, 230 bytes move to the front and BytesWaiting becomes
                                // 230.
                                int BytesLeft = BytesWaiting - SerialStart - latestPacket.byteCount;
                                if (BytesLeft > 0)
                                {
                                    // Move what's remaining to the front
                                    byte[] tempBuffer = new byte[BytesLeft];
                                    Array.Copy(SerialBuffer, SerialStart + latestPacket.byteCount, tempBuffer, 0, BytesLeft);
                                    Array.Copy(tempBuffer, 0, SerialBuffer, 0, BytesLeft);
                                }
                                BytesWaiting = BytesLeft;
                                SerialStart = 0;
                            }
                            else
                            {
                                // A header byte that does not decode is passed over one byte at a
                                // time, so the next scan starts after it.
                                SerialStart++;
                                continue;
                            }
                        }
                    }
                }
                // Bytes before SerialStart hold no message, so they are dropped and the rest moves
                // to the front; otherwise a stream that never decodes fills the buffer.
                lock (SerialBuffer)
                {
                    BytesWaiting -= SerialStart;
                    Array.Copy(SerialBuffer, SerialStart, SerialBuffer, 0, BytesWaiting);
                    SerialStart = 0;
                }
            }
        }

        /// <summary>
        /// Runs UpdateScreen on a background thread; Disconnect joins it through
        /// DisplayUpdateThread.
        /// </summary>
        private void StartDisplayUpdate()
        {
            DisplayUpdateThread = new Thread(UpdateScreen) { IsBackground = true };
            DisplayUpdateThread.Start();
        }

        private void UpdateScreen()
        {
            // Each start, including a reconnect after settings, begins with an empty track.
            PositionHistory.Clear();
            MessageFormat = PositionOutputData.RxMessageFormat.waiting;
            byte[] lastUsed12 = new byte[12];
            uint kfStatus = 0;
            double lastHeading = 0;
            double fX = 0, fY = 0, fZ = 0, lastFX = 0, lastFY = 0;
            float fRoll = 0, fPitch = 0, fYaw = 0;
            float focus = 0, iris = 0, zoom = 0;
            int LastRecordTime = 0;
            int LastHistTime = 0;
            PositionOutputData latestPos = new PositionOutputData();
            PositionOutputData.RxMessageFormat lastType = PositionOutputData.RxMessageFormat.unknown;
            bool typeChanged = false;
            bool hadData = false;
            bool hadKFData = false;
            bool hadOrientationData = false;
            bool hadFizData = false;
            // Averages the last 50 rate samples. Each sample is packets drained divided by the
            // time since the previous pass, for example 10 packets over 0.1 s gives 100 Hz.
            RollingAverageFloat averageRate = new RollingAverageFloat(50);
            DateTime lastTime = DateTime.UtcNow;
            DateTime nowTime;
            int numResults;
            int maxBeaconCount;
            double KFYaw;

            UpdateScreenRunning = true;
            while (Running)
            {
                Thread.Sleep(1000 / ScreenUpdateRate);

                //clear data
                numResults = 0;
                maxBeaconCount = 0;
                KFYaw = 0;
                typeChanged = false;
                hadKFData = false;
                hadOrientationData = false;
                hadFizData = false;
                hadData = false;
                // Per-pass values are reset here. fX, fY, fZ and the attitude and FIZ values
                // persist, so the display keeps the last position when no data arrives.
                LastRecordTime = 0;

                lock (LatestResults)
                {
                    nowTime = DateTime.UtcNow;
                    // The rate is sampled before the queue is drained, from the number of packets
                    // that arrived since the last pass.
                    averageRate.addPoint((float)(LatestResults.Count / (nowTime - lastTime).TotalSeconds));
                    lastTime = nowTime;
                    if (LatestResults.Count == 0) MessageFormat = PositionOutputData.RxMessageFormat.waiting;
                    while (LatestResults.Count > 0)
                    {
                        if (LatestResults[0].valid)
                        {
                            numResults++;
                            // Only in-range packets feed the filters, beacon count, history and
                            // status; the others still update IDs, type and latestPos.
                            if (IsResultValid(LatestResults[0].X, LatestResults[0].Y, LatestResults[0].Z))
                            {
                                fX = xFilter.addPoint(LatestResults[0].X);
                                fY = yFilter.addPoint(LatestResults[0].Y);
                                fZ = zFilter.addPoint(LatestResults[0].Z);
                                latFilter.addPoint(LatestResults[0].Lat);
                                lonFilter.addPoint(LatestResults[0].Lon);
                                altFilter.addPoint(LatestResults[0].Alt);

                                int beaconCount = LatestResults[0].Beacons;

                                // Values up to 16 are taken as a count as they are. Larger values
                                // are counted bit by bit over all 32 bits.
                                if (beaconCount > 16)
                                {
                                    // This is a bitmap of all the beacons (eg 0,1,2,4, = 0x17 = 23).
                                    beaconCount = 0;
                                    for (int bit = 0; bit < 32; bit++)
                                    {
                                        if ((LatestResults[0].Beacons & (1 << bit)) != 0)
                                            beaconCount++;
                                    }
                                }
                                // KF yaw drives the history heading only for KF debug packets or
                                // Universal packets with a nonzero status; otherwise the packet
                                // heading is used.
                                if (LatestResults[0].dataType == PositionOutputData.RxMessageFormat.KFDebug || (LatestResults[0].dataType == PositionOutputData.RxMessageFormat.Universal && LatestResults[0].kfStatus != 0))
                                {
                                    hadKFData = true;
                                    kfStatus = LatestResults[0].kfStatus;
                                    KFYaw = LatestResults[0].KF_Yaw;
                                }
                                else
                                {
                                    KFYaw = LatestResults[0].heading;
                                }
                                // Thins the track: a point is appended only if the filtered
                                // position moved more than 0.002 in the plane, or the heading
                                // changed by more than 0.010, since the last appended point.
                                if ((DeltaPos(fX, lastFX, fY, lastFY) > 0.002) || (Math.Abs(lastHeading - KFYaw) > 0.010))
                                {
                                    lock (PositionHistory)
                                    {
                                        PositionHistory.Add(new VIPSPoint((float)fX, (float)fY, (float)KFYaw, LatestResults[0].timeMS));
                                    }
                                    lastFX = fX;
                                    lastFY = fY;
                                    lastHeading = KFYaw;
                                }
                                if (beaconCount > maxBeaconCount)
                                    maxBeaconCount = beaconCount;
                                if ((LatestResults[0].outputFlags & PositionOutputData.OUTPUT_FIZ_DATA) == PositionOutputData.OUTPUT_FIZ_DATA)
                                {
                                    // found fiz data
                                    zoom = LatestResults[0].zoom;
                                    focus = LatestResults[0].focus;
                                    iris = LatestResults[0].iris;
                                    hadFizData = true;
                                }
                                if (((LatestResults[0].outputFlags & PositionOutputData.OUTPUT_ORIENTATION) == PositionOutputData.OUTPUT_ORIENTATION) && (LatestResults[0].dataType != PositionOutputData.RxMessageFormat.indoorNav)) // if we have kf yaw (from VB3i/VB410) it's filtered VIPS heading
                                {
                                    // found filtered attitude
                                    fRoll = (float)LatestResults[0].KF_Roll;
                                    fPitch = (float)LatestResults[0].KF_Pitch;
                                    fYaw = (float)LatestResults[0].KF_Yaw;
                                    hadOrientationData = true;
                                }
                                if (LatestResults[0].kfStatus != 0)
                                {
                                    hadKFData = true;
                                    kfStatus = LatestResults[0].kfStatus;
                                }
                                LastRecordTime = LatestResults[0].timeMS;
                            }
                            // Keeps the first 12 used IDs of the latest packet, or zeros when the
                            // packet has none.
                            if (LatestResults[0].IDsUsed != null)
                            {
                                Array.Copy(LatestResults[0].IDsUsed, lastUsed12, 12);
                            }
                            else
                            {
                                for (int i = 0; i < 12; lastUsed12[i++] = 0) ;
                            }
                            // Only the last packet of the batch is kept, so the debug strings show
                            // the newest packet of each pass.
                            if (LatestResults.Count == 1)
                                latestPos = new PositionOutputData(LatestResults[0]);
                            if (lastType != LatestResults[0].dataType)
                            {
                                lastType = LatestResults[0].dataType;
                                typeChanged = true;
                            }
                            LastHistTime = LatestResults[0].timeMS;
                        }
                        // Every entry is removed, valid or not. A break on Running false leaves
                        // the rest for Disconnect to clear.
                        LatestResults.RemoveAt(0);
                        if (!Running)
                            break;
                    } // Exit when there are no more point to process
                } // Isolated position list

                // Update display
                if (typeChanged)
                {
                    MessageFormat = lastType;
                    hadData = false;
                    if (lastType == PositionOutputData.RxMessageFormat.KFDebug)
                        hadData = true;
                    if (lastType == PositionOutputData.RxMessageFormat.Universal)
                        if ((latestPos.outputFlags & PositionOutputData.OUTPUT_RAW_IMU) == PositionOutputData.OUTPUT_RAW_IMU ||
                            (latestPos.outputFlags & PositionOutputData.OUTPUT_RAW_VIPS) == PositionOutputData.OUTPUT_RAW_VIPS)
                            hadData = true;
                }

                hadData = true;
                hadKFData = true;
                hadOrientationData = true;
                hadFizData = true;

                DebugData = hadData ? new DebugData(
                    $"{latestPos.UWB_X.ToString("F2").PadLeft(6)},{latestPos.UWB_Y.ToString("F2").PadLeft(6)},{latestPos.UWB_Z.ToString("F2").PadLeft(6)},{latestPos.UWB_speed.ToString("F2").PadLeft(6)}",
                    $"{latestPos.IMU_XAcc.ToString("F2").PadLeft(5)},{latestPos.IMU_YAcc.ToString("F2").PadLeft(5)},{latestPos.IMU_ZAcc.ToString("F2").PadLeft(5)}",
                    $"{(latestPos.IMU_YawRate.ToString("000.00000"))} {(latestPos.IMU_PitchRate.ToString("000.00000"))} {(latestPos.IMU_RollRate.ToString("000.00000"))}"
                ) : new DebugData();
                // When the average rate is above 1 Hz, shows the status text plus the hex code,
                // for example "… 0x0234"; otherwise it shows the no-data text.
                KalmanFilterStatus = hadKFData ? averageRate.average > 1.0 ? $"{KfStatusToText(kfStatus)} 0x{kfStatus.ToString("X4")}" : Resources.NoData : null;
                OrientationDisplay = hadOrientationData ? $"R:{fRoll.ToString("0.00").PadLeft(6)}, P:{fPitch.ToString("0.00").PadLeft(6)}, Y:{fYaw.ToString("0.00").PadLeft(6)}" : null;
                FizDisplay = hadFizData ? $"F:{focus.ToString("0")} mm, I:{iris.ToString("0.0")} T, Z:{zoom.ToString("0")} mm" : null;

                string x, y, z;
                // Only the strings change here. LatestData still receives the filtered metres as
                // numbers alongside them.
                if (ShowLivePostionAsLatLong)
                {
                    x = latFilter.value.ToString("0.00000000");
                    y = lonFilter.value.ToString("0.00000000");
                    z = altFilter.value.ToString("0.000 m");
                }
                else
                {
                    x = fX.ToString("0.000 m");
                    y = fY.ToString("0.000 m");
                    z = fZ.ToString("0.000 m");
                }

                // LastRecordTime is reset each pass, so a pass with no in-range packet shows a
                // time of 00:00:00.00.
                Data = new LatestData(TimeMStoText(LastRecordTime), averageRate.average.ToString("0.0 Hz"), (fX, fY, fZ, x, y, z), maxBeaconCount);

                RaisePropertyChangedOnUi(nameof(Data));
                RaisePropertyChangedOnUi(nameof(DebugData));

                string distance;
                lock (Markers)
                {
                    // Distance in the plane from the current filtered position to the most
                    // recently added marker. It is shown after the lock is released, since showing
                    // it waits for the UI thread, which may be waiting for this lock.
                    distance = Markers.Count == 0 ? "----" : $"{Math.Sqrt(((Markers.Last().X - fX) * (Markers.Last().X - fX)) + ((Markers.Last().Y - fY) * (Markers.Last().Y - fY))).ToString("0.00 m")}";
                }
                DistanceToMarker = distance;

                lock (PositionHistory)
                {
                    // Age is measured from the newest packet's timeMS, not the wall clock. At
                    // least one point always remains, and with history off only points older than
                    // that packet are removed.
                    while (PositionHistory.Count > 1 && PositionHistory[0].ageSeconds(LastHistTime) > (ShowHistory ? HistoryLength : 0))
                    {
                        PositionHistory.RemoveAt(0);
                    }
                    if (PositionHistory.Count > 0)
                    {
                        // LastLocation is updated under the same lock as the history so that
                        // AddMarker sees a point that existed in it.
                        LastLocation = PositionHistory.Last().Point;
                    }
                }

                // Runs outside all locks on every pass, including passes without new data.
                UpdatePositionAndMarkers();
            }
            UpdateScreenRunning = false;
        }

        private void RaisePropertyChangedOnUi([CallerMemberName]string propertyName = null, bool invalidateRequery = false)
        {
            // Invoke is synchronous, so a worker thread waits until the UI thread has raised the
            // event. If there is no application or dispatcher, nothing is raised.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // CallerMemberName supplies the setter's property name; Data and DebugData are
                // auto-properties, so their names are passed explicitly.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                if (invalidateRequery)
                    CommandManager.InvalidateRequerySuggested();
            });
        }

        private void UpdatePositionAndMarkers()
        {
            // The tuple holds references to the live lists, not copies.
            PositionCanvas?.Update((PositionHistory, Markers));
        }

        /// <summary>
        /// Reloads the saved display options and raises ShowHeading itself, since that property has
        /// no notifying setter.
        /// </summary>
        private void UpdateSettings()
        {
            ShowHeading = Default.ShowHeading;
            RaisePropertyChangedOnUi(nameof(ShowHeading));
            ShowHistory = Default.ShowPositionHistory;
            HistoryLength = Default.DisplayHistoryLength;
        }

        /// <summary>
        /// Example: 3723999 ms becomes 3724004 after rounding, which gives hours 1, minutes 62 % 60
        /// = 2, seconds 3724 % 60 = 4 and hundredths 0, so the text is "01:02:04.00". Hours do not
        /// wrap at 24.
        /// </summary>
        private string TimeMStoText(int time)
        {
            string returnData = "";
            // Rounded before splitting, so 999 ms carries into the seconds.
            time += 5;
            returnData = (time / 3600000).ToString("00");
            returnData += ":" + ((time / 60000) % 60).ToString("00");
            returnData += ":" + ((time / 1000) % 60).ToString("00");
            returnData += "." + ((time % 1000) / 10).ToString("00");
            return returnData;
        }

        #endregion Private Methods

        #endregion Methods
    }
}
