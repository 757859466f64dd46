// Stand-in for the maker's library: only the members that the program calls.
namespace Racelogic.Core
{
    public struct PointF
    {
        public float X;
        public float Y;

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
