/*
 * Drives the running game through its virtual pad to check the shape, text and stamp tools,
 * selection and editing, and undo and redo. Each test starts from NewDoodle, picks a tool by
 * setting ToolSelector's static selected field, then moves the cursor or stick and presses
 * buttons. It reads the doodle's shape list and private fields on the game thread through Run, Get
 * and Set. Drag draws one shape and returns the single shape it added, which later tests then
 * select, move, reorder, delete, undo and redo. Every press waits a few frames, so the game has
 * seen it before the next check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //Shape tools, text and stamps; select, move, rotate, scale, reorder, delete; undo and redo
    [Collection("Game")]
    public class ShapeToolTests
    {
        /// <summary>
        /// Start runs before every test and does nothing once the shared game is up.
        /// </summary>
        public ShapeToolTests()
        {
            Start();
        }

        static void ThinWidth()
        {
            // Width choice 0 is the thinnest; the tests expect shapes drawn at it to use ColorLine
            // primitives instead of polygons.
            Run(() => Set(typeof(WidthSelector), "selected", 0));
        }

        //Drags out a shape from the centre with the tool, holding a shoulder button if constrained
        static Shape Drag(ToolSelector.Tool tool, float x, float y, bool constrain)
        {
            // Starts the drag at the screen centre.
            return Drag(tool, Vector2.Zero, x, y, constrain);
        }

        static Shape Drag(ToolSelector.Tool tool, Vector2 from, float x, float y, bool constrain)
        {
            UseTool(tool);
            CursorTo(Run(() => Global.centreScreen + from));
            // The count taken before the stroke is the index the new shape will have, so the
            // checks below confirm exactly one was added and return that one.
            int count = Run(() => Shapes.Count);
            if (constrain)
                VirtualController.Hold(Buttons.RightShoulder);
            Stroke(x, y, 10);
            // Released whether or not it was held, so the shoulder is never left down for the next
            // action.
            VirtualController.Release(Buttons.RightShoulder);
            Frames(3);
            Assert.Equal(count + 1, Run(() => Shapes.Count));
            return Run(() => Shapes[count]);
        }

        [Fact]
        public void TheLineToolDragsALineThatAShoulderButtonLocksTo45Degrees()
        {
            NewDoodle();
            // The stick points about 35 degrees off horizontal (0.7 against 1), but the held
            // shoulder should lock the line to the diagonal.
            Line line = Assert.IsType<Line>(Drag(ToolSelector.Tool.Line, 1, -0.7f, true));
            List<VertexPositionColor> v = Vertices(line);
            // A thick line is a quad: vertices 0 and 1 straddle its start and 2 and 3 its end, so
            // the difference of their midpoints runs along the line.
            Vector3 along = (v[2].Position + v[3].Position) / 2 - (v[0].Position + v[1].Position) / 2;
            Assert.True(along.X > 50);
            Assert.Equal(along.X, along.Y, 2);
            // Half the gap between the two start vertices is the half-width; width choice 2, set
            // by NewDoodle, is expected to give 8 pixels times ScreenScale.
            Assert.Equal(8 * Global.ScreenScale, Vector3.Distance(v[0].Position, v[1].Position) / 2, 2);

            ThinWidth();
            Line thin = Assert.IsType<Line>(Drag(ToolSelector.Tool.Line, 1, 0, false));
            Assert.Equal("ColorLine", Get<object>(thin, "primtype").ToString());
            // At the thin width the line is a single segment of two vertices.
            Assert.Equal(2, Vertices(thin).Count);
        }

        [Fact]
        public void RectanglesAndCirclesDragOutAndAShoulderButtonMakesSquaresAndCircles()
        {
            NewDoodle();
            foreach (ToolSelector.Tool tool in new[] { ToolSelector.Tool.RectangleFill, ToolSelector.Tool.RectangleOutline, ToolSelector.Tool.CircleFill, ToolSelector.Tool.CircleOutline })
            {
                // A stick of (1,-0.5) drags a box clearly wider than tall, so the unconstrained
                // shape is not square.
                Shape free = Drag(tool, 1, -0.5f, false);
                Assert.True(free.Bound.Width > free.Bound.Height * 1.5f);
                // With the shoulder held, width and height must match to one decimal place, and at
                // the default width the shape is built from polygons.
                Shape square = Drag(tool, 1, -0.5f, true);
                Assert.Equal(square.Bound.Width, square.Bound.Height, 1);
                Assert.Equal("ColorPolys", Get<object>(square, "primtype").ToString());
            }
            ThinWidth();
            // At the thin width both outline tools switch to line primitives.
            Assert.Equal("ColorLine", Get<object>(Assert.IsType<RectangleOutline>(Drag(ToolSelector.Tool.RectangleOutline, 1, -1, false)), "primtype").ToString());
            Assert.Equal("ColorLine", Get<object>(Assert.IsType<CircleOutline>(Drag(ToolSelector.Tool.CircleOutline, 1, -1, false)), "primtype").ToString());
        }

        [Fact]
        public void EachAPressAddsAPolygonCornerAndTwoQuickPressesFillIt()
        {
            NewDoodle();
            UseTool(ToolSelector.Tool.Polygon);
            // Twenty frames pass after each corner, so consecutive presses are not taken as the
            // quick double press that fills the polygon.
            Press(Buttons.A);
            Frames(20);
            Stick(1, 0, 12);
            Press(Buttons.A);
            Frames(20);
            Stick(0, -1, 12);
            Press(Buttons.A);
            Frames(20);
            //A corner above the first side would make the outline cross itself: it stops short of it
            Stick(-0.5f, 1, 24);
            // Only the corner is held back: the cursor itself has moved more than 50 pixels above
            // the centre.
            Assert.True(Run(() => Get<Cursor>(CurrentDoodle, "cursor").Pos.Y < Global.centreScreen.Y - 50));
            // pointlist[3] is the pending corner following the cursor; its Y must stay above -1.
            Assert.True(Run(() => Get<List<Vector2>>(Get<Polygon>(CurrentDoodle, "drawshape"), "pointlist")[3].Y) > -1);
            Stick(-1, 0, 12);
            // This press adds the last corner and leaves the polygon unfinished. The next press
            // follows within about six frames, so it counts as the quick repeat that fills it.
            Press(Buttons.A);
            Assert.Empty(Run(() => Shapes));
            Press(Buttons.A);
            Polygon polygon = Assert.IsType<Polygon>(Assert.Single(Run(() => Shapes)));
            Assert.Equal("ColorPolys", Get<object>(polygon, "primtype").ToString());
            // A filled outline of four or more corners needs at least two triangles, so six
            // indices or more.
            Assert.True(Get<List<short>>(polygon, "indices").Count >= 6);
        }

        [Fact]
        public void TheTextToolBuildsTheTypedTextFromTheSvgGlyphsSizedToTheZoom()
        {
            NewDoodle();
            // A zoom of 2 is set on the doodle's mapping before the tool is used; the width check
            // below divides by it.
            Run(() => Set(CurrentDoodle, "mapping", new Mapping(Vector2.Zero, 2f)));
            UseTool(ToolSelector.Tool.Text);
            // The line is queued before A opens the Guide, which reads it from the console input.
            Type("Hi");
            Press(Buttons.A);
            // The typed text arrives after some frames, so the test waits for the shape rather
            // than a fixed count.
            Assert.True(WaitFor(() => Shapes.Count == 1));
            Text text = Assert.IsType<Text>(Run(() => Shapes[0]));
            Assert.Equal("Hi", Get<string>(text, "text"));
            //Two box glyphs one unit wide, half a unit apart, at 16 pixels a unit
            Assert.Equal(8, Vertices(text).Count);
            // 2.5 units (two glyphs of 1 plus a 0.5 gap) at 16 pixels a unit, divided by the zoom
            // of 2, gives 20 pixels.
            Assert.Equal(2.5f * 16 / 2f, text.Bound.Width, 2);
            Assert.False(Run(() => Guide.IsVisible));

            // A null line is the end of input, so the second Guide is cancelled. No shape is added
            // and drawshape goes back to null.
            Type(null);
            Press(Buttons.A);
            Assert.True(WaitFor(() => CurrentDoodle != null && Get<Shape>(CurrentDoodle, "drawshape") == null));
            Assert.Single(Run(() => Shapes));
        }

        [Fact]
        public void TheStampToolPlacesTheStampPickedWithBAndRotatedWithTheShoulders()
        {
            NewDoodle();
            UseTool(ToolSelector.Tool.Stamp);
            // B opens the stamp picker. A stick nudge moves one cell, and A picks the stamp and
            // closes the picker.
            Press(Buttons.B);
            Assert.True(Run(() => Get<bool>(CurrentDoodle, "stampselect")));
            Stick(1, 0, 4);
            Press(Buttons.A);
            Assert.False(Run(() => Get<bool>(CurrentDoodle, "stampselect")));
            Hold(Buttons.LeftShoulder);
            Frames(20);
            Release(Buttons.LeftShoulder);
            Press(Buttons.A);
            Stamp stamp = Assert.IsType<Stamp>(Assert.Single(Run(() => Shapes)));
            Assert.Equal("shape02.svg", Get<string>(stamp, "stamp"));
            // Holding the left shoulder for 20 frames is expected to leave a negative rotation.
            Assert.True(Get<float>(stamp, "rotation") < 0);
            Assert.Equal(Global.ScreenScale * 192, Get<float>(stamp, "scale"), 2);
        }

        [Fact]
        public void TheStampPickerStaysOnAStampWhenTheLastRowIsShort()
        {
            //25 stamps: the fourth row holds one, and up from the second column wraps onto an empty cell
            Run(() => Svg.stamps.Add("last.svg", Svg.stamps["shape01.svg"]));
            // The finally block removes the extra stamp and resets the tool, the doodle and
            // fatalfail, so later tests see the game as usual.
            try
            {
                NewDoodle();
                UseTool(ToolSelector.Tool.Stamp);
                Press(Buttons.B);
                // Right one cell, then up, which wraps toward the short last row.
                Stick(1, 0, 4);
                Stick(0, 1, 4);
                // The first A picks from the picker; the second places the stamp.
                Press(Buttons.A);
                Press(Buttons.A);
                // No FatalFail means the wrap onto the empty cell did not throw inside Update.
                Assert.Null(Run(() => Get<FatalFail>(TheGame.Game, "fatalfail")));
                Assert.Equal("last.svg", Get<string>(Assert.IsType<Stamp>(Assert.Single(Run(() => Shapes))), "stamp"));
            }
            finally
            {
                Run(() =>
                {
                    Svg.stamps.Remove("last.svg");
                    Set(typeof(ToolSelector), "selected", (int)ToolSelector.Tool.Freedraw);
                    Set(TheGame.Game, "doodle", new Doodle(false));
                    Set(TheGame.Game, "fatalfail", null);
                });
            }
        }

        [Fact]
        public void TheSelectToolPicksUpMovesRotatesScalesAndDropsAShapeAndBDeletesIt()
        {
            NewDoodle();
            Shape shape = Drag(ToolSelector.Tool.RectangleFill, 1, -1, false);
            Rect before = shape.Bound;
            UseTool(ToolSelector.Tool.Select);
            // (30,15) from the centre lies inside the rectangle just dragged out, so holding A
            // picks it up.
            CursorTo(Run(() => Global.centreScreen + new Vector2(30, 15)));
            Hold(Buttons.A);
            Assert.Same(shape, Run(() => Get<Shape>(CurrentDoodle, "selected")));
            Stick(1, 0, 10);
            // The shoulder turns the held shape while A stays down.
            Hold(Buttons.RightShoulder);
            Frames(10);
            Release(Buttons.RightShoulder);
            // Full right trigger for 60 frames scales the held shape up; the test expects
            // selectedscale to read exactly 16 afterwards.
            VirtualController.SetTriggers(0, 1);
            Frames(60);
            VirtualController.SetTriggers(0, 0);
            Frames(3);
            Assert.Equal(16f, Run(() => Get<float>(CurrentDoodle, "selectedscale")));
            Release(Buttons.A);
            // Letting go of A drops the shape, and the selection becomes empty.
            Assert.Null(Run(() => Get<Shape>(CurrentDoodle, "selected")));
            Assert.True(shape.Bound.Width > before.Width * 8);
            Assert.NotEqual(before.Centre, shape.Bound.Centre);
            //The point picked up stays under the cursor
            Press(Buttons.B);
            // B over the shape with nothing held deletes it.
            Assert.Empty(Run(() => Shapes));
        }

        [Fact]
        public void DPadUpAndDownMoveASelectedShapeBackAndForwardPastTheShapesItOverlaps()
        {
            NewDoodle();
            Shape a = Drag(ToolSelector.Tool.RectangleFill, 1, -1, false);
            // b is far off at (-300,-300) and overlaps neither a nor c; c at (40,40) overlaps a.
            Shape b = Drag(ToolSelector.Tool.RectangleFill, new Vector2(-300, -300), 1, -1, false);
            Shape c = Drag(ToolSelector.Tool.RectangleFill, new Vector2(40, 40), 1, -1, false);
            UseTool(ToolSelector.Tool.Select);
            // (110,60) lies in c but not in a, so c is picked.
            CursorTo(Run(() => Global.centreScreen + new Vector2(110, 60)));
            Hold(Buttons.A);
            Assert.Same(c, Run(() => Get<Shape>(CurrentDoodle, "selected")));
            Press(Buttons.DPadUp);
            // Up sends c behind a and skips over b, which it does not overlap, so c ends up first
            // in the list.
            Assert.Equal(new[] { c, a, b }, Run(() => Shapes.ToArray()));
            Press(Buttons.DPadDown);
            // Down moves c forward past a only, stopping before b.
            Assert.Equal(new[] { a, c, b }, Run(() => Shapes.ToArray()));
            Press(Buttons.DPadDown);
            // A second Down changes nothing, because no shape after c overlaps it.
            Assert.Equal(new[] { a, c, b }, Run(() => Shapes.ToArray()));
            Release(Buttons.A);
        }

        [Fact]
        public void XUndoesAndYRedoesAddingDeletingAndChangingShapesAndTheTitleMarksUnsavedChanges()
        {
            NewDoodle();
            Frames(2);
            // Two frames let the title update for the fresh doodle.
            Assert.Equal("Untitled", Run(() => TheGame.Game.Window.Title));
            Stroke(1, 0, 10);
            Shape line = Assert.Single(Run(() => Shapes));
            // Any change marks the doodle unsaved with an asterisk.
            Assert.Equal("Untitled*", Run(() => TheGame.Game.Window.Title));
            Press(Buttons.X);
            Assert.Empty(Run(() => Shapes));
            Press(Buttons.Y);
            // Redo brings back the same Shape object, not a copy.
            Assert.Same(line, Assert.Single(Run(() => Shapes)));

            UseTool(ToolSelector.Tool.Select);
            // (40,2) from the centre lies on the stroke just drawn, so B with the select tool
            // deletes it.
            CursorTo(Run(() => Global.centreScreen + new Vector2(40, 2)));
            Press(Buttons.B);
            Assert.Empty(Run(() => Shapes));
            Press(Buttons.X);
            Assert.Same(line, Assert.Single(Run(() => Shapes)));

            Rect before = line.Bound;
            // Holding A on the line picks it up, and the stick carries it down before it is
            // dropped.
            Hold(Buttons.A);
            Stick(0, -1, 10);
            Release(Buttons.A);
            Assert.NotEqual(before.Centre, Run(() => Shapes[0].Bound.Centre));
            Press(Buttons.X);
            Assert.Equal(before.Centre, Run(() => Shapes[0].Bound.Centre));
            Press(Buttons.Y);
            Assert.NotEqual(before.Centre, Run(() => Shapes[0].Bound.Centre));

            //A new shape clears the redo list
            Press(Buttons.X);
            UseTool(ToolSelector.Tool.Freedraw);
            Stroke(-1, 0, 10);
            // Y after the new stroke finds nothing to redo, so the undone move stays undone: two
            // shapes, with the first still at its old centre.
            Press(Buttons.Y);
            Assert.Equal(2, Run(() => Shapes.Count));
            Assert.Equal(before.Centre, Run(() => Shapes[0].Bound.Centre));
        }
    }
}
