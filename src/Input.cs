/*
 * Collects pad, mouse and keyboard state once per frame and answers queries in terms of abstract
 * game actions rather than physical controls. Update must run each frame before any query: it
 * shifts the current snapshots into the previous slots and then reads new ones, so edge tests
 * compare this frame with the last. ButtonHit resolves an action for the signed-in player through
 * IsPressed, which maps it to pad buttons when Controller is true and to mouse and keys otherwise.
 * AnyPadHit asks each of the four pad slots instead. Zoom is exposed as a per-frame scale factor,
 * built from the triggers or from eased key input plus the mouse wheel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    static class Input
    {
        /// <summary>
        /// Abstract actions that IsPressed maps to controls. The pad scheme binds no SelectTool,
        /// Pan or Zoom action, and the keyboard scheme binds no PrevTool, NextTool, ToolOptions,
        /// Undo, Redo, Pause, A, B, X, Y or Back. Unbound actions read as not pressed.
        /// </summary>
        public enum Button
        {
            // Drawing
            Draw,
            Delete,
            RotateRight,
            RotateLeft,
            ConstrainShape,
            
            // Tool Management
            PrevTool,
            NextTool,
            SelectTool1,
            SelectTool2,
            SelectTool3,
            SelectTool4,
            SelectTool5,
            SelectTool6,
            SelectTool7,
            SelectTool8,
            SelectTool9,
            SelectTool10,

            PrevWidth,
            NextWidth,
            ToolOptions,

            Undo,
            Redo,

            // Render Control
            Pause,
            PanUp,
            PanDown,
            PanLeft,
            PanRight,
            ZoomIn,
            ZoomOut,

            // Menu
            A,
            B,
            X,
            Y,
            Up,
            Down,
            Left,
            Right,
            Select,
            Back
        }

        /// <summary>
        /// Limit for keyscalechange. ScaleChange adds that rate to 1, so 0.03 allows at most 3%
        /// zoom per frame from the keys.
        /// </summary>
        public static float maxzoomspeed = 0.03f;

        /// <summary>
        /// One snapshot per pad slot, indexed by casting PlayerIndex (0 to 3). The prev array holds
        /// the previous frame so edge tests can compare the two.
        /// </summary>
        static GamePadState[] prevpad = new GamePadState[4];
        static GamePadState[] currentpad = new GamePadState[4];
        static MouseState prevmouse;
        static MouseState currentmouse;
        static KeyboardState prevkeys;
        static KeyboardState currentkeys;

        /// <summary>
        /// Eased zoom rate from the zoom keys. Update pushes it toward plus or minus maxzoomspeed
        /// while a key is held and back toward zero otherwise.
        /// </summary>
        static float keyscalechange;

        /// <summary>
        /// The signed-in player's pad, or null when nobody is signed in. Public ButtonHit treats
        /// null as no input, but Trigger and Thumbstick cast it to int, and casting a null
        /// PlayerIndex? throws.
        /// </summary>
        static PlayerIndex? Player
        {
            get
            {
                return SignInManager.player;
            }
        }

        /// <summary>
        /// Fixed at true, so ScaleChange, Thumbstick and IsPressed take their pad branch.
        /// </summary>
        static public bool Controller { get { return true; } }

        /// <summary>
        /// Must run once per frame before any query. The previous snapshots are taken before the
        /// new reads, so edge tests see exactly one frame of change.
        /// </summary>
        public static void Update()
        {
            // change current and previous states
            prevmouse = currentmouse;
            prevkeys = currentkeys;
            for (int i = 0; i < 4; i++)
            {
                prevpad[i] = currentpad[i];
                // All four pads are read whatever the sign-in state, so AnyPadHit can see every
                // pad. With GamePadDeadZone.None, stick and trigger values are raw, so the 0.5
                // stick thresholds in IsPressed do the filtering.
                currentpad[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.None);
            }

            currentmouse = Mouse.GetState();
            currentkeys = Keyboard.GetState();

            // keys zoom
            if (ButtonHit(Input.Button.ZoomIn, true, false))
            {
                // These are level tests, so holding the key keeps steering the rate. The ease-back
                // step of maxzoomspeed/10 (0.003) is twice the build-up step of 0.0015, so zoom
                // settles faster than it starts.
                Global.TendTo(ref keyscalechange, maxzoomspeed, maxzoomspeed / 20);
            }
            else if (ButtonHit(Input.Button.ZoomOut, true, false))
            {
                Global.TendTo(ref keyscalechange, -maxzoomspeed, maxzoomspeed / 20);
            }
            else
            {
                Global.TendTo(ref keyscalechange, 0, maxzoomspeed / 10);
            }
        }

        public static Vector2 MousePos
        {
            get
            {
                return new Vector2(currentmouse.X, currentmouse.Y);
            }
        }

        /// <summary>
        /// Pixel movement since the last Update. On the first frame it compares against a default
        /// state at (0,0).
        /// </summary>
        public static Vector2 MouseMove
        {
            get
            {
                return new Vector2(
                    currentmouse.X - prevmouse.X,
                    currentmouse.Y - prevmouse.Y);
            }
        }

        static int MouseWheel
        {
            get
            {
                // ScrollWheelValue is cumulative, so the difference is this frame's scroll. A
                // notch that adds 120 gives 0.12 in ScaleChange.
                return currentmouse.ScrollWheelValue - prevmouse.ScrollWheelValue;
            }
        }

        /// <summary>
        /// Reads a trigger (0 to 1) for the signed-in player, from this frame or the last.
        /// </summary>
        static float Trigger(bool left, bool current)
        {
            if (current)
            {
                return left ?
                    currentpad[(int)Player].Triggers.Left :
                    currentpad[(int)Player].Triggers.Right;
            }
            
            return left ?
                prevpad[(int)Player].Triggers.Left :
                prevpad[(int)Player].Triggers.Right;
        }

        public static float ScaleChange
        {
            get
            {
                if (Controller)
                {
                    // Multiplicative zoom factor around 1 per frame. The right trigger fully
                    // pulled gives 1.1, the left fully pulled gives 0.9, and both together cancel
                    // to 1.0.
                    float change = 1;
                    change += Trigger(false, true) * 0.1f;
                    change -= Trigger(true, true) * 0.1f;
                    
                    return change;
                }
                else
                {
                    // Keyboard mode adds the eased key rate and the wheel scroll: a rate of 0.03
                    // plus one 120 notch gives 1 + 0.03 + 0.12 = 1.15.
                    return 1 + keyscalechange + MouseWheel * 0.001f;
                }
            }
        }

        public static Vector2 Thumbstick(bool left)
        {
            if (Controller)
            {
                // Raw stick vector, not dead-zoned, so small drift near the centre passes through.
                return left ?
                    currentpad[(int)Player].ThumbSticks.Left :
                    currentpad[(int)Player].ThumbSticks.Right;
            }
            else
            {
                return Vector2.Zero;
            }
        }

        public static bool ButtonHit(Input.Button button, bool down, bool edge)
        {
            // With nobody signed in, every query returns false, including a query for not held.
            if (Player == null)
            {
                return false;
            }

            return ButtonHit((int)Player, button, down, edge);
        }

        public static bool AnyPadHit(Input.Button button, bool down, bool edge)
        {
            // Tries slots 0 to 3 in order and stops at the first match.
            for (int i=0; i<4; i++)
            {
                if (ButtonHit(i, button, down, edge))
                    return true;
            }
            return false;
        }

        static bool ButtonHit(int player, Input.Button button, bool down, bool edge)
        {
            // With edge set, down means a fresh press (up last frame, down now) and not down means
            // a fresh release. Without edge, down means held now and not down means not held now.
            if (edge)
            {
                if (down)
                    return
                        !IsPressed(prevpad[player], prevmouse, prevkeys, button) &&
                        IsPressed(currentpad[player], currentmouse, currentkeys, button);
                else
                    return
                        IsPressed(prevpad[player], prevmouse, prevkeys, button) &&
                        !IsPressed(currentpad[player], currentmouse, currentkeys, button);
            }
            else
            {
                if (down)
                {
                    return IsPressed(currentpad[player], currentmouse, currentkeys, button);
                }
                else
                {
                    return !IsPressed(currentpad[player], currentmouse, currentkeys, button);
                }
            }
        }


        // Common xbox controller bindings to other button types
        static bool IsPressed(GamePadState pad, MouseState mouse, KeyboardState keys, Input.Button button)
        {
            // Several actions share one pad button: B serves Delete, ToolOptions, B and Back. The
            // meaning comes from which action the caller asks about.
            if (Controller)
            {
                switch (button)
                {
                    case Input.Button.Draw:
                        return pad.Buttons.A == ButtonState.Pressed;
                    case Input.Button.Delete:
                        return pad.Buttons.B == ButtonState.Pressed;
                    case Input.Button.RotateRight:
                        return pad.Buttons.RightShoulder == ButtonState.Pressed;
                    case Input.Button.RotateLeft:
                        return pad.Buttons.LeftShoulder == ButtonState.Pressed;
                    case Input.Button.ConstrainShape:
                        // Either shoulder counts, and the same shoulders drive RotateLeft and
                        // RotateRight, so on the pad constraining and rotating happen together.
                        return pad.Buttons.LeftShoulder == ButtonState.Pressed ||
                            pad.Buttons.RightShoulder == ButtonState.Pressed;
                    case Input.Button.PrevTool:
                        return pad.DPad.Left == ButtonState.Pressed;
                    case Input.Button.NextTool:
                        return pad.DPad.Right == ButtonState.Pressed;
                    case Input.Button.PrevWidth:
                        return pad.DPad.Down == ButtonState.Pressed;
                    case Input.Button.NextWidth:
                        return pad.DPad.Up == ButtonState.Pressed;
                    case Input.Button.ToolOptions:
                        return pad.Buttons.B == ButtonState.Pressed;
                    case Input.Button.Undo:
                        return pad.Buttons.X == ButtonState.Pressed;
                    case Input.Button.Redo:
                        return pad.Buttons.Y == ButtonState.Pressed;
                    case Input.Button.Pause:
                        return pad.Buttons.Start == ButtonState.Pressed;
                    case Input.Button.A:
                        return pad.Buttons.A == ButtonState.Pressed;
                    case Input.Button.B:
                        return pad.Buttons.B == ButtonState.Pressed;
                    case Input.Button.X:
                        return pad.Buttons.X == ButtonState.Pressed;
                    case Input.Button.Y:
                        return pad.Buttons.Y == ButtonState.Pressed;
                    case Input.Button.Up:
                        // Menu directions accept the D-pad or the left stick pushed past halfway.
                        // Under an edge test the stick crossing 0.5 counts as one press, for
                        // example Y moving from 0.4 to 0.6.
                        return
                            pad.DPad.Up == ButtonState.Pressed ||
                            pad.ThumbSticks.Left.Y > 0.5f;
                    case Input.Button.Down:
                        return
                            pad.DPad.Down == ButtonState.Pressed ||
                            pad.ThumbSticks.Left.Y < -0.5f;
                    case Input.Button.Left:
                        return
                            pad.DPad.Left == ButtonState.Pressed ||
                            pad.ThumbSticks.Left.X < -0.5f;
                    case Input.Button.Right:
                        return
                            pad.DPad.Right == ButtonState.Pressed ||
                            pad.ThumbSticks.Left.X > 0.5f;
                    case Input.Button.Select:
                        return pad.Buttons.A == ButtonState.Pressed;
                    case Input.Button.Back:
                        return pad.Buttons.B == ButtonState.Pressed;
                }
            }
            else
            {
                // Make sure ctrl isn't pressed
                if (keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl))
                {
                    // Either Ctrl key blocks every keyboard and mouse action, so a chord such as
                    // Ctrl+Z never also reads as RotateLeft.
                    return false;
                }

                switch (button)
                {
                    case Input.Button.Draw:
                        return mouse.LeftButton == ButtonState.Pressed;
                    case Input.Button.Delete:
                        return mouse.RightButton == ButtonState.Pressed;
                    case Input.Button.RotateRight:
                        return keys.IsKeyDown(Keys.C);
                    case Input.Button.RotateLeft:
                        return keys.IsKeyDown(Keys.Z);
                    case Input.Button.ConstrainShape:
                        return keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
                    case Input.Button.SelectTool1:
                        return keys.IsKeyDown(Keys.D1);
                    case Input.Button.SelectTool2:
                        return keys.IsKeyDown(Keys.D2);
                    case Input.Button.SelectTool3:
                        return keys.IsKeyDown(Keys.D3);
                    case Input.Button.SelectTool4:
                        return keys.IsKeyDown(Keys.D4);
                    case Input.Button.SelectTool5:
                        return keys.IsKeyDown(Keys.D5);
                    case Input.Button.SelectTool6:
                        return keys.IsKeyDown(Keys.D6);
                    case Input.Button.SelectTool7:
                        return keys.IsKeyDown(Keys.D7);
                    case Input.Button.SelectTool8:
                        return keys.IsKeyDown(Keys.D8);
                    case Input.Button.SelectTool9:
                        return keys.IsKeyDown(Keys.D9);
                    case Input.Button.SelectTool10:
                        // Tool 10 sits on the 0 key, at the end of the number row.
                        return keys.IsKeyDown(Keys.D0);
                    case Input.Button.PrevWidth:
                        return keys.IsKeyDown(Keys.OemMinus);
                    case Input.Button.NextWidth:
                        return keys.IsKeyDown(Keys.OemPlus);
                    case Input.Button.PanUp:
                        // Panning and menu directions share the arrow keys and WASD.
                        return keys.IsKeyDown(Keys.Up) || keys.IsKeyDown(Keys.W);
                    case Input.Button.PanDown:
                        return keys.IsKeyDown(Keys.Down) || keys.IsKeyDown(Keys.S);
                    case Input.Button.PanLeft:
                        return keys.IsKeyDown(Keys.Left) || keys.IsKeyDown(Keys.A);
                    case Input.Button.PanRight:
                        return keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.D);
                    case Input.Button.ZoomIn:
                        return keys.IsKeyDown(Keys.E);
                    case Input.Button.ZoomOut:
                        return keys.IsKeyDown(Keys.Q);
                    case Input.Button.Up:
                        return keys.IsKeyDown(Keys.Up) || keys.IsKeyDown(Keys.W);
                    case Input.Button.Down:
                        return keys.IsKeyDown(Keys.Down) || keys.IsKeyDown(Keys.S);
                    case Input.Button.Left:
                        return keys.IsKeyDown(Keys.Left) || keys.IsKeyDown(Keys.A);
                    case Input.Button.Right:
                        return keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.D);
                    case Input.Button.Select:
                        // Enter or left click; left click also reads as Draw.
                        return keys.IsKeyDown(Keys.Enter) || mouse.LeftButton == ButtonState.Pressed;
                }
            }

            // Actions with no binding in the active scheme fall through to false.
            return false;
        }
    }
}
