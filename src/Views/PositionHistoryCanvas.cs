using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonServiceLocator;
using IndoorPositioningSystem.ViewModels;
using Racelogic.Core;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Draws the live position over the map: the recent history as a line, the rover with its
    /// heading, and the markers as crosses.
    /// </summary>
    public class PositionHistoryCanvas : Canvas
    {
        private readonly Brush historyBrush = Brushes.Blue;
        private readonly Brush markerBrush = Brushes.Red;

        internal void Update((List<VIPSPoint> history, List<PointF> markers) data)
        {
            // Read on the caller's thread, before the dispatcher call.
            bool showHeading = ServiceLocator.Current.GetInstance<LiveDataViewModel>().ShowHeading;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The whole overlay is redrawn from scratch on each update.
                Children.Clear();

                List<VIPSPoint> history;
                // Copied while holding a lock on the list itself, so the drawing works from a
                // snapshot. Code that adds to the list must lock the same object.
                lock (data.history)
                {
                    history = data.history.ToList();
                }

                var line = new Polyline { Stroke = historyBrush, StrokeThickness = 1 };
                foreach (VIPSPoint point in history)
                {
                    Point pixel = MapControl.MetresToPixels(point.Point);
                    // Points that fall off the map are skipped, so the line joins the valid points
                    // on either side of them.
                    if (MapControl.ValidPoint(pixel))
                        line.Points.Add(pixel);
                }
                Children.Add(line);

                if (history.Count > 0)
                {
                    // The last point in the list is taken as the newest.
                    VIPSPoint newest = history.Last();
                    Point rover = MapControl.MetresToPixels(newest.Point);
                    if (MapControl.ValidPoint(rover))
                    {
                        int size = MapControl.RoverSize;
                        var ellipse = new Ellipse { Width = size, Height = size, Stroke = historyBrush, StrokeThickness = 2 };
                        // The canvas places the ellipse by its top-left corner, so half the size
                        // is taken off to centre it. For example, size 10 at (100, 50) gives (95,
                        // 45).
                        SetLeft(ellipse, rover.X - size / 2.0);
                        SetTop(ellipse, rover.Y - size / 2.0);
                        Children.Add(ellipse);

                        // The heading is in degrees clockwise from north, and the screen's Y points
                        // down.
                        if (showHeading)
                        {
                            double radians = newest.Heading * Maths.DegreesToRadians;
                            Children.Add(new Line
                            {
                                Stroke = historyBrush,
                                StrokeThickness = 2,
                                X1 = rover.X,
                                Y1 = rover.Y,
                                X2 = rover.X + size * Math.Sin(radians),
                                Y2 = rover.Y - size * Math.Cos(radians)
                            });
                        }
                    }
                }

                // The markers are drawn while the lock is held, not from a copy.
                lock (data.markers)
                {
                    foreach (PointF marker in data.markers)
                    {
                        Point pixel = MapControl.MetresToPixels(marker);
                        if (!MapControl.ValidPoint(pixel))
                            continue;
                        // Each marker is a cross made of two diagonals, each 10 pixels across.
                        Children.Add(new Line { Stroke = markerBrush, X1 = pixel.X - 5, Y1 = pixel.Y - 5, X2 = pixel.X + 5, Y2 = pixel.Y + 5 });
                        Children.Add(new Line { Stroke = markerBrush, X1 = pixel.X - 5, Y1 = pixel.Y + 5, X2 = pixel.X + 5, Y2 = pixel.Y - 5 });
                    }
                }
            });
        }
    }
}
