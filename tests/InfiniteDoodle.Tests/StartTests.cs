/*
 * Checks start-up and failure handling. Start-up should bring up a title screen that keeps
 * drawing, zooms on its own and plays music. An exception that the test's Driver throws during
 * Update should leave a FatalFail holding that exception.
 */
using System;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        public StartTests()
        {
            Start();
        }

        [Fact]
        public void StartsToTheTitleScreenThatDoodlesByItself()
        {
            ToTitle();
            // Stroke length and zoom are recorded first, so the checks after 30 frames can show
            // both still growing.
            int length = Run(() => Get<Freedraw>(CurrentDoodle, "drawline").Length);
            float scale = Run(() => Get<Mapping>(CurrentDoodle, "mapping").scale);
            Frames(30);
            Assert.NotNull(ContentStore.music);
            Assert.Equal(MediaState.Playing, Run(() => MediaPlayer.State));
            Assert.True(Run(() => CurrentDoodle.StartScreen));
            Assert.True(Run(() => Get<Freedraw>(CurrentDoodle, "drawline").Length) > length);
            Assert.True(Run(() => Get<Mapping>(CurrentDoodle, "mapping").scale) > scale);
            Assert.Null(Run(() => Get<FatalFail>(Game, "fatalfail")));
        }

        [Fact]
        public void AnExceptionInUpdateLeavesTheGameOnTheFatalFailScreen()
        {
            // The Driver throws this once, from inside Game1.Update's try, after its queued work.
            GameDriver.ThrowOnce = new InvalidOperationException("test failure");
            Frames(3);
            try
            {
                Assert.NotNull(Run(() => Get<FatalFail>(Game, "fatalfail")));
                Assert.Equal("test failure", Run(() => Get<Exception>(Get<FatalFail>(Game, "fatalfail"), "e")).Message);
            }
            finally
            {
                // Cleared in finally so the game updates normally for later tests.
                Run(() => Set(Game, "fatalfail", null));
            }
        }
    }
}
