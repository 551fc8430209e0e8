// Runs the one Game1 of this test process (the game keeps static state made for one game a process) on a
// thread of its own, one Update a frame, lets a test act between frames, press the virtual pad and type
// the lines the console Guide reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InfiniteDoodle.Tests
{
    //Every test class shares the one running game, one test at a time
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    //The lines the console Guide reads; null is the end of input (cancel)
    class GuideInput : TextReader
    {
        public static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

        public override string ReadLine()
        {
            // Blocks until a test types a line; a queued null comes back as the end of input.
            return Lines.Take();
        }
    }

    //What the console Guide wrote
    class GuideOutput : TextWriter
    {
        public static readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();

        public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }

        public override void Write(char value)
        {
            // Written on the game's thread and read by tests, so every use takes the lock.
            lock (Text)
                Text.Append(value);
        }

        public static bool Said(string text)
        {
            lock (Text)
                return Text.ToString().Contains(text);
        }

        public static void Clear()
        {
            lock (Text)
                Text.Clear();
        }
    }

    //A component of the test's own, updated inside Game1.Update's try after the game's own work
    class Driver : DrawableGameComponent
    {
        /// <summary>
        /// Filled by tests and emptied by Update, both under the driver's lock.
        /// </summary>
        public readonly Queue<Action> Work = new Queue<Action>();
        public int Frames;
        public Exception ThrowOnce;
        public bool QuitSeen;
        public Point? PixelAt;
        public Color Pixel;

        public Driver(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // Run and Frames wait on this same monitor.
            lock (this)
            {
                //Quitting would end the one game of the process: note it instead
                if (Global.quit)
                {
                    QuitSeen = true;
                    Global.quit = false;
                }
                // The queued work runs here, between frames, on the game's thread.
                while (Work.Count > 0)
                    Work.Dequeue()();
                Frames++;
                // Wakes every Run and Frames waiting for this frame.
                Monitor.PulseAll(this);
            }
            Exception e = ThrowOnce;
            // Cleared before it is thrown, so only one frame fails.
            ThrowOnce = null;
            if (e != null)
                throw e;
        }

        //Reads a pixel of the frame the game drew, before it is shown
        public override void Draw(GameTime gameTime)
        {
            // Only read when a test asks for a pixel.
            if (PixelAt == null)
                return;
            Color[] data = new Color[1];
            GraphicsDevice.GetBackBufferData(new Rectangle(PixelAt.Value.X, PixelAt.Value.Y, 1, 1), data, 0, 1);
            Pixel = data[0];
        }
    }

    static class TheGame
    {
        static Game1 game;
        static Driver driver;
        public static string SaveFolder;

        public static Game1 Game { get { return game; } }
        public static string Container { get { return Path.Combine(SaveFolder, "SavedGames", "InfiniteDoodle"); } }
        public static string SystemFile { get { return Path.Combine(Container, Tutorials.SYSTEM_FILENAME); } }
        public static Driver GameDriver { get { return driver; } }

        public static void Start()
        {
            // The lock keeps two test classes starting together from making two games.
            lock (typeof(TheGame))
            {
                if (game != null)
                    return;
                //The game reads alphabet.svg and stamps/ from the current directory, as from the game's folder
                Environment.CurrentDirectory = AppContext.BaseDirectory;
                // A folder of this process; XDG_DATA_HOME points the game's saves there.
                SaveFolder = Path.Combine(Path.GetTempPath(), "InfiniteDoodleTests" + Environment.ProcessId);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
                Directory.CreateDirectory(Container);
                // The console Guide reads and writes through these.
                Console.SetIn(new GuideInput());
                Console.SetOut(new GuideOutput());
                Thread thread = new Thread(() =>
                {
                    game = new Game1();
                    // Frames run back to back, without waiting for a fixed step.
                    game.IsFixedTimeStep = false;
                    driver = new Driver(game);
                    game.Components.Add(driver);
                    game.Run();
                });
                // A background thread lets the test process end while the game still runs.
                thread.IsBackground = true;
                thread.Start();
                // driver is set on the game's thread; tests wait for five frames before they act.
                while (driver == null || driver.Frames < 5)
                    Thread.Sleep(50);
            }
        }

        //Runs f on the game's thread between two frames
        public static T Run<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            bool done = false;
            lock (driver)
            {
                // Wait below lets go of the lock, so Update can run this.
                driver.Work.Enqueue(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    done = true;
                });
                // Every frame pulses; done tells the frame that ran f from the others.
                while (!done)
                    if (!Monitor.Wait(driver, 30000))
                        throw new TimeoutException("The game stopped updating.");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void Run(Action a)
        {
            Run(() => { a(); return true; });
        }

        public static void Frames(int n)
        {
            lock (driver)
            {
                // Counted under the lock, so frames already past are not counted.
                int target = driver.Frames + n;
                while (driver.Frames < target)
                    if (!Monitor.Wait(driver, 30000))
                        throw new TimeoutException("The game stopped updating.");
            }
        }

        //Waits up to max frames for the condition, read on the game's thread
        public static bool WaitFor(Func<bool> condition, int max = 300)
        {
            // Each failed check waits a frame: at most max frames.
            for (int i = 0; i < max; i++)
            {
                if (Run(condition))
                    return true;
                Frames(1);
            }
            return false;
        }

        //The pad: a press is held and released over a few frames, as SDL is pumped once a frame
        public static void Press(Buttons button)
        {
            VirtualController.Hold(button);
            Frames(3);
            VirtualController.Release(button);
            Frames(3);
        }

        public static void Hold(Buttons button)
        {
            VirtualController.Hold(button);
            Frames(3);
        }

        public static void Release(Buttons button)
        {
            VirtualController.Release(button);
            Frames(3);
        }

        public static void Stick(float x, float y, int frames)
        {
            VirtualController.SetSticks(new Vector2(x, y), Vector2.Zero);
            Frames(frames);
            // Recentred, with two frames so the last movement ends before the next step.
            VirtualController.SetSticks(Vector2.Zero, Vector2.Zero);
            Frames(2);
        }

        //Hold A and move the stick: a stroke
        public static void Stroke(float x, float y, int frames)
        {
            Hold(Buttons.A);
            Stick(x, y, frames);
            Release(Buttons.A);
        }

        public static List<Microsoft.Xna.Framework.Graphics.VertexPositionColor> Vertices(Shape shape)
        {
            return Get<List<Microsoft.Xna.Framework.Graphics.VertexPositionColor>>(shape, "vertices");
        }

        public static Vector2 Point(Freedraw line, int index)
        {
            return Get<Vector2>(Get<System.Collections.IList>(line, "pointlist")[index], "pt");
        }

        //Holds a trigger until the condition holds, at most max frames
        public static void Zoom(bool zoomin, System.Func<bool> until, int max = 2000)
        {
            // Zooming in holds the right trigger, zooming out the left.
            VirtualController.SetTriggers(zoomin ? 0 : 1, zoomin ? 1 : 0);
            bool done = WaitFor(until, max);
            VirtualController.SetTriggers(0, 0);
            Frames(3);
            Assert.True(done);
        }

        public static void UseTool(ToolSelector.Tool tool)
        {
            Run(() => Set(typeof(ToolSelector), "selected", (int)tool));
        }

        public static void CursorTo(Vector2 screen)
        {
            Run(() => Set(Get<Cursor>(CurrentDoodle, "cursor"), "pos", screen));
        }

        public static void Type(string line)
        {
            GuideInput.Lines.Add(line);
        }

        //Private state of the game, read and set on its thread
        public static T Get<T>(object obj, string name)
        {
            // A Type stands for its static fields.
            return (T)Field(obj as Type ?? obj.GetType(), name).GetValue(obj is Type ? null : obj);
        }

        public static void Set(object obj, string name, object value)
        {
            Field(obj as Type ?? obj.GetType(), name).SetValue(obj is Type ? null : obj, value);
        }

        static FieldInfo Field(Type type, string name)
        {
            // GetField does not return private fields of base classes, so each base type is
            // searched.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }

        public static Doodle CurrentDoodle { get { return Get<Doodle>(game, "doodle"); } }
        public static List<Shape> Shapes { get { return Get<List<Shape>>(CurrentDoodle, "shapes"); } }

        public static void ToTitle()
        {
            // Not asserted: a test that needs the title checks it itself.
            Run(() => Global.gototitle = true);
            WaitFor(() => CurrentDoodle.StartScreen);
        }

        //A blank doodle with the Freedraw tool, the default width and colour, no menu and no Guide open
        public static void NewDoodle()
        {
            // Lines left unread by an earlier test are dropped.
            while (GuideInput.Lines.TryTake(out _))
            {
            }
            if (Run(() => Guide.IsVisible))
            {
                // A Guide left open is cancelled.
                Type(null);
                WaitFor(() => !Guide.IsVisible);
            }
            GuideOutput.Clear();
            if (Run(() => CurrentDoodle.StartScreen))
            {
                // Start leaves the title screen and signs in.
                Press(Buttons.Start);
                Assert.True(WaitFor(() => !CurrentDoodle.StartScreen));
            }
            Run(() =>
            {
                Set(game, "doodle", new Doodle(false));
                // No pause menu left open.
                Set(game, "pausemenu", null);
                Set(typeof(ToolSelector), "selected", (int)ToolSelector.Tool.Freedraw);
                // Width index 2 is the default width.
                Set(typeof(WidthSelector), "selected", 2);
                SignInManager.CloseGuide();
            });
            // A few frames so the new doodle has drawn before the test acts.
            Frames(3);
        }
    }
}
