// Stand-in for the Xbox 360 controller on a machine without one: a virtual game controller attached
// through SDL (the SDL that MonoGame has loaded), which MonoGame then reports as a connected GamePad,
// PlayerIndex.One where no real pad is plugged in. A person drives it from the game window's keyboard,
// a test by its own calls (Hold, Release, SetSticks, SetTriggers).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class VirtualController
    {
        const string SDL = "libSDL2-2.0.so.0";

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, update, setplayerindex, rumble, rumbletriggers, setled, sendeffect;
        }

        [DllImport(SDL)]
        static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(SDL)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SDL)]
        static extern IntPtr SDL_GameControllerMappingForDeviceIndex(int deviceIndex);
        [DllImport(SDL)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)]
        static extern int SDL_JoystickSetVirtualHat(IntPtr joystick, int hat, byte value);

        //The pad's buttons under SDL's game-controller names, and the keys of the game window that press them
        static readonly Buttons[] buttons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.Start,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        static readonly string[] names = { "a", "b", "x", "y", "back", "start",
            "leftshoulder", "rightshoulder", "dpup", "dpdown", "dpleft", "dpright" };
        static readonly Keys[] keys = { Keys.Space, Keys.B, Keys.X, Keys.Y, Keys.Back, Keys.Enter,
            Keys.Q, Keys.E, Keys.W, Keys.S, Keys.A, Keys.D };

        static IntPtr joystick;
        static Dictionary<string, string> binds = new Dictionary<string, string>();
        static Buttons held;
        static Vector2 leftstick, rightstick;
        static float lefttrigger, righttrigger;

        public static void Hold(Buttons button)
        {
            held |= button;
        }

        public static void Release(Buttons button)
        {
            held &= ~button;
        }

        //Sticks as XNA reads them (up is +), triggers from 0 to 1
        public static void SetSticks(Vector2 left, Vector2 right)
        {
            leftstick = left;
            rightstick = right;
        }

        public static void SetTriggers(float left, float right)
        {
            lefttrigger = left;
            righttrigger = right;
        }

        internal static void Attach()
        {
            VirtualJoystickDesc desc = new VirtualJoystickDesc();
            desc.version = 1;
            desc.type = 1; //game controller
            desc.naxes = 6;
            desc.nbuttons = 15;
            desc.nhats = 1;
            desc.name = Marshal.StringToHGlobalAnsi("Virtual Xbox 360 Controller");
            int index = SDL_JoystickAttachVirtualEx(ref desc);
            if (index < 0)
                return;
            joystick = SDL_JoystickOpen(index);
            //SDL versions differ in the mapping they give a virtual controller: read it, e.g. "a:b0,...,dpup:h0.1,...,lefttrigger:a2"
            string mapping = Marshal.PtrToStringAnsi(SDL_GameControllerMappingForDeviceIndex(index)) ?? "";
            foreach (string field in mapping.Split(','))
            {
                string[] bind = field.Split(':');
                if (bind.Length == 2 && bind[1].Length > 1)
                    binds[bind[0]] = bind[1];
            }
        }

        internal static void Update(KeyboardState keyboard)
        {
            if (joystick == IntPtr.Zero)
                return;
            int hat = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                bool down = (held & buttons[i]) != 0 || keyboard.IsKeyDown(keys[i]);
                string bind;
                if (!binds.TryGetValue(names[i], out bind))
                    continue;
                if (bind[0] == 'b')
                    SDL_JoystickSetVirtualButton(joystick, int.Parse(bind.Substring(1)), (byte)(down ? 1 : 0));
                else if (bind[0] == 'h' && down)
                    hat |= int.Parse(bind.Substring(bind.IndexOf('.') + 1));
            }
            SDL_JoystickSetVirtualHat(joystick, 0, (byte)hat);
            Vector2 left = KeyStick(keyboard, Keys.Left, Keys.Right, Keys.Down, Keys.Up, leftstick);
            Vector2 right = KeyStick(keyboard, Keys.J, Keys.L, Keys.K, Keys.I, rightstick);
            SetAxis("leftx", StickAxis(left.X));
            SetAxis("lefty", StickAxis(-left.Y)); //SDL's down is +
            SetAxis("rightx", StickAxis(right.X));
            SetAxis("righty", StickAxis(-right.Y));
            SetAxis("lefttrigger", TriggerAxis(keyboard.IsKeyDown(Keys.Z) ? 1 : lefttrigger));
            SetAxis("righttrigger", TriggerAxis(keyboard.IsKeyDown(Keys.C) ? 1 : righttrigger));
        }

        static void SetAxis(string name, short value)
        {
            string bind;
            if (binds.TryGetValue(name, out bind) && bind[0] == 'a')
                SDL_JoystickSetVirtualAxis(joystick, int.Parse(bind.Substring(1)), value);
        }

        static Vector2 KeyStick(KeyboardState keyboard, Keys left, Keys right, Keys down, Keys up, Vector2 stick)
        {
            Vector2 keystick = Vector2.Zero;
            if (keyboard.IsKeyDown(left)) keystick.X -= 1;
            if (keyboard.IsKeyDown(right)) keystick.X += 1;
            if (keyboard.IsKeyDown(down)) keystick.Y -= 1;
            if (keyboard.IsKeyDown(up)) keystick.Y += 1;
            return keystick == Vector2.Zero ? stick : keystick;
        }

        static short StickAxis(float value)
        {
            return (short)(MathHelper.Clamp(value, -1, 1) * short.MaxValue);
        }

        //Trigger axes rest at -32768
        static short TriggerAxis(float value)
        {
            return (short)(MathHelper.Clamp(value, 0, 1) * ushort.MaxValue + short.MinValue);
        }
    }
}
