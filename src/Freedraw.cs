/*
 * Stores a freehand stroke as points, each with a position and a size, and builds its geometry as
 * points arrive. For each new segment, Add emits either a filled strip with a join triangle or,
 * when size is zero, a plain line, into the inherited vertex and index lists. Load replays saved
 * points through Add. Transform moves the stored points so that later appends and saves stay in
 * step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle {
  class Freedraw : Shape {
    /// <summary>
    /// PointInfo is a struct, so the clone's list holds its own copies and later changes to either
    /// stroke stay separate.
    /// </summary>
    public override Shape DeepClone() {
      Freedraw ret = new Freedraw();
      DeepCopy(ret);
      ret.pointlist = new List<PointInfo>(pointlist.Count);
      for (int i = 0; i < pointlist.Count; ++i ) ret.pointlist.Add(pointlist[i]);
      return ret;
    }
    List<PointInfo> pointlist = new List<PointInfo>();

    public Freedraw() {
    }

    /// <summary>
    /// Freedrawn line constructor
    /// </summary>
    /// <param name="world">The parent world</param>
    /// <param name="prevline">Previous line to join on to</param>
    /// <param name="p0">Starting point</param>
    /// <param name="color">Colour of line</param>
    /// <param name="size">Size of line</param>
    public Freedraw(World world, Freedraw prevline, Vector2 p0, Color color, float size)
      : base(world) {
      this.color = color;
      // Re-adding the previous stroke's last two points makes this stroke's first segment overlap
      // that stroke's end, so the strips meet; p0 is then not added.
      if (prevline != null && prevline.pointlist.Count > 1) {
        AddPrevPt(prevline.pointlist[prevline.pointlist.Count - 2], prevline.world);
        AddPrevPt(prevline.pointlist[prevline.pointlist.Count - 1], prevline.world);
      } else {
        Add(p0, size);
      }
      if (size == 0) primtype = PrimType.ColorLine;
    }

    /// <summary>
    /// Constructor to load in freedraw object from stream
    /// </summary>
    public Freedraw(World world, BinaryReader reader)
      : base(world) {
      Load(reader);
    }

    /// <summary>
    /// Converts a point between worlds only when they are parent and child in either direction; any
    /// other relation keeps the point as it is.
    /// </summary>
    void AddPrevPt(PointInfo point, World prevworld) {
      Vector2 pt = point.pt;
      float size = point.size;
      if (world.Parent == prevworld) {
        pt = world.Pos.MoveInto(point.pt);
        size = world.Pos.MoveInto(point.size);
      } else if (world == prevworld.Parent) {
        pt = prevworld.Pos.MoveFrom(point.pt);
        size = prevworld.Pos.MoveFrom(point.size);
      }
      Add(pt, size);
    }

    public override void Add(Vector2 pt, float size) {
      PointInfo npt = new PointInfo(pt, size);
      // A repeat of the last position is dropped along with its size, so no zero-length segment
      // reaches the angle math; the first point alone yields no geometry.
      if (pointlist.Count == 0 || pointlist[pointlist.Count - 1].pt != pt) {
        pointlist.Add(npt);
        if (pointlist.Count < 2) return;
        PointInfo prevpt = pointlist[pointlist.Count - 2];
        Vector2 v = npt.pt - prevpt.pt;
        float angle = Global.VectorToAngle(v);
        Vector2 a1 = Global.AngleDistToVector(angle - MathHelper.PiOver2, prevpt.size);
        Vector2 a2 = Global.AngleDistToVector(angle - MathHelper.PiOver2, npt.size);

        int vnum = vertices.Count;
        // Six vertices: a1 side, centre and opposite side at the previous point (vnum..vnum+2),
        // then the same three at the new point (vnum+3..vnum+5).
        if (size != 0f) {
          Vector3 v1 = new Vector3(prevpt.pt + a1, 0);
          Vector3 v2 = new Vector3(prevpt.pt, 0);
          Vector3 v3 = new Vector3(prevpt.pt - a1, 0);
          Vector3 v4 = new Vector3(npt.pt + a2, 0);
          Vector3 v5 = new Vector3(npt.pt, 0);
          Vector3 v6 = new Vector3(npt.pt - a2, 0);
          vertices.Add(new VertexPositionColor(v1, color));
          vertices.Add(new VertexPositionColor(v2, color));
          vertices.Add(new VertexPositionColor(v3, color));
          vertices.Add(new VertexPositionColor(v4, color));
          vertices.Add(new VertexPositionColor(v5, color));
          vertices.Add(new VertexPositionColor(v6, color));
          // From the third point on, one triangle fills the wedge at the bend. It uses the six
          // vertices of the previous call at vnum-6..vnum-1, whose end centre p3 equals prevpt. A
          // positive wrapped turn joins the a1 sides of both segments; otherwise the opposite
          // sides are joined.
          if (pointlist.Count > 2) {
            Vector2 prevv = prevpt.pt - pointlist[pointlist.Count - 3].pt;
            float prevangle = Global.VectorToAngle(prevv);
            int vindex0 = vnum - 6;
            if (MathHelper.WrapAngle(angle - prevangle) > 0) {
              indices.Add((short)(vindex0 + 4));    // p3
              indices.Add((short)(vnum));           // v1
              indices.Add((short)(vindex0 + 3));    // p2
            } else {
              indices.Add((short)(vindex0 + 4));    // p3
              indices.Add((short)(vindex0 + 5));    // p1
              indices.Add((short)(vnum + 2));       // v3
            }
          }
          // Two triangles for the a1-side quad, then two for the opposite-side quad.
          indices.Add((short)(vnum));
          indices.Add((short)(vnum + 1));
          indices.Add((short)(vnum + 3));
          indices.Add((short)(vnum + 4));
          indices.Add((short)(vnum + 3));
          indices.Add((short)(vnum + 1));

          indices.Add((short)(vnum + 1));
          indices.Add((short)(vnum + 2));
          indices.Add((short)(vnum + 4));
          indices.Add((short)(vnum + 5));
          indices.Add((short)(vnum + 4));
          indices.Add((short)(vnum + 2));
        } else {
          Vector3 v1 = new Vector3(prevpt.pt, 0);
          Vector3 v2 = new Vector3(npt.pt, 0);
          vertices.Add(new VertexPositionColor(v1, color));
          vertices.Add(new VertexPositionColor(v2, color));
          indices.Add((short)(vnum));
          indices.Add((short)(vnum + 1));
        }
      }
    }

    public int Length {
      get { return pointlist.Count; }
    }

    /// <summary>
    /// Sizes are multiplied by scale so that later segments match the transformed width; rotation
    /// is only passed on to the base class.
    /// </summary>
    public override void Transform(Matrix matrix, float scale, float rotation) {
      for (int i = 0; i < pointlist.Count; ++i) {
        Vector2 pt = Vector2.Transform(pointlist[i].pt, matrix);
        float size = pointlist[i].size * scale;
        pointlist[i] = new PointInfo(pt, size);
      }
      base.Transform(matrix, scale, rotation);
    }

    /// <summary>
    /// Reading starts after the ShapeType value that Save writes first, so the caller must read
    /// that value beforehand. Alpha is not stored and comes back opaque.
    /// </summary>
    public override void Load(BinaryReader reader) {
      color.R = reader.ReadByte();
      color.G = reader.ReadByte();
      color.B = reader.ReadByte();
      color.A = 255;
      int n = reader.ReadInt32();
      for (int i = 0; i < n; ++i) {
        Vector2 pt = Global.LoadVector(reader);
        float size = reader.ReadSingle();
        Add(pt, size);
        if (size == 0) primtype = PrimType.ColorLine;
      }
    }

    public override void Save(BinaryWriter writer) {
      writer.Write((int)ShapeType.Freedraw);
      writer.Write(color.R);
      writer.Write(color.G);
      writer.Write(color.B);
      writer.Write(pointlist.Count);
      for (int i = 0; i < pointlist.Count; ++i) {
        Global.SaveVector(writer, pointlist[i].pt);
        writer.Write(pointlist[i].size);
      }
    }

    protected struct PointInfo {
      public Vector2 pt;
      public float size;

      public PointInfo(Vector2 pt, float size) {
        this.pt = pt;
        this.size = size;
      }
    }
  }
}
