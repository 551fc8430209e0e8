/*
 * Turns the filled paths of SVG files or groups into coloured triangle meshes. ParsePath tokenises
 * each path's d data into move, line and cubic commands. Every point goes through the path's
 * accumulated transform, into the bounding box and into the current subpath outline, which is
 * triangulated into the shared vertex and index lists when the subpath ends. The file constructor
 * then recentres and normalises the mesh and caches arrays for Draw; the group constructor only
 * shifts the mesh so its left edge sits at x = 0.
 */
using System;

using System.Collections.Generic;

using System.Linq;



using System.Globalization;

using System.IO;



using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;



namespace InfiniteDoodle {
    class Svg {

        /// <summary>
        /// Stamps are keyed by the exact untrimmed line from list.txt, so a repeated line makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, Svg> stamps;



        public static void LoadFiles() {

            stamps = new Dictionary<string, Svg>();

            StreamReader reader = new StreamReader("stamps//list.txt");

            string line;

            do {

                line = reader.ReadLine();

                if (line != null && line.Trim().Length > 0) {

                    stamps.Add(line, new Svg("stamps//" + line));

                }

            } while (line != null);

            reader.Close();

        }



        /// <summary>
        /// Array copies of vertices and indices, made once by the file constructor for Draw; the
        /// group constructor leaves them null.
        /// </summary>
        VertexPositionColor[] vertarray;

        short[] indarray;

        public List<VertexPositionColor> Vertices { get { return vertices; } }

        public List<short> Indices { get { return indices; } }

        /// <summary>
        /// Width of the bounding box as found during parsing, so after the file constructor it no
        /// longer matches the normalised vertices.
        /// </summary>
        public float Width { get { return bound.Width; } }



        List<VertexPositionColor> vertices = new List<VertexPositionColor>();

        List<short> indices = new List<short>();

        /// <summary>
        /// Outline of the subpath being parsed, already in transformed coordinates; ParsePath,
        /// CubicBezier and AddEdgeVert all append to this field.
        /// </summary>
        List<Vector2> edgeverts = new List<Vector2>();

        Matrix transform;

        Rect bound;



        /// <summary>

        /// Creates the SVG object, which is a bundle of vertices (triangles, indices, lines)

        /// </summary>

        /// <param name="filename">Filename of SVG holding the object</param>

        public Svg(string filename) {

            bound = new Rect(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue);

            XDocument doc = XDocument.Load(filename);

            XName pathname = doc.Root.Name.Namespace + "path";

            foreach (XElement pathnode in doc.Descendants(pathname)) {  // For each path...

                ParsePath(pathnode);

            }



            // After point and line data is all there, we'll turn it into a model...

            CentreModel();

            vertarray = vertices.ToArray();

            indarray = indices.ToArray();

        }





        /// <summary>

        /// Creates the SVG object from a group node

        /// </summary>

        /// <param name="groupnode">Svg group node with graphic data</param>

        public Svg(XElement groupnode) {

            bound = new Rect(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue);

            XName pathname = groupnode.Document.Root.Name.Namespace + "path";

            foreach (XElement pathnode in groupnode.Elements(pathname)) {  // For each path...

                ParsePath(pathnode);

            }

            {

                // Only a horizontal shift: with bound.l = 40, every x drops by 40 so the leftmost
                // point lands at 0, while y and scale stay as parsed.
                float dx = -bound.l;

                Matrix matrix = Matrix.CreateTranslation(dx, 0, 0);

                Global.ApplyTransform(vertices, matrix);

            }

        }



        /// <summary>

        /// Parses an SVG path node

        /// </summary>

        /// <param name="pathnode">The path node to be parsed</param>

        void ParsePath(XElement pathnode) {

            // Paths used as clip shapes are skipped, matching the parent's name in any letter
            // case.
            if (pathnode.Parent.Name.LocalName.ToLower() == "clippath") return;



            transform = GetTransform(pathnode);

            Color color = GetColor(pathnode);

            XAttribute da = pathnode.Attribute("d");

            if (da == null) return;

            string path = da.Value;

            Action action = Action.None;



            edgeverts.Clear();

            Vector2 p = Vector2.Zero;

            Vector2 prev = Vector2.Zero;



            char[] delimiters = { ' ' };

            // Because splitting is only on spaces, commands and coordinate pairs must be
            // space-separated, with each pair written as a single x,y token.
            string[] tokens = path.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < tokens.Length; ) {

                // A move triangulates any outline gathered so far and makes the following pairs
                // default to lines. The relative form starts from prev, the last move point, and
                // both forms update prev.
                if (tokens[i] == "m") {

                    if (edgeverts.Count > 0) {

                        CreateObject(edgeverts, color);

                        edgeverts.Clear();

                    }

                    action = Action.LineRelative; ++i;

                    p = prev;

                    p += CoordsToVector2(tokens[i++]);

                    AddEdgeVert(p);

                    prev = p;

                    continue;

                }

                if (tokens[i] == "M") {

                    if (edgeverts.Count > 0) {

                        CreateObject(edgeverts, color);

                        edgeverts.Clear();

                    }

                    action = Action.LineAbsolute; ++i;

                    p = CoordsToVector2(tokens[i++]);

                    AddEdgeVert(p);

                    prev = p;

                    continue;

                }

                // A command letter only sets the action and consumes its own token; the pairs
                // after it are handled below, and a pair without a letter repeats the last action.
                if (tokens[i] == "l") { action = Action.LineRelative; i++; }

                if (tokens[i] == "L") { action = Action.LineAbsolute; i++; }

                if (tokens[i] == "c") { action = Action.CubicRelative; i++; }

                if (tokens[i] == "C") { action = Action.CubicAbsolute; i++; }

                if (tokens[i] == "z") { action = Action.None; i++; }



                if (action == Action.LineRelative) {

                    Vector2 pd = CoordsToVector2(tokens[i++]);

                    // A zero relative step is skipped so that no duplicate consecutive point
                    // reaches the triangulator.
                    if (pd != Vector2.Zero) {

                        p += pd;

                        AddEdgeVert(p);

                    }

                }

                if (action == Action.LineAbsolute) {

                    p = CoordsToVector2(tokens[i++]);

                    AddEdgeVert(p);

                }

                if (action == Action.CubicRelative) {

                    // All three relative control points are offsets from p at the segment start,
                    // and the end point becomes the new current point.
                    Vector2 cp0 = CoordsToVector2(tokens[i]);

                    Vector2 cp1 = CoordsToVector2(tokens[i + 1]);

                    Vector2 cp2 = CoordsToVector2(tokens[i + 2]);

                    CubicBezier(edgeverts, transform, p, p + cp0, p + cp1, p + cp2);

                    p = p + cp2; i += 3;

                }

                if (action == Action.CubicAbsolute) {

                    Vector2 cp0 = CoordsToVector2(tokens[i]);

                    Vector2 cp1 = CoordsToVector2(tokens[i + 1]);

                    Vector2 cp2 = CoordsToVector2(tokens[i + 2]);

                    CubicBezier(edgeverts, transform, p, cp0, cp1, cp2);

                    p = cp2; i += 3;

                }

            }

            CreateObject(edgeverts, color);

        }



        Matrix GetTransform(XElement node) {

            Matrix transform = Matrix.Identity;

            // Walks from the path up through its ancestors, multiplying each transform on the
            // right. With XNA's row vectors, this applies the path's own transform first and the
            // outer groups after it, matching SVG nesting. Only matrix and translate forms are
            // read.
            for (;node != null; node = node.Parent) {

                if (node.HasAttributes) {

                    XAttribute ta = node.Attribute("transform");

                    if (ta != null) {

                        string transformstr = ta.Value;

                        if (transformstr.StartsWith("matrix")) {

                            string matrixstring = transformstr.Substring(6);

                            // Drops the surrounding parentheses; values must be comma-separated,
                            // so a space-separated list yields one token and throws.
                            matrixstring = matrixstring.Substring(1, matrixstring.Length - 2);

                            string[] matrixtokens = matrixstring.Split(',');

                            if (matrixtokens.Length != 6) throw new Exception("Wonky transform matrix");

                            Matrix matrix = Matrix.Identity;

                            // SVG matrix(a,b,c,d,e,f) maps x to a·x + c·y + e and y to b·x + d·y +
                            // f, so with row vectors a and b go in M11 and M12, c and d in M21 and
                            // M22, and e and f in a translation applied after.
                            matrix.M11 = float.Parse(matrixtokens[0], CultureInfo.InvariantCulture);

                            matrix.M12 = float.Parse(matrixtokens[1], CultureInfo.InvariantCulture);

                            matrix.M21 = float.Parse(matrixtokens[2], CultureInfo.InvariantCulture);

                            matrix.M22 = float.Parse(matrixtokens[3], CultureInfo.InvariantCulture);

                            transform *= matrix;

                            transform *= Matrix.CreateTranslation(float.Parse(matrixtokens[4], CultureInfo.InvariantCulture), float.Parse(matrixtokens[5], CultureInfo.InvariantCulture), 0);

                        }

                        if (transformstr.StartsWith("translate")) {

                            string transstring = transformstr.Substring(9);

                            transstring = transstring.Substring(1, transstring.Length - 2);

                            string[] transtokens = transstring.Split(',');

                            if (transtokens.Length != 2) throw new Exception("Wonky translation matrix");

                            float x = float.Parse(transtokens[0], CultureInfo.InvariantCulture);

                            float y = float.Parse(transtokens[1], CultureInfo.InvariantCulture);

                            transform *= Matrix.CreateTranslation(x, y, 0);

                        }

                    }

                }

            }

            return transform;

        }



        /// <summary>
        /// Reads only the path's own style attribute, starting from opaque black. A six-digit entry
        /// such as fill:#ff8000 gives R 255, G 128, B 0.
        /// </summary>
        Color GetColor(XElement node) {

            Color color = Color.Black;

            // Very basic...

            XAttribute sa = node.Attribute("style");

            if (sa == null) return color;

            string style = sa.Value;

            string[] styletokens = style.Split(';');

            for (int i = 0; i < styletokens.Length; ++i) {

                if (styletokens[i].StartsWith("fill:#")) {

                    color.R = Convert.ToByte(styletokens[i].Substring(6, 2), 16);

                    color.G = Convert.ToByte(styletokens[i].Substring(8, 2), 16);

                    color.B = Convert.ToByte(styletokens[i].Substring(10, 2), 16);

                }

            }

            return color;

        }



        // Creates cubic Bezier curve by adding points to the edge vertices

        void CubicBezier(List<Vector2> edgeverts, Matrix transform, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3) {

            // Samples eight points at t = 0.125..1. The step is exact in binary, so t reaches
            // exactly 1 and the last point equals p3; p0 is already in the outline.
            int steps = 8;

            float linelength = 1f / steps;



            for (float t = linelength; t <= 1f; t += linelength) {

                Vector2 point = Vector2.Zero;

                float mt = (1 - t);

                point += mt * mt * mt * p0;

                point += 3 * mt * mt * t * p1;

                point += 3 * mt * t * t * p2;

                point += t * t * t * p3;

                AddEdgeVert(point);

            }

        }



        void AddEdgeVert(Vector2 pt) {

            pt = Vector2.Transform(pt, transform);

            bound.ExtendBound(pt);

            edgeverts.Add(pt);

        }



        void CreateObject(List<Vector2> edgeverts, Color color) {

            // A closing point equal to the first is dropped because the polygon closes implicitly;
            // an outline left empty adds nothing.
            if (edgeverts.Count > 0 && edgeverts[0] == edgeverts[edgeverts.Count - 1]) edgeverts.RemoveAt(edgeverts.Count - 1);

            if (edgeverts.Count == 0) return;

            List<short> sindices;

            // sindices index into edgeverts, so they are offset by startpos to address the shared
            // vertex list.
            Triangulify.Process(edgeverts, out sindices);

            int startpos = vertices.Count;

            for (int i=0; i<edgeverts.Count; ++i) {

                Vector3 pos = new Vector3(edgeverts[i], 0);

                vertices.Add(new VertexPositionColor(pos, color));

            }

            for (int i=0; i<sindices.Count; ++i) {

                indices.Add((short)(startpos + sindices[i]));

            }

        }



        /// <summary>
        /// Parses a single x,y token with invariant culture, so "10,-5" gives (10, -5); any other
        /// shape throws.
        /// </summary>
        Vector2 CoordsToVector2(string coords) {

            string[] xycoords = coords.Split(',');

            if (xycoords.Length != 2) throw new Exception("Invalid co-ordinates");

            float x = float.Parse(xycoords[0], CultureInfo.InvariantCulture);

            float y = float.Parse(xycoords[1], CultureInfo.InvariantCulture);

            return new Vector2(x, y);

        }



        /// <summary>
        /// Moves the bound centre to the origin, then scales by one over the longer side. With l 0,
        /// r 200, t 0, b 100: dx is -100, dy is -50 and s is 1/200, so x spans -0.5..0.5 and y
        /// spans -0.25..0.25.
        /// </summary>
        void CentreModel() {

            float dx = -(bound.l + bound.r) / 2;

            float dy = -(bound.t + bound.b) / 2;

            Matrix mat = Matrix.CreateTranslation(dx, dy, 0);

            float s;

            if (bound.Width > bound.Height) {

                s = (1f / bound.Width);

            } else {

                s = (1f / bound.Height);

            }

            mat *= Matrix.CreateScale(s);

            Global.ApplyTransform(vertices, mat);

        }



        public void Draw() {

            Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertarray, 0, vertarray.Length, indarray, 0, indarray.Length / 3);

        }



        enum Action { None, LineRelative, LineAbsolute, CubicRelative, CubicAbsolute };

    }

}
