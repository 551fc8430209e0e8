/*
 * Builds a filled polygon point by point. The last point follows the cursor and is kept only while
 * the outline still triangulates. A click fixes that point and starts the next one, and a second
 * click within 16 ticks finishes the shape. CreateShape turns the points into coloured vertices
 * and triangle indices.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    class Polygon : BasicShape
    {
        private List<Vector2> pointlist = new List<Vector2>();
        private int clicktime;

        public Polygon(World world, Vector2 p, Color color)
            : base(world, p, color)
        {
            primtype = PrimType.ColorLine;
            // Added twice: one copy stays fixed and the other moves with the cursor.
            pointlist.Add(p);
            pointlist.Add(p);
        }

        public override void Add(Vector2 pt, float size)
        {
            base.Add(pt, size);

            List<short> lineseg;

            Vector2 previous = pointlist[pointlist.Count - 1];
            pointlist[pointlist.Count - 1] = end;
            // With three or more points, a moved point is rejected when triangulation fails, so
            // the outline stays at its last valid form.
            if (pointlist.Count > 2 && !Triangulify.Process(pointlist, out lineseg))
            {
                //Invalid, restore the previous point
                pointlist[pointlist.Count - 1] = previous;
            }

            //A click starts a new line from there
            if (Input.ButtonHit(Input.Button.Draw, true, true))
            {
                clicktime = Global.ticker;
                start = end;

                // A new moving point is added only when the fixed one differs from the point
                // before it, so a click without movement adds no duplicate.
                if (pointlist[pointlist.Count - 1] != pointlist[pointlist.Count - 2])
                {
                    pointlist.Add(end);
                }
            }
        }

        public override bool CheckFinish()
        {
            if (Input.ButtonHit(Input.Button.Draw, true, true))
            {
                //A quick second click finishes the polygon
                if (Global.ticker < clicktime + 16)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void CreateShape()
        {
            vertices.Clear();

            for (int i = 0; i < pointlist.Count; i++)
            {
                vertices.Add(new VertexPositionColor(new Vector3(pointlist[i], 0), color));
            }

            if (pointlist.Count < 3) return;

            primtype = PrimType.ColorPolys;
            Triangulify.Process(pointlist, out indices);
        }
    }
}
