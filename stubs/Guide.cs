// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Guide, the Xbox Guide, shown on the console:
// message boxes and the keyboard input write to standard output and read one line from standard input
// on a task of their own, so the game goes on while they wait. Trial mode stays in force and nothing
// can be bought here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public static class Guide
    {
        static IAsyncResult waiting;

        //The game is a trial until a test's own call says otherwise
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        //True while a message box or keyboard input waits for its line
        public static bool IsVisible { get { return waiting != null && !waiting.IsCompleted; } }

        //The number typed, the focus button for an empty line, null (cancelled) at end of input
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + text);
            int number = 0;
            foreach (string button in buttons)
            {
                Console.WriteLine("  " + number++ + ": " + button);
            }
            Console.WriteLine("Type a number (Enter = " + focusButton + "):");
            return waiting = Task.Run(() =>
            {
                string line = Console.In.ReadLine();
                if (line == null)
                    return (int?)null;
                int choice;
                if (line.Trim().Length == 0)
                    return focusButton;
                return int.TryParse(line.Trim(), out choice) ? choice : (int?)null;
            });
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }

        //The line typed, the default text for an empty line, null (cancelled) at end of input
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
            AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + description + " (Enter = \"" + defaultText + "\"):");
            return waiting = Task.Run(() =>
            {
                string line = Console.In.ReadLine();
                if (line != null && line.Length == 0)
                    return defaultText;
                return line;
            });
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        //Signs a local profile in on each of the first paneCount connected controllers that has none
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < 4 && paneCount > 0; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                if (!Input.GamePad.GetState(index).IsConnected || Gamer.SignedInGamers.Exists(g => g.PlayerIndex == index))
                    continue;
                Gamer.SignedInGamers.Add(new SignedInGamer(index));
                paneCount--;
            }
        }

        //No marketplace here: the game stays a trial
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Marketplace] Purchases are not available here; the game stays in trial mode.");
        }
    }
}
