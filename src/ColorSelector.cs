/*
 * Builds 64 colour swatches, one for each mix of four levels per channel, and passes them to the
 * base selector's Init with 8. Each swatch draws as a flat unit square through the caller's
 * effect, and Color returns the selected swatch's colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle {
  class ColorSelector : ItemSelector {
    public ColorSelector() {
      List<ItemSelectorItem> items = new List<ItemSelectorItem>();
      int r = 0, g = 0, b = 0;
      // Each channel index runs 0 to 3, giving levels 0, 1/3, 2/3 and 1, and the 4×4×4
      // combinations are all distinct, so exactly 64 are made.
      while (items.Count < 64) {
        Color c = new Color(r / 3f, g / 3f, b / 3f);
        items.Add(new ColorItem(c));
        // Blue steps 0,1,2,3 and then wraps, red then moves through 0,2,1,3, and green advances
        // only when red returns to 0.
        if (b++ == 3) {
          b = 0;
          if (r == 0) r = 2;
          else if (r == 2) r = 1;
          else if (r == 1) r = 3;
          else r = 0;
          if (r == 0) {
            if (g++ == 3) g = 0;
          }
        }
      }
      Init(items, 8);
    }

    class ColorItem : ItemSelectorItem {
      Color color;

      VertexPositionColor[] vertices;
      short[] indices;

      public Color Color { get { return color; } }

      public ColorItem(Color color) {
        this.color = color;
        vertices = new VertexPositionColor[4];
        vertices[0] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0), color);
        vertices[1] = new VertexPositionColor(new Vector3(0.5f, -0.5f, 0), color);
        vertices[2] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), color);
        vertices[3] = new VertexPositionColor(new Vector3(0.5f, 0.5f, 0), color);
        indices = new short[6];
        // Triangles 1-0-2 and 2-3-1 cover the square centred on the origin.
        indices[0] = 1; indices[1] = 0; indices[2] = 2;
        indices[3] = 2; indices[4] = 3; indices[5] = 1;
      }

      public override void Draw(BasicEffect effect) {
        effect.CurrentTechnique.Passes[0].Apply();
        Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length/3);
      }
    }

    public Color Color {
      get {
        ColorItem c = SelectedItem as ColorItem;
        return c.Color;
      }
    }
  }
}
