/*
 * Shows a grid of selectable items that slide in from the sides of the screen row by row while the
 * selector is active, and slide back out when it is not. Init sizes the grid from the screen
 * height, wraps each ItemSelectorItem in an Item and lays the grid out. Update advances the slide
 * state and eases every Item towards its target. When active, Update also moves the selection by
 * directional input or by the mouse. Draw renders through a second list in which the selected Item
 * is kept last, so it appears over its neighbours, and StampSelector fills the grid with one entry
 * per stamp in Svg.stamps and reports the chosen key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    class ItemSelector
    {
        /// <summary>
        /// Side length of one item cell in pixels; Init replaces it with a value that fits all rows
        /// into the screen height.
        /// </summary>
        float maxsize = 64;
        const float ITEM_SPACE = 16;

        BasicEffect effect;
        List<Item> items;
        List<Item> renderitems;  // A copy of items used to render selected item last to make sure it is on top.
        int width, height;
        int selected;
        /// <summary>
        /// Slide-in progress counter, from -1 (all rows off screen) up to height * 2; row r is on
        /// screen once the counter exceeds 2 * r.
        /// </summary>
        int activecount = -1;
        /// <summary>
        /// Update calls left before a held direction moves the selection again; zero means the next
        /// hit moves immediately.
        /// </summary>
        int repeatcount = 0;

        protected void Init(List<ItemSelectorItem> selectoritems, int width)
        {
            // This class manages a set of selectable items.  The user is able to pick an item via keyboard and
            // application can request information about which item is selected.

            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;

            this.width = width;
            // Row count rounded up, e.g. 20 items at width 8 gives (20 + 7) / 8 = 3 rows, the last
            // one holding 4 items.
            height = (selectoritems.Count + (width - 1)) / width;

            float areaheight = Global.screenHeight - 300 * Global.ScreenScale;
            // Cell size chosen so every row plus its gap fits the area left after 300 scaled
            // pixels of margin; e.g. a 720 pixel screen at scale 1 with 3 rows gives 420 / 3 - 16
            // = 124.
            maxsize = areaheight / height - ITEM_SPACE * Global.ScreenScale;

            items = new List<Item>(selectoritems.Count);
            for (int idx = 0; idx < selectoritems.Count; idx++)
            {
                items.Add(new Item(selectoritems[idx],maxsize));
            }

            renderitems = new List<Item>(items);  // Make a copy for render ordering

            // Setting OffScrPos also moves each item there, so the grid starts hidden and slides
            // in on the first active updates.
            CalcSettledPos();
        }

        public void ReInit()
        {
            // Recomputes only the target positions; maxsize and the outlines built from it are
            // kept.
            CalcSettledPos();
        }

        public void Update(bool active, Vector2 cursorpos)
        {
            if (active)
            {
                // Counting one step per call makes the rows arrive two updates apart: row 0
                // appears at count 1, row 1 at 3, row 2 at 5; counting down removes the bottom
                // rows first.
                if (activecount < height * 2)
                    activecount++;
            }
            else
            {
                if (activecount > -1)
                    activecount--;
            }

            for (int i = 0; i < items.Count; i++)
            {
                items[i].Active = (activecount > 2 * (i / width));
                // Items are updated before input is read, so the highlight follows the selection
                // from the previous call.
                items[i].Update(i == selected);
            }

            if (active)
            {
                int x = selected % width;
                int y = selected / width;

                if (Input.ButtonHit(Input.Button.Up,true,false))
                {
                    Move(ref x, ref y, Direction.Up);
                }
                else if (Input.ButtonHit(Input.Button.Down, true, false))
                {
                    Move(ref x, ref y, Direction.Down);
                }
                else if (Input.ButtonHit(Input.Button.Left, true, false))
                {
                    Move(ref x, ref y, Direction.Left);
                }
                else if (Input.ButtonHit(Input.Button.Right, true, false))
                {
                    Move(ref x, ref y, Direction.Right);
                }
                else
                {
                    // No direction this call, so auto-repeat resets and the next press moves
                    // straight away.
                    repeatcount = 0;
                }

                // Wrap around the grid edges, one step past an edge to the opposite side.
                if (x == -1)
                    x = width - 1;
                if (x == width)
                    x = 0;
                if (y == -1)
                    y = height - 1;
                if (y == height)
                    y = 0;

                selected = y * width + x;
                // The last row can be partial: with 20 items at width 8, moving to column 7 of row
                // 2 gives 23, which clamps to item 19.
                if (selected >= items.Count)
                    selected = items.Count - 1;

                // The mouse overrides the keyboard only when it has moved, so a resting cursor
                // does not pin the selection; if cells overlap, the highest index under the cursor
                // wins.
                if (Input.MouseMove != Vector2.Zero)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].PointWithin(cursorpos))
                            selected = i;
                    }
                }

                SelectedToTop();
            }
        }

        void Move(ref int x, ref int y, Direction dirn)
        {
            // Auto-repeat timing in update calls: the first hit moves at once, a held direction
            // moves again after 24 calls and then every 4.
            const int INIT_COUNT = 24;
            const int REPEAT_COUNT = 4;
            if (repeatcount == 0)
            {
                repeatcount = INIT_COUNT;
                Global.MoveInDirn(dirn, ref x, ref y,1);
                return;
            }
            if (--repeatcount == 0)
            {
                repeatcount = REPEAT_COUNT;
                Global.MoveInDirn(dirn, ref x, ref y, 1);
            }
        }

        void SelectedToTop()
        {
            // renderitems holds the same Item objects as items, so the lookup finds the selected
            // one by reference.
            int renderidx = renderitems.IndexOf(items[selected]);
            if (renderidx < renderitems.Count - 1)
            {
                // Move selected item to the end (top) of the render list so it renders on top
                renderitems.RemoveAt(renderidx);
                renderitems.Add(items[selected]);
            }
        }

        public void Draw()
        {
            effect.Projection = Global.projection;
            // View is reset here, but each Item.Draw replaces it with its own scale and
            // translation.
            effect.View = Matrix.Identity;
            effect.World = Matrix.Identity;

            for (int i = 0; i < renderitems.Count; i++)
            {
                // Render order differs from selection order, so the item's index in items is
                // looked up to decide which one gets the highlight outline.
                int itemidx = items.IndexOf(renderitems[i]);
                renderitems[i].Draw(effect,(selected == itemidx));
            }
        }

        protected ItemSelectorItem SelectedItem
        {
            get { return items[selected].SelectorItem; }
        }

        void CalcSettledPos()
        {
            // Lay the items out in a centred grid; off screen positions are to the left or right of the screen
            Vector2 topleft = -new Vector2((width - 1) * ItemSpacing / 2, (height - 1) * ItemSpacing / 2);

            for (int i = 0; i < items.Count; i++)
            {
                int x = i % width;
                int y = i / width;

                Vector2 activepos = topleft + new Vector2(x * ItemSpacing, y * ItemSpacing);
                Vector2 offscrpos = activepos;

                // Columns in the left half exit past the left edge and the rest past the right,
                // 256 pixels beyond half the screen width, keeping their row's Y.
                if (x < width / 2)
                    offscrpos.X = -(Global.screenWidth / 2.0f + 256);
                else
                    offscrpos.X = Global.screenWidth / 2.0f + 256;

                items[i].ActivePos = activepos;
                items[i].OffScrPos = offscrpos;
            }
        }

        float ItemSpacing
        {
            get { return maxsize + ITEM_SPACE * Global.ScreenScale; }
        }

        /// <summary>
        /// Content drawn inside a cell; Draw receives an effect whose View maps the unit square
        /// centred on the origin onto the cell.
        /// </summary>
        protected abstract class ItemSelectorItem
        {
            public abstract void Draw(BasicEffect effect);
        }

        class Item
        {
            ItemSelectorItem item;
            RectangleOutline outline,outlinehi;  // Normal and highlighted
            Vector2 offscrpos, activepos, pos;
            float maxsize,size;
            bool active;

            public ItemSelectorItem SelectorItem
            {
                get { return item; }
            }

            public bool Active
            {
                set { active = value; }
            }

            public Vector2 OffScrPos
            {
                // Also places the item at its off-screen spot, so it starts hidden instead of
                // easing in from the origin.
                set { pos = offscrpos = value; }
            }

            public Vector2 ActivePos
            {
                set { activepos = value; }
            }

            public Item(ItemSelectorItem item, float maxsize)
            {
                this.item = item;
                this.maxsize = maxsize;

                size = 1;

                // One screen pixel expressed in the unit space scaled by maxsize, so the outlines
                // are one pixel wide at normal size and sit just inside the cell.
                float pixel = 1.0f / maxsize;

                outline = new RectangleOutline(null, new Vector2(-0.5f + pixel), Color.Black, pixel);
                outline.Add(new Vector2(0.5f - pixel), pixel);
                outline.Finish();

                outlinehi = new RectangleOutline(null, new Vector2(-0.5f + pixel), Color.Red, pixel);
                outlinehi.Add(new Vector2(0.5f - pixel), pixel);
                outlinehi.Finish();
            }

            public bool PointWithin(Vector2 pt)
            {
                // Hit testing works in centre-relative coordinates and uses the unscaled cell
                // size, so a grown highlighted item is hit only within its normal square.
                pt -= Global.centreScreen;

                return (pt.X > pos.X - maxsize / 2 && pt.X < pos.X + maxsize / 2 &&
                    pt.Y > pos.Y - maxsize / 2 && pt.Y < pos.Y + maxsize / 2);
            }

            public void Update(bool highlight)
            {
                Vector2 dest;
                float sizedest = 1;

                if (active)
                    dest = activepos;
                else
                    dest = offscrpos;

                // The highlighted item grows to 1.75 times the cell size.
                if (highlight)
                    sizedest = 1.75f;

                // Each call closes 20% of the remaining gap, e.g. from 0 towards 100 the position
                // goes 20, 36, 48.8, so motion eases out without overshooting.
                pos += (dest - pos) * 0.2f;
                size += (sizedest - size) * 0.2f;
            }

            public void Draw(BasicEffect effect, bool highlight)
            {
                effect.View = Matrix.CreateScale(maxsize * size);
                effect.View *= Matrix.CreateTranslation(pos.X, pos.Y, 0);

                item.Draw(effect);

                // The item may change World (StampItem scales it to 0.8), so World is reset before
                // the outline and for the next item.
                effect.World = Matrix.Identity;
                effect.CurrentTechnique.Passes[0].Apply();

                if (highlight)
                    outlinehi.Draw(effect,Matrix.Identity);
                else
                    outline.Draw(effect,Matrix.Identity);
            }
        }
    }

    /// <summary>
    /// Eight columns of stamps, one cell per key in Svg.stamps, in the order the keys are
    /// enumerated.
    /// </summary>
    class StampSelector : ItemSelector
    {
        public StampSelector()
        {
            List<ItemSelectorItem> items=new List<ItemSelectorItem>();

            // Populate the list with all the stamp item objects
            foreach (string key in Svg.stamps.Keys)
            {
                items.Add(new StampItem(key));
            }

            Init(items,8);
        }

        public string Stamp
        {
            get
            {
                // SelectedItem is a StampItem here because the constructor adds nothing else to
                // the list.
                StampItem selected = SelectedItem as StampItem;
                return selected.Stamp;
            }
        }

        class StampItem : ItemSelectorItem
        {
            string stamp;
            static VertexPositionColor[] vertices;
            static short[] indices;

            /// <summary>
            /// A shared white unit quad from -0.5 to 0.5, built from triangles (1,0,2) and (2,3,1),
            /// used as the background of every stamp cell.
            /// </summary>
            static StampItem()
            {
                float halfsize = 0.5f;
                vertices = new VertexPositionColor[4];
                vertices[0]=new VertexPositionColor(new Vector3(-halfsize,-halfsize,0),Color.White);
                vertices[1] = new VertexPositionColor(new Vector3(+halfsize, -halfsize, 0), Color.White);
                vertices[2] = new VertexPositionColor(new Vector3(-halfsize, +halfsize, 0), Color.White);
                vertices[3] = new VertexPositionColor(new Vector3(+halfsize, +halfsize, 0), Color.White);
                indices = new short[6];
                indices[0] = 1;
                indices[1] = 0;
                indices[2] = 2;
                indices[3] = 2;
                indices[4] = 3;
                indices[5] = 1;
            }

            public string Stamp
            {
                get { return stamp; }
            }

            public StampItem(string stamp)
            {
                this.stamp = stamp;
            }

            public override void Draw(BasicEffect effect)
            {
                // The background quad uses the World left by the previous draw, which is identity,
                // then the stamp is drawn at 80% so a white margin shows around it.
                effect.CurrentTechnique.Passes[0].Apply();
                Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length/3);

                effect.World = Matrix.CreateScale(0.8f);
                effect.CurrentTechnique.Passes[0].Apply();
                Svg.stamps[stamp].Draw();
            }
        }
    }
}
