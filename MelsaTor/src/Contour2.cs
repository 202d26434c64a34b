/*
 * Vertex2, Edge2 and Contour2 hold a 2D polygon outline. A contour keeps its vertices in order and
 * creates each one through its polygon in AddVertex, which then links the vertex back to the
 * contour. Winding comes from the shoelace sum, and Convex, Normal and the circumcircle test
 * adjust their sign by it, so they agree whichever way the contour runs. Segments joins
 * consecutive vertices, adding the closing segment only when Closed is set, and the distance
 * queries take the nearest point over all segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaTor
{
    public class Vertex2
    {
        public Polygon polygon;
        public Contour2 contour;
        public Vector2 pos;
        public List<Edge2> connectedEdges = new List<Edge2>();
        public int touchInt = -1;

        /// <summary>
        /// The contour stays null until Contour2.AddVertex sets it; Convex reads it without a
        /// check, while Normal allows null.
        /// </summary>
        public Vertex2(Polygon polygon, Vector2 pos)
        {
            this.polygon = polygon;
            this.pos = pos;
        }

        /// <summary>
        /// A corner that turns the same way as its contour winds; straight corners are not convex.
        /// </summary>
        public bool Convex
        {
            get
            {
                var vs = contour.vertices;
                // IndexOf is a linear search; the modulo wraps around, so with four vertices and i
                // = 0 the previous index is (0 - 1 + 4) % 4 = 3.
                var i = vs.IndexOf(this);
                var prev = vs[(i - 1 + vs.Count) % vs.Count].pos;
                var next = vs[(i + 1) % vs.Count].pos;
                // Example: the counter-clockwise square (0,0),(1,0),(1,1),(0,1) at (1,0) gives
                // (1,0)×(0,1) = 1, not negative, and Clockwise is false, so the corner is convex.
                var turn = (pos - prev).CrossProduct(next - pos);
                return turn != 0 && (turn < 0) == contour.Clockwise;
            }
        }

        /// <summary>
        /// Outward unit normal, the mean of the normals of the connected edges.
        /// </summary>
        public Vector2 Normal
        {
            get
            {
                var sum = Vector2.ZERO;
                foreach (var e in connectedEdges)
                {
                    // (d.Y, -d.X) is d turned a quarter turn clockwise, the right-hand side of
                    // a→b; the sum is negated below for a clockwise contour.
                    var d = (e.b.pos - e.a.pos).NormalizedCopy();
                    sum += new Vector2(d.Y, -d.X);
                }
                if (contour != null && contour.Clockwise)
                    sum = -sum;
                // A zero sum, from no edges or from normals that cancel, is returned as the zero
                // vector instead of being divided by a zero length.
                return sum.Length() == 0 ? sum : sum.NormalizedCopy();
            }
        }
    }

    public class Edge2
    {
        public Vertex2 a;
        public Vertex2 b;

        public Edge2() { }

        public Edge2(Vertex2 a, Vertex2 b)
        {
            this.a = a;
            this.b = b;
        }

        public bool HasVertices(Vertex2 v0, Vertex2 v1)
        {
            return (a == v0 && b == v1) || (a == v1 && b == v0);
        }

        public bool HasVertexPosition(Vector2 pos)
        {
            return a.pos == pos || b.pos == pos;
        }
    }

    public class Contour2
    {
        public Polygon polygon;
        public List<Vertex2> vertices = new List<Vertex2>();
        public List<Edge2> edges = new List<Edge2>();
        public bool Closed = true;
        public bool isHole;

        public Contour2(Polygon polygon)
        {
            this.polygon = polygon;
        }

        public Vertex2 AddVertex(Vector2 pos)
        {
            // polygon.AddVertex makes the vertex; setting contour here is what Convex and Normal
            // rely on.
            var result = polygon.AddVertex(pos);
            result.contour = this;
            vertices.Add(result);
            return result;
        }

        public int NumVertices { get { return vertices.Count; } }
        public Vertex2 V0 { get { return vertices[0]; } }
        public Vertex2 V1 { get { return vertices[1]; } }
        public Vertex2 V2 { get { return vertices[2]; } }
        public Vertex2 LastVertex { get { return vertices[vertices.Count - 1]; } }

        /// <summary>
        /// Shoelace sum; positive for counter-clockwise order with Y pointing up.
        /// </summary>
        double SignedArea
        {
            get
            {
                double sum = 0;
                // Example: the square (0,0),(1,0),(1,1),(0,1) gives cross products 0, 1, 1, 0, so
                // the sum is 2 and the area is 1.
                for (var i = 0; i < vertices.Count; i++)
                    sum += vertices[i].pos.CrossProduct(vertices[(i + 1) % vertices.Count].pos);
                return sum / 2;
            }
        }

        /// <summary>
        /// Negative for a hole, so that summing a polygon's contours gives the area of its region.
        /// </summary>
        public double Area { get { return isHole ? -Math.Abs(SignedArea) : Math.Abs(SignedArea); } }

        /// <summary>
        /// A zero area, such as collinear points or fewer than three vertices, counts as
        /// counter-clockwise.
        /// </summary>
        public bool Clockwise { get { return SignedArea < 0; } }

        /// <summary>
        /// For a triangle: greater than 0 when pos lies strictly inside the circle through V0, V1
        /// and V2, 0 on it and less than 0 outside.
        /// </summary>
        public double TriContainsInCircumcircle(Vector2 pos)
        {
            // Reads only the first three vertices, so the contour needs at least three; shifting
            // them by pos reduces the in-circle determinant to this 3×3 expansion.
            Vector2 a = V0.pos - pos, b = V1.pos - pos, c = V2.pos - pos;
            var det = a.Dot(a) * b.CrossProduct(c) - b.Dot(b) * a.CrossProduct(c) + c.Dot(c) * a.CrossProduct(b);
            return Clockwise ? -det : det;
        }

        public bool SharesVertexWith(Contour2 r)
        {
            // Compares positions, not identity, so vertices of different contours at the same
            // point count as shared; the cost grows with the product of the vertex counts.
            return vertices.Any(v => r.vertices.Any(rv => rv.pos == v.pos));
        }

        IEnumerable<LineSegment2> Segments
        {
            get
            {
                // An open contour leaves out the segment from the last vertex back to the first.
                var count = Closed ? vertices.Count : vertices.Count - 1;
                for (var i = 0; i < count; i++)
                    yield return new LineSegment2(vertices[i].pos, vertices[(i + 1) % vertices.Count].pos);
            }
        }

        public Vector2 ClosestPointOnEdge(Vector2 point)
        {
            // With no segments (no vertices, or one vertex when open), ArgMin returns the default
            // Vector2, (0,0).
            return Segments.Select(s => s.NearestPointOnSegment(point)).ArgMin(p => p.Distance(point));
        }

        public double Distance(Vector2 point)
        {
            return ClosestPointOnEdge(point).Distance(point);
        }
    }
}
