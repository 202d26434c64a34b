/*
 * Plain data for a polyhedron: facets made of 3D contours, each of which can hold its tesselated
 * triangles as facets of their own. Only Facet computes anything: a normal from its first contour
 * and a mean position over all its vertices.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelsaTor
{
    public class Vertex
    {
        public Vector3 pos;
        public Vector3 Normal;
        public bool isRim;
    }

    public class Edge
    {
        public Vertex a;
        public Vertex b;
    }

    public class Contour3
    {
        public List<Vertex> Vertices = new List<Vertex>();
    }

    /// <summary>
    /// A planar face of a polyhedron, made of contours and tesselated into triangle facets.
    /// </summary>
    public class Facet
    {
        public List<Contour3> contours = new List<Contour3>();
        public List<Facet> tesselatedTriangles = new List<Facet>();

        /// <summary>
        /// Builds a new list on each call, flattening every contour in order, holes included.
        /// </summary>
        public List<Vertex> Vertices { get { return contours.SelectMany(c => c.Vertices).ToList(); } }

        /// <summary>
        /// Newell's normal of the first contour, of unit length.
        /// </summary>
        public Vector3 Normal
        {
            get
            {
                var vs = contours[0].Vertices;
                var n = Vector3.ZERO;
                // Sums the cross products of consecutive positions; the direction follows the
                // vertex order by the right-hand rule, and a degenerate contour sums to zero and
                // normalizes to NaN.
                for (var i = 0; i < vs.Count; i++)
                    n += vs[i].pos.CrossProduct(vs[(i + 1) % vs.Count].pos);
                return n.NormalizedCopy();
            }
        }

        public Vector3 CenterOfMass
        {
            get
            {
                var vs = Vertices;
                // A plain average of vertices, not the area centroid; a facet with no vertices
                // divides by zero.
                return vs.Aggregate(Vector3.ZERO, (sum, v) => sum + v.pos) / vs.Count;
            }
        }
    }

    public class Polyhedron
    {
        public List<Facet> Facets = new List<Facet>();
        public List<Edge> Edges = new List<Edge>();
        public bool useVertexNormals;
    }
}
