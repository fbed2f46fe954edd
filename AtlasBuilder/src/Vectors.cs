namespace AtlasBuilder
{
    /// <summary>
    /// A point or size in image pixels. A class, so that copies share nothing only when made with
    /// the copy constructor.
    /// </summary>
    public class Vector2f
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Vector2f()
        {
        }

        public Vector2f(double x, double y)
        {
            X = (float)x;
            Y = (float)y;
        }

        public Vector2f(Vector2f other)
        {
            X = other.X;
            Y = other.Y;
        }
    }

    public class Vector2i
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Vector2i()
        {
        }

        public Vector2i(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A node of the packer's space partition: a leaf is free or holds one image.
    /// </summary>
    public class BspTree
    {
        public BspTree Left;
        public BspTree Right;
        public Vector2i TopLeft = new Vector2i();
        public Vector2i BottomRight = new Vector2i();
        public bool IsImagePresent;
    }
}
