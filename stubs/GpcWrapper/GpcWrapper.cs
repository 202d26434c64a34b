// Stand-in for GpcWrapper, the C# binding of the GPC polygon clipper, which no registry serves.
// Managed: it reads the caller's native polygon memory, hands clipping and triangulation to
// Clipper2 (even-odd fill), and writes each result in CoTaskMem that the free calls release, as
// the callers in MelsaTor's Polygon.cs expect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Clipper2Lib;

namespace GpcWrapper
{
    public enum GpcOperation
    {
        Difference,
        Intersection,
        XOr,
        Union
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct gpc_vertex
    {
        public double x;
        public double y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct gpc_vertex_list
    {
        public int num_vertices;
        public IntPtr vertex;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct gpc_polygon
    {
        public int num_contours;
        public IntPtr hole;
        public IntPtr contour;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct gpc_tristrip
    {
        public int num_strips;
        public IntPtr strip;
    }

    public static class GpcWrapper
    {
        /// <summary>
        /// Clipper2 rounds coordinates to this many decimal places, so results snap to 1e-8, while
        /// GPC computes on the doubles as given.
        /// </summary>
        const int Precision = 8;
        static readonly int VertexSize = Marshal.SizeOf(typeof(gpc_vertex));
        static readonly int ListSize = Marshal.SizeOf(typeof(gpc_vertex_list));

        public static void gpc_polygon_clip(GpcOperation op, ref gpc_polygon subject, ref gpc_polygon clip, ref gpc_polygon result)
        {
            var type = op == GpcOperation.Difference ? ClipType.Difference
                : op == GpcOperation.Intersection ? ClipType.Intersection
                : op == GpcOperation.XOr ? ClipType.Xor : ClipType.Union;
            var paths = Clipper.BooleanOp(type, Read(subject), Read(clip), FillRule.EvenOdd, Precision);
            result.num_contours = paths.Count;
            result.hole = Marshal.AllocCoTaskMem(Math.Max(1, paths.Count) * sizeof(int));
            Marshal.Copy(paths.Select(p => Clipper.IsPositive(p) ? 0 : 1).ToArray(), 0, result.hole, paths.Count);
            result.contour = WriteLists(paths);
        }

        /// <summary>
        /// Each triangle of the polygon's even-odd region becomes a strip of three vertices.
        /// </summary>
        public static void gpc_polygon_to_tristrip(ref gpc_polygon polygon, ref gpc_tristrip tristrip)
        {
            var region = Clipper.BooleanOp(ClipType.Union, Read(polygon), new PathsD(), FillRule.EvenOdd, Precision);
            PathsD triangles;
            if (Clipper.Triangulate(region, Precision, out triangles, true) != TriangulateResult.success)
                triangles = new PathsD();
            // GPC's strips can hold any number of vertices; here num_strips equals the triangle
            // count and each strip has three.
            tristrip.num_strips = triangles.Count;
            tristrip.strip = WriteLists(triangles);
        }

        public static void gpc_free_polygon(ref gpc_polygon polygon)
        {
            Free_gpc_polygon(polygon);
            polygon = new gpc_polygon();
        }

        public static void Free_gpc_polygon(gpc_polygon polygon)
        {
            for (var c = 0; c < polygon.num_contours; c++)
                Marshal.FreeCoTaskMem(ReadList(polygon.contour, c).vertex);
            Marshal.FreeCoTaskMem(polygon.contour);
            Marshal.FreeCoTaskMem(polygon.hole);
        }

        public static void gpc_free_tristrip(ref gpc_tristrip tristrip)
        {
            for (var s = 0; s < tristrip.num_strips; s++)
                Marshal.FreeCoTaskMem(ReadList(tristrip.strip, s).vertex);
            Marshal.FreeCoTaskMem(tristrip.strip);
            tristrip = new gpc_tristrip();
        }

        static gpc_vertex_list ReadList(IntPtr lists, int index)
        {
            return (gpc_vertex_list)Marshal.PtrToStructure(new IntPtr(lists.ToInt64() + index * ListSize), typeof(gpc_vertex_list));
        }

        static PathsD Read(gpc_polygon polygon)
        {
            var result = new PathsD();
            for (var c = 0; c < polygon.num_contours; c++)
            {
                var list = ReadList(polygon.contour, c);
                var path = new PathD();
                for (var v = 0; v < list.num_vertices; v++)
                {
                    var vertex = (gpc_vertex)Marshal.PtrToStructure(new IntPtr(list.vertex.ToInt64() + v * VertexSize), typeof(gpc_vertex));
                    path.Add(new PointD(vertex.x, vertex.y));
                }
                result.Add(path);
            }
            return result;
        }

        static IntPtr WriteLists(List<PathD> paths)
        {
            var lists = Marshal.AllocCoTaskMem(Math.Max(1, paths.Count) * ListSize);
            for (var c = 0; c < paths.Count; c++)
            {
                var list = new gpc_vertex_list();
                list.num_vertices = paths[c].Count;
                list.vertex = Marshal.AllocCoTaskMem(Math.Max(1, paths[c].Count) * VertexSize);
                for (var v = 0; v < paths[c].Count; v++)
                {
                    var vertex = new gpc_vertex { x = paths[c][v].x, y = paths[c][v].y };
                    Marshal.StructureToPtr(vertex, new IntPtr(list.vertex.ToInt64() + v * VertexSize), false);
                }
                Marshal.StructureToPtr(list, new IntPtr(lists.ToInt64() + c * ListSize), false);
            }
            return lists;
        }
    }
}
