/*
 * Static 2D and 3D geometry helpers on MelsaTor's double vectors. Both intersection tests share
 * Intersect, which solves the parametric form and leaves range checks to each caller: segment
 * against segment needs both parameters within [0,1], line against segment only the segment's. The
 * point-on-segment test and distances go through the clamped projection in
 * NearestPointOnLineSegment.
 */
using System;

namespace MelsaTor
{
    public static class GeometryFuncs
    {
        /// <summary>
        /// Distance from pos to the infinite line through a and b.
        /// </summary>
        public static double LinePointDistance(Vector3 a, Vector3 b, Vector3 pos)
        {
            // |(pos - a)×(b - a)| is the parallelogram's area; dividing by its base |b - a| gives
            // its height. When a equals b the division is by zero.
            return (pos - a).CrossProduct(b - a).Length() / (b - a).Length();
        }

        public static bool LineSegLineSegIntersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 pos)
        {
            double t, u;
            pos = Vector2.ZERO;
            // Parallel or collinear segments report no intersection even when they overlap;
            // touching at an endpoint (t or u exactly 0 or 1) counts.
            if (!Intersect(a0, a1 - a0, b0, b1 - b0, out t, out u) || t < 0 || t > 1 || u < 0 || u > 1)
                return false;
            pos = a0 + (a1 - a0) * t;
            return true;
        }

        public static bool LineLineSegIntersect(Line2 line, LineSegment2 seg, out Vector2 pos)
        {
            double t, u;
            pos = Vector2.ZERO;
            // The line's parameter t is unbounded; the point is taken on the segment with u.
            if (!Intersect(line.start, line.n, seg.a, seg.b - seg.a, out t, out u) || u < 0 || u > 1)
                return false;
            pos = seg.a + (seg.b - seg.a) * u;
            return true;
        }

        /// <summary>
        /// Solves p + t*r = q + u*s; false for parallel directions.
        /// </summary>
        static bool Intersect(Vector2 p, Vector2 r, Vector2 q, Vector2 s, out double t, out double u)
        {
            var denominator = r.CrossProduct(s);
            t = u = 0;
            if (denominator == 0)
                return false;
            // Example: p=(0,0), r=(2,0), q=(1,-1), s=(0,2) give denominator 4, t = 2/4 = 0.5 and u
            // = 2/4 = 0.5, both meeting at (1,0).
            t = (q - p).CrossProduct(s) / denominator;
            u = (q - p).CrossProduct(r) / denominator;
            return true;
        }

        public static bool LineSegContainsPoint(Vector2 a, Vector2 b, Vector2 pt, out double distance)
        {
            NearestPointOnLineSegment(a, b, pt, out distance);
            // The 1e-6 tolerance is absolute, in coordinate units.
            return distance < 1e-6;
        }

        public static Vector2 NearestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, out double distance)
        {
            var ab = b - a;
            var lengthSq = ab.Dot(ab);
            // t is clamped to [0,1] so the result stays on the segment, and a zero-length segment
            // gives a. Example: a=(0,0), b=(2,0), point (3,1) gives t = 6/4 = 1.5, clamped to 1,
            // result (2,0), distance 1.
            var t = lengthSq == 0 ? 0 : Math.Max(0, Math.Min(1, (point - a).Dot(ab) / lengthSq));
            var result = a + ab * t;
            distance = result.Distance(point);
            return result;
        }

        /// <summary>
        /// Points on the triangle's edges count as contained.
        /// </summary>
        public static bool TriangleContainsPoint(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 p)
        {
            var d0 = (v1 - v0).CrossProduct(p - v0);
            var d1 = (v2 - v1).CrossProduct(p - v1);
            var d2 = (v0 - v2).CrossProduct(p - v2);
            // Equal signs against all three edges mean the same side of each, so either winding
            // passes; a zero sign puts the point on an edge's line.
            return (d0 >= 0 && d1 >= 0 && d2 >= 0) || (d0 <= 0 && d1 <= 0 && d2 <= 0);
        }

        /// <summary>
        /// The angle at vertex between the directions to a and b, from 0 to pi.
        /// </summary>
        public static double Angle(Vector2 a, Vector2 vertex, Vector2 b)
        {
            var cos = (a - vertex).NormalizedCopy().Dot((b - vertex).NormalizedCopy());
            // Clamped because rounding can push the dot product slightly past ±1, where Acos
            // returns NaN.
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }
    }

    /// <summary>
    /// Infinite 2D line through start along the unit direction n.
    /// </summary>
    public class Line2
    {
        public Vector2 start;
        public Vector2 n;

        public Line2(Vector2 start, Vector2 n)
        {
            this.start = start;
            // Normalized once here, so a zero direction gives NaN components.
            this.n = n.NormalizedCopy();
        }
    }

    public class BoundingBox2
    {
        public Vector2 min;
        public Vector2 max;

        public BoundingBox2(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
