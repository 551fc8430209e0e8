/*
 * Builds triangle geometry for two ellipse shapes dragged from a start point, which is the centre,
 * to an end point whose offsets give the x and y radii. CircleFill makes a 64-triangle fan around
 * a centre vertex, with a rim that can fade to transparent. CircleOutline makes either a closed
 * line loop or a 64-quad ring. Each CreateShape call rebuilds the vertices and indices from
 * scratch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    class CircleFill : BasicShape
    {
        const int SEGMENTS = 64;
        bool soft;
        public CircleFill(World world, Vector2 p, Color color, bool soft)
            : base(world, p, color)
        {
            this.soft = soft;
            squareconstrain = true;
        }

        protected override void CreateShape()
        {
            vertices.Clear();
            indices.Clear();

            for (int i = 0; i < SEGMENTS; i++)
            {
                float angle = i * MathHelper.TwoPi / SEGMENTS;
                float x = (end.X - start.X) * (float)Math.Sin(angle);
                float y = (end.Y - start.Y) * (float)Math.Cos(angle);
                // Flipping y when both offsets share a sign makes the x and y factors' product
                // non-positive in every case, so the fan keeps one winding whichever way the drag
                // went. For example, end − start = (10, 20) puts vertex 0 at (0, −20).
                if (((end.X - start.X) * (end.Y - start.Y)) > 0)
                    y = -y;

                Vector2 pos = start + new Vector2(x, y);

                if (soft)
                    vertices.Add(new VertexPositionColor(new Vector3(pos, 0), Color.Transparent));
                else
                    vertices.Add(new VertexPositionColor(new Vector3(pos, 0), color));

                // Each triangle joins rim vertices i+1 and i to index 64, the centre vertex
                // appended after the loop; the modulo closes the last triangle onto vertex 0.
                indices.Add((short)((i + 1) % SEGMENTS));
                indices.Add((short)(i));
                indices.Add((short)SEGMENTS);
            }
            vertices.Add(new VertexPositionColor(new Vector3(start, 0), color));
        }
    }
    class CircleOutline : BasicShape
    {
        const int SEGMENTS = 64;
        float size;

        public CircleOutline(World world, Vector2 p, Color color, float size)
            : base(world, p, color)
        {
            this.size = size;
            if (size == 0) primtype = PrimType.ColorLine;
            squareconstrain = true;
        }

        protected override void CreateShape()
        {
            vertices.Clear();
            indices.Clear();

            // Reflecting end about start makes both radii zero or negative, so the ring's
            // orientation doesn't depend on drag direction.
            if ((end.X - start.X) > 0)
                end.X = start.X - (end.X - start.X);
            if ((end.Y - start.Y) > 0)
                end.Y = start.Y - (end.Y - start.Y);

            float radiusx = (end.X - start.X);
            float radiusy = (end.Y - start.Y);
            // With radius −r, the inner values reach r+size and the outer ones r−size, a band
            // 2·size wide. For example, start (0,0), end (30,40) and size 2 give innerx −32 and
            // outerx −28.
            float innerx = (end.X - start.X) - size;
            float outerx = (end.X - start.X) + size;
            float innery = (end.Y - start.Y) - size;
            float outery = (end.Y - start.Y) + size;


            // The line loop runs i from 0 to 64, repeating vertex 0's position to close; the ring
            // stops at 63 and closes through the index modulo.
            int seg;
            if (size == 0)
                seg = SEGMENTS;
            else
                seg = SEGMENTS - 1;

            for (int i = 0; i <= seg; i++)
            {
                float angle = i * MathHelper.TwoPi / SEGMENTS;

                if (size == 0)
                {
                    float x = radiusx * (float)Math.Sin(angle);
                    float y = radiusy * (float)Math.Cos(angle);
                    Vector2 pos = start + new Vector2(x, y);

                    vertices.Add(new VertexPositionColor(new Vector3(pos, 0), color));
                }
                else
                {
                    float xinner = innerx * (float)Math.Sin(angle);
                    float xouter = outerx * (float)Math.Sin(angle);
                    float yinner = innery * (float)Math.Cos(angle);
                    float youter = outery * (float)Math.Cos(angle);
                    Vector2 posinner = start + new Vector2(xinner, yinner);
                    Vector2 posouter = start + new Vector2(xouter, youter);

                    vertices.Add(new VertexPositionColor(new Vector3(posinner, 0), color));
                    vertices.Add(new VertexPositionColor(new Vector3(posouter, 0), color));


                    // Vertex 2i comes from the inner values and 2i+1 from the outer ones; two
                    // triangles per step cover the quad to the next pair, giving 384 indices.
                    int index = i * 2;
                    int indexnext = ((i + 1) % SEGMENTS) * 2;
                    indices.Add((short)(indexnext + 1));
                    indices.Add((short)(index + 1));
                    indices.Add((short)(index));

                    indices.Add((short)(index));
                    indices.Add((short)(indexnext));
                    indices.Add((short)(indexnext + 1));
                }
            }
        }
    }
}
