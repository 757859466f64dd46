using System;
using System.Collections.Generic;
using System.Linq;

namespace IndoorPositioningSystem
{
    /// <summary>
    /// Dilution of precision of a range-only fix at rover height, from the geometry of the ranging
    /// beacons in range.
    /// </summary>
    public class DOPCalculator
    {
        /// <summary>
        /// Returned for both values where too few beacons are in range or their geometry is
        /// singular.
        /// </summary>
        private const double NoFix = 999;

        private List<Beacon> beacons = new List<Beacon>();
        private double sigma = 1;

        public struct DOPValues
        {
            public double HDOP;
            public double VDOP;
        }

        /// <summary>
        /// The number of nearest beacons that one fix uses: the twelve that the receiver reports.
        /// </summary>
        public int maxBeaconsToUse = 12;

        /// <summary>
        /// The distance in metres within which a beacon can be ranged.
        /// </summary>
        public double maxRange = 65;

        /// <summary>
        /// Adds each beacon's reflection in the floor as a second range.
        /// </summary>
        public bool useGroundBounce;

        /// <summary>
        /// The rover height in metres.
        /// </summary>
        public double height;

        public void setBeacons(List<Beacon> beacons)
        {
            this.beacons = beacons;
        }

        /// <summary>
        /// The range noise in metres; the DOP values are scaled by it.
        /// </summary>
        public void setSigma(double sigma)
        {
            this.sigma = sigma;
        }

        public DOPValues DOPCalculate(double x, double y)
        {
            var rows = new List<double[]>();
            var nearest = beacons.Where(b => b.IsUsedForRanging)
                .Select(b => new[] { b.XMetres - x, b.YMetres - y, b.UpMetres - height })
                .Where(v => Length(v) <= maxRange)
                .OrderBy(Length)
                .Take(maxBeaconsToUse);

            foreach (double[] v in nearest)
            {
                rows.Add(v);
                double[] mirrored = { v[0], v[1], -v[2] - 2 * height };
                if (useGroundBounce && Length(mirrored) <= maxRange)
                    rows.Add(mirrored);
            }

            // Normal matrix of the unit vectors to the beacons.
            double[,] n = new double[3, 3];
            foreach (double[] v in rows)
            {
                double lengthSquared = v[0] * v[0] + v[1] * v[1] + v[2] * v[2];
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        n[i, j] += v[i] * v[j] / lengthSquared;
            }

            double det = n[0, 0] * (n[1, 1] * n[2, 2] - n[1, 2] * n[2, 1])
                       - n[0, 1] * (n[1, 0] * n[2, 2] - n[1, 2] * n[2, 0])
                       + n[0, 2] * (n[1, 0] * n[2, 1] - n[1, 1] * n[2, 0]);

            if (rows.Count < 3 || Math.Abs(det) < 1e-9)
                return new DOPValues { HDOP = NoFix, VDOP = NoFix };

            // The diagonal of the inverse, from the cofactors.
            double qxx = (n[1, 1] * n[2, 2] - n[1, 2] * n[2, 1]) / det;
            double qyy = (n[0, 0] * n[2, 2] - n[0, 2] * n[2, 0]) / det;
            double qzz = (n[0, 0] * n[1, 1] - n[0, 1] * n[1, 0]) / det;

            return new DOPValues { HDOP = sigma * Math.Sqrt(qxx + qyy), VDOP = sigma * Math.Sqrt(qzz) };
        }

        private static double Length(double[] v)
        {
            return Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        }
    }
}
