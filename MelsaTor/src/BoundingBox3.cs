/*
 * Keeps an axis-aligned 3D box that grows to enclose every point passed to AddPoint. It starts
 * inverted, with min at the largest double and max at the smallest, so the first point sets both
 * corners.
 */
using System;
using System.Linq;

namespace MelsaTor
{
    public class BoundingBox3
    {
        public Vector3 min = new Vector3(double.MaxValue, double.MaxValue, double.MaxValue);
        public Vector3 max = new Vector3(double.MinValue, double.MinValue, double.MinValue);

        public Vector3 Side
        {
            get
            {
                return max - min;
            }
        }

        public Vector3 Center
        {
            get
            {
                return min + Side / 2;
            }
        }

        /// <summary>
        /// Uses only X and Y. For example, points (1,2,3) and (4,0,5) give min (1,0,3) and max
        /// (4,2,5), so Side is (3,2,2) and Area is 6.
        /// </summary>
        public double Area
        {
            get
            {
                return Side.X * Side.Y;
            }
        }

        public void AddPoint(Vector3 pos)
        {
            min.X = Math.Min(pos.X, min.X);
            min.Y = Math.Min(pos.Y, min.Y);
            min.Z = Math.Min(pos.Z, min.Z);
            max.X = Math.Max(pos.X, max.X);
            max.Y = Math.Max(pos.Y, max.Y);
            max.Z = Math.Max(pos.Z, max.Z);
        }

        /// <summary>
        /// Uses strict comparisons, so boxes that only touch at a face do not count as
        /// intersecting. ContainsPoint, by contrast, accepts points on the boundary.
        /// </summary>
        public bool Intersects(BoundingBox3 r)
        {
            return max.X > r.min.X &&
                max.Y > r.min.Y &&
                max.Z > r.min.Z &&
                min.X < r.max.X &&
                min.Y < r.max.Y && 
                min.Z < r.max.Z;
        }

        public bool ContainsPoint(Vector3 point)
        {
            return point.X >= min.X && point.X <= max.X &&
                   point.Y >= min.Y && point.Y <= max.Y &&
                   point.Z >= min.Z && point.Z <= max.Z;
        }
    }
}
