/*
 * Plays the title screen and the drawing screen with the virtual pad, checking the shapes, tool
 * and width selectors, colour grid and cursor that the game builds from the presses. Press, Hold,
 * Release and Stick drive the controller, and the checks read game fields by name. Every test
 * starts the shared game in its constructor and begins from a new doodle or the title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //The title screen, freehand drawing and the tool, width and colour pickers, played with the virtual pad
    [Collection("Game")]
    public class PadTests
    {
        public PadTests()
        {
            Start();
        }

        [Fact]
        public void StartOnTheTitleScreenSignsInAndStartsABlankDoodleWithTutorials()
        {
            // With the system file deleted, the test can expect the welcome tutorial text once the
            // doodle starts.
            ToTitle();
            File.Delete(SystemFile);
            // Start signs in player one, which puts a SignedInGamer in the stub's list, and opens
            // a doodle with no shapes.
            Press(Buttons.Start);
            Assert.True(WaitFor(() => !CurrentDoodle.StartScreen));
            Assert.Equal(PlayerIndex.One, Run(() => SignInManager.player));
            Assert.Contains(Run(() => Gamer.SignedInGamers.ToList()), g => g.PlayerIndex == PlayerIndex.One);
            Assert.NotNull(Run(() => SignInManager.device));
            Assert.Empty(Run(() => Shapes));
            Assert.True(WaitFor(() => Get<string>(typeof(Tutorials), "tutorialtext") == "Welcome to Infinite Doodle!"));
        }

        [Fact]
        public void ABXYOnTheTitleScreenDropSoftColouredCircles()
        {
            ToTitle();
            // The count taken first lets the test check that exactly four circles were added.
            int count = Run(() => Shapes.Count);
            foreach (Buttons button in new[] { Buttons.A, Buttons.B, Buttons.X, Buttons.Y })
                Press(button);
            // Take(4) gives the four circles just dropped, newest first, so Y's circle comes
            // first.
            List<Shape> circles = Run(() => Shapes.Take(4).ToList());
            Assert.Equal(count + 4, Run(() => Shapes.Count));
            Assert.All(circles, c => Assert.IsType<CircleFill>(c));
            //Soft: transparent rim, coloured centre; Y yellow, X blue, B red, A green (the last dropped comes first)
            Color[] centres = circles.Select(c => Vertices(c)[64].Color).ToArray();
            Assert.Equal(new[] { new Color(0.5f, 0.5f, 0, 0.5f), new Color(0, 0, 0.5f, 0.5f), new Color(0.5f, 0, 0, 0.5f), new Color(0, 0.5f, 0, 0.5f) }, centres);
            Assert.All(circles, c => Assert.Equal(Color.Transparent, Vertices(c)[0].Color));
        }

        [Fact]
        public void HoldingAAndMovingTheStickDrawsOneFreehandShape()
        {
            NewDoodle();
            // The shape is added only on release, so Shapes is still empty while A is held.
            Hold(Buttons.A);
            // Ten frames right, then ten frames with the stick pushed down (up is + here); the end
            // point then has a larger X and a larger Y than the start.
            Stick(1, 0, 10);
            Stick(0, -1, 10);
            Assert.Empty(Run(() => Shapes));
            Release(Buttons.A);
            Shape shape = Assert.Single(Run(() => Shapes));
            Freedraw line = Assert.IsType<Freedraw>(shape);
            Assert.True(line.Length > 15);
            Assert.True(Point(line, line.Length - 1).X > Point(line, 0).X);
            Assert.True(Point(line, line.Length - 1).Y > Point(line, 0).Y);
        }

        [Fact]
        public void AStrokeLongerThan2048PointsGoesOnAsJoinedLines()
        {
            NewDoodle();
            Hold(Buttons.A);
            // 2100 frames of a stick turning 0.05 radians a frame give one stroke more points than
            // 2048.
            for (int i = 0; i < 2100; i++)
            {
                VirtualController.SetSticks(new Vector2((float)Math.Cos(i * 0.05), (float)Math.Sin(i * 0.05)), Vector2.Zero);
                Frames(1);
            }
            VirtualController.SetSticks(Vector2.Zero, Vector2.Zero);
            Release(Buttons.A);
            List<Shape> shapes = Run(() => Shapes.ToList());
            Assert.Equal(2, shapes.Count);
            Freedraw first = Assert.IsType<Freedraw>(shapes[0]);
            Freedraw second = Assert.IsType<Freedraw>(shapes[1]);
            // The first shape stops at 2048 points and the second starts with its last two, so the
            // two lines join.
            Assert.Equal(2048, first.Length);
            Assert.Equal(Point(first, 2046), Point(second, 0));
            Assert.Equal(Point(first, 2047), Point(second, 1));
        }

        [Fact]
        public void TheDPadStepsThroughToolsAndWidths()
        {
            NewDoodle();
            // Left steps from Freedraw to Select and then Stamp, showing the selector (alpha above
            // 0); two rights go back to Freedraw.
            Press(Buttons.DPadLeft);
            Assert.Equal(ToolSelector.Tool.Select, Run(() => ToolSelector.CurrentTool));
            Assert.True(Run(() => Get<float>(typeof(ToolSelector), "alpha")) > 0);
            Press(Buttons.DPadLeft);
            Assert.Equal(ToolSelector.Tool.Stamp, Run(() => ToolSelector.CurrentTool));
            Press(Buttons.DPadRight);
            Press(Buttons.DPadRight);
            Assert.Equal(ToolSelector.Tool.Freedraw, Run(() => ToolSelector.CurrentTool));

            // Two ups give width 12; four downs end at 0, and a stroke at width 0 is drawn as a
            // ColorLine.
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            Assert.Equal(12, Run(() => WidthSelector.Width));
            for (int i = 0; i < 4; i++)
                Press(Buttons.DPadDown);
            Assert.Equal(0, Run(() => WidthSelector.Width));
            Stroke(1, 0, 10);
            Shape line = Assert.Single(Run(() => Shapes));
            Assert.Equal("ColorLine", Get<object>(line, "primtype").ToString());
        }

        [Fact]
        public void BOpensTheColourGridWhoseChoiceTheNextShapeTakes()
        {
            NewDoodle();
            Press(Buttons.B);
            Assert.True(Run(() => Get<bool>(CurrentDoodle, "colorselect")));
            //From the top left corner, left wraps to the end of the row, up to the last row
            Stick(-1, 0, 4);
            Stick(0, 1, 4);
            ColorSelector colours = Run(() => Get<ColorSelector>(CurrentDoodle, "colorselector"));
            // For a grid of w columns and h rows, left from 0 gives w-1 and up adds (h-1)*w, so
            // the result is h*w-1; 63 means the last of 64 colours.
            Assert.Equal(63, Run(() => Get<int>(colours, "selected")));
            Press(Buttons.A);
            Assert.False(Run(() => Get<bool>(CurrentDoodle, "colorselect")));
            Stroke(1, 0, 10);
            Shape line = Assert.Single(Run(() => Shapes));
            // The stroke takes the picked colour, which is not black.
            Assert.Equal(Run(() => colours.Color), Vertices(line)[0].Color);
            Assert.NotEqual(Color.Black, Vertices(line)[0].Color);
        }

        [Fact]
        public void TheCursorStaysOnScreen()
        {
            NewDoodle();
            // 150 frames up-left and 200 frames down-right push well past the edges; the cursor
            // stops at (0,0) and at (screenWidth, screenHeight).
            Stick(-1, 1, 150);
            Assert.Equal(Vector2.Zero, Run(() => Get<Cursor>(CurrentDoodle, "cursor").Pos));
            Stick(1, -1, 200);
            Assert.Equal(new Vector2(Global.screenWidth, Global.screenHeight), Run(() => Get<Cursor>(CurrentDoodle, "cursor").Pos));
        }

        [Fact]
        public void TheChosenWidthReachesTheShapeInWorldUnitsAtTheZoom()
        {
            NewDoodle();
            // The doodle's mapping is replaced by one with origin zero and zoom 4.
            Run(() => Set(CurrentDoodle, "mapping", new Mapping(Vector2.Zero, 4f)));
            Press(Buttons.DPadUp);
            Stroke(1, 0, 10);
            List<VertexPositionColor> vertices = Vertices(Assert.Single(Run(() => Shapes)));
            //Each segment is the points either side of the line at the width
            float width = Vector3.Distance(vertices[0].Position, vertices[2].Position) / 2;
            Assert.Equal(12 * Global.ScreenScale / 4f, width, 3);
        }
    }
}
