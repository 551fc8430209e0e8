/*
 * Holds program-wide shared state (random source, graphics, fonts, screen size, projection, frame
 * ticker and flags) plus small helpers. The helpers cover angles measured from −Y towards +X, a 2D
 * point-in-triangle test, a pulsing highlight colour, scale-rotate-translate transforms on vertex
 * lists, float pairs in binary streams and stepping values toward targets. Rect is an axis-aligned
 * box with t above b and l left of r.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace InfiniteDoodle
{
    static class Global
    {
        public const int SAVE_VERSION = 0;

        public static Random rnd = new Random();
        public static GraphicsDeviceManager graphics;
        public static SpriteFont gamefont;
        public static SpriteFont buttonfont;
        public static SvgFont svgfont;
        public static int screenWidth;
        public static int screenHeight;
        public static Vector2 centreScreen;
        public static Matrix projection;
        
        public static float ScreenScale
        {
            get
            {
                // Sum of width and height over 3000; for example, 1920×1080 gives exactly 1.0.
                return (screenWidth + screenHeight) / 3000f;
            }
        }

        public static int ticker = 0;
        public static bool gototitle = false;
        public static bool quit = false;
        public static bool blockinput = false;

        public static float RndFloat()
        {
            return (float)rnd.NextDouble();
        }
        /// <summary>
        /// Angle 0 points along −Y and π/2 along +X; for example, angle π/2 with distance 5 gives
        /// (5, 0). VectorToAngle undoes this with Atan2(x, −y).
        /// </summary>
        public static Vector2 AngleDistToVector(float angle, float distance)
        {
            Vector2 res = Vector2.Zero;
            res.X = (float)(distance * Math.Sin(angle));
            res.Y = (float)(-distance * Math.Cos(angle));
            return res;
        }
        public static float VectorToAngle(Vector2 vector)
        {
            return (float)Math.Atan2(vector.X, -vector.Y);
        }
        public static float VectorToDist(Vector2 vector)
        {
            return (float)Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }
        public static bool InTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 p)
        {
            Vector3 ba = b - a;
            Vector3 pa = p - a;
            Vector3 cb = c - b;
            Vector3 pb = p - b;
            Vector3 ac = a - c;
            Vector3 pc = p - c;
            // Only X and Y count. All three edge cross products must be negative, so points on an
            // edge count as outside, and a triangle given in the opposite winding never matches.
            return CrossProduct(ba, pa) < 0 && CrossProduct(cb, pb) < 0 && CrossProduct(ac, pc) < 0;
        }
        public static float CrossProduct(Vector3 a, Vector3 b)
        {
            return a.X * b.Y - b.X * a.Y;
        }

        public static Color HighlightColor(Color color)
        {
            Vector3 color1 = color.ToVector3();
            Vector3 color2 = InvertColor(color).ToVector3();
            // The ticker runs a 50-tick sine cycle in which amount swings between 0 and 1,
            // blending the colour with InvertColor's. Alpha is dropped, so the result is opaque.
            float time = (MathHelper.TwoPi * (ticker % 50)) / 50;
            float amount = 0.5f + (float)Math.Sin(time) * 0.5f;
            Vector3 newcolor = color1 * amount + color2 * (1f - amount);
            return new Color(newcolor);
        }
        public static Color InvertColor(Color color)
        {
            Vector4 tmp = color.ToVector4();
            // Each channel within 0.2 of mid-grey becomes 0, and any other becomes 0.5; alpha is
            // kept. For example, (1, 0.5, 0) gives (0.5, 0, 0.5).
            if (Math.Abs(tmp.X - 0.5f) < 0.2f)
                tmp.X = 0;
            else
                tmp.X = 0.5f;
            if (Math.Abs(tmp.Y - 0.5f) < 0.2f)
                tmp.Y = 0;
            else
                tmp.Y = 0.5f;
            if (Math.Abs(tmp.Z - 0.5f) < 0.2f)
                tmp.Z = 0;
            else
                tmp.Z = 0.5f;
            return new Color(tmp);
        }

        //Get a matrix for scale, rotation and translation
        public static Matrix CreateTransform(Vector2 pos, float scale, float angle)
        {
            // XNA multiplies row vectors, so points are scaled, then rotated about the origin,
            // then moved to pos.
            Matrix transform = Matrix.CreateScale(scale);
            transform *= Matrix.CreateRotationZ(angle);
            transform *= Matrix.CreateTranslation(pos.X, pos.Y, 0);
            return transform;
        }
        public static void ApplyTransform(List<VertexPositionColor> vertices, Matrix transform)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 pos = Vector3.Transform(vertices[i].Position, transform);
                // VertexPositionColor is a struct, so the list element is replaced rather than
                // edited.
                vertices[i] = new VertexPositionColor(pos, vertices[i].Color);
            }
        }
        public static Vector2 LoadVector(BinaryReader reader)
        {
            Vector2 res = Vector2.Zero;
            res.X = reader.ReadSingle();
            res.Y = reader.ReadSingle();
            return res;
        }
        public static void SaveVector(BinaryWriter writer, Vector2 vector)
        {
            // X then Y, the order LoadVector reads back.
            writer.Write(vector.X);
            writer.Write(vector.Y);
        }
        public static void MoveInDirn(Direction dirn, ref int x, ref int y, int amount)
        {
            // Up lowers y, matching screen coordinates where y grows downward.
            if (dirn == Direction.Up)
                y -= amount;
            if (dirn == Direction.Down)
                y += amount;
            if (dirn == Direction.Left)
                x -= amount;
            if (dirn == Direction.Right)
                x += amount;
        }
        public static void TendTo(ref float v, float target, float speed)
        {
            if (v < target)
            {
                // Steps by speed and clamps at target instead of overshooting; for example, v 0.9,
                // target 1 and speed 0.25 give 1.
                if ((v += speed) >= target)
                    v = target;
            }
            else if (v > target)
            {
                if ((v -= speed) <= target)
                    v = target;
            }
        }
    }

    public struct Rect
    {
        public float t, b, l, r;
        public Rect(float t, float b, float l, float r)
        {
            this.t = t;
            this.b = b;
            this.l = l;
            this.r = r;
        }
        public Rect(Vector2 tl, Vector2 br)
        {
            t = tl.Y;
            b = br.Y;
            l = tl.X;
            r = br.X;
        }

        public Vector2 Centre
        {
            get
            {
                return new Vector2((r + l) / 2, (b + t) / 2);
            }
        }
        public float Width
        {
            get
            {
                return r - l;
            }
        }
        public float Height
        {
            get
            {
                return b - t;
            }
        }

        public bool Within(Rect rect)
        {
            return (t >= rect.t && b <= rect.b && l >= rect.l && r <= rect.r);
        }
        public bool Within(Vector2 pt)
        {
            return pt.X >= l && pt.X <= r && pt.Y >= t && pt.Y <= b;
        }
        public bool Overlaps(Rect rect)
        {
            // Comparisons are strict, so rectangles sharing only an edge don't overlap, whereas
            // Within counts edges as inside.
            return (rect.t < b && rect.b > t && rect.l < r && rect.r > l);
        }

        public void ExtendBound(Vector2 pt)
        {
            ExtendBound(new Vector3(pt, 0));
        }
        public void ExtendBound(Vector3 pt)
        {
            // Only grows the bounds; starting from a default Rect, whose sides are all zero, the
            // origin stays inside.
            if (pt.X < l) l = pt.X;
            if (pt.Y < t) t = pt.Y;
            if (pt.X > r) r = pt.X;
            if (pt.Y > b) b = pt.Y;
        }
    }
}
