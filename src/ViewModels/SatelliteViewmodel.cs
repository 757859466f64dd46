/*
 * Plain data holders for a positioning view: two display structs whose properties can be set only
 * through their internal constructors, and three mutable location classes for
 * longitude/latitude/altitude, X/Y/Z and E/N/U coordinates. Each location class starts with valid
 * set to false from its parameterless constructor. Each also has a copy constructor that copies
 * all four fields, including the valid flag.
 */
namespace IndoorPositioningSystem.ViewModels
{
    public struct DebugData
    {
        public string Gyro { get; private set; }
        public string Accel { get; private set; }
        public string Vips { get; private set; }

        /// <summary>
        /// Parameters come in the order vips, accel, gyro, which differs from the property order,
        /// so callers must pass them in this order.
        /// </summary>
        internal DebugData (string vips, string accel, string gyro)
        {
            this.Vips = vips;
            this.Gyro = gyro;
            this.Accel = accel;
        }
    }

    public struct LatestData
    {
        public string Time { get; private set; }
        public string PositionRate { get; private set; }
        public double XPos { get; private set; }
        public double YPos { get; private set; }
        public double ZPos { get; private set; }
        public string XPosDisplay { get; private set; }
        public string YPosDisplay { get; private set; }
        public string ZPosDisplay { get; private set; }
        public int BeaconsCount { get; private set; }

        /// <summary>
        /// The tuple maps by position: items 1–3 are the numeric X, Y, Z and items 4–6 their
        /// display strings; for example (1.0, 2.0, 3.0, "1.0", "2.0", "3.0") sets XPos to 1.0 and
        /// XPosDisplay to "1.0".
        /// </summary>
        internal LatestData(string time, string rate, (double, double, double, string, string, string) pos, int beacons)
        {
            this.Time = time;
            this.PositionRate = rate;
            this.XPos = pos.Item1;
            this.YPos = pos.Item2;
            this.ZPos = pos.Item3;
            this.XPosDisplay = pos.Item4;
            this.YPosDisplay = pos.Item5;
            this.ZPosDisplay = pos.Item6;
            this.BeaconsCount = beacons;
        }
    }

    internal class LLALocation
    {
        /// <summary>
        /// The coordinates default to 0.0 while valid is false, so readers should check valid
        /// before using them.
        /// </summary>
        internal bool valid;
        internal double longitude;
        internal double latitude;
        internal double altitude;

        internal LLALocation()
        {
            this.valid = false;
        }

        /// <summary>
        /// A null posToClone throws NullReferenceException; copying the value fields means later
        /// edits to either object do not affect the other.
        /// </summary>
        internal LLALocation(LLALocation posToClone)
        {
            this.longitude = posToClone.longitude;
            this.latitude = posToClone.latitude;
            this.altitude = posToClone.altitude;
            this.valid = posToClone.valid;
        }
    }

    internal class ECEFLocation
    {
        internal bool valid;
        internal double X;
        internal double Y;
        internal double Z;

        internal ECEFLocation()
        {
            this.valid = false;
        }

        internal ECEFLocation(ECEFLocation posToClone)
        {
            this.X = posToClone.X;
            this.Y = posToClone.Y;
            this.Z = posToClone.Z;
            this.valid = posToClone.valid;
        }
    }

    internal class ENULocation
    {
        internal bool valid;
        internal double E;
        internal double N;
        internal double U;

        internal ENULocation()
        {
            this.valid = false;
        }

        internal ENULocation(ENULocation posToClone)
        {
            this.E = posToClone.E;
            this.N = posToClone.N;
            this.U = posToClone.U;
            this.valid = posToClone.valid;
        }
    }
}
