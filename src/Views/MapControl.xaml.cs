/*
 * Draws a metre-scaled beacon map: a dashed grid, a cross at the origin, a clickable marker for
 * each beacon and, optionally, a coloured bitmap showing how many ranging beacons reach each
 * point. Every redraw goes through Update, which runs on beacon-list or coverage-setting messages,
 * on the canvas's first sizing, and 250 ms after the last resize. Update stores the canvas size in
 * the static CanvasSize and fits the beacon extent into the static range and scale. It then
 * computes coverage on a worker task and adds the grid and markers on the dispatcher thread.
 * MetresToPixels reads that shared static state, so it must be set before anything is drawn. A
 * click on a marker selects that beacon, and a second click within the reset window opens the
 * beacon view.
 */
namespace IndoorPositioningSystem.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;

    using GalaSoft.MvvmLight.Messaging;

    using IndoorPositioningSystem.ViewModels;

    using Racelogic.Core;

    using Point = System.Windows.Point;

    /// <summary>
    /// Interaction logic for MapControl.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        #region Static Fields

        /// <summary>
        /// Exposed read-only through RoverSize.
        /// </summary>
        private static int roverSize = 15;

        /// <summary>
        /// The scale
        /// </summary>
        private static float scale = 1f;
        
        /// <summary>
        /// The range
        /// </summary>
        private static (PointF min, PointF max) range;

        /// <summary>
        /// The size
        /// </summary>
        internal static SizeInt CanvasSize;

        #endregion

        #region Fields

        /// <summary>
        /// The identifier font size
        /// </summary>
        private const double IdentifierFontSize = 14;

        /// <summary>
        /// The margin percentage
        /// </summary>
        private const double MarginPercentage = 5;

        /// <summary>
        /// The mark size
        /// </summary>
        private const int MarkSize = 5;

        /// <summary>
        /// The default cursor
        /// </summary>
        public readonly Cursor DefaultCursor;

        /// <summary>
        /// Fully transparent but not null, so WPF hit-tests the whole 22×22 marker square and not
        /// just its ellipses.
        /// </summary>
        private readonly System.Windows.Media.Brush beaconBackgroundBrush =
            new SolidColorBrush(Color.FromArgb(0, byte.MaxValue, byte.MaxValue, byte.MaxValue));

        /// <summary>
        /// One-shot 250 ms System.Timers.Timer that is restarted on every resize, so the redraw
        /// runs once the size has stopped changing. Elapsed is raised on a thread-pool thread.
        /// </summary>
        private Timer resizeDelayTimer;
        /// <summary>
        /// One-shot 250 ms timer that clears BeaconClickCount when no press or release happens on a
        /// marker within that time. This window defines the double-click.
        /// </summary>
        private Timer beaconClickResetTimer;

        /// <summary>
        /// The dash brush
        /// </summary>
        private readonly System.Windows.Media.Brush dashBrush = System.Windows.Media.Brushes.LightGray;

        /// <summary>
        /// The dash line
        /// </summary>
        private readonly DoubleCollection dashLine = new DoubleCollection { 5, 3 };

        private readonly Point identifierTextOffset = new Point(2, 2);

        /// <summary>
        /// Backing field for IsResizing. It is true between a resize and the delayed redraw.
        /// </summary>
        private bool isResizing = false;

        /// <summary>
        /// The solid line
        /// </summary>
        private readonly DoubleCollection solidLine = new DoubleCollection();

        /// <summary>
        /// The unused brush
        /// </summary>
        private readonly System.Windows.Media.Brush unusedBrush = System.Windows.Media.Brushes.Gray;

        /// <summary>
        /// The used brush
        /// </summary>
        private readonly System.Windows.Media.Brush usedBrush =
            (SolidColorBrush)System.Windows.Application.Current.Resources["RacelogicPrimary"];
        #endregion

        /// <summary>
        /// Marker grid on which the left button was last pressed. Enter and leave clear it, so
        /// pressing on one beacon and releasing on another does not count as a click.
        /// </summary>
        private Grid BeaconOnMouseDown = null;
        /// <summary>
        /// Counts releases on the same marker. A second release before the reset timer fires is
        /// treated as a double-click.
        /// </summary>
        private int BeaconClickCount { get; set; } = 0;

        /// <summary>
        /// Margin in metres set by GetBeaconMinMax around the beacon extent. DrawGrid subtracts it
        /// again when choosing the grid spacing.
        /// </summary>
        private double CalculatedMargin = 0;

        /// <summary>
        /// The grid metres
        /// </summary>
        private double gridMetres = 1;

        /// <summary>
        /// Backing field for IsBusy, which is true while the coverage bitmap is being computed.
        /// </summary>
        private bool isBusy = false;

        /// <summary>
        /// Set when a redraw clears the canvas, and cleared on the dispatcher once the grid and
        /// markers have been added.
        /// </summary>
        private bool IsUpdating { get; set; } = false;

        /// <summary>
        /// The last coverage calculation and drawing started by Update.
        /// </summary>
        private Task drawing = Task.CompletedTask;

        /// <summary>
        /// Resolves both view models from the service locator, registers for redraw messages and
        /// creates the two one-shot timers. The finalizer undoes these steps.
        /// </summary>
        public MapControl()
        {
            ViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<MapViewModel>();
            LiveViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<LiveDataViewModel>();

            this.InitializeComponent();
            // Gives the live-data view model the history canvas.
            LiveViewModel.PositionCanvas = this.historyCanvas;

            // Captured after InitializeComponent, so any cursor set in XAML is the one that
            // Beacon_MouseLeave restores.
            this.DefaultCursor = this.Cursor;

            // Register messages for when the beacons or map view-model settings change.
            Messenger.Default.Register<IList<Beacon>>(this, this.OnBeaconsChanged);
            // Both handlers ignore the message payload and redraw from ViewModel.Beacons.
            Messenger.Default.Register<DisplayBeaconCoverage>(this, this.OnMapViewModelSettingsChanged);

            // Create a timer to delay the resize redraw and add event handler.
            this.resizeDelayTimer = new Timer(250) { AutoReset = false, Enabled = false };
            // AutoReset false makes the timer fire once per Start. DisplayCanvas_SizeChanged calls
            // Stop then Start to push the deadline back.
            this.resizeDelayTimer.Elapsed += this.ResizeDelayTimer_Elapsed;

            // Create a timer to restrict the double-click event to a time limit.
            this.beaconClickResetTimer = new Timer(250) { AutoReset = false, Enabled = false };
            // Restarted on both press and release, so the 250 ms limit applies between successive
            // mouse events, not to the whole double-click.
            this.beaconClickResetTimer.Elapsed += this.BeaconClickResetTimer_Elapsed;
        }

        /// <summary>
        /// Reverses the constructor: unregisters both messages, then stops each timer and detaches
        /// its handler.
        /// </summary>
        ~MapControl()
        {
            Messenger.Default.Unregister<IList<Beacon>>(this, this.OnBeaconsChanged);
            Messenger.Default.Unregister<DisplayBeaconCoverage>(this, this.OnMapViewModelSettingsChanged);

            this.resizeDelayTimer.Enabled = false;
            this.resizeDelayTimer.Elapsed -= this.ResizeDelayTimer_Elapsed;
            this.beaconClickResetTimer.Enabled = false;
            this.beaconClickResetTimer.Elapsed -= this.BeaconClickResetTimer_Elapsed;
        }

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the size of the rover.
        /// </summary>
        /// <value>
        /// The size of the rover.
        /// </value>
        internal static int RoverSize => roverSize;

        /// <summary>
        /// Gets the size of the grid.
        /// </summary>
        /// <value>
        /// The size of the grid.
        /// </value>
        public double GridMetres
        {
            // The field is read directly by DrawGrid's loops.
            get => this.gridMetres;

            // Raises PropertyChanged under the name GridMetres, through CallerMemberName, on every
            // set, even when the value is unchanged.
            private set
            {
                this.gridMetres = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get => this.isBusy;
            private set
            {
                // Raises a notification only on an actual change.
                if (value != this.isBusy)
                {
                    this.isBusy = value;

                    // DrawBeaconsInRange sets this property from a Task.Run worker, so the
                    // notification is marshalled to the UI thread. Invoke blocks until the
                    // listeners have run.
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            this.RaisePropertyChanged(nameof(this.IsBusy));
                        });
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        private bool IsCanvasValid => CanvasSize.Width != 0 && CanvasSize.Height != 0;

        public bool IsResizing
        {
            get => this.isResizing;

            private set
            {
                // Raises a notification only on an actual change. The resize timer sets this
                // property from a thread-pool thread.
                if (value != this.isResizing)
                {
                    this.isResizing = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        private MapViewModel ViewModel { get; set; }

        /// <summary>
        /// Used only to hand over historyCanvas in the constructor.
        /// </summary>
        private LiveDataViewModel LiveViewModel { get; set; }

        #endregion

        #region Methods

        #region Methods - Events

        /// <summary>
        /// Handles the MouseEnter event of the Beacon control.
        /// Sets the 'DefaultCursor' as hand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Beacon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering a marker starts a fresh click sequence with no recorded press.
            this.Cursor = Cursors.Hand;
            this.BeaconOnMouseDown = null;
            this.BeaconClickCount = 0;
        }

        /// <summary>
        /// Handles the MouseLeave event of the Beacon control.
        /// Resets the 'DefaultCursor' and removes the 'MouseDown' beacon.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Beacon_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stops the timer and zeroes the count, so leaving a marker cancels any pending
            // double-click.
            this.beaconClickResetTimer.Stop();
            this.BeaconClickCount = 0;
            this.Cursor = this.DefaultCursor;
            this.BeaconOnMouseDown = null;
        }

        /// <summary>
        /// Restarting the timer gives the next release 250 ms before the count resets.
        /// </summary>
        private void Beacon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.beaconClickResetTimer.Stop();
            this.beaconClickResetTimer.Start();
            // Holds null if the sender is not a Grid, and then the release check fails.
            this.BeaconOnMouseDown = sender as Grid;
        }

        /// <summary>
        /// A click counts only if the release is on the same tagged marker grid as the press.
        /// </summary>
        private void Beacon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.beaconClickResetTimer.Stop();
            this.beaconClickResetTimer.Start();
            // If the button was released over the beacon it was pressed on.
            if (sender is Grid g && g == this.BeaconOnMouseDown && g.Tag is Beacon beacon)
            {
                // The first release sends a selection message. The second release within the
                // window leaves live mode if it is on, then asks for navigation to the beacon
                // view. The first click's selection has already been sent by then.
                if (++this.BeaconClickCount >= 2)
                {
                    if (this.ViewModel.IsLiveModeEnabled) this.ViewModel.ConnectDisconnect.Execute(null);
                    Messenger.Default.Send(NavigationViewType.Beacon);
                }
                else Messenger.Default.Send((beacon, "SetAsSelected"));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and only resets the counter, so the next click starts a new
        /// sequence.
        /// </summary>
        private void BeaconClickResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.BeaconClickCount = 0;
        }

        #endregion

        /// <summary>
        /// Counts the beacons used for ranging that are within the maximum range.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <param name="beacons">The beacons.</param>
        /// <param name="maxRange">The maximum range.</param>
        /// <returns></returns>
        private int BeaconsInRange(double x, double y, double z, List<Beacon> beacons, int maxRange)
        {
            // Counts ranging beacons within maxRange in 3D, using the rover height z against each
            // beacon's UpMetres.
            int inRangeCount = 0;
            // Compares squared distances, which avoids a square root per beacon. For example, with
            // maxRange 10 a beacon 6, 8 and 0 metres away gives 100 <= 100 and is counted.
            double maxRangeSquared = maxRange * maxRange;

            for (int i = 0; i < beacons.Count; i++)
            {
                // Beacons not used for ranging are skipped whatever their distance.
                if (beacons[i].IsUsedForRanging)
                {
                    double x1 = beacons[i].XMetres - x;
                    double y1 = beacons[i].YMetres - y;
                    double z1 = beacons[i].UpMetres - z;
                    double distanceSquared = x1 * x1 + y1 * y1 + z1 * z1;            
                    if (distanceSquared <= maxRangeSquared)
                        inRangeCount++;
                }
            }

            return inRangeCount;
        }

        /// <summary>
        /// Clears the canvas.
        /// </summary>
        private void ClearCanvas()
        {
            // Detaches the four handlers that GetBeacon attached, matching each += there with a -=
            // here, before the whole canvas is emptied.
            foreach (UIElement child in this.displayCanvas.Children)
            {
                // Only marker grids carry a Beacon Tag. Lines and the coverage Image need no
                // detaching.
                if (child is Grid b && b.Tag is Beacon)
                {
                    b.MouseEnter -= this.Beacon_MouseEnter;
                    b.MouseLeave -= this.Beacon_MouseLeave;
                    b.MouseLeftButtonDown -= this.Beacon_MouseLeftButtonDown;
                    b.MouseLeftButtonUp -= this.Beacon_MouseLeftButtonUp;
                    b.Children.Clear();
                }
            }
            this.displayCanvas.Children.Clear();

        }

        /// <summary>
        /// Handles the SizeChanged event of the DisplayCanvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void DisplayCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A default previous size means this is the first layout, so the map is drawn at once
            // without the resize delay.
            if (e.PreviousSize == default(Size))
                this.Update(this.ViewModel.Beacons);
            else
            {
                // Setting IsResizing makes any Update call return early until the timer fires.
                // Clearing the canvas stops stale, wrongly scaled content from showing during the
                // drag.
                this.IsResizing = true;
                this.ClearCanvas();
                // Stop followed by Start restarts the 250 ms countdown, so only the last size
                // change of a burst triggers a redraw.
                this.resizeDelayTimer.Stop();
                this.resizeDelayTimer.Start();
            }
        }

        /// <summary>
        /// Must run after range and scale have been set, because MetresToPixels reads them.
        /// </summary>
        private void DrawBeacons(List<Beacon> beacons)
        {
            // Draw a cross at the origin.
            Point point = MetresToPixels(default(Point));
            // Origin cross of 2×MarkSize pixels per arm pair. If the origin lies outside the
            // range, MetresToPixels clamps it to the canvas edge.
            this.displayCanvas.Children.Add(this.GetLine(false, point.X + MarkSize, point.Y, point.X - MarkSize, point.Y));
            this.displayCanvas.Children.Add(this.GetLine(false, point.X, point.Y + MarkSize, point.X, point.Y - MarkSize));

            // Draw each beacon.
            foreach (Beacon beacon in beacons)
            {
                // Only X and Y are used; the beacon's height does not affect its marker position.
                point = MetresToPixels(new Point(beacon.XMetres, beacon.YMetres));
                this.displayCanvas.Children.Add(this.GetBeacon(beacon, point));
            }
        }

        /// <summary>
        /// Runs on the worker task started by Update. Only the bitmap creation is marshalled to the
        /// UI thread.
        /// </summary>
        private void DrawBeaconsInRange(List<Beacon> beacons, DisplayBeaconCoverage resolutiuon)
        {
            // Off draws nothing and leaves IsBusy untouched.
            if (resolutiuon == DisplayBeaconCoverage.Off) return;

            this.IsBusy = true;

            // CanvasSize is read once here. Update waits for any earlier drawing before changing
            // it.
            int sizeY = CanvasSize.Height;
            int sizeX = CanvasSize.Width;

            Int32Rect i32 = new Int32Rect(0, 0, sizeX, sizeY);

            // Evaluates to 4 bytes per Bgr32 pixel.
            const int bytesPerPixel = (32 + 7) / 8;

            // Row length in bytes, for example 4 × 400 = 1600 for a 400-pixel-wide canvas.
            int stride = bytesPerPixel * sizeX;

            // The coverage grid is computed from the view model's maximum range, rover height and
            // ground-bounce setting, then rendered into a flat BGRA byte array of the canvas size.
            byte[] pixels = this.GetBeaconsInRangeAsPixels(this.UpdateDopData(beacons, resolutiuon, this.ViewModel.MaximumBeaconsInRange, this.ViewModel.RoverHeight, this.ViewModel.UseGroundBounce), sizeY, sizeX);

            // The bitmap and Image are created on the dispatcher because they are added to the
            // canvas there.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // 96 DPI makes one bitmap pixel equal one device-independent unit, so with
                    // Stretch.None the image lines up with MetresToPixels coordinates.
                    WriteableBitmap bitmap = new WriteableBitmap(sizeX, sizeY, 96.0, 96.0, PixelFormats.Bgr32, null);
                    bitmap.WritePixels(i32, pixels, stride, 0);
                    // This image is added before the grid and markers, so it sits beneath them in
                    // the canvas.
                    this.displayCanvas.Children.Add(
                        new Image { Stretch = Stretch.None, Margin = new Thickness(0), Source = bitmap });
                });

            this.IsBusy = false;
        }

        /// <summary>
        /// Draws the grid.
        /// </summary>
        private void DrawGrid()
        {
            // Uses the larger span of the aspect-padded range in metres.
            double areaSize =
                Math.Max(range.max.X - range.min.X, range.max.Y - range.min.Y);

            // Removes the beacon margin and divides by 6, aiming at roughly six grid cells across.
            // For example, a 22 m span with a 1 m margin gives 20 / 6 ≈ 3.3, which selects 2.5 m
            // spacing.
            areaSize -= 2 * this.CalculatedMargin;
            areaSize /= 6;
            
            if (areaSize < 2.5)
                this.GridMetres = 1.0;
            else if (areaSize < 10.0)
                this.GridMetres = 2.5;
            else if (areaSize < 25.0)
                this.GridMetres = 10.0;
            else
                this.GridMetres = 25.0;

            // The first line is the first multiple of the spacing strictly above range.min, so no
            // line sits on the left or bottom edge. For example, min.X -1 with 2.5 m spacing gives
            // (floor(-0.4) + 1) × 2.5 = 0, then lines follow at 2.5, 5 and so on while below
            // max.X.
            double linePosition;

            for (linePosition = (Math.Floor(range.min.X / this.gridMetres) + 1) *
                                this.gridMetres;
                linePosition < range.max.X;
                linePosition += this.gridMetres)
            {
                // Only X matters here. Each vertical line runs the full canvas height.
                Point p = MetresToPixels(new Point(linePosition, 0));

                this.displayCanvas.Children.Add(
                    this.GetLine(false, p.X, 0, p.X, CanvasSize.Height - 1, true));
            }

            for (linePosition = (Math.Floor(range.min.Y / this.gridMetres) + 1) *
                                this.gridMetres;
                linePosition < range.max.Y;
                linePosition += this.gridMetres)
            {
                // Only Y matters here. Each horizontal line runs the full canvas width.
                Point p = MetresToPixels(new Point(0, linePosition));

                this.displayCanvas.Children.Add(
                    this.GetLine(false, 0, p.Y, CanvasSize.Width - 1, p.Y, true));
            }
        }

        /// <summary>
        /// Canvas size in whole pixels. The static CanvasSize instance is shared by every
        /// MetresToPixels caller.
        /// </summary>
        internal struct SizeInt
        {
            internal int Width;
            internal int Height;

            internal SizeInt(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }
        }

        /// <summary>
        /// Sampled coverage grid from UpdateDopData. The 2D arrays are indexed [x sample, y
        /// sample], and DopXValues and DopYValues hold each sample's position in metres.
        /// </summary>
        struct DopData
        {
            internal int[,] CountValues;
            internal double[,] HdopValues;
            internal double[,] VdopValues;
            internal double[] DopXValues;
            internal double[] DopYValues;
            /// <summary>
            /// Highest and lowest beacon count over all samples, after capping.
            /// </summary>
            internal int CountMax;
            internal int CountMin;
        }

        /// <summary>
        /// Clamps the highest count to 0.01–20 and the lowest to 0–9.9, and returns them as (max,
        /// min) for GetColour. For example, counts 6 and 0 return (6, 0), and a maximum of 0
        /// becomes 0.01.
        /// </summary>
        private (double max, double min) GetColourValues(double dopMax, double dopMin)
        {
            (double min, double max, double value) beacon = (0.01, 20, 0.1);
            (double min, double max, double value) dop = (0, 9.9, 0);

            double minDopValue = dopMin;
            double maxDopValue = dopMax;

            // Values inside the band are kept, values above it take the upper bound and values
            // below it take the lower bound.
            if (maxDopValue <= beacon.max && maxDopValue >= beacon.min)
            {
                beacon.value = maxDopValue;
            }
            else if (maxDopValue > beacon.max)
            {
                maxDopValue = beacon.max;
                beacon.value = beacon.max;
            }
            else
            {
                maxDopValue = beacon.min;
                beacon.value = beacon.min;
            }

            if (minDopValue <= dop.max && minDopValue >= dop.min)
            {
                dop.value = minDopValue;
            }
            else if (minDopValue > dop.max)
            {
                minDopValue = dop.max;
                dop.value = dop.max;
            }
            else
            {
                minDopValue = dop.min;
                dop.value = dop.min;
            }

            return (maxDopValue, minDopValue);
        }

        private byte[] GetBeaconsInRangeAsPixels(DopData dopData, int height, int width)
        {
            (double max, double min) colourValues = this.GetColourValues(dopData.CountMax, dopData.CountMin);

            // Pixel of the last x sample and the first (lowest) y sample. Because Y is flipped,
            // this is near the right edge and near the bottom row.
            Point zeroPoint = MetresToPixels(new Point(dopData.DopXValues.Last(), dopData.DopYValues.First()));

            // Dividing by the sample counts gives the average pixel height and width of one
            // sample. For example, 201 x samples across 400 pixels give stepX ≈ 1.99.
            double step = zeroPoint.Y / dopData.DopYValues.Length;
            double stepX = zeroPoint.X / dopData.DopXValues.Length;

            int pixelCountX = 0;
            int sectorSizeY;
            int y0;

            // Laid out as [row, column, channel], with rows top to bottom.
            byte[,,] colorValuesBytes = new byte[height, width, 4];
            Color tempColor;

            int col;

            // Fills one pixel column band per x sample, from where the previous band ended to one
            // sample-width past this sample's pixel.
            for (int i = 0; i < dopData.DopXValues.Length; i++)
            {
                Point xPoint = MetresToPixels(new Point(dopData.DopXValues[i], dopData.DopYValues[0]));

                // For example, with pixelCountX 0, xPoint.X 0 and stepX 1.99, (int)2.49 − 0 gives
                // 2 pixels. The next sample at ≈1.99 gives (int)4.48 − 2, which is also 2.
                int sectorSizeX = (int)(xPoint.X + stepX + 0.5) - pixelCountX;

                // Trims the last band so it does not write past the right edge.
                if (pixelCountX + sectorSizeX > width)
                    sectorSizeX = width - pixelCountX;

                // Runs are stacked upward from the bottom sample's pixel row.
                y0 = (int)(xPoint.Y + 0.5);

                for (int j = 0; j < dopData.DopYValues.Length; j++)
                {
                    Point yPoint = MetresToPixels(new Point(dopData.DopXValues[i], dopData.DopYValues[j]));

                    // Counts are inverted (max minus count) before colouring, so zero beacons sits
                    // at the max end of the scale and the highest count at the min end. Counts
                    // above the clamped max use the min colour.
                    if (dopData.CountValues[i, j] > colourValues.max)
                        tempColor = this.GetColour(colourValues.min, colourValues.max, colourValues.min);
                    else
                        tempColor = this.GetColour(colourValues.max - dopData.CountValues[i, j],
                            colourValues.max, colourValues.min);

                    // Extends the run over following y samples whose colour matches, so each run
                    // of equal colour is filled as one rectangle.
                    col = 1;

                    while (j + col < dopData.DopYValues.Length
                           && 
                           this.GetColour(colourValues.max - dopData.CountValues[i, j + col],
                               colourValues.max, colourValues.min) == tempColor)
                        col++;

                    // Top row of the run: the run's first pixel moved up by col sample heights,
                    // rounded, and floored at 0. For example, yPoint.Y 299, step 1.5 and col 3
                    // give (int)295.0 = 295.
                    int y1 = Math.Max(0, (int)(yPoint.Y - step * col + 0.5));

                    // For example, y0 299 and y1 295 give 4, so the inclusive loop fills rows 295
                    // to 299. The next run starts at 295 and overwrites that shared row.
                    sectorSizeY = y0 - y1;

                    // Keeps the inclusive row loop below height.
                    if (y1 + sectorSizeY >= height)
                        sectorSizeY = height - y1 - 1;

                    for (int k = y1; k <= y1 + sectorSizeY; k++)
                    {
                        for (int l = pixelCountX; l < pixelCountX + sectorSizeX; l++)
                        {
                            colorValuesBytes[k, l, 0] = tempColor.B;
                            colorValuesBytes[k, l, 1] = tempColor.G;
                            colorValuesBytes[k, l, 2] = tempColor.R;
                            colorValuesBytes[k, l, 3] = tempColor.A;
                        }
                    }

                    // The next run is stacked directly above this one.
                    y0 = y1;
                    // Skips the samples already painted in this run. The loop's own j++ supplies
                    // the remaining step.
                    j += col - 1;
                }

                pixelCountX += sectorSizeX;
            }

            // Flattens to row-major order: 4 bytes per pixel in B, G, R, A order, which matches
            // Bgr32 with stride width × 4. Pixels no band reached stay all zero.
            byte[] pixels = new byte[height * width * 4];

            int counter = 0;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    for (int k = 0; k < 4; k++)
                        pixels[counter++] = colorValuesBytes[i, j, k];
                }
            }

            return pixels;
        }

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <param name="isUsed">if set to <c>true</c> [used].</param>
        /// <returns></returns>
        private System.Windows.Media.Brush GetBrush(bool isUsed)
        {
            // Used for marker rings, while GetText and GetLine choose their brushes inline.
            return isUsed ? this.usedBrush : this.unusedBrush;
        }

        /// <summary>
        /// Gets the beacon.
        /// </summary>
        /// <param name="beacon">The beacon.</param>
        /// <param name="screenPoint">The screen point.</param>
        /// <returns></returns>
        private Grid GetBeacon(Beacon beacon, Point screenPoint)
        {
            // The Tag identifies this grid as a marker to ClearCanvas and the click handlers. The
            // 22-pixel size matches the −11 offsets below.
            Grid grid = new Grid
            {
                Tag = beacon,
                Width = 22,
                Height = 22,
                Background = this.beaconBackgroundBrush
            };

            // Outer disc coloured by ranging use. The 17-pixel white disc drawn over it leaves a
            // 2.5-pixel ring.
            grid.Children.Add(
                new Ellipse
                {
                    Width = 22,
                    Height = 22,
                    Fill = this.GetBrush(beacon.IsUsedForRanging),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });

            grid.Children.Add(
                new Ellipse
                {
                    Width = 17,
                    Height = 17,
                    Fill = System.Windows.Media.Brushes.White,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });

            // The identifier label is centred on top of both discs.
            grid.Children.Add(this.GetText(beacon.IsUsedForRanging, beacon.FriendlyIdentifier, screenPoint));

            grid.MouseEnter += this.Beacon_MouseEnter;
            grid.MouseLeave += this.Beacon_MouseLeave;
            grid.MouseLeftButtonDown += this.Beacon_MouseLeftButtonDown;
            grid.MouseLeftButtonUp += this.Beacon_MouseLeftButtonUp;

            // Offsets by half the 22-pixel size, so the marker is centred on the beacon's pixel.
            Canvas.SetLeft(grid, screenPoint.X - 11);
            Canvas.SetTop(grid, screenPoint.Y - 11);

            return grid;
        }

        /// <summary>
        /// Gets the beacon minimum maximum.
        /// </summary>
        /// <param name="beacons">The beacons.</param>
        /// <returns></returns>
        private (PointF min, PointF max) GetBeaconMinMax(List<Beacon> beacons)
        {
            // Seeds the bounds from the first beacon, so the list must not be empty. All beacons
            // are included, not just ranging ones.
            PointF min = new PointF((float)beacons[0].XMetres, (float)beacons[0].YMetres);
            PointF max = new PointF((float)beacons[0].XMetres, (float)beacons[0].YMetres);

            foreach (Beacon beacon in beacons)
            {
                if (beacon.XMetres > max.X)
                    max.X = (float)beacon.XMetres;

                if (beacon.YMetres > max.Y)
                    max.Y = (float)beacon.YMetres;

                if (beacon.XMetres < min.X)
                    min.X = (float)beacon.XMetres;

                if (beacon.YMetres < min.Y)
                    min.Y = (float)beacon.YMetres;
            }

            // The margin is 5% of the larger span. For example, spans of 20 m and 10 m give 1 m.
            this.CalculatedMargin = Math.Max(max.X - min.X, max.Y - min.Y) * MarginPercentage / 100;

            // A zero span, from one beacon or beacons sharing one point, gets a 2 m margin
            // instead, so the range never collapses and scale is never zero.
            if (this.CalculatedMargin == 0)
                this.CalculatedMargin = 2;

            max.X += (float)this.CalculatedMargin;
            max.Y += (float)this.CalculatedMargin;
            min.X -= (float)this.CalculatedMargin;
            min.Y -= (float)this.CalculatedMargin;

            // If the canvas has a valid aspect ratio.
            if (this.IsCanvasValid)
            {
                // Metres per pixel needed on each axis. The larger one becomes the common scale,
                // so both axes use the same metres per pixel.
                float xScale = (max.X - min.X) / CanvasSize.Width;
                float yScale = (max.Y - min.Y) / CanvasSize.Height;

                if (xScale > yScale)
                {
                    scale = xScale;

                    // Widens the other axis evenly on both sides to fill the canvas. For example,
                    // a 400×300 canvas with X −1..21 and Y −1..11 gives xScale 0.055 and offset
                    // 0.055 × (300 − 12 / 0.055) / 2 ≈ 2.25, so Y becomes −3.25..13.25, which is
                    // 300 × 0.055.
                    float offset = scale * (CanvasSize.Height - (max.Y - min.Y) / scale) / 2;

                    min.Y -= offset;
                    max.Y += offset;
                }
                else
                {
                    scale = yScale;

                    float offset = scale * (CanvasSize.Width - (max.X - min.X) / scale) / 2;

                    min.X -= offset;
                    max.X += offset;
                }
            }
            else
            {
                // With no usable canvas size, one metre maps to one pixel.
                scale = 1;
            }

            return (min, max);
        }

        
        /// <summary>
        /// Maps value between min and max onto two channel values. Above mid, green is 255 and red
        /// falls from 255 at mid to 0 at max. At or below mid, red is 255 and green rises from 0 at
        /// min to 255 at mid.
        /// </summary>
        private Color GetColour(double value, double max, double min)
        {
            // Intentionally avoid a devision by zero.
            if (max - min < 0.01) max = min + 0.01;

            // The width guard above keeps max − mid and mid − min at 0.005 or more, so neither
            // divisor below is zero.
            float mid = (float)(max + min) / 2;
            
            int red = 0, green = 0, blue = 0;

            if (value > mid)
            {
                green = 255;

                // For example, value 6 with max 6 and min 0 gives mid 3 and red 255 × (1 − 3 / 3)
                // = 0.
                double redValue = 255 * (1 - ((value - mid) / (max - mid)));

                if (redValue > 255) redValue = 255;
                if (redValue < 0) redValue = 0;

                red = (int)redValue;
            }
            else
            {
                red = 255;

                // For example, value 1.5 with max 6 and min 0 gives green 255 × 1.5 / 3 = 127.5,
                // truncated to 127.
                double greenValue = 255 * ((value - min) / (mid - min));

                if (greenValue > 255) greenValue = 255;
                if (greenValue < 0) greenValue = 0;

                green = (int)greenValue;
            }

            // Alpha is always 255 and blue is 0. The clamps above keep each byte conversion within
            // range.
            return Color.FromArgb(
                byte.MaxValue,
                System.Convert.ToByte(green),
                System.Convert.ToByte(red),
                System.Convert.ToByte(blue)
            );
        }

        /// <summary>
        /// Gets a line.
        /// </summary>
        /// <param name="isUsed">if set to <c>true</c> [used].</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        /// <param name="isDashLine">if set to <c>true</c> [is dash line].</param>
        /// <returns></returns>
        private Line GetLine(bool isUsed, double x1, double y1, double x2, double y2, bool isDashLine = false)
        {
            // Dashed lines always use the light-grey brush, but thickness still follows isUsed.
            // Solid lines use the used or unused brush, with thickness 2 or 1.
            return new Line
            {
                Stroke = isDashLine ? this.dashBrush : isUsed ? this.usedBrush : this.unusedBrush,
                StrokeThickness = isUsed ? 2 : 1,
                StrokeDashArray = isDashLine ? this.dashLine : this.solidLine,
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2
            };
        }

        /// <summary>
        /// Gets the size of the font.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns></returns>
        private double GetFontSize(byte identifier)
        {
            // The size shrinks with the digit count so the label fits the 17-pixel inner disc: 7
            // gives 12, 42 gives 8.5 and 200 gives 6.5. A byte has at most three digits.
            if (identifier < 10) return 12;
            if (identifier < 100) return 8.5;
            return 6.5;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="isUsed">if set to <c>true</c> [used].</param>
        /// <param name="id">The identifier.</param>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        private TextBlock GetText(bool isUsed, byte id, Point location)
        {
            // The colour follows the marker ring. Centre alignment places the text in the middle
            // of the marker grid.
            return new TextBlock
            {
                UseLayoutRounding = true,
                SnapsToDevicePixels = true,
                FontFamily = new FontFamily("SegoeUI"),
                FontWeight = FontWeights.Bold,
                FontSize = this.GetFontSize(id),
                Foreground = isUsed ? this.usedBrush : this.unusedBrush,
                Text = id.ToString(),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
        }

        /// <summary>
        /// Converts a 'Point' expressed in metres to a 'Point' expressed in screen/image co-ordinates.
        /// </summary>
        /// <param name="metres">The metres.</param>
        /// <returns></returns>
        private static Point MetresToPixels(Point metres)
        {
            // Moves to the range origin and converts to pixels using the shared scale.
            metres.X -= range.min.X;
            metres.Y -= range.min.Y;

            metres.X /= scale;
            metres.Y /= scale;

            // Clamps out-of-range points onto the canvas border rather than dropping them.
            if (metres.X < 0) metres.X = 0;
            if (metres.X > CanvasSize.Width - 1) metres.X = CanvasSize.Width - 1;
            
            if (metres.Y < 0) metres.Y = 0;
            if (metres.Y > CanvasSize.Height - 1) metres.Y = CanvasSize.Height - 1;
            
            // Flips Y because screen rows grow downward. For example, with min (−1, −3.25), scale
            // 0.055 and height 300, point (10, 5) maps to (200, 300 − 150 − 1 = 149).
            return new Point(metres.X, CanvasSize.Height - metres.Y - 1);
        }

        /// <summary>
        /// Converts a 'PointF' expressed in metres to a 'Point' expressed in screen/image co-ordinates.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        /// <returns>A 'Point' expressed in screen/image co-ordinates.</returns>
        internal static System.Windows.Point MetresToPixels(PointF point)
        {
            // Same conversion and clamping as the Point overload, for callers that hold PointF
            // values.
            point.X -= range.min.X;
            point.Y -= range.min.Y;

            point.X /= scale;
            point.Y /= scale;

            if (point.X < 0) point.X = 0;
            if (point.X > CanvasSize.Width - 1) point.X = CanvasSize.Width - 1;

            if (point.Y < 0) point.Y = 0;
            if (point.Y > CanvasSize.Height - 1) point.Y = CanvasSize.Height - 1;

            return new System.Windows.Point(point.X, CanvasSize.Height - point.Y - 1);
        }

        /// <summary>
        /// Validates the specified point in.
        /// </summary>
        /// <param name="pointIn">The point in.</param>
        /// <returns></returns>
        internal static bool ValidPoint(System.Windows.Point pointIn)
        {
            // Accepts 0 up to and including Width and Height on each axis.
            if (pointIn.X < 0) return false;
            if (pointIn.Y < 0) return false;
            if (pointIn.X > CanvasSize.Width) return false;
            if (pointIn.Y > CanvasSize.Height) return false;

            return true;
        }

        #region Methods - Events

        /// <summary>
        /// Called when [beacons changed].
        /// </summary>
        /// <param name="beacons">The beacons.</param>
        private void OnBeaconsChanged(IList<Beacon> beacons)
        {
            // The message payload is ignored; the redraw reads the view model's list.
            this.Update(this.ViewModel.Beacons);
        }

        /// <summary>
        /// Called when [map view-model settings change] (changes that require a redraw).
        /// </summary>
        /// <param name="value">The value.</param>
        private void OnMapViewModelSettingsChanged(DisplayBeaconCoverage value)
        {
            // Every coverage-setting message triggers a full redraw from ViewModel.Beacons.
            this.Update(this.ViewModel.Beacons);
        }

        #endregion

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raised on the calling thread. IsBusy marshals its own call to the dispatcher.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resizes the delay timer elapsed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void ResizeDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // IsResizing is cleared first, otherwise the Update call below would return without
            // drawing.
            this.IsResizing = false;
            // Update touches canvas elements, so it is marshalled from the timer thread to the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Update(this.ViewModel.Beacons);
            });
        }

        /// <summary>
        /// Updates the specified beacons.
        /// </summary>
        /// <param name="beacons">The beacons.</param>
        private async void Update(List<Beacon> beacons)
        {
            // While resizing, nothing is drawn. The resize timer calls Update again when the
            // resize settles.
            if (!IsResizing)
            {
                // A calculation still running reads CanvasSize and range, and draws when it ends,
                // so it is waited out before they change and the canvas is cleared.
                while (!this.drawing.IsCompleted)
                    await this.drawing;

                // Set before clearing, so the flag covers the whole redraw until the dispatched
                // drawing finishes.
                this.IsUpdating = true;
                this.ClearCanvas();

                // Convert.ToInt32 rounds to nearest with ties to even, so 400.5 becomes 400.
                CanvasSize = new SizeInt(Convert.ToInt32(this.displayCanvas.ActualWidth),
                    Convert.ToInt32(this.displayCanvas.ActualHeight));

                // A zero-sized canvas or no available beacons leaves the canvas cleared and
                // unscaled.
                if (this.IsCanvasValid && this.ViewModel.BeaconsAreAvailable)
                {
                    // range and scale are set here on the UI thread, before the worker starts,
                    // because every later step reads them.
                    range = this.GetBeaconMinMax(beacons);

                    // The task is stored before it is awaited, so a later Update can find it and
                    // wait for it.
                    await (this.drawing = Task.Run(() =>
                    {
                        // The coverage bitmap is computed off the UI thread and added before the
                        // grid and markers, which keeps it underneath them.
                        if (this.ViewModel.ShowBeaconCoverage != DisplayBeaconCoverage.Off && this.ViewModel.BeaconsAreInUse)
                            this.DrawBeaconsInRange(beacons, this.ViewModel.ShowBeaconCoverage);

                        // The grid and markers are created on the dispatcher because they are UI
                        // elements added to the canvas.
                        Application.Current.Dispatcher.Invoke(
                            () =>
                            {
                                this.DrawGrid();
                                this.DrawBeacons(beacons);
                                this.IsUpdating = false;
                            });
                    }));
                }
            }
        }

        /// <summary>
        /// Samples the map range on a square grid and counts, for each sample, the ranging beacons
        /// within range. HDOP and VDOP are computed as well only when calculateDopValues is true;
        /// otherwise those arrays stay zero.
        /// </summary>
        private DopData UpdateDopData(List<Beacon> beacons, DisplayBeaconCoverage resoution, int maximumBeaconsInRange, double roverHeight, bool useGroundBounce, bool calculateDopValues = false)
        {
            // Needs at least one ranging beacon, because the box below is seeded from the first
            // one.
            if (beacons.Sum(b => b.IsUsedForRanging ? 1 : 0) == 0)
                throw new ArgumentException("must be at least one beacon being used for ranging.");

            // Bounding box of the ranging beacons only.
            Point minBeaconRectPoint = new Point(
                beacons.First(b => b.IsUsedForRanging).XMetres,
                beacons.First(b => b.IsUsedForRanging).YMetres);

            Point maxBeaconRectPoint = new Point(minBeaconRectPoint.X, minBeaconRectPoint.Y);

            foreach (Beacon b in beacons.Where(b => b.IsUsedForRanging))
            {
                if (b.XMetres < minBeaconRectPoint.X) minBeaconRectPoint.X = b.XMetres;
                if (b.YMetres < minBeaconRectPoint.Y) minBeaconRectPoint.Y = b.YMetres;

                if (b.XMetres > maxBeaconRectPoint.X) maxBeaconRectPoint.X = b.XMetres;
                if (b.YMetres > maxBeaconRectPoint.Y) maxBeaconRectPoint.Y = b.YMetres;
            }

            // Samples more than 100 m outside this box get a count of 0 without any distance
            // checks.
            minBeaconRectPoint = new Point(minBeaconRectPoint.X - 100, minBeaconRectPoint.Y - 100);
            maxBeaconRectPoint = new Point(maxBeaconRectPoint.X + 100, maxBeaconRectPoint.Y + 100);

            // HighResolution uses 500 samples and any other setting uses 100 samples across the
            // shorter side of the range.
            int calculateSize = resoution == DisplayBeaconCoverage.HighResolution ? 500 : 100;

            // The calculator is configured even when no DOP values are wanted, because its
            // maxBeaconsToUse caps the counts below.
            DOPCalculator dopCalculator = new DOPCalculator();
            DOPCalculator.DOPValues dopValue = default(DOPCalculator.DOPValues);
            dopCalculator.setBeacons(beacons);
            dopCalculator.setSigma(0.03);
            // The view model's MaximumBeaconsInRange is used here, and in BeaconsInRange, as a
            // distance limit.
            dopCalculator.maxRange = maximumBeaconsInRange; // The maximum range at which beacons can be seen.
            dopCalculator.useGroundBounce = useGroundBounce;
            dopCalculator.height = roverHeight;

            float stepX = (range.max.X - range.min.X) / calculateSize;
            float stepY = (range.max.Y - range.min.Y) / calculateSize;

            // One step is used for both axes, so samples are square in metres and, with the common
            // scale, square in pixels.
            if (stepY < stepX) stepX = stepY;

            // For example, a 20 × 10 m range at low resolution gives step 0.1, so about 201 x
            // samples and 101 y samples.
            int countX = (int)((range.max.X - range.min.X) / stepX) + 1;
            int countY = (int)((range.max.Y - range.min.Y) / stepX) + 1;

            int[,] countValues = new int[countX, countY];
            double[,] hdopValues = new double[countX, countY];
            double[,] vdopValues = new double[countX, countY];

            double[] dopXValues = new double[countX];
            double[] dopYValues = new double[countY];

            // Sentinel starting values: maxima start at 0 and minima at 1000, and every sample
            // updates them.
            double maxHdopValue = 0;
            double minHdopValue = 1000;
            double maxVdopValue = 0;
            double minVdopValue = 1000;
            int maxCountValue = 0;
            int minCountValue = 1000;

            // Y positions use the shared step, stepX, not stepY.
            for (int i = 0; i < countY; i++)
                dopYValues[i] = range.min.Y + stepX * i;

            for (int i = 0; i < countX; i++)
            {
                dopXValues[i] = range.min.X + stepX * i;

                for (int j = 0; j < countY; j++)
                {
                    if (calculateDopValues)
                    {
                        // When DOP is not calculated, dopValue stays at its default and the DOP
                        // arrays keep zeros.
                        dopValue = dopCalculator.DOPCalculate(dopXValues[i], dopYValues[j]);
                        hdopValues[i, j] = dopValue.HDOP;
                        vdopValues[i, j] = dopValue.VDOP;
                    }

                    // Each sample is counted at the rover height against every ranging beacon
                    // within range.
                    countValues[i, j] = IsInRect(dopXValues[i], 
                        dopYValues[j], 
                        maxBeaconRectPoint, 
                        minBeaconRectPoint)
                        ? this.BeaconsInRange(dopXValues[i],
                            dopYValues[j],
                            roverHeight,
                            beacons,
                            maximumBeaconsInRange) : 0;

                    // Caps each count at the calculator's maxBeaconsToUse, so CountMax cannot
                    // exceed it.
                    if (countValues[i, j] > dopCalculator.maxBeaconsToUse)
                        countValues[i, j] = dopCalculator.maxBeaconsToUse;
                    
                    if (calculateDopValues)
                    {
                        // A value of 999 is left out of the maxima but still taken into the
                        // minima.
                        if (dopValue.VDOP > maxVdopValue && dopValue.VDOP != 999) maxVdopValue = dopValue.VDOP;
                        if (dopValue.HDOP > maxHdopValue && dopValue.HDOP != 999) maxHdopValue = dopValue.HDOP;

                        if (dopValue.VDOP < minVdopValue) minVdopValue = dopValue.VDOP;
                        if (dopValue.HDOP < minHdopValue) minHdopValue = dopValue.HDOP;
                    }

                    // Track the extremes that GetColourValues turns into the colour scale.
                    if (countValues[i, j] > maxCountValue) maxCountValue = countValues[i, j];
                    if (countValues[i, j] < minCountValue) minCountValue = countValues[i, j];
                }
            }

            return new DopData
            {
                CountValues = countValues,
                HdopValues = hdopValues,
                VdopValues = vdopValues,
                DopXValues = dopXValues,
                DopYValues = dopYValues,
                CountMax = maxCountValue,
                CountMin = minCountValue
            };
        }

        /// <summary>
        /// Determines whether the specified x is in rect.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="min">The minimum.</param>
        /// <returns></returns>
        internal static bool IsInRect(double x, double y, Point max, Point min)
        {
            // Bounds are inclusive. Note that max comes before min in the parameter order.
            return x >= min.X && y >= min.Y && x <= max.X && y <= max.Y;
        }
        #endregion
    }
}
