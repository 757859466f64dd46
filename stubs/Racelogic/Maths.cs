// Stand-in for the maker's library: only the members that the program calls.
namespace Racelogic.Core
{
    public static class Maths
    {
        public const double RadiansToDegrees = 180.0 / System.Math.PI;
        public const double DegreesToRadians = System.Math.PI / 180.0;

        /// <summary>
        /// Returns -1, 0 or 1 as a is less than, equal to or greater than b.
        /// </summary>
        public static int Compare(double a, double b)
        {
            return a.CompareTo(b);
        }
    }
}
