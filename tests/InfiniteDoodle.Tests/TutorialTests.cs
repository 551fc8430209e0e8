using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //The chain of tips, and the tips already seen read back from the "system" file
    [Collection("Game")]
    public class TutorialTests
    {
        public TutorialTests()
        {
            Start();
        }

        static string Tip { get { return Get<string>(typeof(Tutorials), "tutorialtext"); } }
        static int TipTime { get { return Get<int>(typeof(Tutorials), "tutorialtime"); } }

        static bool Showing(Tutorials.Tutorial tutorial)
        {
            // A tip counts as showing only while its timer is above zero and the text is its own;
            // the key uses the enum value padded to two digits, so value 3 reads "TUT_03".
            return TipTime > 0 && Tip == TextMan.GetText("TUT_" + ((int)tutorial).ToString("00"));
        }

        //The tip on screen ends
        static void Skip()
        {
            // The timer is set to 1 and two frames are run, so the tip ends through the game's own
            // update and the next tip can start.
            Run(() => Set(typeof(Tutorials), "tutorialtime", 1));
            Frames(2);
        }

        static void StartGame()
        {
            ToTitle();
            Press(Buttons.Start);
            Assert.True(WaitFor(() => !CurrentDoodle.StartScreen));
        }

        static void ZoomPast64()
        {
            Zoom(true, () => Get<Mapping>(CurrentDoodle, "mapping").scale > 64);
        }

        [Fact]
        public void TipsShowOneAtATimeAsThePlayerReachesEachStep()
        {
            // With no system file, no tip is read back as seen, so the chain starts at Welcome.
            File.Delete(SystemFile);
            StartGame();
            Assert.True(WaitFor(() => Showing(Tutorials.Tutorial.Welcome)));
            Frames(300);
            // Welcome is still up after 300 frames; Draw follows within 100 more.
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Welcome)));
            Assert.True(WaitFor(() => Showing(Tutorials.Tutorial.Draw), 100));
            //Not while another shows
            Stroke(1, 0, 5);
            Stroke(0, 1, 5);
            // The strokes above happen while Draw shows, so no later tip replaces it.
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Draw)));
            Skip();
            Stroke(-1, 0, 5);
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Zoom)));
            Skip();
            // The Tools tip waits for the view scale to pass 64.
            ZoomPast64();
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Tools)));
            Skip();
            UseTool(ToolSelector.Tool.Line);
            Stroke(1, 1, 5);
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Line)));
        }

        [Fact]
        public void TipsSeenInOneGameDoNotShowInTheNext()
        {
            File.Delete(SystemFile);
            StartGame();
            Run(() =>
            {
                int?[] seen = Get<int?[]>(typeof(Tutorials), "seen");
                // Marks the first three tips seen at the current tick and clears the timer, so the
                // next step the chain waits for is zooming.
                seen[(int)Tutorials.Tutorial.Welcome] = seen[(int)Tutorials.Tutorial.Draw] = seen[(int)Tutorials.Tutorial.Zoom] = Global.ticker;
                Set(typeof(Tutorials), "tutorialtime", 0);
            });
            ZoomPast64();
            Assert.True(Run(() => Showing(Tutorials.Tutorial.Tools)));
            // Showing Tools has written the seen tips to the system file.
            Assert.True(File.Exists(SystemFile));

            StartGame();
            for (int i = 0; i < 20; i++)
            {
                // For 20 frames of the next game, the tips marked seen stay hidden.
                Assert.False(Run(() => Showing(Tutorials.Tutorial.Welcome) || Showing(Tutorials.Tutorial.Draw)));
                Frames(1);
            }
            Assert.NotNull(Run(() => Tutorials.SeenTutorial(Tutorials.Tutorial.Tools)));
            // Tools was seen and read back; Undo was never shown, so it has no seen value.
            Assert.Null(Run(() => Tutorials.SeenTutorial(Tutorials.Tutorial.Undo)));

            //A file that cannot be read leaves every tip to show
            File.WriteAllBytes(SystemFile, new byte[] { 17, 0 });
            StartGame();
            Assert.True(WaitFor(() => Showing(Tutorials.Tutorial.Welcome)));
        }

        [Fact]
        public void TipsAreOffOnTheTitleScreen()
        {
            File.Delete(SystemFile);
            StartGame();
            Assert.True(WaitFor(() => Showing(Tutorials.Tutorial.Welcome)));
            ToTitle();
            // On the title screen a launch is refused: tips stay off, the timer stays 0 and Undo
            // is not recorded as seen.
            Run(() => Tutorials.LaunchTutorial(Tutorials.Tutorial.Undo));
            Assert.False(Run(() => Tutorials.tutorialson));
            Assert.Equal(0, Run(() => TipTime));
            Assert.Null(Run(() => Tutorials.SeenTutorial(Tutorials.Tutorial.Undo)));
        }
    }
}
