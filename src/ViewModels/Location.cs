/*
 * Holds one geographic position that can be set in any of four forms and converts lazily to the
 * others when asked. The four forms are latitude/longitude/altitude, earth-centred X/Y/Z,
 * east/north/up relative to another Location, and UTM zone/easting/northing. Each form keeps its
 * own valid flag. Every coordinate setter clears the other flags and marks its own form valid once
 * its input is accepted. A later getter then finds the one trusted form and derives the requested
 * form from it through the calc methods, passing through LLA or ECEF, e.g. UTM to ENU goes
 * UTM→LLA→ECEF→ENU. East/north/up conversions need a reference Location and read its LLA and ECEF,
 * which may make that object compute them.
 */
using System;
using System.Linq;

namespace IndoorPositioningSystem.ViewModels
{
   internal class Location
    {
        // WGS-84 geodetic constants
        private const double WGS84_A = 6378137.0;                   // (m) Semi-major axis of ellipsoid
        private const double WGS84_B = 6356752.3142;                // (m) Semi-minor axis of ellipsoid
        private const double WGS84_F = 0.0033528106718309896;        // Flattening of ellipsoid
        private const double WGS84_InvF = 298.2572229328697;         // 1/F
        private const double WGS84_E = 0.08181919092890624;        // Eccentricity of ellipsoid
        private const double WGS84_ESqr = 0.006694380004260827;       // Squared eccentricity of Ellipsoid
        private const double WGS84_E2 = 0.08209443803685366;        // Eccentricity of elliposid
        private const double WGS84_E2Sqr = 0.006739496756586903;       // Sequared ellipsoid eccentricity

        // State Variables
        private LLALocation llaPosition;
        private ECEFLocation ecefPosition;
        private ENULocation enuPosition;
        private UTMLocation utmPosition;
        private Location refPos;   // Reference position for ENU calcs

        // UTM Parameters
        private const double UTMN0_North = 0.0;              // Offset from equator for UTM
        /// <summary>
        /// Added to southern-hemisphere northings so they stay positive; LLA2UTM adds it and
        /// UTM2LLA subtracts it when North is false.
        /// </summary>
        private const double UTMN0_South = 10000000.0;       // Offset from equator for UTM
        private const double UTMk0 = 0.9996;                 // Scale factor

        // Calculate constants based on values above
        private const double UTME0 = 500000.0;
        private const double UTMn = 0.001679220389937364;
        /// <summary>
        /// UTMA times UTMk0 scales between metres and the unitless values the projection series
        /// work in, in both directions.
        /// </summary>
        private const double UTMA = 6367449.1458008454;

        /// <summary>
        /// Series coefficients: the a terms are read by LLA2UTM, the b terms by UTM2LLA's inverse
        /// series, and the c terms turn UTM2LLA's intermediate angle into latitude.
        /// </summary>
        private const double UTMa1 = 8.377318205881367E-4;
        private const double UTMa2 = 7.60849699084209E-7;
        private const double UTMa3 = 1.2034877952373274E-9;
        private const double UTMb1 = 8.377321658510288E-4;
        private const double UTMb2 = 5.9061108887844E-8;
        private const double UTMb3 = 1.6769911900848004E-10;
        private const double UTMc1 = 0.0033565514557281767;
        private const double UTMc2 = 6.5719132209723556E-6;
        private const double UTMc3 = 1.7677460074305662E-8;

        // valid flags
        private bool llaValid { get { return llaPosition.valid; } set { llaPosition.valid = value; } }
        private bool ecefValid { get { return ecefPosition.valid; } set { ecefPosition.valid = value; } }
        private bool enuValid { get { return enuPosition.valid; } set { enuPosition.valid = value; } }
        private bool utmValid { get { return utmPosition.valid; } set { utmPosition.valid = value; } }

        /// <summary>
        /// These report only what is already held and never trigger a conversion, which is why
        /// ENU2ECEF calls GetLLA/GetECEF on the reference before testing them.
        /// </summary>
        internal bool LLAKnown { get { return llaValid; } }
        internal bool ECEFKnown { get { return ecefValid; } }
        internal bool ENUKnown { get { return enuValid; } }
        public bool UTMKnown { get { return utmValid; } }

        /// <summary>
        /// The reference is shared, not copied: SetENU and the clone constructor store the given
        /// object itself, so later changes to it affect this position's ENU conversions.
        /// </summary>
        public Location ReferancePosition { get { return refPos; } }



        // Utility Functions
        double DEG2RAD(double value) { return (value * Math.PI / 180.0); }
        double RAD2DEG(double value) { return (value * 180.0 / Math.PI); }

        // Constructors etc
        public Location()
        {
            refPos = null;
            llaPosition = new LLALocation();
            ecefPosition = new ECEFLocation();
            enuPosition = new ENULocation();
            utmPosition = new UTMLocation();
        }

        /// <summary>
        /// Fills each form through the source's getters, so the source converts every form it can
        /// before the copy is taken. A null source throws NullReferenceException at the first
        /// member access.
        /// </summary>
        public Location(Location posToClone)
        {
            llaPosition = new LLALocation();
            ecefPosition = new ECEFLocation();
            enuPosition = new ENULocation();
            utmPosition = new UTMLocation();

            refPos = posToClone.ReferancePosition;
            llaPosition = posToClone.GetLLA();
            ecefPosition = posToClone.GetECEF();
            enuPosition = posToClone.GetENU();
            utmPosition = posToClone.GetUTM();
        }


        // Setting position by the supported coordinate systems
        public void SetDecimalDegrees(double latitude, double longitude, double altitude)
        {
            // Values are stored as given with no range check; altitude is added to ellipsoid radii
            // in metres by LLA2ECEF, so it is in metres.
            llaPosition.latitude = latitude;
            llaPosition.longitude = longitude;
            llaPosition.altitude = altitude;

            // Clearing the other flags makes the next getter for those forms recompute from this
            // LLA instead of returning stale values.
            llaValid = true;
            ecefValid = false;
            enuValid = false;
            utmValid = false;
        }

        public void SetDecimalDegrees(string latitude, string longitude, string altitude)
        {
            ecefValid = false; enuValid = false; utmValid = false;

            try
            {
                llaPosition.latitude = Convert.ToDouble(latitude); ;
                llaPosition.longitude = Convert.ToDouble(longitude);
                llaPosition.altitude = Convert.ToDouble(altitude);
                llaValid = true;
            }
            catch
            {
                // An exception on longitude or altitude leaves earlier fields already overwritten,
                // but the flag stays false so they are never reported.
                llaValid = false;
            }
        }

        /// <summary>
        /// The three parts are summed as given, e.g. 51°30'36" gives 51 + 30/60 + 36/3600 = 51.51.
        /// </summary>
        public void SetDegreesMinutesSeconds(int latitudeDegrees, double latitudeMinutes, float latitudeSeconds,
            int longitudeDegrees, double longitudeMinutes, float longitudeSeconds, double altitude)
        {
            llaPosition.latitude = latitudeDegrees + (latitudeMinutes / 60) + (latitudeSeconds / 3600.0);
            llaPosition.longitude = longitudeDegrees + (longitudeMinutes / 60) + (longitudeSeconds / 3600.0);
            llaPosition.altitude = altitude;

            llaValid = true;
            ecefValid = false;
            enuValid = false;
            utmValid = false;
        }

        /// <summary>
        /// Only the three coordinates are copied, not the incoming flag, so the stored LLA is
        /// marked valid whatever the argument's flag says.
        /// </summary>
        public void SetLLA(LLALocation llaStruct)
        {
            llaPosition.latitude = llaStruct.latitude;
            llaPosition.longitude = llaStruct.longitude;
            llaPosition.altitude = llaStruct.altitude;

            llaValid = true;
            ecefValid = false;
            enuValid = false;
            utmValid = false;
        }

        public void SetECEF(double x, double y, double z)
        {
            ecefPosition.X = x;
            ecefPosition.Y = y;
            ecefPosition.Z = z;

            llaValid = false;
            ecefValid = true;
            enuValid = false;
            utmValid = false;
        }

        /// <summary>
        /// As with the string LLA setter, the other forms are cleared first and ecefValid ends
        /// false if any part throws during parsing.
        /// </summary>
        public void SetECEF(string x, string y, string z)
        {
            llaValid = false; enuValid = false; utmValid = false;

            try
            {

                ecefPosition.X = Convert.ToDouble(x);
                ecefPosition.Y = Convert.ToDouble(y);
                ecefPosition.Z = Convert.ToDouble(z);
                ecefValid = true;
            }
            catch
            {
                ecefValid = false;
            }
        }

        public void SetECEF(ECEFLocation ecefStruct)
        {
            ecefPosition.X = ecefStruct.X;
            ecefPosition.Y = ecefStruct.Y;
            ecefPosition.Z = ecefStruct.Z;

            utmValid = false;
            llaValid = false;
            ecefValid = true;
            enuValid = false;
        }

        /// <summary>
        /// Keeps the current reference; the offsets can only be turned into other forms once a
        /// reference is present.
        /// </summary>
        public void SetENU(double east, double north, double up)
        {
            enuPosition.E = east;
            enuPosition.N = north;
            enuPosition.U = up;

            llaValid = false;
            ecefValid = false;
            utmValid = false;
            enuValid = true;
        }

        /// <summary>
        /// The other forms are cleared before parsing; a parse failure leaves ENU invalid too, so
        /// nothing is valid afterwards.
        /// </summary>
        public void SetENU(string e, string n, string u)
        {
            llaValid = false; ecefValid = false;
            utmValid = false;
            try
            {
                enuPosition.E = Convert.ToDouble(e);
                enuPosition.N = Convert.ToDouble(n);
                enuPosition.U = Convert.ToDouble(u);
                enuValid = true;
            }
            catch
            {
                enuValid = false;
            }
        }


        /// <summary>
        /// Sets offsets and reference together, so SetReferancePosition's invalidation step is not
        /// involved.
        /// </summary>
        public void SetENU(double east, double north, double up, Location refPosIn)
        {
            enuPosition.E = east;
            enuPosition.N = north;
            enuPosition.U = up;

            llaValid = false;
            ecefValid = false;
            utmValid = false;
            enuValid = true;
            refPos = refPosIn;
        }

        public void SetENU(ENULocation enuStruct)
        {
            enuPosition.E = enuStruct.E;
            enuPosition.N = enuStruct.N;
            enuPosition.U = enuStruct.U;

            utmValid = false;
            llaValid = false;
            ecefValid = false;
            enuValid = true;
        }

        public void SetENU(ENULocation enuStruct, Location refPosIn)
        {
            enuPosition.E = enuStruct.E;
            enuPosition.N = enuStruct.N;
            enuPosition.U = enuStruct.U;

            llaValid = false;
            ecefValid = false;
            utmValid = false;
            enuValid = true;
            refPos = refPosIn;
        }

        /// <summary>
        /// A new reference makes any ENU derived from LLA or ECEF stale, so ENU is cleared then.
        /// When ENU is the only valid form it is the source data and is kept, now measured from the
        /// new reference.
        /// </summary>
        public void SetReferancePosition(Location refPosIn)
        {
            refPos = refPosIn;

            // Invalidate our ENU valid
            if (llaValid || ecefValid)
                enuValid = false;
        }

        public void SetUTM(int zone, bool north, double northing, double easting, double alt)
        {

            // Every form is cleared first, so rejected input (negative northing or easting, zone
            // outside 1–60) leaves the object with nothing valid. The zone band is not set here;
            // only LLA2UTM assigns it.
            llaValid = false; ecefValid = false; enuValid = false; utmValid = false;

            if (northing < 0)
                return;
            if (easting < 0)
                return;

            if(zone <1 || zone > 60)
                return;

            utmPosition.Easting = easting;
            utmPosition.Northing = northing;
            utmPosition.Zone = zone;
            utmPosition.North = north;
            utmPosition.Height = alt;
            utmValid = true;
        }

        // Retrieve position public
        public double Latitude { get { if (!llaValid) calcLLA(); return (llaValid) ? llaPosition.latitude : 0.0; } }
        public double Longitude { get { if (!llaValid) calcLLA(); return (llaValid) ? llaPosition.longitude : 0.0; } }
        public double Altitude { get { if (!llaValid) calcLLA(); return (llaValid) ? llaPosition.altitude : 0.0; } }

        /// <summary>
        /// The out values are filled even when conversion fails; the returned bool says whether
        /// they hold a converted position.
        /// </summary>
        public bool GetENU(out double east, out double north, out double up)
        {
            if (!enuValid)
                calcENU();

            east = enuPosition.E;
            north = enuPosition.N;
            up = enuPosition.U;

            return enuValid;
        }

        public bool GetECEF(out double x, out double y, out double z)
        {
            if (!ecefValid)
                calcECEF();

            x = ecefPosition.X;
            y = ecefPosition.Y;
            z = ecefPosition.Z;

            return ecefValid;
        }

        public bool GetUTM(out int zone, out char zoneband, out bool north, out double northing,
                           out double easting, out double alt)
        {
            // When UTM was set directly, calcUTM is skipped and the following calcLLA converts it
            // to LLA as a side effect; zoneband then holds whatever the stored value carries.
            if (!utmValid)
                calcUTM();
            if (!llaValid)
                calcLLA();

            northing = utmPosition.Northing;
            easting = utmPosition.Easting;
            alt = utmPosition.Height;
            north = utmPosition.North;
            zone = utmPosition.Zone;
            zoneband = utmPosition.ZoneBand;

            return utmValid;
        }

    

        public bool GetLLA(out double latitude, out double longitude, out double altitude)
        {
            if (!llaValid)
            {
                calcLLA();

            }

            latitude = llaPosition.latitude;
            longitude = llaPosition.longitude;
            altitude = llaPosition.altitude;

            return llaValid;
        }


        public ENULocation GetENU()
        {
            // Failure is not reported by this overload; ENUKnown afterwards tells whether the
            // returned coordinates came from a valid conversion.
            if (!enuValid)
            {
                calcENU();
            }

            return new ENULocation(enuPosition);
        }

        public ECEFLocation GetECEF()
        {
            if (!ecefValid)
            {
                calcECEF();
            }

            return new ECEFLocation(ecefPosition);
        }

        public LLALocation GetLLA()
        {
            if (!llaValid)
            {
                calcLLA();
            }

            return new LLALocation(llaPosition);
        }

        public UTMLocation GetUTM()
        {
            if (!utmValid)
            {
                calcUTM();
            }

            return new UTMLocation(utmPosition);
        }

        // Internal Computational functions
        bool calcLLA()
        {
            // Sources are tried in a fixed order: ECEF, then ENU through ECEF (only with a
            // reference), then UTM. Returns false, leaving LLA invalid, when none applies.
            if (llaValid)
                return true;

            if (ecefValid)
                ECEF2LLA();
            else if (enuValid && ReferancePosition != null)
            {
                ENU2ECEF();
                ECEF2LLA();
            }
            else if (utmValid)
                UTM2LLA();

            return llaValid;
        }

        /// <summary>
        /// There is no early exit, so when LLA is valid ECEF is recomputed from it even if ECEF is
        /// already valid; UTM input passes through LLA first.
        /// </summary>
        bool calcECEF()
        {
            if (llaValid)
                LLA2ECEF();
            else if (enuValid && ReferancePosition != null)
                ENU2ECEF();
            else if (utmValid)
            {
                UTM2LLA();
                LLA2ECEF();
            }
            return ecefValid;
        }

        /// <summary>
        /// Without a reference nothing is computed and false is returned; ECEF is preferred as the
        /// source because it needs only the rotation step.
        /// </summary>
        bool calcENU()
        {
            if (ReferancePosition != null)
            {
                if (ecefValid)
                {
                    ECEF2ENU();
                }
                else if (llaValid)
                {
                    LLA2ECEF();
                    ECEF2ENU();
                }
                else if (utmValid)
                {
                    UTM2LLA();
                    LLA2ECEF();
                    ECEF2ENU();
                }
            }

            return enuValid;
        }

        /// <summary>
        /// UTM is only ever derived from LLA, so any other valid form is first converted to LLA
        /// here.
        /// </summary>
        bool calcUTM()
        {
            if (!llaValid)
                calcLLA();

            if (llaValid)
                LLA2UTM();

            return utmValid;
        }

        void LLA2ECEF()
        {
            // Does nothing without a valid LLA, so callers must have LLA in place before calling.
            if (!llaValid)
                return;

            double clat = Math.Cos(DEG2RAD(llaPosition.latitude));
            double slat = Math.Sin(DEG2RAD(llaPosition.latitude));
            double clong = Math.Cos(DEG2RAD(llaPosition.longitude));
            double slong = Math.Sin(DEG2RAD(llaPosition.longitude));

            // rNorm is the ellipsoid's radius of curvature in the prime vertical at this latitude;
            // e.g. latitude 0, longitude 0, altitude 0 gives rNorm = A, so X = 6378137, Y = 0, Z =
            // 0.
            double rNorm = (WGS84_A) / (Math.Sqrt(1.0 - (WGS84_E * WGS84_E * slat * slat)));

            ecefPosition.X = (rNorm + llaPosition.altitude) * clat * clong;
            ecefPosition.Y = (rNorm + llaPosition.altitude) * clat * slong;
            ecefPosition.Z = ((rNorm * (1.0 - WGS84_E * WGS84_E)) + llaPosition.altitude) * slat;

            ecefValid = true;
        }

        double SQR(double value) { return value * value; }

        void ECEF2LLA()
        {

            // Returns early when LLA is already current, so a held LLA is never replaced by a
            // round-tripped value.
            if (llaValid || !ecefValid)
                return;

            // Code from "An Improved Algorithm for Geodetic Calculations", by L. E. Sjoberg, 
            // Stockholm, Sweden, 2001. http://www.kth.se/fakultet/bd/FIG-thesis/lse.pdf. 
            double m_c;

            // m_c carries the hemisphere: using the negative semi-minor axis for negative Z makes
            // the result a southern latitude.
            if (ecefPosition.Z < 0)
                m_c = -WGS84_B;
            else
                m_c = WGS84_B;

            double p = Math.Sqrt(SQR(ecefPosition.X) + SQR(ecefPosition.Y));
            double F = ((m_c * ecefPosition.Z) - (SQR(WGS84_A) - SQR(WGS84_B))) / (WGS84_A * p);
            double G = ((m_c * ecefPosition.Z) + (SQR(WGS84_A) - SQR(WGS84_B))) / (WGS84_A * p);
            double p2 = (4.0 / 3.0) * (F * G + 1.0);
            double q = 2.0 * (F * F - G * G);
            double Tmp = (p2 * p2 * p2) + (q * q);
            double w1;

            // The sign of Tmp chooses between the cube-root form and the trigonometric form for
            // the cubic's root w1.
            if (Tmp >= 0)
            {
                w1 = Math.Pow(Math.Sqrt(Tmp) - q, 1.0 / 3.0) - Math.Pow(Math.Sqrt(Tmp) + q, 1.0 / 3.0);
            }
            else
            {
                w1 = 2.0 * Math.Sqrt(-p2) * Math.Cos((Math.Acos(q / (p2 * Math.Sqrt(-p2)))) / 3.0);
            }

            if ((w1 * w1) < Math.Abs(p2))
            {
                w1 = -((w1 * w1 * w1) + (2 * q)) / (3 * p2);
            }

            double k = (Math.Sqrt(F * F + w1) + F) / 2.0;
            double D = Math.Sqrt((k * k) + (((G - (w1 * k)) / ((2.0 * k) - F)))) - k;

            // Latitude stays in radians until altitude is computed, because the next line passes
            // it to Math.Cos and Math.Sin; converting first would give wrong heights.
            llaPosition.latitude = Math.Atan(WGS84_A * (1.0 - D * D) / (2.0 * m_c * D));
            llaPosition.altitude = (p - WGS84_A * D) * Math.Cos(llaPosition.latitude) + (ecefPosition.Z - m_c) * Math.Sin(llaPosition.latitude);
            llaPosition.longitude = RAD2DEG(Math.Atan2(ecefPosition.Y, ecefPosition.X));
            llaPosition.latitude = RAD2DEG(llaPosition.latitude);

            llaValid = true;
        }
        void ENU2ECEF()
        {
            // Acts only when ENU is valid, ECEF is not, and a reference exists.
            if (!enuValid || ecefValid)
                return;
            if (ReferancePosition == null)
                return;

            // These getters make the reference compute its LLA and ECEF if needed; LLAKnown and
            // ECEFKnown are tested afterwards because they only reflect what those calls produced.
            LLALocation refLLA = ReferancePosition.GetLLA();
            ECEFLocation refECEF = ReferancePosition.GetECEF();

            if (!ReferancePosition.LLAKnown)
                return;

            if (!ReferancePosition.ECEFKnown)
                return;

            double S1 = Math.Sin(DEG2RAD(refLLA.longitude));
            double C1 = Math.Cos(DEG2RAD(refLLA.longitude));
            double S2 = Math.Sin(DEG2RAD(refLLA.latitude));
            double C2 = Math.Cos(DEG2RAD(refLLA.latitude));

            // Transpose of the rotation used in ECEF2ENU, then shifted by the reference's ECEF
            // origin. E.g. with the reference at latitude 0, longitude 0, an Up offset of 10 adds
            // 10 to X only.
            ecefPosition.X = -S1 * enuPosition.E - (S2 * C1) * enuPosition.N + (C2 * C1) * enuPosition.U + refECEF.X;
            ecefPosition.Y = C1 * enuPosition.E - (S2 * S1) * enuPosition.N + (C2 * S1) * enuPosition.U + refECEF.Y;
            ecefPosition.Z = C2 * enuPosition.N + S2 * enuPosition.U + refECEF.Z;

            ecefValid = true;
        }

        void ECEF2ENU()
        {
            if (enuValid || !ecefValid)
                return;
            if (ReferancePosition == null)
                return;

            LLALocation refLLA = ReferancePosition.GetLLA();
            ECEFLocation refECEF = ReferancePosition.GetECEF();

            if (!ReferancePosition.LLAKnown)
                return;

            if (!ReferancePosition.ECEFKnown)
                return;

            double S1 = Math.Sin(DEG2RAD(refLLA.longitude));
            double C1 = Math.Cos(DEG2RAD(refLLA.longitude));
            double S2 = Math.Sin(DEG2RAD(refLLA.latitude));
            double C2 = Math.Cos(DEG2RAD(refLLA.latitude));

            // The difference from the reference is rotated into local axes; e.g. with the
            // reference at latitude 0, longitude 0 and dy = 5, E = 5, N = 0, U = 0.
            double dx = ecefPosition.X - refECEF.X;
            double dy = ecefPosition.Y - refECEF.Y;
            double dz = ecefPosition.Z - refECEF.Z;

            enuPosition.E = -S1 * dx + C1 * dy;
            enuPosition.N = -S2 * C1 * dx - S2 * S1 * dy + C2 * dz;
            enuPosition.U = C2 * C1 * dx + C2 * S1 * dy + S2 * dz;

            enuValid = true;
        }

        // Private functions

        int getUTMZone(double longitude)
        {
            // Shifts longitude so 0 is the antimeridian and counts 6° slices, e.g. −3 → 177 →
            // floor(29.5) = 29 → zone 30.
            longitude += 180.0;

            while (longitude < 0)
                longitude += 360.0; 

            while (longitude > 360)
                longitude -= 360.0;

            int zone = (int)Math.Floor(longitude / 6.0);
            return zone+1;
        }

        int getUTMZoneCenter(int zone)
        {
            // Central meridian in degrees: zone 30 gives 30·6 − 183 = −3, matching the getUTMZone
            // example.
            return zone * 6 - 183;
        }

        double atanh(double x)
        {
            // Inverse hyperbolic tangent through logarithms; finite only for −1 < x < 1, and x = 1
            // gives infinity.
            return 0.5 * (Math.Log(1 + x) - Math.Log(1 - x)); 
        }

        void UTM2LLA()
        {
            // The southern false northing is removed first; the next two lines scale metres to
            // series units and take off the 500000 m false easting.
            double northing = utmPosition.Northing;
            if (!utmPosition.North)
                northing -= UTMN0_South;

            northing = northing / (UTMk0 * UTMA);

            double easting = (utmPosition.Easting - UTME0) / (UTMk0 * UTMA);

            // phi1 and lam1 invert the projection series with the b coefficients; only they and
            // lam feed the stored results.
            double phi1 = northing - UTMb1 * Math.Sin(2 * northing) * Math.Cosh(2 * easting)
                                   - UTMb2 * Math.Sin(4 * northing) * Math.Cosh(4 * easting)
                                   - UTMb3 * Math.Sin(6 * northing) * Math.Cosh(6 * easting);
            double lam1 = easting - UTMb1 * Math.Cos(2 * northing) * Math.Sinh(2 * easting)
                                  - UTMb2 * Math.Cos(4 * northing) * Math.Sinh(4 * easting)
                                  - UTMb3 * Math.Cos(6 * northing) * Math.Sinh(6 * easting);

            double chi = 1 - 2 * UTMb1 * Math.Cos(2 * northing) * Math.Cosh(2 * easting)
                           - 4 * UTMb2 * Math.Cos(4 * northing) * Math.Cosh(4 * easting)
                           - 3 * UTMb1 * Math.Cos(6 * northing) * Math.Cosh(6 * easting);
            double psi = 2 * UTMb1 * Math.Sin(2 * northing) * Math.Sinh(2 * easting)
                       - 4 * UTMb2 * Math.Sin(4 * northing) * Math.Sinh(4 * easting)
                       - 3 * UTMb1 * Math.Sin(6 * northing) * Math.Sinh(6 * easting);

            // lam is passed through the c series, and that result becomes the latitude.
            double lam = Math.Asin(Math.Sin(phi1) / Math.Cosh(lam1));
            llaPosition.latitude = RAD2DEG(lam + UTMc1 * Math.Sin(2 * lam) + UTMc2 * Math.Sin(4 * lam) + UTMc3 * Math.Sin(6 * lam));
  
            // Longitude is an offset from the zone's central meridian, so it depends on Zone but
            // not on North.
            llaPosition.longitude = getUTMZoneCenter(utmPosition.Zone) + RAD2DEG(Math.Atan(Math.Sinh(lam1) / Math.Cos(phi1)));

            // Height passes through unchanged between UTM and LLA.
            llaPosition.altitude = utmPosition.Height;

            llaValid = true;
        }

        /// <summary>
        /// The zone is taken from longitude alone, and the hemisphere from the latitude's sign,
        /// with latitude 0 counted as north.
        /// </summary>
        void LLA2UTM()
        {
            int zone = getUTMZone(llaPosition.longitude);
            double meridian = getUTMZoneCenter(zone);

            if (llaPosition.latitude >= 0)
                utmPosition.North = true;
            else
                utmPosition.North = false;
        
            // cc depends only on latitude; xi_prime and eta_prime combine it with the offset from
            // the central meridian before the a series expands them to northing and easting.
            double cc = Math.Sinh(atanh(Math.Sin(DEG2RAD(llaPosition.latitude))) - 2 * Math.Sqrt(UTMn) / (1 + UTMn) 
                                                            * atanh(2 * Math.Sqrt(UTMn) / (1 + UTMn) 
                                                            * Math.Sin(DEG2RAD(llaPosition.latitude))));
            double xi_prime = Math.Atan(cc / (Math.Cos(DEG2RAD(llaPosition.longitude - meridian))));
            double eta_prime = atanh(Math.Sin(DEG2RAD(llaPosition.longitude - meridian)) / Math.Sqrt(1 + cc * cc));

            double sigma = 1 + 2 * UTMa1 * Math.Cos(2 * xi_prime) * Math.Cosh(2 * eta_prime)
                             + 4 * UTMa2 * Math.Cos(4 * xi_prime) * Math.Cosh(4 * eta_prime)
                             + 6 * UTMa3 * Math.Cos(6 * xi_prime) * Math.Cosh(6 * eta_prime);
            double tau = 2 * UTMa1 * Math.Sin(2 * xi_prime) * Math.Sinh(2 * eta_prime)
                       + 4 * UTMa2 * Math.Sin(4 * xi_prime) * Math.Sinh(4 * eta_prime)
                       + 6 * UTMa3 * Math.Sin(6 * xi_prime) * Math.Sinh(6 * eta_prime);
            
            utmPosition.Easting = UTME0 + UTMk0 * UTMA * (eta_prime + UTMa1 * Math.Cos(2 * xi_prime) * Math.Sinh(2 * eta_prime)
                                                                    + UTMa2 * Math.Cos(4 * xi_prime) * Math.Sinh(4 * eta_prime)
                                                                    + UTMa3 * Math.Cos(6 * xi_prime) * Math.Sinh(6 * eta_prime));
            utmPosition.Northing = UTMk0 * UTMA * (xi_prime + UTMa1 * Math.Sin(2 * xi_prime) * Math.Cosh(2 * eta_prime)
                                                                + UTMa2 * Math.Sin(4 * xi_prime) * Math.Cosh(4 * eta_prime)
                                                                + UTMa3 * Math.Sin(6 * xi_prime) * Math.Cosh(6 * eta_prime));
            // Southern positions get the 10000000 m false northing that UTM2LLA removes.
            if (!utmPosition.North)
                utmPosition.Northing += UTMN0_South;

            utmPosition.Height = llaPosition.altitude;
            utmPosition.Zone = zone;

            /* Band letters:
             * 
             * "CDEFGHJKLMNPQRSTUVWX" */
            int band = (int)Math.Floor((llaPosition.latitude + 80.0) / 8);
            // The band index steps through the letters every 8° from −80 and is clamped at both
            // ends, e.g. latitude 51.5 gives floor(131.5/8) = 16, letter U; latitudes of 72 and
            // above take X and those below −80 take C.
            if (band >= "CDEFGHJKLMNPQRSTUVWX".Length)
                band = "CDEFGHJKLMNPQRSTUVWX".Length - 1;
            if (band < 0)
                band = 0;

            utmPosition.ZoneBand = ("CDEFGHJKLMNPQRSTUVWX".ToCharArray())[band];

            utmValid = true;
        }

    }
}
