/*
 * Shows the credits screen as a sub-menu: Update keeps it open until Back is pressed, and Draw
 * paints an animated backing, a title and a column of credit lines. All lines are laid out from
 * one running position. Each line moves that position down by a fixed step times
 * Global.ScreenScale, so spacing keeps its proportions at any display size. Labels come from
 * TextMan.GetText and the remaining lines are literal strings.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;

namespace InfiniteDoodle
{
    class Credits : ISubMenu
    {
        /// <summary>
        /// Returns false, which ends the screen as in the other sub-menus, only on the frame Back
        /// goes from released to pressed. With no signed-in player ButtonHit gives false, so the
        /// screen stays open.
        /// </summary>
        public bool Update()
        {
            if (Input.ButtonHit(Input.Button.Back, true, true))
                return false;

            return true;
        }

        public void Draw(SpriteBatch batch)
        {
            // Backing
            int frame = Global.ticker / 6;
            // The backing changes every 6 ticks. Bit 0 of frame picks one of two textures and bits
            // 1 and 2 flip it, so the cycle repeats every 8 frames. For example, ticker 30 gives
            // frame 5, binary 101: texture 1, flipped vertically only.
            GameTex tex = ContentStore.loadmenubacks[frame & 1];
            SpriteEffects effects = 0;
            if ((frame & 2) != 0) effects |= SpriteEffects.FlipHorizontally;
            if ((frame & 4) != 0) effects |= SpriteEffects.FlipVertically;
            // The texture is drawn from its own centre onto the screen centre, so it stays centred
            // when scaled.
            tex.Draw(batch, Global.centreScreen, Color.White, 0, tex.Centre, Global.ScreenScale, effects, 0);

            // Title
            string title = TextMan.GetText("CREDITS");
            Vector2 pos = Global.centreScreen;
            pos.Y -= 350 * Global.ScreenScale;
            Vector2 size = new Vector2(0.5f * Global.ScreenScale);
            TextMan.DrawText(Global.gamefont, batch, title, pos, Color.Black, 0,
                size, TextMan.DrawFlags.HorCentre);

            // Half the width of the two columns, in unscaled units. Labels start this far left of
            // centre and right-aligned names end this far right of it.
            float XOFF = 256;

            // Bottom Left
            string text = "Infinite Doodle " + Version + " by Inkwell Pup Games";
            // The first credit line sits 256 left of and 260 above the centre before scaling.
            // Later lines step 40 apart, with 80 between sections.
            pos = Global.centreScreen + new Vector2(-XOFF, -260) * Global.ScreenScale;
            size = new Vector2(0.25f * Global.ScreenScale);
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            text = "www.inkwellpup.example";
            pos.Y += 40 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            text = "www.twitter.com/InkwellPup";
            pos.Y += 40 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            text = "www.facebook.com/InkwellPup";
            pos.Y += 40 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            // Bottom Right
            text = TextMan.GetText("CODING/DESIGN");
            pos.Y += 80 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            // Only X changes, so the name shares the row of the label just drawn. The next section
            // resets X to the left column before moving down.
            pos.X = Global.centreScreen.X + Global.ScreenScale * XOFF;
            TextMan.DrawText(Global.gamefont, batch, "Sam Carter", pos, Color.Black, 0,
                size, TextMan.DrawFlags.HorRight);


            text = TextMan.GetText("MUSIC");
            pos.X = Global.centreScreen.X - Global.ScreenScale * XOFF;
            pos.Y += 40 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            pos.X = Global.centreScreen.X + Global.ScreenScale * XOFF;
            TextMan.DrawText(Global.gamefont, batch, "Blue Kettle", pos, Color.Black, 0,
                size, TextMan.DrawFlags.HorRight);

            text = TextMan.GetText("INSPIRED");
            pos.X = Global.centreScreen.X - Global.ScreenScale * XOFF;
            pos.Y += 80 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            pos.Y += 40 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, "http://infinite-sketchpad.com", pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            text = TextMan.GetText("SVG");
            pos.Y += 80 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0,
                size, TextMan.DrawFlags.None);

            List<string> svg = new List<string>();
            svg.Add("www.fibers.com");
            svg.Add("www.vectorjungle.com");
            svg.Add("alex morrow a.k.a. kestrel");
            for (int i=0; i<svg.Count; i++)
            {
                // Each entry moves down before it is drawn, so the first one sits one step below
                // its heading.
                pos.Y += 40 * Global.ScreenScale;
                TextMan.DrawText(Global.gamefont, batch, svg[i], pos, Color.Black, 0,
                    size, TextMan.DrawFlags.None);
            }
        }

        /// <summary>
        /// Built from the executing assembly's version, with the minor number padded to two digits:
        /// version 1.5 reads as v1.05.
        /// </summary>
        string Version
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                AssemblyName name = assembly.GetName();
                return "v" + name.Version.Major + "." + name.Version.Minor.ToString("00");
            }
        }
    }
}
