/*
 * Holds a 2D segment between endpoints a and b and answers intersection, containment and
 * nearest-point questions by passing its endpoints to GeometryFuncs. The overloads that don't
 * expose the intersection point or distance discard them.
 */
namespace MelsaTor
{
    public class LineSegment2
    {
	    public Vector2 a;
	    public Vector2 b;
	    public LineSegment2 (Vector2 a, Vector2 b) { this.a = a; this.b = b; }

        public bool Intersects(LineSegment2 r)
        {
            Vector2 pos;
            return GeometryFuncs.LineSegLineSegIntersect(a, b, r.a, r.b, out pos);
        }

        public bool Intersects(Line2 r, out Vector2 pos)
        {
            return GeometryFuncs.LineLineSegIntersect(r, this, out pos);
        }

        public bool Intersects(Line2 r)
        {
            Vector2 pos;
            return GeometryFuncs.LineLineSegIntersect(r, this, out pos);
        }

        public bool ContainsPoint (Vector2 pt)
	    {
            double distance;
		    return GeometryFuncs.LineSegContainsPoint(a, b, pt, out distance);
	    }

        public bool HasEndpoint(Vector2 pt)
        {
            return a == pt || b == pt;
        }

        public Vector2 Direction
        {
            get { return (b - a).NormalizedCopy(); }
        }

        public Vector2 Center { get { return (a + b) * 0.5; } }
        /// <summary>
        /// Straight-line distance between the two endpoints.
        /// </summary>
        public double Length { get { return a.Distance(b); } }

        public double GetFraction(Vector2 pt)
        {
            // Ratio of straight-line distances from a, not a projection: a=(0,0), b=(4,0),
            // pt=(1,0) gives 0.25. A point off the segment still gets a value, and when a equals b
            // the divisor is 0.
            return a.Distance(pt) / a.Distance(b);
        }

        public Vector2 NearestPointOnSegment(Vector2 point, out double distance)
        {
            return GeometryFuncs.NearestPointOnLineSegment(a, b, point, out distance);
        }

        public Vector2 NearestPointOnSegment(Vector2 point)
        {
            double distance;
            return GeometryFuncs.NearestPointOnLineSegment(a, b, point, out distance);
        }
    }
}
