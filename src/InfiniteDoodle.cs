/*
 * Handles console sign-in, storage-device choice, tool and line-width pickers, one-time tutorial
 * hints and sub-rectangle textures for a drawing program. SignInManager is polled once per frame:
 * UpdateTitle picks the pad that pressed start and its signed-in gamer, and Update watches for
 * sign-out and storage loss through asynchronous Guide dialogs, returning an action that tells the
 * caller to block input or go back to the title. Only one such dialog is pending at a time,
 * guarded by OpenGuide and CloseGuide. Tutorials saves which hints were seen through
 * SignInManager.OpenContainer, and ToolSelector launches some hints when certain tools are picked.
 * Line builds vertex and index lists for thin or thick segments, and GameTex wraps a texture with
 * an optional source rectangle.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using System.IO;
using System.Xml.Linq;



namespace InfiniteDoodle
{
    //Manager for signing in, for storage devices, and trial try out
    static class SignInManager
    {

        //Storage Files
        static public StorageDevice device = null;
        /// <summary>
        /// True means storage is wanted; with device still null, CheckStorage opens the device
        /// selector on its next call.
        /// </summary>
        static public bool usedevice = false;

        //Guide
        static bool guideopen = false;
        static public bool Trial { get { return Guide.IsTrialMode; } }
        static public bool GuideVisible { get { return Guide.IsVisible; } }
        /// <summary>
        /// Needs both the system Guide hidden and no dialog begun here still pending; the local
        /// flag covers the gap until CheckSignIn or CheckStorage collects the result and calls
        /// CloseGuide.
        /// </summary>
        static public bool CanGuideOpen {get{return !GuideVisible && !guideopen;}}
        /// <summary>
        /// Claims the Guide and returns true only when it is free; each caller that gets true must
        /// call CloseGuide later, or every later dialog is refused.
        /// </summary>
        static public bool OpenGuide() 
        {
            bool open = CanGuideOpen;
            if (open)
                guideopen = true;
            return open;
        }
        static public void CloseGuide()
        {
            guideopen = false;
        }

        //Actions that might have occurred during update
        public enum UpdateAction
        {
            /// <summary>
            /// Nothing to handle; the caller may take input as usual.
            /// </summary>
            None,
            /// <summary>
            /// Returned each frame while a dialog is pending or waiting to open.
            /// </summary>
            BlockInput,
            /// <summary>
            /// Returned once, when the sign-out notice has been dismissed.
            /// </summary>
            ReturnToTitle,
        }




        /// <summary>
        /// Stays set across frames until the notice can actually be shown, so a busy Guide delays
        /// the notice instead of dropping it.
        /// </summary>
        static bool signinchanged = false;



        //For looking for a selected signed-in player;
        static public PlayerIndex? player = null;
        /// <summary>
        /// Pad that pressed start on the title screen, kept until that pad's gamer signs in and is
        /// promoted to player.
        /// </summary>
        static PlayerIndex? signin = null;
        /// <summary>
        /// When true, A is accepted as well as Start on the title screen.
        /// </summary>
        static public bool startwitha = true;


        //For signing out
        static IAsyncResult signoutResult = null;
        static IAsyncResult storageResult = null;
        static IAsyncResult storageRemovedResult = null;



        //Select your storage device
        static public void SelectDevice()
        {
            if (usedevice && device != null)
            {
                if (device.IsConnected)
                    return;
                else
                {
                    if (OpenGuide())
                    {
                        string message = "The memory unit has been removed.  Do you want to select another?";
                        string[] options = {"Yes", "No"};
                        storageRemovedResult = Guide.BeginShowMessageBox(player.Value, "Memory unit removed",
                            message, options, 0, MessageBoxIcon.None, null, null);
                        return;
                    }
                }
            }
            device = null;
            usedevice = true;
        }

        //Open a storage container
        static public StorageContainer OpenContainer(string saveGameName)
        {
            StorageContainer container = null;
            if (device == null)
                return container;
            try
            {
                IAsyncResult result = device.BeginOpenContainer(saveGameName, null, null);
                result.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(result);
                result.AsyncWaitHandle.Close();
            }
            catch (Exception ex)
            {
                container = null;
            }

            return container;
        }




        //Main update

        static public UpdateAction Update()
        {
            UpdateAction action = CheckSignIn();
            if (action != UpdateAction.None)
                return action;

            action = CheckStorage();
            if (action != UpdateAction.None)
                return action;

            return UpdateAction.None;
        }




        //Check that we're signed in still
        static public UpdateAction CheckSignIn()
        {
            //If we're signing out, check if the messagebox is completed
            if (signoutResult != null)
            {
                // Until the notice is dismissed, every frame returns BlockInput.
                if (!signoutResult.IsCompleted)
                    return UpdateAction.BlockInput;

                // Responses are not needed
                signoutResult = null;

                // Releases the Guide claimed when the notice was started.
                CloseGuide();
                return UpdateAction.ReturnToTitle;
            }

            //No player to sign in
            if (player ==  null)
                return UpdateAction.None;


            //Check if we're still signed in
            if (PlayerSignedIn(player.Value) == false)
                signinchanged = true;

            //Sign in has changed, so alert the players that we're quitting
            if (signinchanged)
            {
                // If the Guide is busy, signinchanged stays true and BlockInput is returned, so
                // the notice is retried on the next call.
                if (OpenGuide())
                {
                    string message = "The signed in profile has changed.  Returning to the title screen.";
                    string[] options = {"Ok"};
                    // player.Value is read here before Reset nulls player, so this call must stay
                    // ahead of Reset.
                    signoutResult = Guide.BeginShowMessageBox(player.Value, "Signed In Profile Changed",
                        message, options, 0, MessageBoxIcon.None, null, null);

                    signinchanged = false;

                    // After this, player is null, so later calls go only through the signoutResult
                    // branch until it finishes.
                    Reset(); //no one is signed in
                }

                return UpdateAction.BlockInput;
            }


            return UpdateAction.None;
        }



        //Check the storage device
        static UpdateAction CheckStorage()
        {
            //See if storage was removed
            if (storageRemovedResult != null)
            {
                if (!storageRemovedResult.IsCompleted)
                    return UpdateAction.BlockInput;

                // Index 0 is "Yes"; a dismissed box gives null, which, like "No", turns storage
                // off.
                int? choice = Guide.EndShowMessageBox(storageRemovedResult);

                usedevice = (choice != null && choice.Value == 0); //yes
                device = null;

                storageRemovedResult = null;

                CloseGuide();
            }


            //If we can choose a storage device, check if we've done that
            if (storageResult != null)
            {
                if (!storageResult.IsCompleted)
                    return UpdateAction.BlockInput;

                // A cancelled selector gives null, and storage is then turned off rather than
                // asked for again.
                device = StorageDevice.EndShowSelector(storageResult);
                if (device == null)
                    usedevice = false;

                storageResult = null;

                CloseGuide();
            }


            //If we're not using a device, stop here
            if (usedevice == false)
                return UpdateAction.None;


            //If we have no device, then get one
            if (device == null)
            {
                // With a busy Guide nothing starts, but BlockInput is still returned and the
                // selector is retried next frame.
                if (OpenGuide())
                {
                    storageResult = StorageDevice.BeginShowSelector(player.Value, null, null);
                }

                return UpdateAction.BlockInput;
            }

            return UpdateAction.None;   
        }

        //reset
        static public void Reset()
        {
            usedevice = false;
            device = null;
            player = null;
            signin = null;
        }




        //
        //Get our player
        //
        
        static public bool UpdateTitle()
        {
            //pass if someone is signed in
            if (player != null && (device != null || usedevice == false))
            {
                return true;
            }


            //find out who pressed start
            PlayerIndex? pressedStart = AnyonePressedStart();
            // A pad held down keeps returning its index every frame, so signin follows the held
            // pad.
            if (pressedStart != null)
            {
                signin = pressedStart;

                //sign them in
                if (PlayerSignedIn(pressedStart.Value) == false)
                {
                    //open the guide, bring them to it, close the guide
                    if (OpenGuide())
                    {
                        // The local claim is released right after this call, so while the sign-in
                        // panel stays up only Guide.IsVisible keeps other dialogs out.
                        Guide.ShowSignIn(1, false);

                        CloseGuide();
                    }
                }
            }

            //handle signed in players
            if (signin != null && PlayerSignedIn(signin.Value))
            {
                // Repeats each frame while a device is still pending, and SelectDevice then just
                // clears device and sets usedevice again.
                player = signin;

                //We're reset, so select a device like normal players
                SelectDevice();
            }


            return false;
        }

        //get who pressed start
        static PlayerIndex? AnyonePressedStart()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)i);

                if (state.Buttons.Start == ButtonState.Pressed)
                    return (PlayerIndex)i;
                if (state.Buttons.A == ButtonState.Pressed && startwitha)
                    return (PlayerIndex)i;
            }

            return null;
        }

        //is the given index signed in
        static bool PlayerSignedIn(PlayerIndex index)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == index)
                    return true;
            }
            return false;
        }


        //determine if we can purchase content
        static public bool AllowPurchaseContent
        {
            get
            {
                SignedInGamer gamer = GetGamer();

                if (gamer != null)
                    return gamer.Privileges.AllowPurchaseContent;
                else
                    return false;
            }
        }

        //prompt for a taking to the marketplace
        static public void PromptToPurchase()
        {
            // Needs player to be set; with a null player, Value throws.
            Guide.ShowMarketplace(player.Value);
        }


        //Get the player
        static public SignedInGamer GetGamer()
        {
            // player is nullable, so a null player matches no gamer and null is returned.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == player)
                {
                    return gamer;
                }
            }

            return null;
        }
    }






    //For displaying lines in tools
    class Line : BasicShape
    {
        /// <summary>
        /// Thick lines are offset by this amount on each side, so a size of 4 gives a quad 8 units
        /// across.
        /// </summary>
        float size; //0 if drawn with a thin line, otherwise, this is the width

        //constructor
        public Line(World world, Vector2 p, Color color, float size) : base(world, p, color)
        {
            this.size = size;
            if (size == 0)
                primtype = Shape.PrimType.ColorLine;//so it can be drawn with lines
        }


        protected override void CreateShape()
        {
            // Both lists are rebuilt from scratch, so repeated calls do not pile up geometry.
            vertices.Clear();
            indices.Clear();

            if (size == 0)
            {
                ThinLine();
                return;
            }
            else
            {
                ThickLine();
                return;
            }
        }

        /// <summary>
        /// Only two vertices and no indices; drawing relies on the line primitive type set in the
        /// constructor.
        /// </summary>
        void ThinLine()
        {
            Vector3 p1 = new Vector3(start.X, start.Y, 0);
            Vector3 p2 = new Vector3(end.X, end.Y, 0);

            vertices.Add(new VertexPositionColor(p1, color));
            vertices.Add(new VertexPositionColor(p2, color));
        }

        void ThickLine()
        {
            // dir is the line's angle; adding or subtracting PiOver2 gives the two sides at right
            // angles to it.
            float dir = Global.VectorToAngle(end - start);

            Vector2 p1 = start + Global.AngleDistToVector(dir - MathHelper.PiOver2, size);
            Vector2 p2 = start + Global.AngleDistToVector(dir + MathHelper.PiOver2, size);
            Vector2 p3 = end + Global.AngleDistToVector(dir - MathHelper.PiOver2, size);
            Vector2 p4 = end + Global.AngleDistToVector(dir + MathHelper.PiOver2, size);

            // p1 and p3 lie on one side of the line and p2 and p4 on the other, so the four
            // corners form the quad.
            vertices.Add(new VertexPositionColor(new Vector3(p1, 0), color));
            vertices.Add(new VertexPositionColor(new Vector3(p2, 0), color));
            vertices.Add(new VertexPositionColor(new Vector3(p3, 0), color));
            vertices.Add(new VertexPositionColor(new Vector3(p4, 0), color));

            // Two triangles, 0-1-2 and 3-2-1, share the edge 1-2 and together cover the quad.
            indices.Add(0);
            indices.Add(1);
            indices.Add(2);
            indices.Add(3);
            indices.Add(2);
            indices.Add(1);
        }
    }





    //Class to select tools
    static class ToolSelector
    {
        //Tools you can select
        public enum Tool
        {
            Select = 0,
            Freedraw = 1,
            Polygon = 2,
            Line = 3,
            RectangleFill = 4,
            RectangleOutline = 5,
            CircleFill = 6,
            CircleOutline = 7,
            Text = 8,
            Stamp = 9,

            /// <summary>
            /// Not a tool; it sizes the icon array and marks the wrap point of the cycling buttons.
            /// </summary>
            Count = 10,
        }
        /// <summary>
        /// Gap between icons in unscaled pixels; Draw multiplies it by ScreenScale.
        /// </summary>
        const float ICON_PADDING = 16;


        //Icon structure
        class Icon
        {
            public float size = 1;
            public float alpha = 1;
        }


        static Icon[] icons; //The icons
        static int selected; //Which one is selected
        static float alpha = 0;//the overall alpha
        /// <summary>
        /// Frames left before the row starts fading out; each tool change sets it to 120.
        /// </summary>
        static int fadetimer = 0;//fade out unless we check things
        /// <summary>
        /// Reset to 0 on a change and then incremented in the same Update, so it reads 1 right
        /// after a selection.
        /// </summary>
        static int selecttime = 0;//how long since a tool was selected


        //Constructor
        static ToolSelector()
        {
            icons = new Icon[(int)Tool.Count];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = new Icon();
            }
            // Freedraw is the tool selected at start.
            selected = (int)Tool.Freedraw;
        }




        //Properties

        //The current tool
        static public Tool CurrentTool { get { return (Tool)selected; } }

        //How long it has been since a tool has been selected
        static public int SelectedTime { get { return selecttime; } }





        //Update the tool selector
        static public void Update(bool block)
        {
            // When blocked, input is ignored but the fade and icon easing still advance.
            if (!block)
            {
                //Buttons to click through the tools
                if (Input.ButtonHit(Input.Button.PrevTool, true, true))
                {
                    fadetimer = 120;
                    selecttime = 0;
                    // Cycling wraps at both ends: previous from Select (0) goes to Stamp (9), and
                    // next from Stamp goes back to Select.
                    if (selected == 0)
                        selected = (int)Tool.Count - 1;
                    else
                        selected--;
                }
                if (Input.ButtonHit(Input.Button.NextTool, true, true))
                {
                    fadetimer = 120;
                    selecttime = 0;
                    if (selected == (int)Tool.Count - 1)
                        selected = 0;
                    else
                        selected++;
                }


                //Buttons to select tools directly
                int? indexselect = null;
                if (Input.ButtonHit(Input.Button.SelectTool1, true, true))
                    indexselect = 0;
                if (Input.ButtonHit(Input.Button.SelectTool2, true, true))
                    indexselect = 1;
                if (Input.ButtonHit(Input.Button.SelectTool3, true, true))
                    indexselect = 2;
                if (Input.ButtonHit(Input.Button.SelectTool4, true, true))
                    indexselect = 3;
                if (Input.ButtonHit(Input.Button.SelectTool5, true, true))
                    indexselect = 4;
                if (Input.ButtonHit(Input.Button.SelectTool6, true, true))
                    indexselect = 5;
                if (Input.ButtonHit(Input.Button.SelectTool7, true, true))
                    indexselect = 6;
                if (Input.ButtonHit(Input.Button.SelectTool8, true, true))
                    indexselect = 7;
                if (Input.ButtonHit(Input.Button.SelectTool9, true, true))
                    indexselect = 8;
                if (Input.ButtonHit(Input.Button.SelectTool10, true, true))
                    indexselect = 9;
                if (indexselect.HasValue)
                {
                    fadetimer = 120;
                    selecttime = 0;
                    selected = indexselect.Value;
                }

            }//done checking for all input


            selecttime++; //how long it's been since we've selected a tool

            //Fade in and out
            if (fadetimer > 0)
            {
                fadetimer--;
                alpha += 0.05f;
                if (alpha > 1)
                    alpha = 1;
            }
            else
            {
                alpha -= 0.05f;
                if (alpha < 0)
                    alpha = 0;
            }


            //Update all the icons
            for (int i = 0; i < (int)Tool.Count;i++)
            {
                float t = 1;
                float a = 0.5f;
                if (i == selected)
                {
                    t = 1.5f;
                    a = 1;
                }
                // Each frame closes 10% of the gap: a newly selected icon grows from 1 to 1.05,
                // then 1.095, nearing 1.5.
                icons[i].size += (t - icons[i].size) * 0.1f;
                icons[i].alpha += (a - icons[i].alpha) * 0.1f;
            }


            //check tutorials
            if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools).HasValue && selected == (int)Tool.Select)
                Tutorials.LaunchTutorial(Tutorials.Tutorial.Select);

            if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools).HasValue && selected == (int)Tool.Stamp)
                Tutorials.LaunchTutorial(Tutorials.Tutorial.Stamp1);

            // Stamp2 cannot start in the frame Stamp1 launches, since Stamp1 sets the timer to
            // 350; it appears on a later frame once that timer has run out, if Stamp is still
            // selected.
            if (Tutorials.SeenTutorial(Tutorials.Tutorial.Stamp1).HasValue && selected == (int)Tool.Stamp)
                Tutorials.LaunchTutorial(Tutorials.Tutorial.Stamp2);

            if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools).HasValue && selected == (int)Tool.Text)
                Tutorials.LaunchTutorial(Tutorials.Tutorial.Text);
        }


        //draw the tool selector
        static public void Draw(SpriteBatch batch)
        {
            SpriteSheetStrip icon = ContentStore.icons;

            //get the start position
            Vector2 pos = new Vector2(Global.screenWidth / 2, Global.screenHeight - Global.ScreenScale * 150); //start in the middle

            //get the center row width
            float width = 0;
            // Total row width is the sum of the scaled icon widths plus one padding between each
            // pair; for two 10-pixel icons at scale 1 that is 10 + 16 + 10 = 36.
            for (int i = 0; i < (int)Tool.Count;i++)
            {
                if (i > 0)
                    width += Global.ScreenScale * ICON_PADDING;
                width += Global.ScreenScale * icon[i].Width * icons[i].size;
            }
            // Icons are drawn around their centres, so the start point is moved from the row's
            // left edge to the middle of the first icon.
            pos.X -= width / 2;//now we're on the left edge
            pos.X += Global.ScreenScale * icon[0].Width * icons[0].size / 2;//now we're in the center


            

            for (int i = 0; i < (int)Tool.Count; i++)
            {
                float a = GetAlpha(i);
                // All four channels use the same value, so colour and transparency fade together.
                Color color = new Color(a, a, a, a);

                float scale = Global.ScreenScale * icons[i].size;

                icon[i].Draw(batch, pos, color, 0, icon[i].Centre, scale, SpriteEffects.None, 0);

                // Steps from this icon's centre past its right half and the padding to the centre
                // of the next icon.
                pos.X += Global.ScreenScale * icon[i].Width * icons[i].size / 2;
                pos.X += Global.ScreenScale * ICON_PADDING;
                if (i < (int)Tool.Count - 1)
                    pos.X += Global.ScreenScale * icon[i+1].Width * icons[i+1].size / 2;

            }


            
        }

        //get the alpha of an item
        static float GetAlpha(int i)
        {
            // The overall row fade times the per-icon weight, so unselected icons reach at most
            // half of the row's alpha.
            return alpha * icons[i].alpha;
        }
    }







    //Class to select widths for lines
    static class WidthSelector
    {
        /// <summary>
        /// Index into the four widths, from 0 to WIDTHS - 1; unlike tools it clamps at both ends
        /// instead of wrapping.
        /// </summary>
        static int selected = 2;
        /// <summary>
        /// Eased copy of selected that Draw uses, so the column slides smoothly between entries.
        /// </summary>
        static float selectedshown = 2;
        const int WIDTHS = 4;
        static float alpha = 0;
        static int fadetimer = 0;

        /// <summary>
        /// Index 0 gives 0, which is the size Line treats as a thin line; indices 1 to 3 give 4, 8
        /// and 12.
        /// </summary>
        static public float Width
        {
            get
            {
                if (selected == 0)
                    return 0;
                else if (selected == 1)
                    return 4;
                else if (selected == 2)
                    return 8;
                else
                    return 12;
            }
        }



        static public void Update(bool block)
        {
            if (!block)
            {
                if (Input.ButtonHit(Input.Button.PrevWidth, true, true))
                {
                    fadetimer = 120;
                    if (selected > 0)
                        selected--;
                }
                if (Input.ButtonHit(Input.Button.NextWidth, true, true))
                {
                    fadetimer = 120;
                    if (selected < WIDTHS - 1)
                        selected++;
                }
            }


            //Fade in and out
            if (fadetimer > 0)
            {
                fadetimer--;
                alpha += 0.05f;
                if (alpha > 1)
                    alpha = 1;
            }
            else
            {
                alpha -= 0.05f;
                if (alpha < 0)
                    alpha = 0;
            }

            // Closes 10% of the gap per frame, like the tool icons.
            selectedshown += (selected - selectedshown) * 0.1f;
        }

        /// <summary>
        /// Draws the widths as a vertical column whose entry for the eased selection sits at the
        /// anchor point, with other entries offset by their distance from it.
        /// </summary>
        static public void Draw(SpriteBatch batch)
        {
            SpriteSheetStrip icon = ContentStore.linewidths;

            //get the start position
            Vector2 pos = new Vector2(Global.ScreenScale * 150, Global.screenHeight - Global.ScreenScale * 150);


            for (int i = 0; i < WIDTHS; i++)
            {
                float dif = selectedshown - i;

                Vector2 p = pos;

                // Entries below the selected index have a positive dif, so they are drawn lower on
                // screen, one icon height plus 16 pixels per step.
                p.Y += Global.ScreenScale * dif * (icon[0].Height + 16f);

                // At dif 0 the value is 1.5 times alpha, which Color saturates; at a distance of 1
                // it is 0.5, and at 2 or more it is negative and the entry is invisible.
                float calpha = alpha * (1.5f - Math.Abs(dif));

                Color color = new Color(calpha, calpha, calpha, calpha);

                // Scale shrinks by 0.2 per step away, so direct neighbours draw at 0.8.
                float scale = Global.ScreenScale * (1f - Math.Abs(dif*0.2f));

                icon[i].Draw(batch, p, color, 0, icon[i].Centre, scale, SpriteEffects.None, 0);
            }
        }
    }



    static class Tutorials
    {
        /// <summary>
        /// File name used inside the save container for the seen flags.
        /// </summary>
        public const string SYSTEM_FILENAME = "system";
        /// <summary>
        /// While false, LaunchTutorial does nothing; Reset turns hints off again.
        /// </summary>
        public static bool tutorialson = false;

        public enum Tutorial
        {
            Welcome = 0,
            Draw = 1, 
            Zoom = 2,
            Tools = 3,
            LineWidth = 4,
            Color = 5,
            Undo = 6,
            Select = 7,
            Transform1 = 8,
            Transform2 = 9,
            Line = 10,
            Circle = 11,
            Square = 12,
            Stamp1 = 13,
            Stamp2 = 14,
            Polygon = 15,
            Text = 16,

            Count = 17,
        }

        static private SpriteBatch batch;
        /// <summary>
        /// The batch is made when the class is first used, so Global.graphics must be ready by
        /// then.
        /// </summary>
        static Tutorials()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            
        }


        /// <summary>
        /// Null means never shown; a shown hint holds the tick it appeared at, or 0 when restored
        /// from the save file. Only HasValue is checked.
        /// </summary>
        static int?[] seen = new int?[(int)Tutorial.Count];

        static string tutorialtext;
        /// <summary>
        /// Frames the current hint stays active; while above 0 no other hint can start.
        /// </summary>
        static int tutorialtime;



        static public void Reset()
        {
            tutorialson = false;
            tutorialtime = 0;
        }


        /// <summary>
        /// A hint starts only if it was never seen and no other hint is active. The text key is
        /// "TUT_" plus the two-digit index, so Stamp1 (13) reads "TUT_13".
        /// </summary>
        static public void LaunchTutorial(Tutorial tutorial)
        {
            if (!tutorialson)
                return;
            if (seen[(int)tutorial] == null && tutorialtime == 0)
            {
                seen[(int)tutorial] = Global.ticker;

                tutorialtext = TextMan.GetText("TUT_" + ((int)tutorial).ToString("00"));
                tutorialtime = 350;


                // Saving happens only after these hints or once all are seen; other hints marked
                // here are written by the next save.
                bool trysave = false;
                if (tutorial == Tutorial.Tools)
                    trysave = true;
                if (tutorial == Tutorial.Undo)
                    trysave = true;
                if (tutorial == Tutorial.Transform2)
                    trysave = true;
                if (tutorial == Tutorial.Stamp2)
                    trysave = true;

                bool allseen = true;
                for (int i = 0; i < (int)Tutorial.Count; i++)
                {
                    if (seen[i] == null)
                        allseen = false;
                }

                if (trysave || allseen)
                    Save();
            }
        }

        static public int? SeenTutorial(Tutorial tutorial)
        {
            return seen[(int)tutorial];
        }

        /// <summary>
        /// Counts down once per call, stopping at 0.
        /// </summary>
        static public void Update()
        {
            if (tutorialtime > 0)
                tutorialtime--;
        }

        /// <summary>
        /// The fade factor t = (tutorialtime - 60) / 60 is 1 or more until 120 frames remain, 0.5
        /// at 90, and 0 or below for the last 60 frames, so the text is invisible then but still
        /// blocks new hints.
        /// </summary>
        static public void Draw()
        {
            if (tutorialtime == 0)
                return;

            Vector2 pos = new Vector2(Global.screenWidth / 2, Global.screenHeight - 80 * Global.ScreenScale);
            Vector2 scale = new Vector2(Global.ScreenScale * 0.5f);
            TextMan.DrawFlags flags = TextMan.DrawFlags.VerBottom | TextMan.DrawFlags.HorCentre;


            float t = (tutorialtime - 60) / 60f;

            //draw highlights
            Color color = new Color(0, 0, 0, t);
            batch.Begin();
            Vector2 p = pos + new Vector2(-1, -1);
            TextMan.DrawText(Global.gamefont, batch, tutorialtext, p, color, 0, scale, flags);
            p = pos + new Vector2(1, -1);
            TextMan.DrawText(Global.gamefont, batch, tutorialtext, p, color, 0, scale, flags);
            p = pos + new Vector2(-1, 1);
            TextMan.DrawText(Global.gamefont, batch, tutorialtext, p, color, 0, scale, flags);
            p = pos + new Vector2(1, 1);
            TextMan.DrawText(Global.gamefont, batch, tutorialtext, p, color, 0, scale, flags);


            color = new Color(t, t, t, t);
            TextMan.DrawText(Global.gamefont, batch, tutorialtext, pos, color, 0, scale, flags);




            batch.End();
        }


        /// <summary>
        /// Seen flags are cleared first, so with no device or no file every hint counts as unseen.
        /// </summary>
        static public void Load()
        {
            seen = new int?[(int)Tutorial.Count];

            //open a container.
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");

            if (container == null)
                return;


            Stream stream = null;
            BinaryReader reader = null;

            try
            {
                // Open the file in reading mode.
                stream = container.OpenFile(SYSTEM_FILENAME, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(stream);


                // The stored count bounds the loop with the array length, so extra stored entries
                // are ignored and missing ones stay unseen.
                int count = reader.ReadInt32();
                for (int i = 0; i < count && i < seen.Length; i++)
                {
                    if (reader.ReadBoolean()) //have we seen it
                        seen[i] = 0;
                }

            }
            catch (Exception ex)
            {
                // Any read error, including a missing file, drops the partial result and marks all
                // hints unseen.
                seen = new int?[(int)Tutorial.Count];
            }



            //close the file
            try
            {
                if (reader != null)
                    reader.Close();
                if (stream != null)
                    stream.Close();
            }
            catch (Exception ex)
            {
            }


            //close the container
            container.Dispose();
        }


        /// <summary>
        /// Writes an Int32 count followed by one Boolean per tutorial, the format Load reads;
        /// FileMode.Create replaces any earlier file.
        /// </summary>
        static public void Save()
        {
            //open a container.
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");

            if (container == null)
                return;


            Stream stream = null;
            BinaryWriter writer = null;

            try
            {
                // Open a file in writing mode.
                stream = container.OpenFile(SYSTEM_FILENAME, FileMode.Create, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(stream);


                writer.Write(seen.Length);
                for (int i = 0; i < seen.Length; i++)
                {
                    writer.Write(seen[i] != null); //have we seen it
                }

            }
            catch (Exception ex)
            {
            }



            //close the file
            try
            {
                if (writer != null)
                    writer.Close();
                if (stream != null)
                    stream.Close();
            }
            catch (Exception ex)
            {
            }


            //close the container
            container.Dispose();
        }




    }

    //Class for use for xna textures and sprites
    class GameTex
    {
        //The texture
        Texture2D tex;
        /// <summary>
        /// Null means the whole texture is used.
        /// </summary>
        Rectangle? srcrect;

        //Mutators
        public Texture2D Tex { get { return tex; } }
        public Rectangle? Rect { get { return srcrect; } }
        /// <summary>
        /// Top-left of the region in 0-to-1 texture coordinates: a region starting at x 64 in a
        /// 256-wide texture gives 0.25.
        /// </summary>
        public Vector2 TexCoordTL
        {
            get
            {
                if (srcrect != null)
                {
                    float x = (float)srcrect.Value.Left / tex.Width;
                    float y = (float)srcrect.Value.Top / tex.Height;
                    return new Vector2(x, y);
                }
                return Vector2.Zero;
            }
        }
        /// <summary>
        /// Bottom-right corner, worked out the same way; the whole texture gives (1, 1).
        /// </summary>
        public Vector2 TexCoordBR
        {
            get
            {
                if (srcrect != null)
                {
                    float x = (float)srcrect.Value.Right / tex.Width;
                    float y = (float)srcrect.Value.Bottom / tex.Height;
                    return new Vector2(x, y);
                }
                return Vector2.One;
            }
        }



        //Constructors
        public GameTex(Texture2D texture)
        {
            tex = texture;
            srcrect = null;
        }
        public GameTex(Texture2D texture, Rectangle srcrect)
        {
            tex = texture;
            this.srcrect = srcrect;
        }

        /// <summary>
        /// data must hold Width times Height colours. With a region, the whole texture is read once
        /// and the region's rows are copied into a tightly packed array.
        /// </summary>
        public void GetData(ref Color[] data)
        {
            if (srcrect == null)
                tex.GetData<Color>(data);
            else
            {
                Color[] temp = new Color[tex.Width * tex.Height];
                tex.GetData<Color>(temp);


                for (int y = 0; y < srcrect.Value.Height; y++)
                {
                    for (int x = 0; x < srcrect.Value.Width; x++)
                    {
                        // Reads from row Top + y of the full texture and writes to row y of the
                        // region-sized array.
                        Color col = temp[(srcrect.Value.Top + y) * tex.Width + (srcrect.Value.Left + x)];
                        data[y * srcrect.Value.Width + x] = col;
                    }
                }
            }
        }


        //Widths and Heights
        public int Width
        {
            get
            {
                if (srcrect != null)
                    return srcrect.Value.Width;
                else
                    return tex.Width;
            }
        }
        public int Height {
            get {
                if (srcrect != null)
                    return srcrect.Value.Height;
                else
                    return tex.Height;
            }
        }
        public Vector2 Size { get { return new Vector2(Width, Height); } }
        /// <summary>
        /// Integer division rounds down, so a 15-pixel width gives a centre x of 7.
        /// </summary>
        public Vector2 Centre { get { return new Vector2(Width / 2, Height / 2); } }




        //Draw
        public void Draw(SpriteBatch batch, Vector2 pos, Color color)
        {
            batch.Draw(tex, pos, srcrect, color);
        }
        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, float scale, SpriteEffects effect, float depth)
        {
            batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
        }
        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, Vector2 scale, SpriteEffects effect, float depth)
        {
            batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
        }
        /// <summary>
        /// tl and br are fractions of this texture's region: for a 100 by 50 region at the origin,
        /// tl (0.5, 0) and br (1, 1) give the rectangle (50, 0, 50, 50). The int casts truncate any
        /// fractional pixels.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 pos, Vector2 tl, Vector2 br, Color color)
        {
            Rectangle rect;
            if (srcrect != null)
                rect = srcrect.Value;
            else
                rect = new Rectangle(0, 0, tex.Width, tex.Height);

            Rectangle newrect = new Rectangle((int)(rect.X + rect.Width*tl.X), (int)(rect.Y + rect.Height*tl.Y), (int)(rect.Width*(br.X-tl.X)), (int)(rect.Height*(br.Y-tl.Y)));
            batch.Draw(tex, pos, newrect, color);
        }



        
    }
}
