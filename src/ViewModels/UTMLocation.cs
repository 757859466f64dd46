using System.Linq;
using Racelogic.Core;

namespace IndoorPositioningSystem.ViewModels
{
    // UTMLocation is a combination of UTM zone and status of zone-specific geographical location (northings and eastings)

    class UTMLocation
    {
        /// <summary>
        /// Only the default constructor sets valid to false, and the copy constructor copies it, so
        /// callers should check it before reading the other fields.
        /// </summary>
        internal bool valid;       // true if the contents of this are valid
        internal int Zone;        // UTM Zone number: 1 to 60
        internal bool North;       // false = SOUTH , true = NORTH
        internal char ZoneBand;    // UTM latitude band: "C" to "X" (excluding O)
        internal double Northing;    // includes False Northing   (distance from equator  - may be negative)
        internal double Easting;    // includes False Easting    (distance from zero meridian)
        internal double Height;     // ellipsoidal in meters
        public UTMLocation()
        {
            valid = false;
        }
        /// <summary>
        /// Makes a field-by-field copy, so the clone shares no state with the source.
        /// </summary>
        internal UTMLocation(UTMLocation posToClone)
        {
            Zone = posToClone.Zone;
            North = posToClone.North;
            ZoneBand = posToClone.ZoneBand;
            Northing = posToClone.Northing;
            Easting = posToClone.Easting;
            Height = posToClone.Height;
            valid = posToClone.valid;
        }
    }
}
