/*
 * Wraps Tao OpenGL, GLU and DevIL calls in helpers for loading textures and drawing in immediate
 * mode. Textures are loaded through DevIL into GL texture names and cached in a static dictionary,
 * so FindOrLoadTexture loads each distinct path string once. Small wrappers turn the program's
 * vector, color and matrix types into GL calls, and the shape, polyhedron and polygon renderers
 * are built on them. Two static GLU quadrics are shared by every cylinder and sphere drawn. The
 * drawing methods issue GL commands directly, so they need a current GL context, and several of
 * them leave lighting disabled when they return.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.DevIl;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Linq;

namespace MelsaTor
{
    /// <summary>
    /// Describes a loaded texture: the GL texture name in id, the pixel size reported by DevIL, and
    /// the source path.
    /// </summary>
    public class TextureInfo
    {
        public int id;
        public Vector2 size;
        public string filename;

        /// <summary>
        /// Returns only the file name, so "textures/wall.png" shows as "wall.png".
        /// </summary>
        public override string ToString()
        {
            return Path.GetFileName(filename);
        }
    }

    public class sGl
    {
        /// <summary>
        /// The cache is keyed by the exact filename string, so two spellings of the same path
        /// produce two separate textures.
        /// </summary>
        static Dictionary<string, TextureInfo> loadedTextures = new Dictionary<string, TextureInfo>();

        static bool ilutInitialized = false;
        /// <summary>
        /// DevIL and ILUT are set up lazily on the first load, with ILUT told to produce OpenGL
        /// textures; the flag makes this setup run once.
        /// </summary>
        public static int LoadTexture(string filename, out Vector2 imageSize)
        {
            if (!ilutInitialized)
            {
                Il.ilInit();
                Ilut.ilutInit();
                Ilut.ilutRenderer(Ilut.ILUT_OPENGL);
                ilutInitialized = true;
            }

            if (!File.Exists(filename))
            {
                Logging.RecoverableError("File does not exist: " + filename +"\nCurrent directory: " + Directory.GetCurrentDirectory());
            }

            int newImage;

            Il.ilGenImages(1, out newImage);
            Il.ilBindImage(newImage);

            bool worked = Il.ilLoadImage(filename);

            if (!worked)
            {
                Logging.RecoverableError("Error loading image: " + filename);
            }

            // The size is read from the bound DevIL image, which is still alive at this point and
            // is deleted below.
            imageSize = new Vector2(Il.ilGetInteger(Il.IL_IMAGE_WIDTH), Il.ilGetInteger(Il.IL_IMAGE_HEIGHT));

            // ILUT builds a GL texture from the bound DevIL image; glGetError returns any pending
            // GL error, including one raised before this call.
            int imageID = Ilut.ilutGLBindTexImage();
            int val = Gl.glGetError();
            if (val != Gl.GL_NO_ERROR)
            {
                Logging.RecoverableError("Error binding image: " + filename);
            }

            // The GL texture holds its own pixel data, so the DevIL image can be freed now.
            Il.ilDeleteImage(newImage);

            return imageID;
        }

        static Glu.GLUquadric cylinderQuad = Glu.gluNewQuadric();
        static Glu.GLUquadric sphereQuad = Glu.gluNewQuadric();

        /// <summary>
        /// The overload above fills size through its out parameter, directly into the new
        /// TextureInfo.
        /// </summary>
        public static TextureInfo LoadTexture(string filename)
        {
            TextureInfo result = new TextureInfo();
            result.id = LoadTexture(filename, out result.size);
            result.filename = filename;

            return result;
        }

        /// <summary>
        /// Maps the whole texture onto rect; texture V is 1 at min.Y and 0 at max.Y, so V falls as
        /// Y rises.
        /// </summary>
        public static void DrawTexturedRectangle(BoundingBox2 rect)
        {
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2d(0, 1); Gl.glVertex2d(rect.min.X, rect.min.Y);
            Gl.glTexCoord2d(1, 1); Gl.glVertex2d(rect.max.X, rect.min.Y);
            Gl.glTexCoord2d(1, 0); Gl.glVertex2d(rect.max.X, rect.max.Y);
            Gl.glTexCoord2d(0, 0); Gl.glVertex2d(rect.min.X, rect.max.Y);
            Gl.glEnd();
        }

        /// <summary>
        /// The first request loads the file; later requests return the same cached TextureInfo
        /// instance.
        /// </summary>
        public static TextureInfo FindOrLoadTexture(string filename)
        {
            if (!loadedTextures.ContainsKey(filename))
            {
                loadedTextures[filename] = LoadTexture(filename);
            }

            return loadedTextures[filename];
        }

        public static void glColor(MyColor color)
        {
            Gl.glColor4d(color.R, color.G, color.B, color.A);
        }

        public static void glClearColor(MyColor color)
        {
            Gl.glClearColor((float)color.R, (float)color.G, (float)color.B, (float)color.A);
        }

        public static void glTranslate(Vector2 pos)
        {
            Gl.glTranslatef((float)pos.X, (float)pos.Y, 0);
        }

        public static void glTranslate(Vector3 pos)
        {
            Gl.glTranslatef((float)pos.X, (float)pos.Y, (float)pos.Z);
        }

        public static void glMaterial(int matName, MyColor color)
        {
            Gl.glMaterialfv(Gl.GL_FRONT, matName, new float[] { (float)color.R, (float)color.G, (float)color.B, (float)color.A });
        }

        public static void glTexCoords(Vector2 texCoords)
        {
            Gl.glTexCoord2d(texCoords.X, texCoords.Y);
        }

        /// <summary>
        /// Elements are written with the first index outermost, and glMultMatrixd reads
        /// column-major order, so matrix[i, j] becomes GL column i, row j; the callers below pass a
        /// Transpose to account for this.
        /// </summary>
        public static void glMultMatrix(Matrix4x4 matrix)
        {
            Gl.glMultMatrixd(new double[]
			{
				matrix[0, 0], matrix[0, 1], matrix[0, 2], matrix[0, 3], 
				matrix[1, 0], matrix[1, 1], matrix[1, 2], matrix[1, 3], 
				matrix[2, 0], matrix[2, 1], matrix[2, 2], matrix[2, 3], 
				matrix[3, 0], matrix[3, 1], matrix[3, 2], matrix[3, 3]
			});
        }

        /// <summary>
        /// glGetDoublev fills the array in column-major order, and the array goes to Matrix4x4
        /// unchanged.
        /// </summary>
        public static Matrix4x4 GetModelviewMatrix()
        {
            double[] matrix = new double[16];

            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, matrix);
            return new Matrix4x4(matrix);
        }

        /// <summary>
        /// Draws an open tube of the given radius from pointA to pointB by moving the origin to
        /// pointA and aligning the axes with the segment.
        /// </summary>
        public static void Cylinder(Vector3 pointA, Vector3 pointB, double radius)
        {
            // Lighting is on only while drawing and is off on return, whatever it was before the
            // call.
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glPushMatrix();

            glTranslate(pointA);
            glMultMatrix(Orientation.FromLine(pointB - pointA).MatrixForm.Transpose);
            // gluCylinder extends along +Z; a -90 degree turn about X maps (0,0,1) to (0,1,0), so
            // the tube follows the Y axis of the orientation frame.
            Gl.glRotatef(-90, 1, 0, 0);
            // The height is |B - A|, with 15 slices around the axis and 5 stacks along it.
            Glu.gluCylinder(cylinderQuad, radius, radius, (pointB - pointA).Length(), 15, 5);
            
            Gl.glPopMatrix();

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        public static void Sphere(Vector3 pos, double radius)
        {
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glPushMatrix();
            glTranslate(pos);
            Glu.gluSphere(sphereQuad, radius, 10, 10);
            Gl.glPopMatrix();

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Same tube as Cylinder, plus spheres of equal radius at both ends, giving rounded caps.
        /// </summary>
        public static void RoundedCylinder(Vector3 pointA, Vector3 pointB, double radius)
        {
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glPushMatrix();


            glTranslate(pointA);
            glMultMatrix(Orientation.FromLine(pointB - pointA).MatrixForm.Transpose);
            Gl.glRotatef(-90, 1, 0, 0);
            Glu.gluCylinder(cylinderQuad, radius, radius, (pointB - pointA).Length(), 15, 5);

            // The local origin is still at pointA here, so this is the first cap.
            Glu.gluSphere(sphereQuad, radius, 10, 10);
            
            // After the rotation, local Z runs along the tube axis, so moving by the length places
            // the second cap at pointB.
            Gl.glTranslated(0, 0, (pointB - pointA).Length());
            Glu.gluSphere(sphereQuad, radius, 10, 10);
            


            Gl.glPopMatrix();

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Must be called outside a glBegin/glEnd pair, since it opens its own GL_LINES batch.
        /// </summary>
        public static void Line(Vector3 a, Vector3 b)
        {
            Gl.glBegin(Gl.GL_LINES);

            glVertex(a);
            glVertex(b);

            Gl.glEnd();
        }
		
		public static void glVertex(Vector2 vert)
		{
			Gl.glVertex2d(vert.X, vert.Y);
		}

        public static void glVertex(Vector3 vert)
        {
            Gl.glVertex3d(vert.X, vert.Y, vert.Z);
        }

        public static void glVertex(double x, double y)
        {
            Gl.glVertex2d(x, y);
        }

        public static void glNormal(Vector3 n)
        {
            Gl.glNormal3d(n.X, n.Y, n.Z);
        }
		
		public static void glVertex(Point point)
		{
			Gl.glVertex2i(point.X, point.Y);
		}
		
		/// <summary>
		/// Draws a polyhedron in layers, each turned on by a flag: lit facets from their
		/// tessellated triangles, normal whiskers, edges, vertex points and rim segments. Later
		/// layers draw over earlier ones.
		/// </summary>
		public static void RenderPolyhedron(Polyhedron p, MyColor color, bool drawEdges, bool drawPoints, bool drawFacets, bool drawNormals, bool drawRims, bool debugMode)
		{
			// A fixed seed gives the same sequence on every call, so the debug facet colors stay
			// stable from frame to frame.
			Random rand = new Random(9999);
			
			if(drawFacets || debugMode)
			{
				// Sets a units offset of 3 for filled polygons, which takes effect only where
				// GL_POLYGON_OFFSET_FILL is enabled; it is reset to 0 after the facets.
				Gl.glPolygonOffset(0, 3);
				
				if(debugMode)
				{
					// The debug view draws every facet translucent, with no depth test and no
					// culling, so hidden facets show through.
					Gl.glDisable(Gl.GL_DEPTH_TEST);
					Gl.glEnable(Gl.GL_BLEND);
					Gl.glDisable(Gl.GL_CULL_FACE);
					Gl.glEnable(Gl.GL_LIGHTING);
					
					color.A = 0.25;
					
					// Emission is zeroed so the facets get their color only from the ambient and
					// diffuse terms set from color.
					Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_EMISSION, new float[4]);
					Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, new float[]{(float)color.R, (float)color.G, (float)color.B, (float)color.A});
	        		Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, new float[]{(float)color.R, (float)color.G, (float)color.B, (float)color.A});
						
					Gl.glColor4d(0.5, 0.5, 0.5, 0.25);
					
					Gl.glDisable(Gl.GL_DEPTH_TEST);
				}
				else
				{
					Gl.glEnable(Gl.GL_LIGHTING);
					Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_EMISSION, new float[4]);
					Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, new float[]{(float)color.R, (float)color.G, (float)color.B, (float)color.A});
	        		Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, new float[]{(float)color.R, (float)color.G, (float)color.B, (float)color.A});
	        		
	        		Gl.glColor4d(1, 1, 1, 1);
				}
				
				foreach(Facet f in p.Facets)
				{
					Vector3 dir = new Vector3(0, -rand.NextDouble()*30, 0);
					
					dir = Vector3.ZERO;
					
					// The facet normal applies to all of its triangles unless per-vertex normals
					// replace it below.
					glNormal(f.Normal);
					if(debugMode)
					{
						Gl.glColor4d(rand.NextDouble(), rand.NextDouble(), rand.NextDouble(), 0.5);
					}
					
					Gl.glBegin(Gl.GL_TRIANGLES);
					
					foreach(Facet tri in f.tesselatedTriangles)
					{
						// Only pieces whose first contour has exactly 3 vertices are sent, which
						// keeps the GL_TRIANGLES vertex count a multiple of three.
						if(tri.contours[0].Vertices.Count != 3)
							continue;
						
						for(int i = 0; i < 3; i++)
						{
							if(p.useVertexNormals)
								Gl.glNormal3d(tri.contours[0].Vertices[i].Normal.X, tri.contours[0].Vertices[i].Normal.Y, tri.contours[0].Vertices[i].Normal.Z);
							glVertex(tri.contours[0].Vertices[i].pos + dir);
						}
					}
					
					Gl.glEnd();
				}
				
				if(debugMode)
				{
					Gl.glEnable(Gl.GL_DEPTH_TEST);
				}
				
				Gl.glDisable(Gl.GL_LIGHTING);
				
				Gl.glPolygonOffset(0, 0);
			}
			
			// Each whisker runs from the facet's center of mass to five times its normal vector,
			// in green.
			if(drawNormals)
			{
				Gl.glColor3d(0, 1, 0);
				Gl.glLineWidth(3);
				Gl.glBegin(Gl.GL_LINES);
				foreach(Facet f in p.Facets)
				{
					Vector3 a = f.CenterOfMass;
					
					glVertex(a);
					glVertex(a + f.Normal*5);
				}
				Gl.glEnd();
			}
			
			debugMode = false;
			
			if(drawEdges || debugMode)
			{
				glColor(new MyColor(Color.CornflowerBlue));
				Gl.glLineWidth(2);
				Gl.glBegin(Gl.GL_LINES);
				foreach(Edge e in p.Edges)
				{
					Vector3 dir = Vector3.ZERO;
					
					glVertex(e.a.pos + dir);
					glVertex(e.b.pos + dir);
				}
				Gl.glEnd();
			}
			
			if(drawPoints || debugMode)
			{
				Gl.glPointSize(6);
				Gl.glBegin(Gl.GL_POINTS);
				// Vertices are visited per facet, so a vertex shared by several facets is emitted
				// once for each; rim vertices are yellow and the others blue.
				foreach(Facet f in p.Facets)
				{
					foreach(Vertex v in f.Vertices)
					{
						if(v.isRim)
						{
							Gl.glColor3d(1, 1, 0);
						}
						else
						{
							Gl.glColor3d(0, 0, 1);	
						}
						glVertex(v.pos);
					}
				}
				Gl.glEnd();
			}
			
			if(drawRims || debugMode)
			{
				glColor(new MyColor(Color.Green));
				Gl.glLineWidth(6);
				Gl.glPointSize(15);
				Gl.glBegin(Gl.GL_LINES);
				foreach(Facet f in p.Facets)
				{
					// A triangle side is drawn when both of its endpoints are rim vertices, which
					// also includes inner triangle sides that join two rim vertices.
					foreach (Facet tri in f.tesselatedTriangles)
					{
						for(int i = 0; i < 3; i++)
						{
							Vertex v, v2;
							
							v = tri.Vertices[i];
							// The modulo closes the loop: when i is 2 the side runs back to vertex
							// 0.
							v2 = tri.Vertices[(i+1)%3];
							if(v.isRim && v2.isRim)
							{
								Vector3 dir = Vector3.ZERO;
								
								glVertex(v.pos + dir);
								glVertex(v2.pos + dir);
							}
						}
					}
				}
				Gl.glEnd();
			}
		}

        /// <summary>
        /// Fill only: a line width of 0 skips the outline pass.
        /// </summary>
        public static void RenderPolygon(Polygon p, MyColor fillColor)
        {
            RenderPolygon(p, fillColor, 0, MyColor.Transparent);
        }

        /// <summary>
        /// Texturing and lighting are turned off so the fill and the outline come out in flat
        /// color; the fill uses the tessellated triangles and the outline uses the raw contours.
        /// </summary>
        public static void RenderPolygon(Polygon p, MyColor fillColor, double lineWidth, MyColor lineColor)
        {
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glDisable(Gl.GL_LIGHTING);
            // A fully transparent fill color (A of 0) skips the triangle pass.
            if (fillColor.A > 0)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                
                glColor(fillColor);
                foreach(Polygon tri in p.tesselatedTriangles)
                {
                    glVertex(tri.contours[0].V0.pos);
                    glVertex(tri.contours[0].V1.pos);
                    glVertex(tri.contours[0].V2.pos);
                }
                Gl.glEnd();
            }

            if (lineWidth > 0)
            {
                Gl.glLineWidth((float)lineWidth);
                glColor(lineColor);
                // Each contour gets its own GL_LINES batch made of consecutive vertex pairs, so 4
                // vertices give the segments 0-1, 1-2 and 2-3.
                foreach (Contour2 c in p.contours)
                {
                    Gl.glBegin(Gl.GL_LINES);
                    for (int i = 1; i < c.vertices.Count; i++)
                    {
                        glVertex(c.vertices[i - 1].pos);
                        glVertex(c.vertices[i].pos);
                    }

                    // A closed contour adds its closing segment, such as 3-0 for 4 vertices.
                    if (c.Closed)
                    {
                        glVertex(c.LastVertex.pos);
                        glVertex(c.vertices[0].pos);

                    }
                    Gl.glEnd();
                }
            }
        }

        /// <summary>
        /// Draws p grown by lineWidth along its vertex normals. This changes p itself: a
        /// counter-clockwise first contour is reversed in place, and edges are generated when there
        /// are none.
        /// </summary>
        public static void RenderPolygonExpanded(Polygon p, double lineWidth, MyColor lineColor)
        {
            if (!p.contours[0].Clockwise)
            {
                p.Reverse();
            }

            if (p.edges.Count == 0)
                p.GenerateEdges();

            glColor(lineColor);
            if (p.contours[0].Closed)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (Polygon triangle in p.tesselatedTriangles)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Vertex2 triVertex = triangle.contours[0].vertices[i];
                        
                        // Tessellated vertices are matched to polygon vertices by exact position
                        // equality; First throws InvalidOperationException if none matches.
                        Vertex2 pair = p.vertices.First(v => v.pos == triVertex.pos);

                        // Each triangle corner moves outward by the matching vertex's normal times
                        // lineWidth, so the filled shape is enlarged.
                        glVertex(triVertex.pos + pair.Normal * lineWidth);
                    }
                }
                Gl.glEnd();
            }
            else
            {
                // An open outline becomes a strip of quads, one per pair of neighboring vertices,
                // reaching lineWidth to each side; 4 vertices give 3 quads of total width 2 ×
                // lineWidth.
                Gl.glBegin(Gl.GL_QUADS);
                for (int v = 0; v < p.vertices.Count - 1; v++)
                {
                    Vector2 pos0 = p.vertices[v].pos;
                    Vector2 pos1 = p.vertices[v + 1].pos;

                    Vector2 n0 = p.vertices[v].Normal;
                    Vector2 n1 = p.vertices[v + 1].Normal;

                    glVertex(pos0 + n0 * lineWidth);
                    glVertex(pos1 + n1 * lineWidth);
                    glVertex(pos1 - n1 * lineWidth);
                    glVertex(pos0 - n0 * lineWidth);
                }
                Gl.glEnd();
            }
        }
    }
}
