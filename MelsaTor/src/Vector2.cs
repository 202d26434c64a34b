/*
 * A 2D vector of doubles, copied by value, with component-wise arithmetic, scaling, exact
 * equality, and dot and 2D cross products that the geometry code builds on.
 */
using System;

namespace MelsaTor
{
    [Serializable]
    public struct Vector2
    {
        public double X, Y;

        public static Vector2 ZERO = new Vector2(0, 0);

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        public static Vector2 operator *(Vector2 a, double f) { return new Vector2(a.X * f, a.Y * f); }
        public static Vector2 operator /(Vector2 a, double f) { return new Vector2(a.X / f, a.Y / f); }
        /// <summary>
        /// Exact comparison with no tolerance: (0.1 + 0.2, 0) != (0.3, 0), and a NaN component
        /// never compares equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            // Y is multiplied by 31 so that swapped components such as (1,2) and (2,1) usually
            // hash differently.
            return X.GetHashCode() ^ (Y.GetHashCode() * 31);
        }

        public double DistanceSq(Vector2 r) { return (r - this).Dot(r - this); }
        public double Distance(Vector2 r) { return Math.Sqrt(DistanceSq(r)); }
        public double Length() { return Math.Sqrt(Dot(this)); }
        public double Dot(Vector2 r) { return X * r.X + Y * r.Y; }

        /// <summary>
        /// Z of the 3D cross product; positive when r lies counter-clockwise of this.
        /// </summary>
        public double CrossProduct(Vector2 r) { return X * r.Y - Y * r.X; }

        /// <summary>
        /// A zero vector divides 0 by 0 and gives NaN components.
        /// </summary>
        public Vector2 NormalizedCopy() { return this / Length(); }

        public override string ToString()
        {
            // Numbers are formatted in the current culture, so the decimal separator can be a
            // comma.
            return "(" + X + ", " + Y + ")";
        }
    }
}
