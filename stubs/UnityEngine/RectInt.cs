// Stand-in for the Unity engine: RectInt, an integer rectangle.
namespace UnityEngine
{
    public struct RectInt
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public RectInt(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int xMax => x + width;
        public int yMax => y + height;

        // True when the two rectangles share some area (touching edges do not count).
        public bool Overlaps(RectInt other) => other.x < xMax && other.xMax > x && other.y < yMax && other.yMax > y;
    }
}
