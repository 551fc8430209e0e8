/*
 * Saves a doodle through a state machine over Guide dialogs that advances a step per call. It asks
 * for a name, checks the container for a file of that name and confirms overwriting, writes the
 * file, then shows the result. Each Update checks the latest stage's field first and returns false
 * once the menu should close. The guide is opened before each dialog and closed when that dialog
 * completes.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace InfiniteDoodle
{
    //Unlike some other menus, the save menu draws nothing, so it needs no SpriteBatch
    internal class SaveMenu : ISubMenu
    {
        private Doodle doodle;

        /// <summary>
        /// Each field marks a stage. Update checks them in reverse order of the flow, so a later
        /// stage takes over once its field is set.
        /// </summary>
        private IAsyncResult saveresult = null;
        private IAsyncResult messageresult = null;
        private IAsyncResult overwriteresult = null;

        private string filename;
        private string messagestring;

        public SaveMenu(Doodle doodle)
        {
            this.doodle = doodle;

            //If no storage device has been chosen yet, the player is asked to choose one
            SignInManager.SelectDevice();
        }

        public bool Update()
        {
            if (messageresult != null)
            {
                if (messageresult.IsCompleted)
                {
                    //Once the player presses "OK" on the message, the menu closes
                    SignInManager.CloseGuide();
                    return false;
                }
            }
            else if (messagestring != null)
            {
                //Show the message pop-up
                if (SignInManager.OpenGuide())
                {
                    string[] buttons = new string[] { TextMan.GetText("OK") };
                    messageresult = Guide.BeginShowMessageBox(SignInManager.player.Value,
                        TextMan.GetText("INFINITE_DOODLE"), messagestring, buttons,
                        0, MessageBoxIcon.None, null, null);
                }
            }
            else if (overwriteresult != null)
            {
                if (overwriteresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    int? selected = Guide.EndShowMessageBox(overwriteresult);
                    if (selected.HasValue && selected.Value == 0)
                    {
                        //Yes has been selected, so overwrite the file
                        TrySave(doodle);
                    }
                    else
                    {
                        //No has been selected, so close the save menu
                        return false;
                    }
                }
            }
            else if (filename != null)
            {
                // Retried every call until the guide can open. If the overwrite prompt fails to
                // open, the existence check runs again on the next call.
                if (SignInManager.CanGuideOpen)
                {
                    StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
                    if (container == null)
                    {
                        messagestring = TextMan.GetText("CANNOT_ACCESS_MU");
                    }
                    else if (container.FileExists(filename))
                    {
                        container.Dispose();

                        //Make sure that the same file name is not already used
                        if (SignInManager.OpenGuide())
                        {
                            string[] buttons = new string[] { TextMan.GetText("YES"), TextMan.GetText("NO") };
                            string msg = "\"" + filename + "\" " + TextMan.GetText("ALREADY_EXISTS");
                            // Focus starts on No, at index 1.
                            overwriteresult = Guide.BeginShowMessageBox(SignInManager.player.Value,
                                TextMan.GetText("INFINITE_DOODLE"), msg, buttons,
                                1, MessageBoxIcon.None, null, null);
                        }
                    }
                    else
                    {
                        container.Dispose();
                        TrySave(doodle);
                    }
                }
            }
            else if (saveresult != null)
            {
                if (saveresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    filename = Guide.EndShowKeyboardInput(saveresult);
                    if (filename != null)
                    {
                        // Characters the game font cannot draw are stripped, so a name made only
                        // of such characters counts as a cancel.
                        filename = TextMan.RemoveUnsupportedChars(Global.gamefont, filename);
                    }
                    if (filename == null || filename.Length == 0)
                    {
                        //If the player cancels, close the save menu
                        return false;
                    }
                    // The lower-cased name is compared with the reserved tutorial file name; a
                    // match shows the failure message instead of saving.
                    if (filename.ToLower() == Tutorials.SYSTEM_FILENAME)
                    {
                        //Unlikely, but the system file must not be used as a doodle's file name
                        messagestring = TextMan.GetText("UNABLE_TO_SAVE");
                    }
                    // Clearing saveresult is not what moves the flow on: the filename or message
                    // branch, checked earlier, takes over on the next call.
                    saveresult = null;
                }
            }
            else
            {
                //Save the drawing data
                if (!SignInManager.usedevice || !SignInManager.device.IsConnected)
                {
                    return false;
                }
                if (SignInManager.OpenGuide())
                {
                    string title = TextMan.GetText("SAVE_DOODLE");
                    string description = TextMan.GetText("ENTER_FILENAME");
                    saveresult = Guide.BeginShowKeyboardInput(SignInManager.player.Value, title, description, doodle.Name, null, null);
                }
            }
            return true;
        }

        private void TrySave(Doodle doodle)
        {
            //Save the file name
            doodle.Name = filename;

            if (Save(doodle, filename))
            {
                messagestring = TextMan.GetText("DOODLE_SAVED");
            }
            else
            {
                messagestring = TextMan.GetText("UNABLE_TO_SAVE");
            }
        }

        private bool Save(Doodle doodle, string filename)
        {
            bool success = true;

            //Save the drawing data to storage
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
            if (container == null) return false;
            Stream stream = null;
            BinaryWriter writer = null;

            // File layout is the save-format version, then whatever Doodle.Save writes.
            // FileMode.Create truncates an existing file, which is why the overwrite prompt comes
            // first.
            try
            {
                stream = container.OpenFile(filename, FileMode.Create, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(stream);

                writer.Write(Global.SAVE_VERSION);

                doodle.Save(writer);
            }
            catch (Exception)
            {
                success = false;
            }

            //Close
            try
            {
                if (writer != null) writer.Close();
                if (stream != null) stream.Close();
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
        }
    }
}
