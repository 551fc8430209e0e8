/*
 * Places an on-screen cursor on each Update call from the mouse, from a thumbstick that pushes it
 * within the screen bounds, or, in demo mode, along a wandering orbit around the screen centre.
 * The demo orbit keeps an angle and a radius whose rates ease toward randomly retargeted values,
 * and SetDemoPos turns them into pos. Draw renders the cursor texture centred on pos at the global
 * screen scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle {
    internal class Cursor {
        public Vector2 Pos { get { return pos; } }

        private Vector2 pos = Global.centreScreen;
        /// <summary>
        /// Demo state in unscaled units: angle and radius, their current per-update rates, and the
        /// target rates those ease toward.
        /// </summary>
        private float demoangle;
        private float demodist;
        private float demoanglevector;
        private float demodistvector;
        private float demotargetanglevector;
        private float demotargetdistvector;

        /// <summary>
        /// In demo mode the cursor starts 200 units out at angle zero, circling at rate 5 with no
        /// radial drift; otherwise it begins at the screen centre.
        /// </summary>
        public Cursor(bool demo) {
            if (demo) {
                demodist = 200.0f;
                demotargetanglevector = demoanglevector = 5.0f;
                demotargetdistvector = demodistvector = 0.0f;
                SetDemoPos();
            }
        }

        public void Update(bool demo) {
            if (demo) {
                // Dividing by the radius shrinks the angular step as the orbit widens, so the
                // sweep along it stays roughly steady.
                demoangle += demoanglevector / demodist;
                demodist += demodistvector;

                // Each rate steps toward its target by 0.1 (angular) or 0.2 (radial) and is
                // clamped on overshoot, so a radial rate of 1.0 chasing -1.0 takes ten updates.
                if (demoanglevector < demotargetanglevector)
                    if ((demoanglevector += 0.1f) > demotargetanglevector)
                        demoanglevector = demotargetanglevector;
                if (demoanglevector > demotargetanglevector)
                    if ((demoanglevector -= 0.1f) < demotargetanglevector)
                        demoanglevector = demotargetanglevector;
                if (demodistvector < demotargetdistvector)
                    if ((demodistvector += 0.2f) > demotargetdistvector)
                        demodistvector = demotargetdistvector;
                if (demodistvector > demotargetdistvector)
                    if ((demodistvector -= 0.2f) < demotargetdistvector)
                        demodistvector = demotargetdistvector;

                // About one update in 80 picks a new angular target of 5 plus five times RndFloat,
                // with a coin flip for direction.
                if (Global.rnd.Next(80) == 17) {
                    demotargetanglevector = 5.0f + 5.0f * Global.RndFloat();
                    if (Global.rnd.Next(2) == 0)
                        demotargetanglevector = -demotargetanglevector;
                }

                // About one update in 40 picks a new radial target of 10 times RndFloat minus a
                // half.
                if (Global.rnd.Next(40) == 17)
                    demotargetdistvector = 10.0f * (Global.RndFloat() - 0.5f);

                // Bounds scale with the target rate: with target -3 the lower bound is 150, so
                // below it the target flips to +3; with target +4 the upper bound is 340.
                if (demodist < -demotargetdistvector * 50.0f)
                    demotargetdistvector = -demotargetdistvector;
                if (demodist > 540.0f - demotargetdistvector * 50.0f)
                    demotargetdistvector = -demotargetdistvector;

                SetDemoPos();
            }
            else if (Input.Controller) {
                Vector2 vel = Input.Thumbstick(true);
                // Flips the stick's vertical axis to match screen Y, which grows downward.
                vel.Y = -vel.Y;
                pos += vel * 12.0f *  Global.ScreenScale;
                if (pos.X < 0.0f)
                    pos.X = 0.0f;
                if (pos.X > Global.screenWidth)
                    pos.X = Global.screenWidth;
                if (pos.Y < 0.0f)
                    pos.Y = 0.0f;
                if (pos.Y > Global.screenHeight)
                    pos.Y = Global.screenHeight;
            }
            else
                pos = Input.MousePos;
        }

        private void SetDemoPos() {
            // The radius is multiplied by ScreenScale when it becomes a screen offset from the
            // centre.
            pos = Global.centreScreen + Global.AngleDistToVector(demoangle, demodist * Global.ScreenScale);
        }

        public void Draw(SpriteBatch batch) {
            Texture2D tex = ContentStore.cursor;
            // Origin at the texture's centre so pos marks the middle of the sprite.
            Vector2 origin = new Vector2(tex.Width / 2, tex.Height / 2);
            batch.Draw(tex, pos, null, Color.White, 0.0f, origin, Global.ScreenScale, SpriteEffects.None, 0.0f);
        }
    }
}
