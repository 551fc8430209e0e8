/*
 * Runs the in-game pause menu: a column of items that slide in when the menu is activated and
 * slide out to alternating sides when it is deactivated, moved with Up/Down and chosen with
 * Select. Update first serves an open unsaved-changes prompt, then an open sub-menu, and only then
 * the menu itself. It returns a new or loaded Doodle when the current one should be replaced, and
 * null otherwise. Each option's index is stored in an opt_ field when the list is built, because
 * the trial-only item shifts the rest. The list is rebuilt once trial mode ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace InfiniteDoodle
{
    internal class PauseMenu
    {
        //A SpriteBatch of its own for this menu; each End() sends its sprites to the GPU
        private SpriteBatch batch;

        private class MenuItem
        {
            /// <summary>
            /// pos eases toward targetpos on every Update, and the Active setter changes the
            /// target, so items glide rather than jump.
            /// </summary>
            private Vector2 targetpos, pos;
            private string text;
            private int backid;
            private SpriteEffects backeffects;
            private bool disabled;
            private bool fullgameonly;

            public MenuItem(string text)
            {
                this.text = text;
                // Each item picks a random back frame and random flips once, so its unselected
                // look stays fixed for its lifetime.
                this.backid = Global.rnd.Next(4);
                this.backeffects = SpriteEffects.None;
                if (Global.rnd.Next(2) == 0)
                {
                    this.backeffects |= SpriteEffects.FlipHorizontally;
                }
                if (Global.rnd.Next(2) == 0)
                {
                    this.backeffects |= SpriteEffects.FlipVertically;
                }
            }

            public bool Disabled
            {
                get { return disabled; }
                set { disabled = value; }
            }

            public bool FullGameOnly
            {
                set { fullgameonly = value; }
            }

            public void SetTargetPos(Vector2 targetpos)
            {
                this.targetpos = targetpos;
            }

            public void MoveToTarget()
            {
                pos = targetpos;
            }

            public void Update()
            {
                //Move gradually toward the target position
                pos += (targetpos - pos) * 0.2f;
            }

            public void Draw(SpriteBatch batch, bool selected)
            {
                int frame = backid;
                SpriteEffects effects = backeffects;
                Vector2 scale = new Vector2(0.4f * Global.ScreenScale);
                if (selected)
                {
                    // The selected item cycles through all four back frames and four flip
                    // combinations, changing every six ticks. Its text scale also wobbles with a
                    // sine of the ticker.
                    int selanim = Global.ticker / 6;
                    frame = selanim & 3;
                    effects = SpriteEffects.None;
                    if ((selanim & 4) != 0) effects |= SpriteEffects.FlipHorizontally;
                    if ((selanim & 8) != 0) effects |= SpriteEffects.FlipVertically;
                    scale.X *= 1.0f + 0.01f * (float)Math.Sin(Global.ticker * 0.1);
                    scale.Y *= 1.0f - 0.05f * (float)Math.Sin(Global.ticker * 0.1);
                }
                GameTex tex = ContentStore.menuitembacks[frame];
                tex.Draw(batch, pos, Color.White, 0, tex.Centre, Global.ScreenScale, effects, 0);

                Color col = Color.Black;
                if (selected) col = Color.Red;
                // Disabled wins over selected because it is assigned last.
                if (disabled) col = Color.Gray;

                Vector2 textpos = pos + new Vector2(0, 8 * Global.ScreenScale);
                TextMan.DrawFlags flags = TextMan.DrawFlags.Centred;
                TextMan.DrawText(Global.gamefont, batch, text, textpos, col, 0, scale, flags);

                if (fullgameonly)
                {
                    string fullgametext = TextMan.GetText("FULL_GAME_ONLY");
                    // The tag sits to the right of the item, tilted by -0.6 radians and pulsing in
                    // size.
                    textpos = pos + Global.ScreenScale * new Vector2(176, 16);
                    Vector2 tscale = new Vector2(0.15f);
                    tscale *= 1.0f + 0.1f * (float)Math.Sin(Global.ticker * 0.05f);
                    TextMan.DrawText(Global.gamefont, batch, fullgametext, textpos, Color.Red, -0.6f, tscale, TextMan.DrawFlags.Centred);
                }
            }
        }

        private List<MenuItem> items;
        private int selected;
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                float dy = 96.0f * Global.ScreenScale;
                Vector2 itempos = Global.centreScreen;
                // Targets are spaced 96 scaled pixels apart and centred vertically. With 8 items,
                // the first sits 3.5 spacings above the screen centre.
                itempos.Y -= dy * (items.Count - 1) / 2.0f;//Centred
                for (int i = 0; i < items.Count; i++)
                {
                    if (!active)
                    {
                        // When the menu is inactive, even items aim 256 pixels past the left edge
                        // and odd items 256 pixels past the right edge, keeping their Y.
                        if ((i & 1) == 0) itempos.X = -256;
                        else itempos.X = Global.screenWidth + 256;
                    }
                    items[i].SetTargetPos(itempos);
                    itempos.Y += dy;
                }
            }
        }
        private bool active;

        private LoadMenu loadmenu;
        private DoodleUnsaved unsavedmenu;
        private ISubMenu submenu;

        private bool wastrial;

        public PauseMenu()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            CreateMenu();
            ReInit();
        }

        /// <summary>
        /// Hides the menu and snaps every item straight to its off-screen position, so no slide-out
        /// plays.
        /// </summary>
        public void ReInit()
        {
            Active = false;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].MoveToTarget();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch, recording each option's index as it is added.
        /// opt_unlockgame is -1 outside trial, so no selection matches it. In trial, Load and Save
        /// are disabled and tagged, and Unlock is disabled when purchases are not allowed. The
        /// selection resets to Resume, which is never disabled.
        /// </summary>
        private void CreateMenu()
        {
            items = new List<MenuItem>();

            opt_resume = items.Count;
            items.Add(new MenuItem(TextMan.GetText("RESUME")));

            //Trial
            if (SignInManager.Trial)
            {
                opt_unlockgame = items.Count;
                items.Add(new MenuItem(TextMan.GetText("UNLOCK_FULL_GAME")));
                if (!SignInManager.AllowPurchaseContent)
                {
                    items[items.Count - 1].Disabled = true;
                }
                wastrial = true;
            }
            else
            {
                opt_unlockgame = -1;
                wastrial = false;
            }

            opt_new = items.Count;
            items.Add(new MenuItem(TextMan.GetText("NEW_DOODLE")));
            opt_load = items.Count;
            items.Add(new MenuItem(TextMan.GetText("LOAD_DOODLE")));
            opt_save = items.Count;
            items.Add(new MenuItem(TextMan.GetText("SAVE_DOODLE")));
            if (SignInManager.Trial)
            {
                items[opt_load].Disabled = true;
                items[opt_load].FullGameOnly = true;
                items[opt_save].Disabled = true;
                items[opt_save].FullGameOnly = true;
            }
            opt_controls = items.Count;
            items.Add(new MenuItem(TextMan.GetText("CONTROLS")));
            opt_credits = items.Count;
            items.Add(new MenuItem(TextMan.GetText("CREDITS")));
            opt_title = items.Count;
            items.Add(new MenuItem(TextMan.GetText("RETURN_TITLE")));
            opt_quit = items.Count;
            items.Add(new MenuItem(TextMan.GetText("QUIT")));
            selected = 0;
        }

        int opt_resume;
        int opt_unlockgame;
        int opt_new;
        int opt_load;
        int opt_save;
        int opt_controls;
        int opt_options;
        int opt_credits;
        int opt_title;
        int opt_quit;

        public Doodle Update(Doodle doodle)
        {
            if (unsavedmenu != null)
            {
                //Wait for the message box
                bool? select = unsavedmenu.Update();
                if (select.HasValue)
                {
                    //It has closed
                    unsavedmenu = null;
                    if (select.Value)
                    {
                        //Yes was chosen
                        if (selected == opt_new) return new Doodle(false);
                        if (selected == opt_load) submenu = loadmenu = new LoadMenu();
                        if (selected == opt_title) Global.gototitle = true;
                        if (selected == opt_quit) Global.quit = true;
                    }
                }
                return null;
            }

            if (submenu != null)
            {
                if (!submenu.Update())
                {
                    submenu = null;
                    // Only the load menu hands back a doodle. loadmenu is set alongside submenu
                    // for that menu alone, so other sub-menus close with null.
                    if (loadmenu != null)
                    {
                        //When the load menu closes, return the doodle it read from the file
                        Doodle data = loadmenu.Doodle;
                        loadmenu = null;
                        return data;
                    }
                }
                return null;
            }

            //When the full game has just been unlocked, leave the trial menu for the normal one
            if (wastrial && !SignInManager.Trial)
            {
                //Create the menu again, without the trial items
                bool active = Active;
                CreateMenu();
                Active = active;
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].MoveToTarget();
                }
            }

            // Items keep easing even while the menu is inactive, which is how the slide-out plays
            // after Active is set to false.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Update();
            }
            if (!Active) return null;
            if (Input.ButtonHit(Input.Button.Select, true, true))
            {
                return SelectedItem(doodle);
            }
            if (Input.ButtonHit(Input.Button.Up, true, true))
            {
                // Skips disabled items in both directions, wrapping around. The loop ends because
                // Resume is never disabled.
                do
                {
                    if (selected == 0) selected = items.Count - 1;
                    else selected--;
                } while (items[selected].Disabled);
            }
            if (Input.ButtonHit(Input.Button.Down, true, true))
            {
                do
                {
                    if (selected == items.Count - 1) selected = 0;
                    else selected++;
                } while (items[selected].Disabled);
            }
            // Back and Pause only hide the menu, which then slides out.
            if (Input.ButtonHit(Input.Button.Back, true, true)) Active = false;
            if (Input.ButtonHit(Input.Button.Pause, true, true)) Active = false;

            return null;
        }

        /// <summary>
        /// Choices that would replace an unsaved doodle open the prompt instead, and Update replays
        /// the choice if it is confirmed. Otherwise one comparison matches the selection, and only
        /// New returns a doodle directly.
        /// </summary>
        private Doodle SelectedItem(Doodle doodle)
        {
            if (selected == opt_new || selected == opt_load || selected == opt_title || selected == opt_quit)
            {
                //The doodle is about to be replaced but has not been saved
                if (!doodle.Saved)
                {
                    unsavedmenu = new DoodleUnsaved();
                    return null;
                }
            }

            if (selected == opt_resume) Active = false;
            if (selected == opt_unlockgame) SignInManager.PromptToPurchase();
            if (selected == opt_new) return new Doodle(false);
            if (selected == opt_load) submenu = loadmenu = new LoadMenu();
            if (selected == opt_save) submenu = new SaveMenu(doodle);
            if (selected == opt_controls) submenu = new Controls();
            if (selected == opt_credits) submenu = new Credits();
            if (selected == opt_title) Global.gototitle = true;
            if (selected == opt_quit) Global.quit = true;
            return null;
        }

        /// <summary>
        /// The sub-menu is drawn after the items in the same batch, so it appears on top of them.
        /// </summary>
        public void Draw()
        {
            batch.Begin();

            for (int i = 0; i < items.Count; i++)
            {
                items[i].Draw(batch, selected == i);
            }

            if (submenu != null) submenu.Draw(batch);

            batch.End();
        }
    }
}
