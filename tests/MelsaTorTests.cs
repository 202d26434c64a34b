using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelsaTor;
using Xunit;

namespace Tests
{
    public class MelsaTorTests
    {
        internal static Polygon Square(double x, double y, double size)
        {
            var p = new Polygon();
            var c = p.CreateContour();
            c.AddVertex(new Vector2(x, y));
            c.AddVertex(new Vector2(x + size, y));
            c.AddVertex(new Vector2(x + size, y + size));
            c.AddVertex(new Vector2(x, y + size));
            return p;
        }

        static Polygon LShape()
        {
            var p = new Polygon();
            var c = p.CreateContour();
            foreach (var v in new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) })
                c.AddVertex(v);
            return p;
        }

        [Fact]
        public void SetOperationsGiveTheExpectedRegions()
        {
            var union = Polygon.Union(Square(0, 0, 2), Square(1, 1, 2));
            Assert.Single(union.contours);
            Assert.Equal(7, union.Area, 6);
            Assert.Equal(1, Polygon.Intersection(Square(0, 0, 2), Square(1, 1, 2)).Area, 6);
            Assert.Equal(6, Polygon.Xor(Square(0, 0, 2), Square(1, 1, 2)).Area, 6);

            var ring = Polygon.Difference(Square(0, 0, 10), Square(4, 4, 2));
            Assert.Equal(2, ring.contours.Count);
            Assert.Single(ring.contours, c => c.isHole);
            Assert.Equal(96, ring.Area, 6);

            var empty = new Polygon();
            Assert.Empty(Polygon.Intersection(empty, Square(0, 0, 1)).contours);
            Assert.Same(empty, Polygon.Difference(empty, Square(0, 0, 1)));
        }

        [Fact]
        public void TriangulationsCoverThePolygon()
        {
            foreach (var delaunay in new[] { false, true })
            {
                var triangles = LShape().TriangulateEarCutting(delaunay);
                Assert.Equal(4, triangles.Count);
                Assert.Equal(3, triangles.Sum(t => t.Area), 6);
                Assert.All(triangles, t => Assert.True(t.Area > 1e-9));
            }
            Assert.Equal(3, LShape().TriangulateGPC(false).Sum(t => t.Area), 6);

            var ring = Polygon.Difference(Square(0, 0, 10), Square(4, 4, 2));
            Assert.Equal(96, ring.TriangulateGPC(false).Sum(t => t.Area), 6);

            var l = LShape();
            l.Tesselate();
            Assert.Equal(4, l.tesselatedTriangles.Count);
            Assert.All(l.tesselatedTriangles.SelectMany(t => t.vertices), v => Assert.True(v.touchInt >= 0));
        }

        [Fact]
        public void DelaunayLeavesNoPointInsideACircumcircle()
        {
            var points = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 3), new Vector2(0, 3), new Vector2(1, 1) };
            var triangles = DelaunayTriangulation2.Triangulate(points);
            Assert.Equal(4, triangles.Count);
            Assert.Equal(12, triangles.Sum(t => t.Area), 6);
            foreach (var t in triangles)
                foreach (var p in points)
                    Assert.False(t.contours[0].TriContainsInCircumcircle(p) > 1e-9);
            Assert.Empty(DelaunayTriangulation2.Triangulate(points.Take(2).ToList()));
        }

        [Fact]
        public void PolygonMeasuresAndEdits()
        {
            var p = Square(0, 0, 2);
            Assert.Equal(4, p.Area, 9);
            Assert.Equal(1, p.Distance(new Vector2(1, 3)), 9);
            Assert.Equal(new Vector2(2, 1), Polygon.Union(Square(0, 0, 2), Square(5, 0, 2)).ClosestPointOnEdge(new Vector2(2.5, 1)));
            Assert.Equal(new Vector2(2, 2), p.FindClosestVertex(new Vector2(3, 3)).pos);
            Assert.Null(new Polygon().FindClosestVertex(Vector2.ZERO));

            var copy = new Polygon(p);
            Assert.True(copy.SamePoints(p));
            copy.Translate(new Vector2(1, 0));
            Assert.False(copy.SamePoints(p));
            Assert.Equal(new Vector2(1, 0), copy.contours[0].V0.pos);
            copy.ApplyTransformation(new Matrix2x2(0, -1, 1, 0));
            Assert.Equal(new Vector2(0, 1), copy.contours[0].V0.pos);

            var clockwise = p.contours[0].Clockwise;
            p.Reverse();
            Assert.NotEqual(clockwise, p.contours[0].Clockwise);

            var repeated = Square(0, 0, 1);
            repeated.contours[0].AddVertex(new Vector2(0, 1));
            repeated.DeleteRepeatedVertices();
            Assert.Equal(4, repeated.contours[0].NumVertices);

            var open = Square(0, 0, 1);
            open.contours[0].Closed = false;
            open.GenerateEdges();
            Assert.Equal(3, open.edges.Count);
            Assert.Equal(2, open.contours[0].V1.connectedEdges.Count);
        }

        [Fact]
        public void XmlRoundTripKeepsPointsAndClosedFlags()
        {
            var p = Polygon.Union(Square(0, 0, 2), Square(5, 0, 1));
            p.contours[1].Closed = false;
            p.GenerateEdges();
            var serializer = new XmlSerializer(typeof(Polygon));
            var writer = new StringWriter();
            serializer.Serialize(writer, p);
            var back = (Polygon)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.True(back.SamePoints(p));
            Assert.Equal(new[] { true, false }, back.contours.Select(c => c.Closed));
            Assert.Equal(p.edges.Count, back.edges.Count);
        }

        [Fact]
        public void LinesSegmentsAndBoxes()
        {
            var s = new LineSegment2(new Vector2(0, 0), new Vector2(2, 2));
            Assert.True(s.Intersects(new LineSegment2(new Vector2(0, 2), new Vector2(2, 0))));
            Assert.False(s.Intersects(new LineSegment2(new Vector2(3, 0), new Vector2(3, 5))));
            Vector2 pos;
            Assert.True(s.Intersects(new Line2(new Vector2(0, 1), new Vector2(1, 0)), out pos));
            Assert.Equal(new Vector2(1, 1), pos);
            Assert.False(s.Intersects(new Line2(new Vector2(0, 1), new Vector2(1, 1))));
            Assert.True(s.ContainsPoint(new Vector2(1, 1)));
            Assert.False(s.ContainsPoint(new Vector2(1, 1.1)));
            Assert.Equal(new Vector2(2, 2), s.NearestPointOnSegment(new Vector2(5, 3)));
            Assert.Equal(0.5, s.GetFraction(new Vector2(1, 1)), 9);

            var line = new Line(new Vector3(0, 0, 0), new Vector3(0, 0, 5));
            Assert.True(line.ContainsPoint(new Vector3(0, 0, -3)));
            Assert.True(line.Collinear(new Line(new Vector3(0, 0, 7), new Vector3(0, 0, -1))));
            Assert.False(line.Collinear(new Line(new Vector3(1, 0, 0), new Vector3(0, 0, 1))));

            var box = new BoundingBox3();
            box.AddPoint(new Vector3(0, 0, 0));
            box.AddPoint(new Vector3(2, 4, 6));
            Assert.Equal(new Vector3(1, 2, 3), box.Center);
            Assert.Equal(8, box.Area);
            Assert.True(box.ContainsPoint(new Vector3(2, 4, 6)));
            var other = new BoundingBox3();
            other.AddPoint(new Vector3(2, 0, 0));
            other.AddPoint(new Vector3(3, 1, 1));
            Assert.False(box.Intersects(other));
        }

        [Fact]
        public void ObjSurvivesSaveAndLoad()
        {
            var mesh = Mesh.LoadObj("data/twoparts.obj", new Vector3(2, 2, 2));
            Assert.Equal(2, mesh.submeshes.Count);
            Assert.Equal(4, mesh.vertices.Count);
            Assert.Equal(new Vector3(2, 2, 0), mesh.boundingBox.max);
            Assert.Equal(128, mesh.submeshes[1].material.shininess);

            var file = Path.Combine(Path.GetTempPath(), "melsator-saved.obj");
            mesh.Save(file);
            var back = Mesh.LoadObj(file, new Vector3(1, 1, 1));
            Assert.Equal(new[] { 1, 1 }, back.submeshes.Select(s => s.triangles.Count));
            Assert.Equal(new MyColor(0, 0, 1, 1), back.submeshes[1].material.diffuse);
            Assert.Equal(mesh.submeshes[0].triangles[0].vertices.Select(v => v.pos), back.submeshes[0].triangles[0].vertices.Select(v => v.pos));
            Assert.Single(Mesh.LoadObj("data/nogroup.obj", new Vector3(1, 1, 1)).submeshes[0].triangles);
            // Files that another reader holds open still load
            using (File.Open("data/twoparts.obj", FileMode.Open, FileAccess.Read, FileShare.Read))
            using (File.Open("data/twoparts.mtl", FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.NotNull(Mesh.LoadObj("data/twoparts.obj", new Vector3(1, 1, 1)));

            var errors = Logging.messages.Count;
            Assert.Null(Mesh.LoadObj("data/missing.obj", new Vector3(1, 1, 1)));
            Assert.Contains("missing.obj", Logging.messages[errors]);
        }

        [Fact]
        public void LogsKeepMessagesAndTellListeners()
        {
            var heard = new List<Color>();
            var log = new Log();
            log.MessageAdded += (color, text) => heard.Add(color);
            log.RecoverableError("bad");
            log.DebugMessage("detail");
            Assert.Equal(new[] { "bad", "detail" }, log.messages);
            Assert.Equal(new[] { Color.Red, Color.Gray }, heard);

            MessageAddedDelegate listener = (color, text) => heard.Add(color);
            Logging.MessageAdded += listener;
            Logging.LogMessage("global");
            Logging.MessageAdded -= listener;
            Assert.Equal(Color.Black, heard.Last());
            Assert.Equal("global", Logging.messages.Last());
        }

        [Fact]
        public void ColoursConvertAndEventsFireInPriorityOrder()
        {
            MyColor c = Color.FromArgb(255, 255, 0, 0);
            Assert.Equal(new MyColor(1, 0, 0, 1), c);
            Assert.Equal(0x0000FF, c.BGR);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), c.SystemDrawingColor);
            Assert.True(MyColor.White == Color.White);
            Assert.True(MyColor.White != Color.Red);

            var order = new List<int>();
            var e = new PrioritizedEvent<Action<int>>();
            e.AddDelegate(i => order.Add(i * 10), 5);
            e.AddDelegate(i => order.Add(i), 1);
            e.Fire(2);
            Assert.Equal(new[] { 2, 20 }, order);
        }
    }
}
