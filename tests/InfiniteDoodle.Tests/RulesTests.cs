/*
 * Checks the rules the drawing code rests on. It covers triangulating outlines, reading an SVG
 * stamp with a transform under a comma-decimal culture, hit testing a filled rectangle and a thin
 * line, a save and load round trip of a doodle with a nested world, and dropping characters the
 * font cannot draw. Tests that build worlds or shapes do so inside Run, on the game's thread
 * between frames. Triangulify, Svg and RemoveUnsupportedChars are called straight from the test
 * thread.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //Rules the drawing jobs rest on
    [Collection("Game")]
    public class RulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Start runs before each one; once the game
        /// is running it returns at once.
        /// </summary>
        public RulesTests()
        {
            Start();
        }

        [Fact]
        public void TriangulifyMeshesConvexAndConcaveOutlinesAndRefusesCrossingOnes()
        {
            List<short> indices;
            // A convex square of four corners becomes two triangles, so six indices.
            Assert.True(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) }, out indices));
            Assert.Equal(6, indices.Count);
            //An arrow head: the notch at (5,4) must not be covered
            List<Vector2> arrow = new List<Vector2> { new Vector2(0, 0), new Vector2(5, 10), new Vector2(10, 0), new Vector2(5, 4) };
            // The arrow also has four corners and becomes two triangles, but one corner is reflex,
            // so the pair must leave the notch open.
            Assert.True(Triangulify.Process(arrow, out indices));
            Assert.Equal(6, indices.Count);
            // Indices come in threes, one triangle each. The point (5,2) lies in the notch between
            // (0,0), (5,4) and (10,0), so no triangle may contain it.
            for (int i = 0; i < indices.Count; i += 3)
                Assert.False(Global.InTriangle(new Vector3(arrow[indices[i]], 0), new Vector3(arrow[indices[i + 1]], 0), new Vector3(arrow[indices[i + 2]], 0), new Vector3(5, 2, 0)));
            //A bow tie crosses itself
            Assert.False(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 10), new Vector2(10, 0), new Vector2(0, 10) }, out indices));
            // Two points cannot enclose a triangle, so Process is expected to fail.
            Assert.False(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0) }, out indices));
        }

        [Fact]
        public void AStampPathIsTurnedByItsMatrixTransformAndReadTheSameInEveryCulture()
        {
            //A 2.5 by 1 right triangle turned a quarter by matrix(0,1,-1,0,0,0): x' = -y, y' = x
            string file = Path.Combine(SaveFolder, "turned.svg");
            // The path's points (0,0), (2.5,0) and (0,1) turn into (0,0), (0,2.5) and (-1,0).
            File.WriteAllText(file, "<svg xmlns=\"http://www.w3.org/2000/svg\"><path transform=\"matrix(0,1,-1,0,0,0)\" style=\"fill:#ff0000\" d=\"M 0,0 L 2.5,0 L 0,1 z\"/></svg>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting writes decimals with a comma, so reading 2.5 through the current
            // culture would go wrong; the test expects the same vertices anyway.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                List<Vector3> turned = new Svg(file).Vertices.Select(v => v.Position).ToList();
                // The expected positions are the turned points centred on their 1 by 2.5 bounds
                // and divided by the longer side. For example (0,0) becomes (0.5,-1.25) × 0.4 =
                // (0.2,-0.5).
                Vector3[] expected = { new Vector3(0.2f, -0.5f, 0), new Vector3(0.2f, 0.5f, 0), new Vector3(-0.2f, -0.5f, 0) };
                Assert.Equal(expected.Length, turned.Count);
                for (int i = 0; i < expected.Length; i++)
                    Assert.True(Vector3.Distance(expected[i], turned[i]) < 0.001f, turned[i].ToString());
            }
            finally
            {
                // Restored in finally, because every later test shares this process and its
                // culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PointInShapeHitsInsideFilledShapesAndNearThinLines()
        {
            Run(() =>
            {
                // A world with no parent is a root; it is given Mapping.Start as both its position
                // and its view.
                World world = new World(null, Mapping.Start);
                world.SetView(Mapping.Start);
                Shape rect = new RectangleFill(world, new Vector2(0, 0), Color.Red);
                rect.Add(new Vector2(100, 50), 0);
                rect.Finish();
                // The checks treat world (0,0) as the screen centre at one pixel a unit. So
                // (60,10) is inside the 100 by 50 rectangle, and (150,25) is 50 pixels past its
                // right edge.
                Vector2 origin = Global.centreScreen;
                Assert.True(rect.PointInShape(origin + new Vector2(60, 10), 4));
                Assert.False(rect.PointInShape(origin + new Vector2(150, 25), 4));

                Shape line = new Line(world, new Vector2(0, 0), Color.Red, 0);
                line.Add(new Vector2(100, 0), 0);
                line.Finish();
                // The line lies along y = 0: 3 pixels off it is a hit, and 8 pixels off is a miss.
                Assert.True(line.PointInShape(origin + new Vector2(50, 3), 4));
                Assert.False(line.PointInShape(origin + new Vector2(50, 8), 4));
                //Shapes smaller than the minimum size are not hit
                Assert.False(line.PointInShape(origin + new Vector2(50, 0), 200));
            });
        }

        [Fact]
        public void ASavedDoodleLoadsBackWithTheSameShapesInTheSameWorlds()
        {
            Run(() =>
            {
                Doodle doodle = new Doodle(false);
                World root = Get<World>(doodle, "rootworld");
                // A child world centred at (10,20) with scale 50000. AddChild links it under the
                // root, so it is saved with the doodle.
                World child = new World(root, new Mapping(new Vector2(10, 20), 50000));
                root.AddChild(child);
                List<Shape> shapes = Get<List<Shape>>(doodle, "shapes");
                Freedraw line = new Freedraw(root, null, new Vector2(1, 2), Color.Red, 3);
                line.Add(new Vector2(30, 40), 3);
                shapes.Add(line);
                Shape rect = new RectangleFill(child, new Vector2(-5, -5), Color.Blue);
                rect.Add(new Vector2(5, 5), 0);
                shapes.Add(rect);
                shapes.Add(new Stamp(child, "shape03.svg", new Vector2(7, 8), 2, 0.5f));
                // Text gets its world, string, colour and size by reflection before CreateText
                // builds its vertices from them.
                Text text = new Text();
                Set(text, "world", root);
                Set(text, "text", "Hi!");
                Set(text, "color", Color.Green);
                Set(text, "size", 4f);
                text.CreateText();
                shapes.Add(text);
                // Every shape is finished before saving, and the loop at the end compares the
                // vertices of each original with its loaded copy.
                foreach (Shape shape in shapes)
                    shape.Finish();

                MemoryStream stream = new MemoryStream();
                doodle.Save(new BinaryWriter(stream));
                stream.Position = 0;
                Doodle loaded = new Doodle(new BinaryReader(stream));
                List<Shape> loadedshapes = Get<List<Shape>>(loaded, "shapes");
                // The filled rectangle is expected to load back as a plain Shape, while Freedraw,
                // Stamp and Text keep their types.
                Assert.Equal(new[] { typeof(Freedraw), typeof(Shape), typeof(Stamp), typeof(Text) }, loadedshapes.Select(s => s.GetType()));
                // The root gets id 0 and the child world id 1, so the rectangle and stamp must
                // load back into the child, with its scale of 50000 intact.
                Assert.Equal(new[] { 0, 1, 1, 0 }, loadedshapes.Select(s => s.World.Id));
                Assert.Equal(50000, loadedshapes[1].World.Pos.scale);
                // After loading, the doodle's current world is its root.
                Assert.Same(Get<World>(loaded, "rootworld"), Get<World>(loaded, "world"));
                for (int i = 0; i < shapes.Count; i++)
                {
                    Assert.Equal(Vertices(shapes[i]).Select(v => v.Position), Vertices(loadedshapes[i]).Select(v => v.Position));
                    Assert.Equal(Vertices(shapes[i]).Select(v => v.Color), Vertices(loadedshapes[i]).Select(v => v.Color));
                }
            });
        }

        [Fact]
        public void RemoveUnsupportedCharsDropsWhatTheFontCannotDraw()
        {
            // The expected result drops the tabs, U+00F6 and U+2603, and keeps the plain space.
            Assert.Equal("My doodle", TextMan.RemoveUnsupportedChars(Global.gamefont, "\tMy\t\t do\u00f6odle\u2603"));
        }
    }
}
