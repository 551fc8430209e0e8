/*
 * Tests panning and endless zoom by driving a virtual controller frame by frame and reading
 * private fields of the current doodle by name. Each test builds a new doodle, then moves the
 * cursor, zooms until a stop condition holds and draws strokes. It then checks the view mapping,
 * the nesting of worlds, the world each shape belongs to, and the background colour and pixel once
 * deep inside a filled shape. The "Game" collection keeps xUnit from running these tests in
 * parallel with others in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //Pan and endless zoom: nested worlds, lines across zoom levels, background colour
    [Collection("Game")]
    public class ZoomTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Start runs before every test.
        /// </summary>
        public ZoomTests()
        {
            Start();
        }

        /// <summary>
        /// These read the doodle's fields through the string names "world", "mapping" and "cursor",
        /// so those strings must match the field names.
        /// </summary>
        static World CurrentWorld { get { return Get<World>(CurrentDoodle, "world"); } }
        static Mapping View { get { return Get<Mapping>(CurrentDoodle, "mapping"); } }
        static Vector2 CursorPos { get { return Get<Cursor>(CurrentDoodle, "cursor").Pos; } }

        /// <summary>
        /// Holds the right stick fully diagonal for 10 frames, then releases both sticks and runs 2
        /// more frames so the view stops moving before anything is measured.
        /// </summary>
        static void PanAway()
        {
            VirtualController.SetSticks(Vector2.Zero, new Vector2(1, 1));
            Frames(10);
            VirtualController.SetSticks(Vector2.Zero, Vector2.Zero);
            Frames(2);
        }

        [Fact]
        public void TheRightStickPansAndTheTriggersZoomAroundTheCursor()
        {
            NewDoodle();
            PanAway();
            Mapping panned = Run(() => View);
            // A stick of (1, 1) moves the centre toward positive X and negative Y.
            Assert.True(panned.centre.X > 50 && panned.centre.Y < -50);
            CursorTo(Run(() => Global.centreScreen + new Vector2(200, 100)));
            // The world point under the cursor must stay fixed while zooming in past scale 8 and
            // back out below 2, checked to one decimal place.
            Vector2 under = Run(() => View.ScreenToWorld(CursorPos));
            Zoom(true, () => View.scale > 8);
            Assert.Equal(under.X, Run(() => View.ScreenToWorld(CursorPos)).X, 1);
            Assert.Equal(under.Y, Run(() => View.ScreenToWorld(CursorPos)).Y, 1);
            Zoom(false, () => View.scale < 2);
            Assert.Equal(under.X, Run(() => View.ScreenToWorld(CursorPos)).X, 1);
        }

        [Fact]
        public void ZoomingInFarEntersChildWorldsWhoseShapesStayPutAndZoomingOutMakesANewRoot()
        {
            NewDoodle();
            PanAway();
            World root = Run(() => CurrentWorld);
            CursorTo(Run(() => Global.centreScreen + new Vector2(100, 50)));
            // Zooming in stops as soon as the current world changes, which means a child world has
            // been entered.
            Zoom(true, () => CurrentWorld != root);
            World child = Run(() => CurrentWorld);
            Assert.Same(root, child.Parent);
            Stroke(1, 0, 4);
            Shape line = Assert.Single(Run(() => Shapes));
            Assert.Same(child, line.World);
            Freedraw freedraw = Assert.IsType<Freedraw>(line);
            // This is the last point of the stroke, in the child world's own coordinates.
            Vector2 end = Point(freedraw, freedraw.Length - 1);

            Zoom(false, () => CurrentWorld == root);
            Frames(2);
            // Back in the root, the child's view must map the stroke's end to the cursor, to the
            // nearest pixel, so child shapes do not move across zoom levels.
            Vector2 shown = Run(() => child.CurrentView.Value.WorldToScreen(end));
            Assert.Equal(Run(() => CursorPos.X), shown.X, 0);
            Assert.Equal(Run(() => CursorPos.Y), shown.Y, 0);
            //Back in: the same child world, not a new one
            Zoom(true, () => CurrentWorld != root);
            Assert.Same(child, Run(() => CurrentWorld));

            // Zooming out past the root makes a world with no parent, and it becomes the old
            // root's parent.
            Zoom(false, () => CurrentWorld != root && CurrentWorld != child);
            World newroot = Run(() => CurrentWorld);
            Assert.Null(newroot.Parent);
            Assert.Same(newroot, root.Parent);
        }

        [Fact]
        public void AStrokeKeptUpWhileZoomingGoesOnAsJoinedLinesAcrossWorlds()
        {
            NewDoodle();
            PanAway();
            World root = Run(() => CurrentWorld);
            CursorTo(Run(() => Global.centreScreen + new Vector2(100, 50)));
            // Holding A while the left stick drifts keeps a stroke going through the zoom into the
            // child world.
            Hold(Buttons.A);
            VirtualController.SetSticks(new Vector2(0.1f, 0), Vector2.Zero);
            Zoom(true, () => CurrentWorld != root);
            VirtualController.SetSticks(Vector2.Zero, Vector2.Zero);
            Frames(3);
            Release(Buttons.A);
            List<Shape> shapes = Run(() => Shapes.ToList());
            Assert.Equal(2, shapes.Count);
            Freedraw before = Assert.IsType<Freedraw>(shapes[0]);
            Freedraw after = Assert.IsType<Freedraw>(shapes[1]);
            Assert.Same(root, before.World);
            Assert.Same(root, after.World.Parent);
            // The second line's point 1 is mapped back into root coordinates through its world's
            // Pos, and it must meet the first line's last point to two decimal places.
            Vector2 joined = after.World.Pos.MoveFrom(Point(after, 1));
            Assert.Equal(Point(before, before.Length - 1).X, joined.X, 2);
            Assert.Equal(Point(before, before.Length - 1).Y, joined.Y, 2);
        }

        [Fact]
        public void DeepInsideAFilledShapeTheScreenClearsToItsColour()
        {
            NewDoodle();
            Stroke(1, 0, 4);
            // The selector's "selected" field is set directly, bypassing controller input.
            Run(() => Set(Get<ColorSelector>(CurrentDoodle, "colorselector"), "selected", 7));
            UseTool(ToolSelector.Tool.RectangleFill);
            CursorTo(Run(() => Global.centreScreen - new Vector2(200, 200)));
            Stroke(1, -1, 44);
            // Shape 0 is the line from the first stroke and the filled rectangle is shape 1; its
            // first vertex gives the fill colour.
            Shape rect = Run(() => Shapes[1]);
            Color colour = Vertices(rect)[0].Color;
            CursorTo(Run(() => Global.centreScreen + new Vector2(37, 23)));
            // The zoom stops two worlds below the root.
            Zoom(true, () => CurrentWorld.Parent != null && CurrentWorld.Parent.Parent != null);
            Assert.Equal(colour, Run(() => Get<Color?>(CurrentDoodle, "zoomcolor")));
            Assert.Equal(1, Run(() => Get<int>(CurrentDoodle, "zoomstartid")));
            // The pixel at (10, 10) is sampled after two frames and must be the fill colour. The
            // sampling point is cleared afterwards.
            GameDriver.PixelAt = new Point(10, 10);
            Frames(2);
            Assert.Equal(colour, GameDriver.Pixel);
            GameDriver.PixelAt = null;
        }

        [Fact]
        public void DeletingAShapeDrawnBeforeTheBackgroundShapeMovesTheBackgroundDownWithIt()
        {
            NewDoodle();
            World root = Run(() => CurrentWorld);
            Vector2 on = Run(() => Global.centreScreen + new Vector2(57, 23));
            CursorTo(on - new Vector2(20, 0));
            Zoom(true, () => CurrentWorld != root);
            World child = Run(() => CurrentWorld);
            //A line in the child world, then a rectangle over it in the root: two worlds down the rectangle is the
            //background, and the line under the cursor is shape 0, below it
            Stroke(1, 0, 10);
            CursorTo(on);
            Zoom(false, () => CurrentWorld == root);
            UseTool(ToolSelector.Tool.RectangleFill);
            CursorTo(on - new Vector2(200, 200));
            Stroke(1, -1, 44);
            Shape rect = Run(() => Shapes[1]);
            CursorTo(on);
            Zoom(true, () => CurrentWorld.Parent != null && CurrentWorld.Parent.Parent != null);
            // Two worlds down from the root, the current world's parent is the child world that
            // holds the line.
            Assert.Same(child, Run(() => CurrentWorld.Parent));
            Assert.Equal(1, Run(() => Get<int>(CurrentDoodle, "zoomstartid")));
            UseTool(ToolSelector.Tool.Select);
            // With the select tool, pressing B deletes the line under the cursor. The rectangle
            // moves to index 0, so zoomstartid drops from 1 to 0 while zoomcolor stays the
            // rectangle's colour.
            Press(Buttons.B);
            Assert.Same(rect, Assert.Single(Run(() => Shapes)));
            Assert.Equal(0, Run(() => Get<int>(CurrentDoodle, "zoomstartid")));
            Assert.Equal(Vertices(rect)[0].Color, Run(() => Get<Color?>(CurrentDoodle, "zoomcolor")));
        }
    }
}
