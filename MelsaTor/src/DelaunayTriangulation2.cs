/*
 * Builds a triangulation of 2D points by inserting them one at a time into a growing triangle
 * list. It starts from a large enclosing triangle. For each point it removes every triangle whose
 * circumcircle test is positive and keeps the edges of those triangles. It then drops the edges
 * that appear twice, which lie inside the removed region, and fans new triangles from the point to
 * the remaining boundary edges. Finally it discards triangles that touch the enclosing triangle
 * and builds the edges of the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaTor
{
    public class DelaunayTriangulation2
    {
        public static List<Polygon> Triangulate(List<Vector2> triangulationPoints)
        {
            // With fewer than three points no triangle can be formed, so the result is empty.
            if (triangulationPoints.Count < 3)
                return new List<Polygon>();

            var result = new List<Polygon>();

            // The enclosing triangle is the seed of the list. Every inserted point lies inside it,
            // so each insertion finds at least one triangle to replace.
            var superT = SuperTriangle(triangulationPoints);
            result.Add(superT);

            for (var i = 0; i < triangulationPoints.Count; i++)
            {
                var edgeBuffer = new List<Edge2>();
                // Walks backwards so that RemoveAt(j) does not shift the triangles that are still
                // to be checked.
                for (var j = result.Count - 1; j >= 0; j--)
                {
                    var triangle = result[j];
                    if (triangle.contours[0].TriContainsInCircumcircle(triangulationPoints[i]) > 0)
                    {
                        edgeBuffer.Add(new Edge2(triangle.contours[0].V0, triangle.contours[0].V1));
                        edgeBuffer.Add(new Edge2(triangle.contours[0].V1, triangle.contours[0].V2));
                        edgeBuffer.Add(new Edge2(triangle.contours[0].V2, triangle.contours[0].V0));
                        result.RemoveAt(j);
                    }
                }

                // delete edges that verticies overlap
                for (var edge1 = edgeBuffer.Count - 2; edge1 >= 0; edge1--)
                {
                    // An edge shared by two removed triangles appears twice in the buffer. Both
                    // copies are dropped, so only the outline of the removed region is left.
                    for (int edge2 = edgeBuffer.Count - 1; edge2 >= edge1 + 1; edge2--)
                    {
                        if (edgeBuffer[edge1].HasVertexPosition(edgeBuffer[edge2].a.pos) == true &&
                            edgeBuffer[edge1].HasVertexPosition(edgeBuffer[edge2].b.pos) == true)
                        {
                            // same positions
                            edgeBuffer.RemoveAt(edge2);
                            edgeBuffer.RemoveAt(edge1);
                            edge2--;
                        }
                    }
                }

                // Each outline edge joined to the new point forms one new triangle.
                for (var j = 0; j < edgeBuffer.Count; j++)
                {
                    result.Add(new Polygon(edgeBuffer[j].a.pos, edgeBuffer[j].b.pos, triangulationPoints[i]));
                }
            }

            // Triangles with a corner on the enclosing triangle exist only because of the seed, so
            // they are removed before edges are generated.
            for (var i = result.Count - 1; i >= 0; i--)
            {
                if (result[i].contours[0].SharesVertexWith(superT.contours[0]) == true)
                {
                    result.RemoveAt(i);
                }
            }

            foreach (var r in result)
                r.GenerateEdges();

            return result;
        }

        static Polygon SuperTriangle(List<Vector2> triangulationPoints)
        {
            // Finds the largest absolute coordinate over all points. For example, a largest value
            // of 5 gives corners (50,0), (0,50) and (-50,-50).
            double max = Math.Max(Math.Abs(triangulationPoints[0].X), Math.Abs(triangulationPoints[0].Y));
            for (var i = 1; i < triangulationPoints.Count; i++)
            {
                var x = Math.Abs(triangulationPoints[i].X);
                var y = Math.Abs(triangulationPoints[i].Y);
                if (x > max)
                    max = x;
                if (y > max)
                    max = y;
            }

            var v0 = new Vector2(10 * max, 0);
            var v1 = new Vector2(0, 10 * max);
            var v2 = new Vector2(-10 * max, -10 * max);

            return new Polygon(v0, v1, v2);
        }
    }
}
