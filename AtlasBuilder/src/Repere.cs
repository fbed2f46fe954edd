using System.Windows;

namespace AtlasBuilder
{
    /// <summary>
    /// Holds a marker's pixel position and its position relative to the tile; each constructor sets
    /// only one pair, leaving the other at zero.
    /// </summary>
    public class Repere
    {
        public double X; // Position en pixel du repère
        public double Y; // Position en pixel du repère
        public double RelativePositionToTileX; // Position relative de X sur la Tile [0,1]
        public double RelativePositionToTileY; // Position relative de Y sur la Tile [0,1]

        public Repere(Point _pos)
        {
            X = _pos.X;
            Y = _pos.Y;
        }

        public Repere(double _relativeX, double _relativeY)
        {
            RelativePositionToTileX = _relativeX;
            RelativePositionToTileY = _relativeY;
        }

        /// <summary>
        /// Sets both pairs; relative values are assigned first through the chained constructor.
        /// </summary>
        public Repere(double x, double y, double _relativeX, double _relativeY)
            :this(_relativeX, _relativeY)
        {
            X = x;
            Y = y;
        }
    }
}
