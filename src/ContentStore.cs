/*
 * Loads the fonts, textures and music once through the content manager into static fields that
 * other code then reads. LoadContent must run before any drawing that uses these fields, and it
 * also starts the song playing on a loop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace InfiniteDoodle
{
    internal static class ContentStore
    {
        public static Texture2D cursor;
        public static SpriteSheetStrip icons;
        public static SpriteSheetStrip linewidths;

        public static SpriteSheetStrip menuitembacks;
        public static SpriteSheetStrip loadmenubacks;
        public static SpriteSheetStrip controlbacks;

        public static SpriteSheetStrip controller;

        public static Song music;

        public static void LoadContent(ContentManager content)
        {
            Global.gamefont = content.Load<SpriteFont>("GameFont");
            Global.buttonfont = content.Load<SpriteFont>("controller_buttons");

            cursor = content.Load<Texture2D>("cursor");
            // The two numbers are columns then rows. So icons becomes ten frames side by side, and
            // menuitembacks becomes four frames stacked top to bottom.
            icons = new SpriteSheetStrip(content, "icons", 10, 1);
            linewidths = new SpriteSheetStrip(content, "linewidths", 4, 1);

            menuitembacks = new SpriteSheetStrip(content, "menuitembacks", 1, 4);
            loadmenubacks = new SpriteSheetStrip(content, "loadmenubacks", 2, 1);
            controlbacks = new SpriteSheetStrip(content, "controlbacks", 2, 1);

            controller = new SpriteSheetStrip(content, "controller");

            music = content.Load<Song>("threedayhangover");

            MediaPlayer.Play(music);
            MediaPlayer.IsRepeating = true;
        }
    }
}
