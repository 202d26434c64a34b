// MelsaTor's short example: opens an OpenGL window with SDL, loads an OBJ mesh with its material
// and texture, clips two polygons and tesselates the result, draws both, reads the frame back
// and prints how many pixels were drawn.
using System;
using System.IO;
using System.Linq;
using MelsaTor;
using Tao.OpenGl;
using Tao.Sdl;

namespace MelsaTorExample
{
    static class Program
    {
        const int Size = 200;

        /// <summary>
        /// Corners go (x,y), (x+size,y), (x+size,y+size), (x,y+size); the shoelace area is
        /// positive, so Contour2 counts this contour as counter-clockwise.
        /// </summary>
        static Polygon Square(double x, double y, double size)
        {
            var result = new Polygon();
            var contour = result.CreateContour();
            contour.AddVertex(new Vector2(x, y));
            contour.AddVertex(new Vector2(x + size, y));
            contour.AddVertex(new Vector2(x + size, y + size));
            contour.AddVertex(new Vector2(x, y + size));
            return result;
        }

        static void Main()
        {
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
            Sdl.SDL_SetVideoMode(Size, Size, 32, Sdl.SDL_OPENGL);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            // Maps 0 to Size in both axes to pixels, with top 0 and bottom Size, so Y grows
            // downwards on screen.
            Gl.glOrtho(0, Size, Size, 0, -100, 100);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);

            var sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample", "sample.obj");
            var mesh = Mesh.LoadObj(sample, new Vector3(50, 50, 50));
            Gl.glPushMatrix();
            // Draws the mesh offset by (130,70); the push and pop keep the offset off the polygon
            // drawn afterwards.
            Gl.glTranslated(130, 70, 0);
            mesh.RenderGL(1);
            Gl.glPopMatrix();

            // The squares overlap over 50..80 on both axes, so the union covers 2 × 3600 - 900 =
            // 6300 square units.
            var shape = Polygon.Union(Square(20, 20, 60), Square(50, 50, 60));
            shape.Tesselate();
            sGl.RenderPolygon(shape, new MyColor(1, 0.5, 0, 1), 2, MyColor.White);

            var pixels = new byte[Size * Size * 3];
            Gl.glReadPixels(0, 0, Size, Size, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, pixels);
            // The clear color is left at OpenGL's default black, so a pixel counts as drawn when
            // any of its three bytes is non-zero.
            var drawn = Enumerable.Range(0, Size * Size).Count(i => pixels[i * 3] + pixels[i * 3 + 1] + pixels[i * 3 + 2] > 0);
            // The texture is read from the first submesh only.
            Console.WriteLine("Mesh of " + mesh.submeshes.Sum(s => s.triangles.Count) + " triangles textured with "
                + mesh.submeshes[0].material.texture + ", polygon of " + shape.tesselatedTriangles.Count + " triangles");
            Console.WriteLine("Drew " + drawn + " of " + Size * Size + " pixels");
            Sdl.SDL_Quit();
        }
    }
}
