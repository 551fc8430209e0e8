/*
 * Resizes the game window through SDL and checks that the screen globals, the projection, the
 * colour grid's offscreen positions and the pause menu's layout follow the new size.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //Resizing the window: the layout follows the new size
    [Collection("Game")]
    public class ResizeTests
    {
        [DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_SetWindowSize(IntPtr window, int width, int height);

        public ResizeTests()
        {
            Start();
        }

        static void Resize(int width, int height)
        {
            // SDL changes the window size directly, and the test waits until MonoGame's
            // ClientBounds report the new width.
            Run(() => SDL_SetWindowSize(TheGame.Game.Window.Handle, width, height));
            Assert.True(WaitFor(() => TheGame.Game.Window.ClientBounds.Width == width, 100));
            Frames(3);
        }

        [Fact]
        public void AfterTheWindowIsResizedTheScreenPickersAndMenuAreLaidOutForTheNewSize()
        {
            NewDoodle();
            int width = Run(() => Global.screenWidth), height = Run(() => Global.screenHeight);
            try
            {
                Resize(800, 600);
                Assert.Equal(800, Run(() => Global.screenWidth));
                Assert.Equal(600, Run(() => Global.screenHeight));
                Assert.Equal(new Vector2(400, 300), Run(() => Global.centreScreen));
                // A negative height in the orthographic projection turns the Y axis over.
                Assert.Equal(Matrix.CreateOrthographic(800, -600, -1, 1), Run(() => Global.projection));
                //Hidden picker items wait just off the new screen edges
                object item = Run(() => Get<System.Collections.IList>(Get<ColorSelector>(CurrentDoodle, "colorselector"), "items")[7]);
                // Item 7 waits 256 to the right of the new centre, 400 + 256.
                Assert.Equal(400 + 256, Run(() => Get<Vector2>(item, "offscrpos").X));
                Press(Buttons.Start);
                object menuitem = Run(() => Get<System.Collections.IList>(Get<PauseMenu>(TheGame.Game, "pausemenu"), "items")[0]);
                Assert.Equal(400, Run(() => Get<Vector2>(menuitem, "targetpos").X));
                Press(Buttons.B);
            }
            finally
            {
                // The old size comes back even when a check fails, so the other tests in the
                // collection see the usual screen.
                Resize(width, height);
            }
        }
    }
}
