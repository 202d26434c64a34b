/*
 * Models a planar polygon as a flat vertex list plus contours, with edges shared between them, and
 * offers triangulation, transforms and boolean clipping. Geometry comes in through constructors,
 * CreateContour or the serialization properties, and GenerateEdges then links vertices to edges.
 * TriangulateEarCutting works on a clockwise copy of the first contour and cuts ears until three
 * vertices remain, optionally flipping triangle pairs in MakeDelaunay. Boolean operations marshal
 * both polygons into native GPC structures through GpcPolygon, run the native clipper in Clip, and
 * read the result back through the gpc_polygon constructor before freeing all native memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaTor
{
    [Serializable]
    public class Polygon
    {
        /// <summary>
        /// The getter exports the positions of each contour. The setter appends a new contour for
        /// each array and does not clear existing contours, so it expects a freshly constructed
        /// instance.
        /// </summary>
        public Vector2[][] SerializationData
        {
            get
            {
                return contours.Select(c => c.vertices.Select(v => v.pos).ToArray()).ToArray();
            }
            set
            {
                foreach (var data in value)
                {
                    var c = CreateContour();
                    foreach (var v in data)
                        c.AddVertex(v);
                }
            }
        }

        /// <summary>
        /// Closed flags match contours by index. The setter must run after SerializationData has
        /// created the contours, or contours[i] goes out of range.
        /// </summary>
        public bool[] SerializationData2
        {
            get
            {
                return contours.Select(c => c.Closed).ToArray();
            }
            set
            {
                for (var i = 0; i < value.Length; i++)
                    contours[i].Closed = value[i];
            }
        }

        /// <summary>
        /// On load, true rebuilds the edges from the contours, so it depends on the contours being
        /// restored first. False does nothing.
        /// </summary>
        public bool SerializationEdgesGenerated
        {
            get
            {
                return edges.Count > 0;
            }
            set
            {
                if (value)
                    GenerateEdges();
            }
        }

        /// <summary>
        /// Builds a new instance on every access: one contour with corners at plus and minus
        /// 1,000,000, listed in the order (-,-), (-,+), (+,+), (+,-).
        /// </summary>
        public static Polygon HugeSquare
        {
            get
            {
                var result = new Polygon();
                var contour=result.CreateContour();

                contour.AddVertex(new Vector2(-1000000, -1000000));
                contour.AddVertex(new Vector2(-1000000, 1000000));
                contour.AddVertex(new Vector2(1000000, 1000000));
                contour.AddVertex(new Vector2(1000000, -1000000));

                return result;
            }
        }

        public double Area
        {
            get
            {
                return contours.Sum(c => c.Area);
            }
        }

        /// <summary>
        /// These lists are skipped by XML serialization. The three Serialization properties carry
        /// contour positions, closed flags and the edge state instead, while tesselatedTriangles is
        /// serialized directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Vertex2> vertices=new List<Vertex2>();
        [System.Xml.Serialization.XmlIgnore]
        public List<Edge2> edges = new List<Edge2>();
        [System.Xml.Serialization.XmlIgnore]
        public List<Contour2> contours = new List<Contour2>();
        public List<Polygon> tesselatedTriangles = new List<Polygon>();

        public Polygon()
        {
            
        }

        /// <summary>
        /// Copies tesselated triangles recursively, and copies each contour by its positions and
        /// Closed flag. Edges are not copied, so call GenerateEdges on the copy if edges are
        /// needed.
        /// </summary>
        public Polygon(Polygon r)
        {
            foreach (Polygon triangle in r.tesselatedTriangles)
            {
                Polygon polyClone = new Polygon(triangle);
                tesselatedTriangles.Add(polyClone);
            }

            foreach (Contour2 oldContour in r.contours)
            {
                var newContour = CreateContour();
                newContour.Closed = oldContour.Closed;

                foreach (Vertex2 oldVertex in oldContour.vertices)
                {
                    newContour.AddVertex(oldVertex.pos);
                }
            }
        }

        /// <summary>
        /// Fills only the flat vertex list and creates no contour. Members that read contours, such
        /// as Area, Distance or TriangulateEarCutting, see nothing from these points.
        /// </summary>
        public Polygon(IEnumerable<Vector2> points)
        {
            foreach (Vector2 pos in points)
                AddVertex(pos);
        }

        public Polygon(Vertex2 v0, Vertex2 v1, Vertex2 v2)
        {
            var c = CreateContour();
            c.AddVertex(v0.pos);
            c.AddVertex(v1.pos);
            c.AddVertex(v2.pos);
        }

        public Polygon(Vector2 v0, Vector2 v1, Vector2 v2)
        {
            var c = CreateContour();
            c.AddVertex(v0);
            c.AddVertex(v1);
            c.AddVertex(v2);
        }

        /// <summary>
        /// A contour of n vertices yields n-1 edges when open and n when closed, and the modulo
        /// closes the last edge back to vertex 0. For example, 4 closed vertices give 0-1, 1-2, 2-3
        /// and 3-0. An empty contour gives no edges. The polygon edge list is cleared first, but
        /// each contour's edges and each vertex's connectedEdges are only appended to.
        /// </summary>
        public void GenerateEdges()
        {
            edges.Clear();

            foreach (Contour2 c in contours)
            {
                var ec = c.vertices.Count - 1;
                if (c.Closed)
                    ec++;

                for (var i = 0; i < ec; i++)
                {
                    var a = c.vertices[i];
                    var b = c.vertices[(i+1) % c.vertices.Count];

                    // Reuses an existing edge with the same endpoints, so an edge shared by two
                    // contours is stored once in the polygon's list.
                    var e = FindOrGenerateEdge(a, b);
                    c.edges.Add(e);

                    a.connectedEdges.Add(e);
                    b.connectedEdges.Add(e);
                }
            }
        }

        /// <summary>
        /// Registers the contour in contours before returning it, so the caller can fill it in
        /// place.
        /// </summary>
        public Contour2 CreateContour()
        {
            var result = new Contour2(this);
            contours.Add(result);
            return result;
        }

        public Vertex2 AddVertex(Vector2 pos)
        {
            var result = new Vertex2(this, pos);
            vertices.Add(result);
            return result;
        }

        /// <summary>
        /// Inserts into the flat vertex list only, at the given index, shifting later vertices up.
        /// </summary>
        public Vertex2 InsertVertex(int index, Vector2 pos)
        {
            var result = new Vertex2(this, pos);
            vertices.Insert(index, result);
            return result;
        }

        /// <summary>
        /// Matches positions by exact equality with a linear search, so nearly equal positions
        /// create separate vertices.
        /// </summary>
        public Vertex2 FindOrGenerateVertex(Vector2 pos)
        {
            var result = vertices.FirstOrDefault(vCheck => vCheck.pos == pos);
            if (result == null)
            {
                result = new Vertex2(this, pos);
                vertices.Add(result);
            }
            return result;
        }

        public Edge2 FindOrGenerateEdge(Vertex2 a, Vertex2 b)
        {
            var result = edges.FirstOrDefault(eCheck => eCheck.HasVertices(a, b));
            if (result == null)
            {
                result = new Edge2();
                result.a = a;
                result.b = b;
                this.edges.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Resets only the flat vertices and the edges. Contours and tesselatedTriangles keep their
        /// contents.
        /// </summary>
        public void Clear()
        {
            vertices.Clear();
            edges.Clear();
        }

        /// <summary>
        /// Returns a new array of the flat vertex positions, so changing it leaves the polygon
        /// unchanged.
        /// </summary>
        public Vector2[] Positions
        {
            get
            {
                Vector2[] result=new Vector2[vertices.Count];
                for (int i=0; i<vertices.Count; i++)
                    result[i]=vertices[i].pos;
                return result;
            }
        }

        /// <summary>
        /// Flips the order of the flat list and of each contour in place, which reverses the
        /// winding. The edge lists are left as they are.
        /// </summary>
        public void Reverse()
        {
            vertices.Reverse();
            foreach (var contour in contours)
                contour.vertices.Reverse();
        }

        /// <summary>
        /// Keeps a vertex only when the next vertex, wrapping at the end, has a different position,
        /// so the last vertex of each run of equal positions survives. For example, A,A,B,A becomes
        /// A,B because the final A matches the first. Contours with fewer than two vertices are
        /// skipped, and a contour whose vertices all share one position becomes empty.
        /// </summary>
        public void DeleteRepeatedVertices()
        {
            foreach (var contour in contours)
            {
                if (contour.vertices.Count < 2) continue;
                
                var newVertices = new List<Vertex2>();
                for (var index = 0; index < contour.vertices.Count; index++)
                {
                    var thisV = contour.vertices[index];
                    var nextV = contour.vertices[(index + 1)%contour.vertices.Count];
                    if (nextV.pos != thisV.pos)
                        newVertices.Add(thisV);
                }
                contour.vertices = newVertices;
            }
        }

        public bool HasVertexPosition(Vector2 pos)
        {
            return vertices.Any(v => v.pos == pos);
        }

        /// <summary>
        /// Shifts the flat vertices and the vertices of every tesselated triangle, so a
        /// tessellation made earlier stays aligned without a new Tesselate call.
        /// </summary>
        public void Translate(Vector2 offset)
        {
            foreach (var v in vertices)
                v.pos += offset;
            foreach (var p in tesselatedTriangles)
                foreach (var v in p.vertices)
                    v.pos += offset;
        }

        public void ApplyTransformation(Matrix2x2 M)
        {
            foreach (var v in vertices)
                v.pos = M * v.pos;
            foreach (var p in tesselatedTriangles)
                foreach (var v in p.vertices)
                    v.pos = M * v.pos;
        }

        /// <summary>
        /// Replaces any earlier tessellation with an ear-cutting result, without Delaunay flipping.
        /// </summary>
        public void Tesselate()
        {
            tesselatedTriangles.Clear();
            tesselatedTriangles = TriangulateEarCutting(false);
        }

        /// <summary>
        /// Compares contours in order and vertex by vertex from index 0. The same outline starting
        /// at another vertex, or wound the other way, counts as different.
        /// </summary>
        public bool SamePoints(Polygon b)
        {
            if (contours.Count != b.contours.Count) return false;

            for (var i = 0; i < contours.Count; i++)
            {
                if (contours[i].NumVertices != b.contours[i].NumVertices) return false;
                for (var j = 0; j < contours[i].NumVertices; j++)
                {
                    if (contours[i].vertices[j].pos != b.contours[i].vertices[j].pos) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A triangle counts as an ear when no other vertex whose Convex is false lies inside it.
        /// The three corner vertices are excluded by reference.
        /// </summary>
        protected static bool IsEar(Contour2 c, Vertex2 v0, Vertex2 v1, Vertex2 v2)
        {
            return !c.vertices.Any(v =>
                v != v0 && v != v1 && v != v2 &&
                v.Convex == false &&
                GeometryFuncs.TriangleContainsPoint(
                    v0.pos, v1.pos, v2.pos, v.pos
                )
            );
        }

        /// <summary>
        /// Among convex vertices that form ears, picks the one whose triangle has the largest
        /// smallest angle, computed with the law of cosines. For example, an equilateral ear scores
        /// about 1.047 radians, and a thin sliver scores near zero. A zero-length side makes the
        /// angles NaN, and NaN never beats the current best. Returns -1 when no ear exists.
        /// </summary>
        protected static int FindEar(Contour2 c)
        {
            double bestIterationValue = double.MinValue;
            var bestIterationIndex = -1;
            for (var i = 0; i < c.vertices.Count; i++)
            {
                if (c.vertices[i].Convex == true)
                {
                    var v0 = c.vertices[(i - 1 + c.vertices.Count) % c.vertices.Count];
                    var v1 = c.vertices[i];
                    var v2 = c.vertices[(i + 1) % c.vertices.Count];

                    if (IsEar(c, v0, v1, v2))
                    {
                        var d01 = v0.pos.Distance(v1.pos);
                        var d02 = v0.pos.Distance(v2.pos);
                        var d12 = v1.pos.Distance(v2.pos);

                        var angA = Math.Acos((Math.Pow(d02, 2) + Math.Pow(d12, 2) - Math.Pow(d01, 2)) / (2 * d02 * d12));
                        var angB = Math.Acos((Math.Pow(d01, 2) + Math.Pow(d12, 2) - Math.Pow(d02, 2)) / (2 * d01 * d12));
                        var angC = Math.Acos((Math.Pow(d01, 2) + Math.Pow(d02, 2) - Math.Pow(d12, 2)) / (2 * d01 * d02));

                        var value = Math.Min(angA, Math.Min(angB, angC));
                        if (value > bestIterationValue)
                        {
                            bestIterationValue = value;
                            bestIterationIndex = i;
                        }
                    }
                }
            }

            return bestIterationIndex;
        }

        /// <summary>
        /// Works only on the first contour and needs at least one contour. The contour is copied
        /// and made clockwise first, so this polygon is never changed except for the touchInt
        /// values written on the result.
        /// </summary>
        public List<Polygon> TriangulateEarCutting(bool delaunay)
        {
            var ccPoly = new Polygon(this);
            if (!ccPoly.contours[0].Clockwise) ccPoly.Reverse();

            if (ccPoly.contours[0].vertices.Count < 3)
                return new List<Polygon>();
            // A triangle needs no cutting, so a copy of it is returned as the only result.
            if (ccPoly.contours[0].vertices.Count == 3)
                return new List<Polygon> { new Polygon(ccPoly) };

            List<Polygon> result = new List<Polygon>();
            Polygon workingCC = new Polygon(ccPoly);
            Contour2 currentContour = workingCC.contours[0];
            // Each pass cuts off one ear and rebuilds a fresh working polygon without the ear
            // vertex, so a contour of n vertices gives n-3 cut triangles plus the final remainder.
            while (currentContour.vertices.Count > 3)
            {
                var earIndex = FindEar(currentContour);
                // With no ear left, the triangles cut so far are returned as they are. The
                // remainder, the Delaunay step and the touchInt values are all skipped.
                if (earIndex == -1)
                {
                    return result;
                }

                Polygon newTrianglePoly = new Polygon();
                var newContour = newTrianglePoly.CreateContour();

                // Neighbour indices wrap around. For example, with 5 vertices and an ear at 0, the
                // triangle uses vertices 4, 0 and 1.
                var minusOne = (earIndex - 1 + currentContour.vertices.Count) % currentContour.vertices.Count;
                var neutral = earIndex;
                var plusOne = (earIndex + 1) % currentContour.vertices.Count;
                newContour.AddVertex(currentContour.vertices[minusOne].pos);
                newContour.AddVertex(currentContour.vertices[neutral].pos);
                newContour.AddVertex(currentContour.vertices[plusOne].pos);

                result.Add(newTrianglePoly);

                var nextWorkingCC = new Polygon();
                var nextContourCW = nextWorkingCC.CreateContour();
                for (int i = 0; i < currentContour.vertices.Count; i++)
                {
                    if (i != earIndex)
                        nextContourCW.AddVertex(currentContour.vertices[i].pos);
                }

                workingCC = nextWorkingCC;
                currentContour = workingCC.contours[0];
            }

            // The last three vertices left form the final triangle.
            result.Add(workingCC);

            if (delaunay == true)
                MakeDelaunay(ccPoly, ref result);

            // touchInt records the index of the vertex in this polygon's flat list that has the
            // same position, or -1 when none matches.
            foreach (var p in result)
                foreach (var v in p.vertices)
                    v.touchInt = vertices.FindIndex(vCheck => vCheck.pos == v.pos);

            return result;
        }

        /// <summary>
        /// Enumerable.Min throws on a polygon without contours.
        /// </summary>
        public double Distance(Vector2 point)
        {
            return contours.Min(c => c.Distance(point));
        }

        public Vector2 ClosestPointOnEdge(Vector2 point)
        {
            return contours.Select(c => c.ClosestPointOnEdge(point)).ArgMin(p => p.Distance(point));
        }

        public Vertex2 FindClosestVertex(Vector2 point)
        {
            double f;
            return FindClosestVertex(point, out f);
        }

        /// <summary>
        /// Searches only the flat vertex list. A strict comparison keeps the first of equally close
        /// vertices. With no vertices, the result is null and the distance stays at
        /// double.MaxValue.
        /// </summary>
        public Vertex2 FindClosestVertex(Vector2 point, out double distance)
        {
            distance = double.MaxValue;
            Vertex2 result = null;

            foreach (Vertex2 v in vertices)
            {
                if (v.pos.Distance(point) < distance)
                {
                    distance = v.pos.Distance(point);
                    result = v;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a native gpc_polygon laid out as a hole-flag int array and an array of vertex
        /// lists, each pointing to an array of vertices. Pointers advance by Marshal.SizeOf of each
        /// struct. A polygon with no contours yields an empty Polygon.
        /// </summary>
        public Polygon(GpcWrapper.gpc_polygon poly)
        {
            if (poly.num_contours == 0)
                return;

            int[] isHoleIn = new int[poly.num_contours];

            // contour
            IntPtr ptrContour = poly.hole;
            // Hole flags are read as 32-bit ints, as GpcPolygon writes them.
            System.Runtime.InteropServices.Marshal.Copy(poly.hole, isHoleIn, 0, poly.num_contours);
            ptrContour = poly.contour;
            for (var contIndex = 0; contIndex < poly.num_contours; contIndex++)
            {
                var newContour = CreateContour();
                // A nonzero hole flag marks the contour as a hole.
                newContour.isHole = (isHoleIn[contIndex] == 0 ? false : true);
                var gpcVL =
                    (GpcWrapper.gpc_vertex_list)
                    System.Runtime.InteropServices.Marshal.PtrToStructure(ptrContour,
                        typeof(GpcWrapper.gpc_vertex_list));

                IntPtr ptrVertexList = gpcVL.vertex;
                for (var vertexIndex = 0; vertexIndex < gpcVL.num_vertices; vertexIndex++)
                {
                    var gpcV = (GpcWrapper.gpc_vertex)
                               System.Runtime.InteropServices.Marshal.
                                   PtrToStructure(ptrVertexList,
                                                  typeof(GpcWrapper.
                                                             gpc_vertex));
                    newContour.AddVertex(new Vector2(gpcV.x, gpcV.y));
                    // Pointer arithmetic through long steps one native struct at a time.
                    ptrVertexList = (IntPtr)((long)ptrVertexList + System.Runtime.InteropServices.Marshal.SizeOf(gpcV));
                }
                ptrContour = (IntPtr)((long)ptrContour + System.Runtime.InteropServices.Marshal.SizeOf(gpcVL));
            }
        }

        /// <summary>
        /// Each access allocates new CoTaskMem blocks for the hole flags, the contour array and
        /// every vertex array. The caller owns this memory and must free it, as Clip and
        /// GetUnoptimizedTriangles do with Free_gpc_polygon.
        /// </summary>
        protected GpcWrapper.gpc_polygon GpcPolygon
        {
            get
            {
                var result = new GpcWrapper.gpc_polygon();

                var n_contours = contours.Count;
                result.num_contours = n_contours;

                var isHole = new int[n_contours];
                for (var i = 0; i < n_contours; ++i)
                    isHole[i] = contours[i].isHole ? 1 : 0;

                result.hole = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(
                    n_contours * System.Runtime.InteropServices.Marshal.SizeOf(isHole[0])
                );
                System.Runtime.InteropServices.Marshal.Copy(isHole, 0, result.hole, n_contours);

                result.contour = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(
                    n_contours * System.Runtime.InteropServices.Marshal.SizeOf(
                        new GpcWrapper.gpc_vertex_list()
                    )
                );
                // k walks the contour array and j walks the current vertex array. Each struct is
                // written with fDeleteOld false because the blocks are freshly allocated and hold
                // nothing to release.
                var k = result.contour;
                for (var c = 0; c < contours.Count; c++)
                {
                    var gpc_vertices = new GpcWrapper.gpc_vertex_list();

                    gpc_vertices.num_vertices = contours[c].vertices.Count;
                    gpc_vertices.vertex = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(
                        contours[c].vertices.Count * System.Runtime.InteropServices.Marshal.SizeOf(
                            new GpcWrapper.gpc_vertex()
                        )
                    );

                    var j = gpc_vertices.vertex;
                    for (var i = 0; i < contours[c].vertices.Count; ++i)
                    {
                        var point = new GpcWrapper.gpc_vertex();
                        point.x = contours[c].vertices[i].pos.X;
                        point.y = contours[c].vertices[i].pos.Y;
                        System.Runtime.InteropServices.Marshal.
                            StructureToPtr(point, j, false);
                        j = (IntPtr)((long)j + System.Runtime.InteropServices.Marshal.SizeOf(point));
                    }
                    System.Runtime.InteropServices.Marshal.
                        StructureToPtr(gpc_vertices, k, false);
                    k = (IntPtr)((long)k + System.Runtime.InteropServices.Marshal.SizeOf(gpc_vertices));
                }
                return result;
            }
        }

        /// <summary>
        /// The result must be copied into a managed Polygon before any memory is freed, because the
        /// constructor reads the native memory. The inputs built by GpcPolygon are released with
        /// Free_gpc_polygon, while the result filled by gpc_polygon_clip is released with
        /// gpc_free_polygon.
        /// </summary>
        protected static Polygon Clip(GpcWrapper.GpcOperation op, Polygon a, Polygon b)
        {
            var result = new GpcWrapper.gpc_polygon();

            var gpcPolyA = a.GpcPolygon;
            var gpcPolyB = b.GpcPolygon;

            GpcWrapper.GpcWrapper.gpc_polygon_clip(op, ref gpcPolyA, ref gpcPolyB, ref result);

            var myResult = new Polygon(result);

            GpcWrapper.GpcWrapper.Free_gpc_polygon(gpcPolyA);
            GpcWrapper.GpcWrapper.Free_gpc_polygon(gpcPolyB);
            GpcWrapper.GpcWrapper.gpc_free_polygon(ref result);

            return myResult;
        }

        /// <summary>
        /// Converts the polygon to native form, asks GPC for triangle strips, and copies them into
        /// managed triangles before freeing both native structures.
        /// </summary>
        protected List<Polygon> GetUnoptimizedTriangles()
        {
            var unscaled = GpcPolygon;

            var tempStrip = new GpcWrapper.gpc_tristrip();
            GpcWrapper.GpcWrapper.gpc_polygon_to_tristrip(ref unscaled, ref tempStrip);
            var result = gpc_tristrip_ToPolygons(tempStrip);

            GpcWrapper.GpcWrapper.Free_gpc_polygon(unscaled);
            GpcWrapper.GpcWrapper.gpc_free_tristrip(ref tempStrip);

            return result;
        }

        /// <summary>
        /// A strip of n vertices gives n-2 triangles from consecutive triples. For example, 5
        /// vertices give (0,1,2), (1,2,3) and (2,3,4). A strip of fewer than three vertices gives
        /// none.
        /// </summary>
        static List<Polygon> gpc_tristrip_ToPolygons(GpcWrapper.gpc_tristrip gpc_strip)
        {
            var result = new List<Polygon>();

            var stripPtr = gpc_strip.strip;
            for (var slice = 0; slice < gpc_strip.num_strips; slice++)
            {
                var gpcV = (GpcWrapper.gpc_vertex_list)
                           System.Runtime.InteropServices.Marshal.PtrToStructure(stripPtr,
                                typeof(GpcWrapper.gpc_vertex_list)
                           );

                IntPtr ptrV = gpcV.vertex;

                List<Vector2> thisStrip = new List<Vector2>();
                for (var vertex = 0; vertex < gpcV.num_vertices; vertex++)
                {
                    GpcWrapper.gpc_vertex arrayData =
                        (GpcWrapper.gpc_vertex)
                        System.Runtime.InteropServices.Marshal.
                            PtrToStructure(ptrV,
                                           typeof(GpcWrapper.
                                                      gpc_vertex));


                    thisStrip.Add(new Vector2(arrayData.x, arrayData.y));

                    ptrV = (IntPtr)((long)ptrV + System.Runtime.InteropServices.Marshal.SizeOf(arrayData));
                }

                // a strip of 3 verticies forms one triangle, then each additional vertex forms a smaller triangle
                for (var i = 2; i < thisStrip.Count; i++)
                {
                    var p = new Polygon();
                    var c = p.CreateContour();
                    c.AddVertex(thisStrip[i - 2]);
                    c.AddVertex(thisStrip[i - 1]);
                    c.AddVertex(thisStrip[i]);
                    result.Add(p);
                }

                stripPtr = (IntPtr)((long)stripPtr + System.Runtime.InteropServices.Marshal.SizeOf(gpcV));
            }

            return result;
        }

        /// <summary>
        /// An empty operand makes the intersection empty, so a new empty polygon is returned
        /// without calling GPC.
        /// </summary>
        public static Polygon Intersection(Polygon a, Polygon b)
        {
            if (a.contours.Count == 0 || b.contours.Count == 0)
            {
                return new Polygon();
            }
            return Clip(GpcWrapper.GpcOperation.Intersection, a, b);
        }

        /// <summary>
        /// With one empty operand, the other operand itself is returned, not a copy.
        /// </summary>
        public static Polygon Union(Polygon a, Polygon b)
        {
            if (a.contours.Count == 0)
            {
                return b;
            }
            else
            {
                if (b.contours.Count == 0)
                {
                    return a;
                }
            }
            return Clip(GpcWrapper.GpcOperation.Union, a, b);
        }

        /// <summary>
        /// When either operand is empty, a itself is returned without calling GPC.
        /// </summary>
        public static Polygon Difference(Polygon a, Polygon b)
        {
            if (a.contours.Count == 0 || b.contours.Count == 0)
            {
                return a;
            }
            return Clip(GpcWrapper.GpcOperation.Difference, a, b);
        }

        /// <summary>
        /// Unlike the other operations, this one does not check for empty operands before calling
        /// Clip.
        /// </summary>
        public static Polygon Xor(Polygon a, Polygon b)
        {
            return Clip(GpcWrapper.GpcOperation.XOr, a, b);
        }

        /// <summary>
        /// Returns the GPC tristrip triangles without further processing.
        /// </summary>
        public List<Polygon> TriangulateGPC(bool delaunay)
        {
            return GetUnoptimizedTriangles();
        }

        /// <summary>
        /// Repeats passes until one makes no flip. Each pass builds a graph of unique positions and
        /// triangle sides, then looks for the first side shared by two triangles whose opposite
        /// angles sum above the threshold constant. Such a pair is replaced by the other diagonal,
        /// and the pass stops at once because the graph no longer matches the triangles.
        /// </summary>
        protected static void MakeDelaunay(Polygon poly, ref List<Polygon> triangles)
        {
            bool pass = false;
            while (pass == false)
            {
                pass = true;

                var triangleGraph = new Graph<Vector2>();

                foreach (var triangle in triangles)
                {
                    var n0 = triangleGraph.FindOrGenerateNode(triangle.vertices[0].pos);
                    var n1 = triangleGraph.FindOrGenerateNode(triangle.vertices[1].pos);
                    var n2 = triangleGraph.FindOrGenerateNode(triangle.vertices[2].pos);

                    triangleGraph.FindOrGenerateEdge(n0, n1);
                    triangleGraph.FindOrGenerateEdge(n1, n2);
                    triangleGraph.FindOrGenerateEdge(n2, n0);
                }

                for (var eI = 0; eI < triangleGraph.edges.Count; eI++)
                {
                    var e = triangleGraph.edges[eI];
                    Polygon A = null;
                    Polygon B = null;

                    foreach (var triangle in triangles)
                    {
                        // Takes the first two triangles that contain both endpoints of the side as
                        // the pair that shares it.
                        if (triangle.Positions.Contains(e.a.data) && triangle.Positions.Contains(e.b.data))
                        {
                            if (A == null) A = triangle;
                            else
                            {
                                B = triangle;
                                break; // so we can speed things up
                            }
                        }
                    }

                    if (B != null)
                    {
                        // Reorders the copied positions so that index 0 holds the vertex not on
                        // the shared side. For example, triangle (P,Q,R) with side P-R has Q at
                        // index 1, not on the side, so it swaps to (Q,P,R). With side Q-R nothing
                        // moves.
                        var Apos = A.Positions;
                        if (Apos[1] != e.a.data && Apos[1] != e.b.data)
                        {
                            Tools.Swap(ref Apos[0], ref Apos[1]);
                        }
                        else if (Apos[2] != e.a.data && Apos[2] != e.b.data)
                        {
                            Tools.Swap(ref Apos[0], ref Apos[2]);
                        }

                        var Bpos = B.Positions;
                        if (Bpos[1] != e.a.data && Bpos[1] != e.b.data)
                        {
                            Tools.Swap(ref Bpos[0], ref Bpos[1]);
                        }
                        else if (Bpos[2] != e.a.data && Bpos[2] != e.b.data)
                        {
                            Tools.Swap(ref Bpos[0], ref Bpos[2]);
                        }

                        // Measures the angle at each opposite vertex, which is passed as the
                        // middle argument.
                        double angA = GeometryFuncs.Angle(Apos[1], Apos[0], Apos[2]);
                        double angB = GeometryFuncs.Angle(Bpos[1], Bpos[0], Bpos[2]);
                        if (angA + angB > 3.1416926535897933)
                        {
                            pass = false;

                            // Rewrites only the flat vertex lists of both triangles, so the new
                            // diagonal runs between the two opposite vertices.
                            A.vertices.Clear();
                            A.AddVertex(Apos[0]);
                            A.AddVertex(Apos[1]);
                            A.AddVertex(Bpos[0]);

                            B.vertices.Clear();
                            B.AddVertex(Bpos[0]);
                            B.AddVertex(Apos[2]);
                            B.AddVertex(Apos[0]);

                            break;
                        }
                    }
                }
            }

            // Copies the flat vertices back into the first contour so that both lists hold the
            // same objects after the flips. Each triangle needs at least three vertices in each
            // list for this to work.
            foreach (var p in triangles)
                for (var i = 0; i < 3; i++)
                    p.contours[0].vertices[i] = p.vertices[i];
        }
    }
}
