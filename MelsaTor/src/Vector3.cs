/*
 * The 3D counterpart of Vector2: doubles, exact equality, dot and cross products, plus a
 * component-wise product and a constructor that lifts a Vector2 with a given Z.
 */
using System;

namespace MelsaTor
{
    [Serializable]
    public struct Vector3
    {
        public double X, Y, Z;

        public static Vector3 ZERO = new Vector3(0, 0, 0);

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Takes X and Y from xy and Z from the argument.
        /// </summary>
        public Vector3(Vector2 xy, double z) : this(xy.X, xy.Y, z) { }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        /// <summary>
        /// Component-wise, neither dot nor cross: (1,2,3)*(4,5,6) = (4,10,18).
        /// </summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        public static Vector3 operator *(Vector3 a, double f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }
        public static Vector3 operator /(Vector3 a, double f) { return new Vector3(a.X / f, a.Y / f, a.Z / f); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            // Weights 31 and 961 (31 squared) keep permuted components from hashing alike in most
            // cases.
            return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961);
        }

        public double DistanceSq(Vector3 r) { return (r - this).Dot(r - this); }
        public double Distance(Vector3 r) { return Math.Sqrt(DistanceSq(r)); }
        public double Length() { return Math.Sqrt(Dot(this)); }
        public double Dot(Vector3 r) { return X * r.X + Y * r.Y + Z * r.Z; }

        public Vector3 CrossProduct(Vector3 r)
        {
            // Right-handed: (1,0,0)×(0,1,0) = (0,0,1).
            return new Vector3(Y * r.Z - Z * r.Y, Z * r.X - X * r.Z, X * r.Y - Y * r.X);
        }

        /// <summary>
        /// A zero vector gives NaN components.
        /// </summary>
        public Vector3 NormalizedCopy() { return this / Length(); }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }
}
