/*
 * Holds one texture as a list of frames read through the indexer. The frames are either the whole
 * image as frame 0 or an even grid of cells numbered row by row.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    internal class SpriteSheetStrip
    {
        private GameTex[] list;//The textures, stored in order from 0

        /// <summary>
        /// Every frame shares one texture, so frame 0's texture stands for the whole sheet.
        /// </summary>
        public Texture2D Tex
        {
            get { return list[0].Tex; }
        }

        //Not divided into a grid
        public SpriteSheetStrip(Texture2D tex)
        {
            list = new GameTex[1];

            list[0] = new GameTex(tex);
        }

        //Not divided into a grid
        public SpriteSheetStrip(ContentManager content, string name)
        {
            Texture2D tex = content.Load<Texture2D>(name);

            list = new GameTex[1];

            list[0] = new GameTex(tex);
        }

        //Divided into an equal grid
        public SpriteSheetStrip(ContentManager content, string name, int gridx, int gridy)
        {
            Texture2D tex = content.Load<Texture2D>(name);

            SplitGrid(tex, gridx, gridy, new Rectangle(0, 0, tex.Width, tex.Height));
        }

        public GameTex this[int frame]
        {
            get { return list[frame]; }
        }

        private void SplitGrid(Texture2D tex, int gridx, int gridy, Rectangle sheetrect)
        {
            bool repeat = false;

            // Negative grid counts ask for every cell to be inset by one pixel on each side, and
            // both counts are negated. For a 256-pixel-wide sheet with gridx -4, cells are 64 wide
            // and each rectangle becomes x+1 with width 62.
            if (gridx < 0)
            {
                gridx = -gridx;
                gridy = -gridy;
                repeat = true;
            }

            list = new GameTex[gridx * gridy];

            // Integer division drops any leftover pixels at the right and bottom edges.
            int width = sheetrect.Width / gridx;
            int height = sheetrect.Height / gridy;

            for (int y = 0; y < gridy; y++)
            {
                for (int x = 0; x < gridx; x++)
                {
                    int ox = sheetrect.X + x * width;
                    int oy = sheetrect.Y + y * height;
                    Rectangle rect = new Rectangle(ox, oy, width, height);
                    if (repeat)
                    {
                        rect.X += 1;
                        rect.Y += 1;
                        rect.Width -= 2;
                        rect.Height -= 2;
                    }

                    // Index is row times columns plus column, so in a 1x4 strip the frames run top
                    // to bottom.
                    list[y * gridx + x] = new GameTex(tex, rect);
                }
            }
        }
    }
}
