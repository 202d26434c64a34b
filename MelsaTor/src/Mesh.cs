/*
 * Loads a triangle mesh from Wavefront OBJ text and its MTL material files, draws it with
 * fixed-function OpenGL through Tao, and writes it back out as an OBJ/MTL pair. LoadObj tokenizes
 * every line, collects positions, normals and texture coordinates, and builds triangles grouped
 * into submeshes. Triangles that use the same position and normal share one Vertex object, and
 * usemtl names are looked up in a dictionary that LoadMaterials fills. Mesh.RenderGL sets the
 * lighting state, has each Submesh push its material and triangles, and then resets the state.
 * Save writes every triangle corner as its own v/vn/vt entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using System.IO;

namespace MelsaTor
{
    public class Mesh
    {
        public class Submesh
        {
            public List<Triangle> triangles = new List<Triangle>();
            // A group with no usemtl line keeps the default material
            public Material material = new Material();

            /// <summary>
            /// Works only with GL_COLOR_MATERIAL off, as Mesh.RenderGL leaves it, so these
            /// glMaterial calls rather than the current colour drive lighting. The alpha argument
            /// replaces each colour's own alpha.
            /// </summary>
            public void RenderGL(double alpha)
            {
                // Ambient reuses the diffuse colour, so Material.ambient from Ka lines does not
                // affect drawing.
                sGl.glMaterial(Gl.GL_AMBIENT, new MyColor(material.diffuse.R, material.diffuse.G, material.diffuse.B, alpha));
                sGl.glMaterial(Gl.GL_DIFFUSE, new MyColor(material.diffuse.R, material.diffuse.G, material.diffuse.B, alpha));

                sGl.glMaterial(Gl.GL_SPECULAR, new MyColor(material.specular.R, material.specular.G, material.specular.B, alpha));
                // LoadMaterials clamps shininess to 0..128, the range GL_SHININESS accepts. It is
                // set for front faces only.
                Gl.glMaterialf(Gl.GL_FRONT, Gl.GL_SHININESS, (float)material.shininess);
                sGl.glColor(new MyColor(1, 1, 1, alpha));

                // Back faces are culled, so the corner order that LoadObj fixes decides which side
                // of each triangle shows.
                Gl.glCullFace(Gl.GL_BACK);
                Gl.glEnable(Gl.GL_CULL_FACE);

                if (material.texture != null)
                {
                    Gl.glEnable(Gl.GL_TEXTURE_2D);
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, material.texture.id);
                }
                else Gl.glDisable(Gl.GL_TEXTURE_2D);

                Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (Triangle tri in triangles)
                {
                    // Y of both normal and position is negated, so lighting matches the mirrored
                    // geometry. Each normal and tex coord is set before its glVertex, which takes
                    // the current ones.
                    sGl.glNormal(new Vector3(tri.vertices[0].normal.X, -tri.vertices[0].normal.Y, tri.vertices[0].normal.Z));
                    sGl.glTexCoords(tri.texCoords[0]);
                    sGl.glVertex(new Vector3(tri.vertices[0].pos.X, -tri.vertices[0].pos.Y, tri.vertices[0].pos.Z));

                    sGl.glNormal(new Vector3(tri.vertices[1].normal.X, -tri.vertices[1].normal.Y, tri.vertices[1].normal.Z));
                    sGl.glTexCoords(tri.texCoords[1]);
                    sGl.glVertex(new Vector3(tri.vertices[1].pos.X, -tri.vertices[1].pos.Y, tri.vertices[1].pos.Z));

                    sGl.glNormal(new Vector3(tri.vertices[2].normal.X, -tri.vertices[2].normal.Y, tri.vertices[2].normal.Z));
                    sGl.glTexCoords(tri.texCoords[2]);
                    sGl.glVertex(new Vector3(tri.vertices[2].pos.X, -tri.vertices[2].pos.Y, tri.vertices[2].pos.Z));
                }
                Gl.glEnd();
            }
        }
        public class Material
        {
            public MyColor ambient = MyColor.Black;
            public MyColor diffuse = MyColor.Black;
            public MyColor specular = MyColor.Black;
            public MyColor emissive = MyColor.Black;
            public string textureFilename = "";
            public TextureInfo texture;
            public double shininess;
        }
        public class Vertex
        {
            public Vector3 pos;
            public Vector3 normal;
        }
        public class Triangle
        {
            /// <summary>
            /// Vertex objects are shared between triangles, but UVs belong to the triangle, so two
            /// triangles can share a Vertex yet use different texture coordinates.
            /// </summary>
            public Vertex[] vertices = new Vertex[3];
            public Vector2[] texCoords = new Vector2[3];
            public Submesh submesh;
        }

        public List<Submesh> submeshes = new List<Submesh>();
        /// <summary>
        /// Vertices created by LoadObj. Triangles hold references to these objects, reused wherever
        /// position and normal both match.
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>();
        /// <summary>
        /// Grows with every scaled v position, including ones no face uses.
        /// </summary>
        public BoundingBox3 boundingBox = new BoundingBox3();

        public void RenderGL(double alpha)
        {
            // Blending lets an alpha below 1 show through. GL_NORMALIZE rescales normals so
            // lighting holds under a scaling modelview.
            Gl.glEnable(Gl.GL_BLEND);
		    Gl.glShadeModel (Gl.GL_SMOOTH);
		    Gl.glEnable (Gl.GL_LIGHTING);
		    Gl.glEnable (Gl.GL_NORMALIZE);
		    Gl.glDisable (Gl.GL_COLOR_MATERIAL);

            foreach (Submesh submesh in submeshes)
            {
                submesh.RenderGL(alpha);
            }

            // Resets the material to white and re-enables colour material. Lighting, blending,
            // texturing, normalize and culling are off on return, whatever they were before.
            sGl.glMaterial(Gl.GL_AMBIENT, MyColor.White);
            sGl.glMaterial(Gl.GL_DIFFUSE,  MyColor.White);
            sGl.glMaterial(Gl.GL_SPECULAR,  MyColor.White);
	        sGl.glColor(new MyColor(1, 1, 1, 1));

            Gl.glEnable (Gl.GL_COLOR_MATERIAL);
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_CULL_FACE);
        }



        /// <summary>
        /// Logs and returns null when the OBJ or any mtllib file cannot be opened. Malformed
        /// numbers, missing tokens or bad indices throw instead. Lines are read in order, so a face
        /// can only use v, vt and vn lines above it.
        /// </summary>
        static public Mesh LoadObj (string filename, Vector3 scaling)
	    {
            Dictionary<string, Material> materials = new Dictionary<string, Material>();
            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> texCoords = new List<Vector2>();
            // Maps each scaled position to the vertices already made there, so a corner can reuse
            // one whose normal also matches.
            Dictionary<Vector3, List<Vertex>> verticesAtPositions = new Dictionary<Vector3, List<Vertex>>();

            Submesh submesh = null;
            int numTris = 0;

            FileStream stream;
            try { stream = File.OpenRead(filename); }
            catch (Exception e)
            {
                Logging.RecoverableError("Error trying to open mesh file " + filename + ": " + e.Message);
                return null;
            }

            StreamReader reader = new StreamReader(stream);
            // Splits lines on newlines, then on whitespace, which also drops a trailing carriage
            // return. Empty tokens and blank lines are removed, so every queue starts with its
            // keyword.
            List<Queue<string>> lines = new List<Queue<string>>(reader.ReadToEnd().Split(new char[] { '\n' })
                .Select(l => new Queue<string>(l.Split().Where(s => s.Trim() != "")))
                .Where(l => l.Count > 0));

            stream.Close();

            string path = Path.GetDirectoryName(filename);

            Mesh result = new Mesh();

            foreach (Queue<string> line in lines)
            {
                // Keywords not handled below, such as o or s, fall through and are ignored.
                string tok = line.Dequeue();
                // A usemtl or face line before any group line starts a submesh of its own
                if ((tok == "usemtl" || tok == "f") && submesh == null)
                {
                    // This test stands outside the else-if chain, so the usemtl or f branch below
                    // still runs for this line.
                    submesh = new Submesh();
                    result.submeshes.Add(submesh);
                }
                if (tok == "g")
                {
                    // The name is not stored. Every g line starts a new submesh, even one that
                    // repeats a name, and a g line with no name throws from Dequeue.
                    string name = line.Dequeue();
                    submesh = new Submesh();
                    result.submeshes.Add(submesh);
                }
                else if (tok == "mtllib")
                {
                    string matPath = Path.Combine(path, line.Dequeue());
                    // All mtllib files fill one dictionary, so a later newmtl of the same name
                    // replaces an earlier one.
                    if (!LoadMaterials(matPath, materials)) return null;
                }
                else if (tok == "usemtl")
                {
                    string name = line.Dequeue();
                    // The material name must already be loaded by an earlier mtllib line.
                    Material usedMat = materials[name];
                    // Only g starts a submesh, so a second usemtl in one group replaces the
                    // material for all its triangles, earlier ones included.
                    submesh.material = usedMat;
                }
                else if (tok == "v")
                {
                    Vector3 pos = Vector3.ZERO;
                    pos.X = Convert.ToDouble(line.Dequeue());
                    pos.Y = Convert.ToDouble(line.Dequeue());
                    pos.Z = Convert.ToDouble(line.Dequeue());
                    // Scaling applies to positions only. Normals stay as read.
                    pos *= scaling;
                    result.boundingBox.AddPoint(pos);
                    positions.Add(pos);
                    // A repeated v at the same scaled position replaces this list, so later faces
                    // don't reuse vertices made there before it.
                    verticesAtPositions[pos] = new List<Vertex>();
                }
                else if (tok == "vn")
                {
                    Vector3 normal = Vector3.ZERO;
                    normal.X = Convert.ToDouble(line.Dequeue());
                    normal.Y = Convert.ToDouble(line.Dequeue());
                    normal.Z = Convert.ToDouble(line.Dequeue());
                    normals.Add(normal);
                }
                else if (tok == "vt")
                {
                    Vector2 texCoord = Vector2.ZERO;
                    texCoord.X = Convert.ToDouble(line.Dequeue());
                    texCoord.Y = Convert.ToDouble(line.Dequeue());
                    texCoords.Add(texCoord);
                }
                else if (tok == "f")
                {
                    Triangle tri = new Triangle();
                    tri.submesh = submesh;
                    // Only the first three corners are read, so a quad yields just its first
                    // triangle. Fewer than three corners throws.
                    for (int i = 0; i < 3; i ++)
                    {
                        string nextVert = line.Dequeue();
                        // Every corner needs the v/vt/vn form. In v//vn the empty middle token
                        // fails Convert.ToInt32, and a bare v has no toks[1].
                        string[] toks = nextVert.Split(new char[] { '/' });
                        int a = Convert.ToInt32(toks[0]);
                        int b = Convert.ToInt32(toks[1]);
                        int c = Convert.ToInt32(toks[2]);
                        // Indices count from 1, so corner 1/1/1 uses positions[0]. A negative
                        // index throws from the list.
                        Vector3 pos    = positions[a - 1];
                        Vector3 normal = normals[c - 1];

                        bool existing = false;
                        // A vertex is reused only when the normal also matches, so an edge whose
                        // faces have different normals keeps separate vertices.
                        foreach (Vertex vert in verticesAtPositions[pos])
                        {
                            if (vert.pos == pos && vert.normal == normal)
                            {
                                tri.vertices[i] = vert;
                                existing = true;
                                break;
                            }
                        }
                        if (!existing)
                        {
                            Vertex vert = new Vertex();
                            vert.pos = pos;
                            vert.normal = normal;
                            result.vertices.Add(vert);
                            verticesAtPositions[pos].Add(vert);
                            tri.vertices[i] = vert;
                        }
                        tri.texCoords[i] = texCoords[b - 1];
                    }
                    submesh.triangles.Add(tri);
                    numTris ++;
                }
                else if (tok == "#") continue;
            }

            // When (v2−v0)×(v1−v0)·n0 is positive, using vertex 0's normal, both arrays are
            // reversed. For v0=(0,0,0), v1=(1,0,0), v2=(0,1,0) and n0=(0,0,1), the cross product
            // is (0,0,−1) and the dot −1, so the order stays. With v1 and v2 swapped the dot is
            // +1, and corners 0 and 2 trade places. A degenerate triangle gives 0 and is left
            // alone.
            foreach (Submesh smesh in result.submeshes)
            {
                foreach (Triangle tri in smesh.triangles)
                {
                    Vector3 normal = tri.vertices[2].pos - tri.vertices[0].pos;
                    if (normal.CrossProduct(tri.vertices[1].pos - tri.vertices[0].pos).Dot(tri.vertices[0].normal) > 0)
                    {
                        tri.vertices = tri.vertices.Reverse().ToArray();
                        tri.texCoords = tri.texCoords.Reverse().ToArray();
                    }
                }
            }

            return result;
	    }

        /// <summary>
        /// Returns false only when the file cannot be opened. Each material is stored when the next
        /// newmtl line or the end of the file is reached, and an empty name means none is open yet.
        /// Property lines before the first newmtl would write to a null material.
        /// </summary>
        static bool LoadMaterials (string filename, Dictionary<string, Material> materials)
        {
            FileStream stream;
            try { stream = File.OpenRead(filename); }
            catch (Exception e)
            {
                Logging.RecoverableError("Error trying to open material file " + filename + ": " + e.Message);
                return false;
            }

            StreamReader reader = new StreamReader(stream);
            List<Queue<string>> lines = new List<Queue<string>>(reader.ReadToEnd().Split(new char[] { '\n' })
                .Select(l => new Queue<string>(l.Split().Where(s => s.Trim() != "")))
                .Where(l => l.Count > 0));

            stream.Close();

            string dir = Path.GetDirectoryName(filename);
            Material material = null;
            string name = "";

            foreach (Queue<string> line in lines)
            {
                string tok = line.Dequeue();
                if (tok == "newmtl")
                {
                    if (name != "") materials[name] = material;
                    name = line.Dequeue();
                    material = new Material();
                }
                else if (tok == "Ka")
                {
                    MyColor color = new MyColor();
                    color.R = Convert.ToDouble(line.Dequeue());
                    color.G = Convert.ToDouble(line.Dequeue());
                    color.B = Convert.ToDouble(line.Dequeue());
                    color.A = 1;
                    material.ambient = color;
                }
                else if (tok == "Kd")
                {
                    MyColor color = new MyColor();
                    color.R = Convert.ToDouble(line.Dequeue());
                    color.G = Convert.ToDouble(line.Dequeue());
                    color.B = Convert.ToDouble(line.Dequeue());
                    // Alpha is set to 1 here, and d lines are not read, so a diffuse alpha written
                    // by Save comes back as 1.
                    color.A = 1;
                    material.diffuse = color;
                }
                else if (tok == "Ks")
                {
                    MyColor color = new MyColor();
                    color.R = Convert.ToDouble(line.Dequeue());
                    color.G = Convert.ToDouble(line.Dequeue());
                    color.B = Convert.ToDouble(line.Dequeue());
                    color.A = 1;
                    material.specular = color;
                }
                else if (tok == "Ke")
                {
                    MyColor color = new MyColor();
                    color.R = Convert.ToDouble(line.Dequeue());
                    color.G = Convert.ToDouble(line.Dequeue());
                    color.B = Convert.ToDouble(line.Dequeue());
                    color.A = 1;
                    material.emissive = color;
                }
                else if (tok == "Ns")
                {
                    // Values outside 0..128 are logged and clamped: Ns 200 becomes 128, and Ns -5
                    // becomes 0.
                    material.shininess = Convert.ToDouble(line.Dequeue());
                    if (material.shininess > 128)
                    {
                        Logging.RecoverableError("Shininess value from material file " + filename +
                            " is too high (" + material.shininess + ")");
                        material.shininess = 128;
                    }
                    if (material.shininess < 0)
                    {
                        Logging.RecoverableError("Shininess value from material file " + filename +
                            " is negative (" + material.shininess + ")");
                        material.shininess = 0;
                    }
                }
                else if (tok == "map_Kd")
                {
                    // Only the first token is kept, so a name with spaces is cut short. The
                    // texture loads from the MTL's directory, while the name is kept as written
                    // for Save.
                    material.textureFilename = line.Dequeue();
                    material.texture = sGl.LoadTexture(Path.Combine(dir, material.textureFilename));
                }
                else if (tok == "#") continue;
            }
            if (name != "") materials[name] = material;
            return true;
        }

        /// <summary>
        /// Overwrites filename and an .mtl with the same base name beside it. Materials are
        /// deduplicated by reference, since Material does not override Equals, and are named Mat0,
        /// Mat1 and so on by list position.
        /// </summary>
        public void Save(string filename)
        {
            string matPath = Path.ChangeExtension(filename, "mtl");
            List<Material> materials = submeshes.Select(s => s.material).Distinct().ToList();

            TextWriter writer = new StreamWriter(matPath);

            writer.WriteLine("# Created by Jordan Sample");
            writer.WriteLine();

            foreach (Material material in materials)
            {
                writer.WriteLine("newmtl Mat" + materials.IndexOf(material));
                writer.WriteLine("illum 1");
                // An empty textureFilename means no texture. Otherwise the name is written
                // unchanged and resolved against the new MTL's directory on reload.
                if (material.textureFilename != "") writer.WriteLine("map_Kd " + material.textureFilename);
                writer.WriteLine("Kd " + material.diffuse.R + " " + material.diffuse.G + " " + material.diffuse.B);
                writer.WriteLine("Ka " + material.ambient.R + " " + material.ambient.G + " " + material.ambient.B);
                writer.WriteLine("Ks " + material.specular.R + " " + material.specular.G + " " + material.specular.B);
                writer.WriteLine("Ke " + material.emissive.R + " " + material.emissive.G + " " + material.emissive.B);
                writer.WriteLine("Ns " + material.shininess);
                writer.WriteLine("d " + material.diffuse.A);
                writer.WriteLine();
            }

            writer.Close();

            writer = new StreamWriter(filename);

            writer.WriteLine("# Created by Jordan Sample");
            writer.WriteLine();

            writer.WriteLine("mtllib " + Path.GetFileName(matPath));
            writer.WriteLine();

            // Each corner writes one v, vn and vt line in lockstep, so one counter indexes all
            // three. It runs on across submeshes, so the second triangle is 4/4/4 5/5/5 6/6/6.
            int num = 1;
            foreach (Submesh submesh in submeshes)
            {
                writer.WriteLine("g Group" + submeshes.IndexOf(submesh));
                writer.WriteLine("usemtl Mat" + materials.IndexOf(submesh.material));
                foreach (Triangle tri in submesh.triangles)
                {
                    string str = "f ";
                    for (int i = 0; i < 3; i ++)
                    {
                        Vertex vert = tri.vertices[i];
                        // Positions are written as stored: already scaled, and without the Y
                        // negation used for drawing.
                        writer.WriteLine("v " + vert.pos.X + " " + vert.pos.Y + " " + vert.pos.Z);
                        writer.WriteLine("vn " + vert.normal.X + " " + vert.normal.Y + " " + vert.normal.Z);
                        writer.WriteLine("vt " + tri.texCoords[i].X + " " + tri.texCoords[i].Y);
                        str += num + "/" + num + "/" + num + " ";
                        num ++;
                    }
                    writer.WriteLine(str);
                }
            }
            
            writer.Close();
        }
    }
}
