/*
 * Runs the picker for saved doodles as a sub-menu. Its Update is a small state machine checked in
 * priority order each frame: a message box waiting to close, a pending message to show, a delete
 * confirmation in progress, and otherwise normal browsing. The file list is built lazily from the
 * storage container. The user then moves a selection, confirms a delete through a system dialog,
 * or loads a file. A successful load leaves the parsed Doodle in the Doodle property and ends the
 * menu. Draw renders the list as a wheel whose text shrinks with distance from an eased copy of
 * the selection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace InfiniteDoodle
{
    class LoadMenu : ISubMenu
    {
        /// <summary>
        /// Set once an error message box is showing. When it completes, Update ends the menu, so
        /// every error closes the picker.
        /// </summary>
        IAsyncResult messageresult;
        /// <summary>
        /// Pending delete confirmation; while it is set, Update only waits for the answer.
        /// </summary>
        IAsyncResult deleteresult;

        /// <summary>
        /// Null until the container has been listed. It is set back to null after a delete so the
        /// next frame lists the container again.
        /// </summary>
        string[] filenames;
        /// <summary>
        /// A non-null value requests an error message box. It stays set, and messageresult takes
        /// priority once the box is open.
        /// </summary>
        string messagestring;
        int selected;
        /// <summary>
        /// Eased copy of selected that Draw uses for positions. Each browsing frame closes 20% of
        /// the gap, so a move from 0 to 1 shows 0.2, 0.36, 0.488 and so on.
        /// </summary>
        float shownselected;

        Doodle doodle;
        public Doodle Doodle { get { return doodle; } }

        public LoadMenu()
        {
            // Asks for a storage device up front. Update ends the menu while no device is in use
            // or the device is disconnected.
            SignInManager.SelectDevice();
        }

        /// <summary>
        /// Returns false to end the menu. Only the browsing branch reads input; the other branches
        /// wait on dialogs.
        /// </summary>
        public bool Update()
        {
            if (messageresult != null)
            {
                if (messageresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    return false;
                }
                else
                {
                    return true; // Wait for result, ignore context
                }
            }
            else if (messagestring != null)
            {
                // If the guide cannot open now, messagestring stays set and the open is retried
                // next frame.
                if (SignInManager.OpenGuide())
                {
                    string[] options = new string[] { TextMan.GetText("OK") };
                    messageresult = Guide.BeginShowMessageBox(SignInManager.player.Value, TextMan.GetText("INFINITE_DOODLE"), 
                        messagestring, options, 0, MessageBoxIcon.None, null, null);
                }
            }
            else if (deleteresult != null)
            {
                if (deleteresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    int? choice = Guide.EndShowMessageBox(deleteresult);
                    // EndShowMessageBox gives the chosen button index, or null if the dialog was
                    // dismissed. NO is index 1, so only YES deletes.
                    if (choice == 0) // Zero is for yes
                    {
                        // Delete's result is ignored. Clearing filenames makes the next frame list
                        // the container again, and the selection returns to the top.
                        Delete(filenames[selected]);
                        filenames = null;
                        selected = 0;
                    }
                    deleteresult = null;
                }
                else
                {
                    return true; //Wait for user to answer dialog, ignore context
                }
            }
            else
            {
                if (!SignInManager.usedevice || SignInManager.device.IsConnected == false)
                {
                    return false;
                }


                // Make sure filelist has been built
                if (filenames == null)
                {
                    // EnumerateDirectory either fills filenames or sets messagestring. On failure
                    // filenames stays null, and the message branch takes over next frame.
                    EnumerateDirectory();
                    return true;
                }

                // Animate selection
                shownselected = shownselected + (selected - shownselected) * 0.2f;

                // Pump input
                if (Input.ButtonHit(Input.Button.Up, true, true))
                {
                    if (selected > 0)
                        selected--;
                }
                if (Input.ButtonHit(Input.Button.Down, true, true))
                {
                    // Clamped to the last file. With an empty list the bound is -1, so selected
                    // stays 0.
                    if (selected < filenames.Length - 1)
                        selected++;
                }
                if (Input.ButtonHit(Input.Button.Back, true, true))
                {
                    return false;
                }
                // Delete needs at least one file; the dialog's default button is NO, at index 1.
                if (Input.ButtonHit(Input.Button.X, true, true) && filenames.Length > 0)
                {
                    if (SignInManager.OpenGuide())
                    {
                        string[] options = new string[] { TextMan.GetText("YES"), TextMan.GetText("NO") };
                        deleteresult = Guide.BeginShowMessageBox(SignInManager.player.Value, TextMan.GetText("INFINITE_DOODLE"), 
                            TextMan.GetText("DELETE_DOODLE"), options, 1, MessageBoxIcon.None, null, null);
                    }
                }
                if (Input.ButtonHit(Input.Button.Select, true, true) && filenames.Length > 0)
                {
                    // On failure TryLoad sets messagestring, so the next frame shows the error and
                    // closing it ends the menu.
                    if (TryLoad())
                        return false;
                }
            }

            return true;
        }

        void EnumerateDirectory()
        {
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");

            if (container == null)
            {
                messagestring = TextMan.GetText("CANNOT_ACCESS_MU");
                return;
            }

            List<string> names = new List<string>(container.GetFileNames());
            // The tutorial progress file is not a doodle, so it is dropped from the list; Remove
            // does nothing if the file is absent.
            names.Remove(Tutorials.SYSTEM_FILENAME); // holds the tutorials seen
            filenames = names.ToArray();
            container.Dispose();
        }

        bool TryLoad()
        {
            if (Load(filenames[selected]))
                return true;

            messagestring = TextMan.GetText("UNABLE_TO_LOAD");
            return false;
        }

        /// <summary>
        /// Reads an int version header, builds a Doodle from the rest of the stream and names it
        /// after the file. A version newer than Global.SAVE_VERSION, any exception, or a missing
        /// container gives false. On failure doodle keeps its previous value.
        /// </summary>
        bool Load(string filename)
        {
            bool success = true;
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
            if (container == null)
                return false;

            Stream stream = null;
            BinaryReader reader = null;
                    
            try
            {
                stream = container.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(stream);
                int version = reader.ReadInt32();
                // Equal or older versions go to the Doodle reader; for example, with SAVE_VERSION
                // 3 a file marked 4 is refused.
                if (version > Global.SAVE_VERSION)
                {
                    success = false;
                }
                else
                {
                    doodle = new Doodle(reader);
                    doodle.Name = filename;
                }
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                try
                {
                    // Closing the BinaryReader also closes its stream, so the second Close does
                    // nothing more. Errors while closing are ignored.
                    if (reader != null)
                        reader.Close();

                    if (stream != null)
                        stream.Close();
                }
                catch (Exception)
                { }
            }

            // Reached on every path, since exceptions from opening or reading are caught above.
            container.Dispose();

            return success;
        }

        /// <summary>
        /// Returns false if the container cannot be opened or the delete throws.
        /// </summary>
        bool Delete(string filename)
        {
            bool success = true;
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
            if (container == null)
                return false;

            try
            {
                container.DeleteFile(filename);
            }
            catch (Exception)
            {
                success = false;
            }

            container.Dispose();

            return success;
        }

        public void Draw(SpriteBatch batch)
        {
            TextMan.DrawFlags align = TextMan.DrawFlags.Centred;

            // Nothing is drawn, not even the backing, until the list exists.
            if (filenames == null)
                return;

            int frame = Global.ticker / 6;
            GameTex tex = ContentStore.loadmenubacks[frame & 1];
            SpriteEffects effects = 0;
            if ((frame & 2) != 0) effects |= SpriteEffects.FlipHorizontally;
            if ((frame & 4) != 0) effects |= SpriteEffects.FlipVertically;
            tex.Draw(batch, Global.centreScreen, Color.White, 0, tex.Centre, Global.ScreenScale, effects, 0);

            // Headline
            string title = TextMan.GetText("SELECT_FILE");
            Vector2 pos = Global.centreScreen;
            pos.Y -= 340 * Global.ScreenScale;
            Vector2 size = new Vector2(0.5f * Global.ScreenScale);
            TextMan.DrawText(Global.gamefont, batch, title, pos, Color.Black, 0,
                size, TextMan.DrawFlags.HorCentre);

            title = TextMan.GetText("DELETE_FILE");
            pos = Global.centreScreen;
            pos.Y += 280 * Global.ScreenScale;
            TextMan.DrawText(Global.gamefont, batch, title, pos, Color.Black, 0,
                size, TextMan.DrawFlags.HorCentre);


            // Files
            for (int i = 0; i < filenames.Length; i++)
            {
                float prox = i - shownselected;
                pos = Global.centreScreen;
                // Text scale falls linearly with distance from the eased selection and reaches
                // zero 8 rows away. Spacing shrinks with it but keeps a 0.2 floor. Example: with
                // the selection at 0, item 2 gives dotproxsize 0.75, a scale of 0.45 and an offset
                // of 2 × 80 × 0.95 = 152 units below centre.
                float dotproxsize = ((8.0f - Math.Abs(prox)) / 8.0f);
                if (dotproxsize < 0)
                    dotproxsize = 0;
                size = new Vector2(dotproxsize * 0.6f * Global.ScreenScale);

                pos.Y += prox * 80 * ( 0.2f + dotproxsize) * Global.ScreenScale;
                Color color = Color.Black;
                // The red highlight follows selected at once, while positions ease toward it.
                if (i == selected)
                { 
                    color = Color.Red;
                }

                TextMan.DrawText(Global.gamefont, batch, filenames[i], pos, color, 0,
                    size, align);
            }
        }
    }
}
