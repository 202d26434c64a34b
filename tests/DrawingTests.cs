using MelsaTor;
using Tao.OpenGl;
using Xunit;
using static Tests.GlWindow;
using static Tests.MelsaTorTests;

namespace Tests
{
    public class DrawingTests
    {
        [Fact]
        public void MeshAndFilledPolygonAreDrawnWhereExpected()
        {
            Run(() =>
            {
                // A group without usemtl draws with the default material
                Mesh.LoadObj("data/nogroup.obj", new Vector3(1, 1, 1)).RenderGL(1);
                var mesh = Mesh.LoadObj("data/twoparts.obj", new Vector3(20, 20, 20));
                Gl.glTranslated(4, 24, 0);
                mesh.RenderGL(1);
                Gl.glLoadIdentity();
                var square = Square(40, 40, 16);
                square.Tesselate();
                sGl.RenderPolygon(square, MyColor.White);

                Assert.True(Drawn(8, 20));
                Assert.True(Drawn(20, 8));
                Assert.True(Drawn(48, 48));
                Assert.False(Drawn(30, 30));
                Assert.False(Drawn(60, 48));
            });
        }

        [Fact]
        public void ShapesFollowTheirAxisAndExpandedPolygonsGrow()
        {
            Run(() =>
            {
                sGl.glTranslate(new Vector3(1, 2, 3));
                var modelview = sGl.GetModelviewMatrix();
                Assert.Equal(1, modelview[0, 3]);
                Assert.Equal(3, modelview[2, 3]);
                Gl.glLoadIdentity();

                sGl.Cylinder(new Vector3(4, 10, 0), new Vector3(40, 10, 0), 3);
                sGl.RoundedCylinder(new Vector3(10, 20, 0), new Vector3(10, 40, 0), 3);
                sGl.Sphere(new Vector3(50, 10, 0), 4);
                sGl.glColor(MyColor.White);
                sGl.Line(new Vector3(20, 50, 0), new Vector3(60, 50, 0));
                var square = Square(30, 20, 10);
                square.Tesselate();
                sGl.RenderPolygonExpanded(square, 3, MyColor.White);

                Assert.True(Drawn(30, 10));
                Assert.False(Drawn(30, 16));
                Assert.True(Drawn(10, 42));
                Assert.False(Drawn(16, 30));
                Assert.True(Drawn(50, 10));
                Assert.True(Drawn(40, 50));
                Assert.True(Drawn(28, 25));
                Assert.True(Drawn(35, 25));
                Assert.False(Drawn(25, 25));
            });
        }

        [Fact]
        public void TexturesLoadOnceAndDraw()
        {
            Run(() =>
            {
                var texture = sGl.FindOrLoadTexture("data/white.png");
                Assert.Equal(new Vector2(4, 4), texture.size);
                Assert.True(texture.id > 0);
                Assert.Same(texture, sGl.FindOrLoadTexture("data/white.png"));

                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.id);
                sGl.DrawTexturedRectangle(new BoundingBox2(new Vector2(10, 10), new Vector2(20, 20)));
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Assert.True(Drawn(15, 15));
                Assert.False(Drawn(25, 15));
            });
        }

        [Fact]
        public void OneFacetPolyhedronIsDrawn()
        {
            Run(() =>
            {
                var a = new Vertex { pos = new Vector3(10, 10, 0) };
                var b = new Vertex { pos = new Vector3(50, 10, 0) };
                var c = new Vertex { pos = new Vector3(10, 50, 0) };
                var facet = new Facet();
                facet.contours.Add(new Contour3 { Vertices = { a, b, c } });
                facet.tesselatedTriangles.Add(facet);
                var polyhedron = new Polyhedron { Facets = { facet }, Edges = { new Edge { a = new Vertex { pos = new Vector3(10, 55.5, 0) }, b = new Vertex { pos = new Vector3(50, 55.5, 0) } } } };
                sGl.RenderPolyhedron(polyhedron, MyColor.White, true, false, true, false, false, false);

                Assert.True(Drawn(15, 15));
                Assert.True(Drawn(30, 55));
                Assert.False(Drawn(45, 45));
            });
        }
    }
}
