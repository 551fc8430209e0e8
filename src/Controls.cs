/*
 * Shows the control layout as a sub-menu: a back panel that swaps frames and flips over time, the
 * controller picture, and translated labels placed around it. Update keeps the screen open until
 * Back is pressed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    internal class Controls : ISubMenu
    {
        /// <summary>
        /// Shift applied to both the controller picture and every label, so the whole layout moves
        /// together.
        /// </summary>
        private Vector2 offset;

        public Controls()
        {
            offset = new Vector2(-20, 0);
        }

        public bool Update()
        {
            if (Input.ButtonHit(Input.Button.Back, true, true))
            {
                return false;
            }
            return true;
        }

        public void Draw(SpriteBatch batch)
        {
            // The animation steps every six ticks. Bit 0 picks one of the two back frames and bits
            // 1 and 2 flip it, so the pattern repeats every 48 ticks.
            int backanim = Global.ticker / 6;
            GameTex back = ContentStore.controlbacks[backanim & 1];
            SpriteEffects effects = SpriteEffects.None;
            if ((backanim & 2) != 0) effects |= SpriteEffects.FlipHorizontally;
            if ((backanim & 4) != 0) effects |= SpriteEffects.FlipVertically;
            back.Draw(batch, Global.centreScreen, Color.White, 0, back.Centre, Global.ScreenScale, effects, 0);

            GameTex ctrl = ContentStore.controller[0];
            ctrl.Draw(batch, Global.centreScreen + offset, Color.White, 0, ctrl.Centre, Global.ScreenScale, SpriteEffects.None, 0);

            DrawText(batch, "MOVE_CURSOR", new Vector2(-300, 25), TextMan.DrawFlags.VerCentre | TextMan.DrawFlags.HorRight);
            DrawText(batch, "ROTATE_LEFT", new Vector2(-260, -230), TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.VerBottom);
            DrawText(batch, "ZOOM_OUT", new Vector2(-80, -230), TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.VerBottom);
            DrawText(batch, "ZOOM_IN", new Vector2(80, -230), TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.VerBottom);
            DrawText(batch, "ROTATE_RIGHT", new Vector2(260, -230), TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.VerBottom);
            DrawText(batch, "UNDO", new Vector2(295, -170), TextMan.DrawFlags.VerCentre);
            DrawText(batch, "REDO", new Vector2(295, -110), TextMan.DrawFlags.VerCentre);
            DrawText(batch, "COLOR_SELECT", new Vector2(295, +7), TextMan.DrawFlags.VerCentre);
            DrawText(batch, "DRAW", new Vector2(195, 205), TextMan.DrawFlags.HorCentre);
            DrawText(batch, "SELECT_TOOL", new Vector2(-350, 205), TextMan.DrawFlags.None);
        }

        private void DrawText(SpriteBatch batch, string text, Vector2 pos, TextMan.DrawFlags flags)
        {
            Vector2 scale = new Vector2(Global.ScreenScale * 0.3f);
            text = TextMan.GetText(text);
            // Label offsets are written for a scale of 1 and multiplied by ScreenScale. At a scale
            // of 2, the offset (-300, 25) lands 600 pixels left of and 50 below the shifted
            // centre.
            pos = Global.centreScreen + offset + Global.ScreenScale * pos;
            TextMan.DrawText(Global.gamefont, batch, text, pos, Color.Black, 0, scale, flags);
        }
    }
}
