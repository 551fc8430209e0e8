/*
 * A text shape built from SVG glyphs. A new one asks the player for text through the keyboard
 * guide, and CheckFinish builds the mesh once the text is entered. A loaded one reads its fields
 * and builds the mesh at once. Glyph meshes are laid out left to right, then scaled, rotated and
 * moved as one. Save and Load use the same field order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace InfiniteDoodle
{
    internal class Text : Shape
    {
        private IAsyncResult textresult = null;
        private string text;
        private Vector2 pos;
        private float size;
        private float angle;

        /// <summary>
        /// Copies the base shape data through DeepCopy, then the text's own fields, so the clone
        /// carries its own position, size and angle.
        /// </summary>
        public override Shape DeepClone()
        {
            Text clone = new Text();
            DeepCopy(clone);
            clone.text = text;
            clone.pos = pos;
            clone.size = size;
            clone.angle = angle;
            return clone;
        }

        public Text()
        {
        }

        public Text(World world, Vector2 pos, Color color, float scale)
            : base(world)
        {
            this.pos = pos;
            this.color = color;
            this.size = scale;
            this.angle = 0.0f;

            //Show the keyboard input
            if (SignInManager.OpenGuide())
            {
                textresult = Guide.BeginShowKeyboardInput(SignInManager.player.Value, "Infinite Doodle", TextMan.GetText("ENTER_TEXT"), null, null, null);
            }
        }

        public Text(World world, BinaryReader reader)
            : base(world)
        {
            Load(reader);

            CreateText();
        }

        public override bool CheckFinish()
        {
            if (textresult != null)
            {
                if (textresult.IsCompleted)
                {
                    SignInManager.CloseGuide();

                    text = Guide.EndShowKeyboardInput(textresult);
                    if (text != null)
                    {
                        CreateText();
                    }
                    // Returns true once the dialog completes, even if it was cancelled. In that
                    // case text stays null and no mesh is built.
                    return true;
                }
            }
            return false;
        }

        public void CreateText()
        {
            Vector2 p = Vector2.Zero;
            for (int i = 0; i < text.Length; i++)
            {
                Svg svg = Global.svgfont.GetLetter(text[i]);
                int vstart = vertices.Count;
                // Characters without a glyph, such as a space, advance 1.5 units. Each glyph
                // advances by its width plus a 0.5 gap.
                if (svg == null)
                {
                    p.X += 1.5f;
                    continue;
                }
                for (int k = 0; k < svg.Vertices.Count; k++)
                {
                    Vector3 corepos = new Vector3(p, 0) + svg.Vertices[k].Position;
                    vertices.Add(new VertexPositionColor(corepos, color));
                }
                p.X += svg.Width + 0.5f;
                for (int k = 0; k < svg.Indices.Count; k++)
                {
                    // Glyph indices are offset by the vertex count before the glyph, so they point
                    // at that glyph's own vertices.
                    indices.Add((short)(vstart + svg.Indices[k]));
                }
            }

            //Scale, rotate and move (in the wrong order the text behaves oddly)
            Matrix transform = Global.CreateTransform(pos, size, angle);
            Global.ApplyTransform(vertices, transform);
        }

        public override void Transform(Matrix matrix, float scale, float rotation)
        {
            // Keeps the saved position, size and angle in step with the transform.
            pos = Vector2.Transform(pos, matrix);
            size *= scale;
            angle += rotation;
            base.Transform(matrix, scale, rotation);
        }

        public override void Load(BinaryReader reader)
        {
            // Reads the fields in the order Save writes them. The type int that Save writes first
            // is not read here, and alpha is not stored, so it is set to opaque.
            text = reader.ReadString();
            pos = Global.LoadVector(reader);
            color.R = reader.ReadByte();
            color.G = reader.ReadByte();
            color.B = reader.ReadByte();
            color.A = 255;
            size = reader.ReadSingle();
            angle = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write((int)ShapeType.Text);
            writer.Write(text);
            Global.SaveVector(writer, pos);
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
            writer.Write(size);
            writer.Write(angle);
        }
    }
}
