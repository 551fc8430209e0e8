/*
 * Represents a view as a world-space centre plus a scale in screen units per world unit. Screen
 * positions are relative to Global.centreScreen, while vectors and distances are only scaled.
 * MoveFrom and MoveInto carry positions, sizes and whole mappings out of and into a space placed
 * by this mapping, and undo each other. GoneWrong flags mappings whose float precision no longer
 * survives a round trip.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace InfiniteDoodle
{
    struct Mapping
    {
        public static Mapping Start = new Mapping(Vector2.Zero, 1f);
        public static Mapping MaxZoom = new Mapping(Vector2.Zero, MAX_SCALE);
        public const float MAX_SCALE = 1e16f;
        public Vector2 centre;
        public float scale;

        public Mapping(Vector2 centre, float scale) { this.centre = centre; this.scale = scale; }
        public Matrix GetView()
        {
            // Unlike WorldToScreen, this leaves out centreScreen, so the world centre lands on the
            // origin.
            return Matrix.CreateTranslation(-centre.X, -centre.Y, 0) *
                Matrix.CreateScale(scale);
        }
        public Vector2 ScreenToWorld(Vector2 scrpos)
        {
            return centre + (scrpos - Global.centreScreen) / scale;
        }
        public Vector2 ScreenVectorToWorld(Vector2 scrvector)
        {
            return scrvector / scale;
        }
        public float ScreenDistToWorld(float scrdist)
        {
            return scrdist / scale;
        }
        public Vector2 WorldToScreen(Vector2 worldpos)
        {
            return Global.centreScreen + (worldpos - centre) * scale;
        }
        public Vector2 WorldToScreenCentreOrigin(Vector2 worldpos)
        {
            return (worldpos - centre) * scale;
        }
        public Vector2 WorldVectorToScreen(Vector2 worldvector)
        {
            return worldvector * scale;
        }
        public float WorldDistToScreen(float worlddist)
        {
            return worlddist * scale;
        }
        public void Update(Vector2 pan, float scalediff)
        {
            // Pan is in screen units and uses the old scale, so the order matters; for example,
            // pan (10, 0) at scale 2 moves the centre 5 world units before the scale changes.
            centre += pan / scale;
            scale *= scalediff;
        }
        public bool GoneWrong()
        {
            //Convert to world and back to screen to test precision of the mapping

            if (scale > MAX_SCALE)
                return true;
            // Screen points one pixel apart should still be about one apart after a round trip
            // through world space; drift beyond 0.2 means centre and scale have outgrown float
            // precision.
            Vector2 c0 = WorldToScreen(ScreenToWorld(new Vector2(0, 0)));
            Vector2 c1x = WorldToScreen(ScreenToWorld(new Vector2(1, 0)));
            Vector2 c1y = WorldToScreen(ScreenToWorld(new Vector2(0, 1)));
            float difx = (c1x - c0).X - 1;
            float dify = (c1y - c0).Y - 1;
            return (Math.Abs(difx) > 0.2f) || (Math.Abs(dify) > 0.2f);
        }
        public Mapping MoveFrom(Mapping mapping)
        {
            // For example, this centre (100, 0) at scale 4, with an inner view centred at (8, 0)
            // at scale 1, gives (102, 0) at scale 4; MoveInto brings it back.
            Vector2 vector = MoveFrom(mapping.centre);
            float scale = mapping.scale * this.scale;
            return new Mapping(vector, scale);
        }
        public Mapping MoveInto(Mapping mapping)
        {
            Vector2 vector = MoveInto(mapping.centre);
            float scale = mapping.scale / this.scale;
            return new Mapping(vector, scale);
        }
        public Vector2 MoveFrom(Vector2 pos)
        {
            return centre + pos / scale;
        }
        public Vector2 MoveInto(Vector2 pos)
        {
            return (pos - centre) * scale;
        }
        public float MoveFrom(float size)
        {
            return size / scale;
        }
        public float MoveInto(float size)
        {
            return size * scale;
        }


        public void Load(BinaryReader reader)
        {
            // Same field order as Save: centre X, centre Y, scale.
            centre.X = reader.ReadSingle();
            centre.Y = reader.ReadSingle();
            scale = reader.ReadSingle();
        }
        public void Save(BinaryWriter writer)
        {
            writer.Write(centre.X);
            writer.Write(centre.Y);
            writer.Write(scale);
        }
    }
}
