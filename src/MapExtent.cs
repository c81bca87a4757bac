/*
 * Holds a rectangle in map units as four settable bounds, and derives from it a square extent
 * about the same centre.
 */
using System;

namespace Welririx.GIS
{
    public class MapExtent
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }

        public MapExtent(double p_dMinX, double p_dMinY, double p_dMaxX, double p_dMaxY)
        {
            this.MinX = p_dMinX;
            this.MinY = p_dMinY;
            this.MaxX = p_dMaxX;
            this.MaxY = p_dMaxY;
        }

        // The square about the same centre whose side is the larger of width and height.
        public MapExtent GetEqualAspectRatioExtent()
        {
            // For 0,0 to 10,4 the half side is 5 and the centre 5,2, giving 0,-3 to 10,7.
            double dHalf = Math.Max(this.MaxX - this.MinX, this.MaxY - this.MinY) / 2;
            double dCentreX = (this.MinX + this.MaxX) / 2;
            double dCentreY = (this.MinY + this.MaxY) / 2;
            return new MapExtent(dCentreX - dHalf, dCentreY - dHalf, dCentreX + dHalf, dCentreY + dHalf);
        }
    }
}
