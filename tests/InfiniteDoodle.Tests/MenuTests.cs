/*
 * Drives the pause menu with the virtual pad and answers the console Guide's prompts, checking
 * which items it offers, how the highlight moves, and what save, load, new, quit and
 * return-to-title do. The lines handed to Type answer, in order, the Guide prompts that the
 * following presses raise; as in the Guide stub, a null line cancels and an empty one takes the
 * default text or the focus button. Tests that need the full game switch Guide.SimulateTrialMode
 * and set it back in finally, because the Game collection shares one game and xUnit runs the tests
 * of one collection one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //The pause menu, played with the virtual pad and the console Guide
    [Collection("Game")]
    public class MenuTests
    {
        public MenuTests()
        {
            // xUnit builds a new instance for every test, so Start runs before each one.
            Start();
        }

        /// <summary>
        /// Menu, Selected and Submenu read the pause menu's fields by name; the waits below take a
        /// null Submenu as the open dialog having closed.
        /// </summary>
        static PauseMenu Menu { get { return Get<PauseMenu>(TheGame.Game, "pausemenu"); } }
        static int Selected { get { return Get<int>(Menu, "selected"); } }
        static object Submenu { get { return Get<object>(Menu, "submenu"); } }

        /// <summary>
        /// Start toggles the menu, so calling this while the menu is already open closes it
        /// instead, as the first test shows, and the assertion fails.
        /// </summary>
        static void OpenMenu()
        {
            Press(Buttons.Start);
            Assert.True(Run(() => Menu.Active));
        }

        //Moves the highlight down to the item and chooses it
        static void Choose(string option)
        {
            // The target is the index held in the menu field of that name, such as opt_save; the
            // loop stops after ten presses, so a disabled or absent item (index -1) fails the
            // Equal instead of looping forever.
            int target = Run(() => Get<int>(Menu, option));
            for (int i = 0; i < 10 && Run(() => Selected) != target; i++)
                Press(Buttons.DPadDown);
            Assert.Equal(target, Run(() => Selected));
            Press(Buttons.A);
        }

        static void FullGame(bool full)
        {
            // Trial mode is the inverse of a full game; the menu only shows the change after later
            // frames, which is why the trial test waits frames after calling this.
            Guide.SimulateTrialMode = !full;
        }

        static void EmptyContainer()
        {
            // Only the system file is kept, so the container holds just the doodles a test writes,
            // and the file list can be checked exactly.
            foreach (string file in Directory.GetFiles(Container))
                if (Path.GetFileName(file) != Tutorials.SYSTEM_FILENAME)
                    File.Delete(file);
        }

        static void WriteDoodle(string name, int version)
        {
            // The file starts with an int version and then the current doodle's own data; the load
            // test writes 0 for files it can read and 1 for one it must refuse.
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(Container, name))))
            {
                writer.Write(version);
                Run(() => CurrentDoodle.Save(writer));
            }
        }

        [Fact]
        public void StartOpensTheMenuWhoseHighlightSkipsDisabledItemsAndWraps()
        {
            NewDoodle();
            OpenMenu();
            // Thirty frames let the items settle before the first item's position is compared with
            // the screen centre.
            Frames(30);
            List<object> items = Run(() => Get<System.Collections.IList>(Menu, "items").Cast<object>().ToList());
            Assert.Equal(Run(() => Global.centreScreen.X), Run(() => Get<Vector2>(items[0], "pos").X), 0);
            // Trial mode is the default and greys out save and load, so two downs reach opt_new by
            // stepping past them.
            Press(Buttons.DPadDown);
            Press(Buttons.DPadDown);
            Assert.Equal(Run(() => Get<int>(Menu, "opt_new")), Run(() => Selected));
            Press(Buttons.DPadDown);
            Assert.Equal(Run(() => Get<int>(Menu, "opt_controls")), Run(() => Selected));
            // Four ups from opt_controls land on opt_quit, so the highlight wraps past the first
            // item.
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            Assert.Equal(Run(() => Get<int>(Menu, "opt_quit")), Run(() => Selected));
            // B, a second Start and choosing Resume each close the menu.
            Press(Buttons.B);
            Assert.False(Run(() => Menu.Active));
            OpenMenu();
            Press(Buttons.Start);
            Assert.False(Run(() => Menu.Active));
            OpenMenu();
            Choose("opt_resume");
            Assert.False(Run(() => Menu.Active));
        }

        [Fact]
        public void InTrialModeLoadAndSaveAreGreyedAndUnlockLeavesTheGameATrial()
        {
            NewDoodle();
            OpenMenu();
            // opt_unlockgame holds an item index while the game is a trial and -1 once it is full,
            // when the item is gone.
            Assert.True(Run(() => Get<int>(Menu, "opt_unlockgame")) >= 0);
            Assert.True(Run(() => Get<bool>(Get<System.Collections.IList>(Menu, "items")[Get<int>(Menu, "opt_save")], "disabled")));
            // Choosing Unlock only prints the stub's Marketplace line; IsTrialMode still reads
            // SimulateTrialMode, which is still true.
            Choose("opt_unlockgame");
            Assert.True(GuideOutput.Said("Marketplace"));
            Assert.True(Run(() => Guide.IsTrialMode));
            Assert.True(Run(() => Get<int>(Menu, "opt_unlockgame")) >= 0);
            try
            {
                FullGame(true);
                // After three frames the open menu has rebuilt for the full game: eight items, no
                // Unlock, Load enabled, and the menu still open.
                Frames(3);
                Assert.Equal(-1, Run(() => Get<int>(Menu, "opt_unlockgame")));
                Assert.Equal(8, Run(() => Get<System.Collections.IList>(Menu, "items").Count));
                Assert.False(Run(() => Get<bool>(Get<System.Collections.IList>(Menu, "items")[Get<int>(Menu, "opt_load")], "disabled")));
                Assert.True(Run(() => Menu.Active));
            }
            finally
            {
                // Restores the trial default so the next test in the collection starts as a trial.
                FullGame(false);
            }
        }

        [Fact]
        public void SaveDoodleAsksForANameAndWritesTheDoodleToTheContainer()
        {
            FullGame(true);
            try
            {
                NewDoodle();
                EmptyContainer();
                // The name set here becomes the prompt's default text, checked through the printed
                // "Enter = \"Sketch\"".
                Run(() => CurrentDoodle.Name = "Sketch");
                Stroke(1, 0, 10);
                OpenMenu();
                //Cancelled: nothing written
                Type(null);
                // The null handed over before choosing is end of input, which the Guide stub
                // returns as null; the save is cancelled and only the system file is left.
                Choose("opt_save");
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(GuideOutput.Said("Enter = \"Sketch\""));
                Assert.DoesNotContain(Directory.GetFiles(Container), f => !f.EndsWith(Tutorials.SYSTEM_FILENAME));
                //"system" is refused
                Type("System");
                // "System" goes to the name prompt and the empty line to the "Unable to save."
                // box, where it takes the focus button; A chooses Save again, since the highlight
                // is still on it.
                Type("");
                Press(Buttons.A);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(GuideOutput.Said("Unable to save."));
                //Characters GameFont cannot draw are dropped
                Type("Pic\tture\u00e9");
                // Same order: the name, then an empty line for the "Doodle saved." box, then A on
                // Save; the tab and the é are dropped, so the file is named "Picture".
                Type("");
                Press(Buttons.A);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(GuideOutput.Said("Doodle saved."));
                Assert.True(File.Exists(Path.Combine(Container, "Picture")));
                // B closes the menu, and two frames later the window title shows the saved name.
                Press(Buttons.B);
                Frames(2);
                Assert.Equal("Picture", Run(() => TheGame.Game.Window.Title));
                //An existing file: asked before it is overwritten; No keeps it
                long size = new FileInfo(Path.Combine(Container, "Picture")).Length;
                Stroke(-1, 0, 10);
                OpenMenu();
                // "Picture" answers the name prompt and 1 the overwrite question, so the file
                // keeps its size.
                Type("Picture");
                Type("1");
                Choose("opt_save");
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(GuideOutput.Said("\"Picture\" already exists, overwrite it?"));
                Assert.Equal(size, new FileInfo(Path.Combine(Container, "Picture")).Length);
                Type("Picture");
                // This time 0 answers the overwrite question and the empty line answers the
                // "Doodle saved." box.
                Type("0");
                Type("");
                Press(Buttons.A);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(new FileInfo(Path.Combine(Container, "Picture")).Length > size);
            }
            finally
            {
                FullGame(false);
            }
        }

        [Fact]
        public void LoadDoodleListsTheSavedDoodlesAndLoadsOrDeletesTheChosenOne()
        {
            FullGame(true);
            try
            {
                NewDoodle();
                EmptyContainer();
                Stroke(1, 0, 10);
                // The single stroke is what all three files hold, since each WriteDoodle saves the
                // current doodle.
                Shape saved = Assert.Single(Run(() => Shapes));
                WriteDoodle("Alpha", 0);
                // Beta carries version 1, which the load below refuses.
                WriteDoodle("Beta", 1);
                WriteDoodle("Gamma", 0);
                Run(() => CurrentDoodle.Saved = true);
                NewDoodle();
                OpenMenu();
                Choose("opt_load");
                // The file list fills in after the submenu opens, so the test waits for it; the
                // names must come back as Alpha, Beta, Gamma.
                Assert.True(WaitFor(() => Get<string[]>(Submenu, "filenames") != null));
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Run(() => Get<string[]>(Submenu, "filenames")));
                //Beta is of a newer version
                Press(Buttons.DPadDown);
                // The empty line answers the "Unable to load." box; A loads Beta, the highlighted
                // second name, and the doodle stays empty.
                Type("");
                Press(Buttons.A);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.True(GuideOutput.Said("Unable to load."));
                Assert.Empty(Run(() => Shapes));
                //X deletes Gamma after asking
                Choose("opt_load");
                Assert.True(WaitFor(() => Get<string[]>(Submenu, "filenames") != null));
                // Two downs reach Gamma, the third name; 0 confirms the delete that X asks about,
                // and the list drops to two names.
                Press(Buttons.DPadDown);
                Press(Buttons.DPadDown);
                Type("0");
                Press(Buttons.X);
                Assert.True(WaitFor(() => Get<string[]>(Submenu, "filenames") != null && Get<string[]>(Submenu, "filenames").Length == 2));
                Assert.False(File.Exists(Path.Combine(Container, "Gamma")));
                // A then loads a file that the checks show is Alpha, with one Freedraw at the same
                // vertex positions as the stroke saved.
                Press(Buttons.A);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.Equal("Alpha", Run(() => CurrentDoodle.Name));
                Shape loaded = Assert.Single(Run(() => Shapes));
                Assert.IsType<Freedraw>(loaded);
                Assert.Equal(Vertices(saved).Select(v => v.Position), Vertices(loaded).Select(v => v.Position));
                //B goes back
                Choose("opt_load");
                Assert.True(WaitFor(() => Get<string[]>(Submenu, "filenames") != null));
                // B leaves the list without loading, so Alpha stays the current doodle.
                Press(Buttons.B);
                Assert.True(WaitFor(() => Submenu == null));
                Assert.Equal("Alpha", Run(() => CurrentDoodle.Name));
            }
            finally
            {
                FullGame(false);
            }
        }

        [Fact]
        public void NewReturnToTitleAndQuitAskFirstWhenTheDoodleIsNotSaved()
        {
            NewDoodle();
            Stroke(1, 0, 10);
            Doodle doodle = Run(() => CurrentDoodle);
            OpenMenu();
            // 1 answers "continue?" with No, so the very same doodle object stays current.
            Type("1");
            Choose("opt_new");
            Assert.True(WaitFor(() => Get<object>(Menu, "unsavedmenu") == null));
            Assert.True(GuideOutput.Said("Current doodle not saved, continue?"));
            Assert.Same(doodle, Run(() => CurrentDoodle));
            // 0 answers Yes; A chooses New again, still highlighted, and an empty doodle replaces
            // the old one.
            Type("0");
            Press(Buttons.A);
            Assert.True(WaitFor(() => CurrentDoodle != doodle));
            Assert.Empty(Run(() => Shapes));

            //A saved doodle is left without asking
            GameDriver.QuitSeen = false;
            // QuitSeen was cleared just before so the wait sees only this quit; the new, empty
            // doodle counts as saved, so no question comes first.
            Choose("opt_quit");
            Assert.True(WaitFor(() => GameDriver.QuitSeen));

            // B closes the menu, a stroke makes the doodle unsaved again, and 0 answers Yes for
            // Return to Title, which also clears the signed-in player and device.
            Press(Buttons.B);
            Stroke(1, 0, 10);
            OpenMenu();
            Type("0");
            Choose("opt_title");
            Assert.True(WaitFor(() => CurrentDoodle.StartScreen));
            Assert.Null(Run(() => SignInManager.player));
            Assert.Null(Run(() => SignInManager.device));
        }

        [Fact]
        public void ControlsAndCreditsOpenFromTheMenuAndCloseWithB()
        {
            NewDoodle();
            OpenMenu();
            Choose("opt_controls");
            // Controls and Credits each open as the menu's submenu, and B closes them while the
            // menu stays active.
            Assert.IsType<Controls>(Run(() => Submenu));
            Frames(2);
            Press(Buttons.B);
            Assert.Null(Run(() => Submenu));
            Choose("opt_credits");
            Credits credits = Assert.IsType<Credits>(Run(() => Submenu));
            // The expected text is "v", the major number and the minor as two digits, so version
            // 1.5 gives "v1.05"; Version is read as a non-public instance property.
            Version version = typeof(Credits).Assembly.GetName().Version;
            Assert.Equal("v" + version.Major + "." + version.Minor.ToString("00"),
                typeof(Credits).GetProperty("Version", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(credits));
            Frames(2);
            Press(Buttons.B);
            Assert.Null(Run(() => Submenu));
            Assert.True(Run(() => Menu.Active));
        }

        [Fact]
        public void WhenTheProfileSignsOutTheGameSaysSoAndReturnsToTheTitle()
        {
            NewDoodle();
            // The empty line answers the sign-out message box with its focus button; removing
            // player one from the stub's list is the sign-out itself.
            Type("");
            Run(() => Gamer.SignedInGamers.RemoveAll(g => g.PlayerIndex == PlayerIndex.One));
            Assert.True(WaitFor(() => CurrentDoodle.StartScreen));
            Assert.True(GuideOutput.Said("The signed in profile has changed.  Returning to the title screen."));
            Assert.Null(Run(() => SignInManager.player));
        }
    }
}
