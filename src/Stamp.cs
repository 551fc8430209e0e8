/*
 * Draws a shape from a named template in Svg.stamps, kept as the name plus position, scale and
 * rotation. Its vertices are rebuilt by copying the template's vertices and indices and applying a
 * scale-rotate-translate transform, both on creation and after loading. Save writes a
 * ShapeType.Stamp tag first, which Load does not read, so the reader must already be past it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace InfiniteDoodle
{
    class Stamp : Shape
    {
        string stamp;
        Vector2 pos;
        float scale;
        float rotation;

        public override Shape DeepClone()
        {
            Stamp clone = new Stamp();
            DeepCopy(clone);
            clone.stamp = stamp;
            clone.pos = pos;
            clone.scale = scale;
            clone.rotation = rotation;
            return clone;
        }
        public Stamp()
        {
        }
        public Stamp(World world, string stamp, Vector2 pos, float scale, float rotation)
            : base(world)
        {
            this.stamp = stamp;
            this.pos = pos;
            this.scale = scale;
            this.rotation = rotation;
            CreateStamp();
        }
        public Stamp(World world, BinaryReader reader)
            : base(world)
        {
            Load(reader);
            CreateStamp();
        }
        public override bool CheckFinish()
        {
            // Returns true whatever the shape's state.
            return true;
        }
        public void CreateStamp()
        {
            Svg svg = Svg.stamps[stamp];

            vertices.Clear();
            indices.Clear();
            // ApplyTransform replaces elements of this shape's own list, so the template is left
            // as it was and repeated calls start afresh.
            vertices.AddRange(svg.Vertices);
            indices.AddRange(svg.Indices);

            Matrix transform = Global.CreateTransform(pos, scale, rotation);

            Global.ApplyTransform(vertices, transform);
        }
        public override void Transform(Matrix matrix, float scale, float rotation)
        {
            // The parameters accumulate here so that Save records the transformed placement.
            pos = Vector2.Transform(pos, matrix);
            this.scale *= scale;
            this.rotation += rotation;
            base.Transform(matrix, scale, rotation);
        }


        public override void Load(BinaryReader reader)
        {
            stamp = reader.ReadString();
            pos = Global.LoadVector(reader);
            scale = reader.ReadSingle();
            rotation = reader.ReadSingle();
        }
        public override void Save(BinaryWriter writer)
        {
            writer.Write((int)ShapeType.Stamp);
            writer.Write(stamp);
            Global.SaveVector(writer, pos);
            writer.Write(scale);
            writer.Write(rotation);
        }
    }
}
