/*
 * Polls a yes/no Guide message box about an unsaved doodle: Update returns null until the box
 * closes, and opens the box only once OpenGuide succeeds.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace InfiniteDoodle
{
    class DoodleUnsaved
    {
        IAsyncResult unsavedresult;

        public bool? Update()
        {
            if (unsavedresult != null)
            {
                if (unsavedresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    // EndShowMessageBox gives the pressed button's index, or null when dismissed,
                    // so only yes (index 0) yields true.
                    return (Guide.EndShowMessageBox(unsavedresult) == 0);
                }
            }
            else if (SignInManager.OpenGuide())
            {
                string[] text = new string[] { TextMan.GetText("YES"), TextMan.GetText("NO") };
                string message = TextMan.GetText("DOODLE_UNSAVED");
                unsavedresult = Guide.BeginShowMessageBox(SignInManager.player.Value, TextMan.GetText("INFINITE_DOODLE"), message, text, 1, MessageBoxIcon.None, null, null);
            }
            return null;
        }
    }
}
