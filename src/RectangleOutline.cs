/*
 * Builds a rectangle outline between the drag points, with square snapping. Size 0 gives a closed
 * line strip; any other size gives a triangle band 2×size wide, centred on the edges.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
	class RectangleOutline : BasicShape
	{
		float size;
		
		public RectangleOutline(World world, Vector2 p, Color color, float size)
			: base(world,p,color)
		{
			this.size=size;
			// A zero size switches the shape to line-strip drawing, and CreateShape then adds no
			// indices.
			if (size==0)
			{
				primtype=PrimType.ColorLine;
			}
			squareconstrain=true;
		}

		protected override void CreateShape()
		{
			vertices.Clear();
			indices.Clear();
			if (size==0)
			{
				ThinOutline();
			}
			else
			{
				ThickOutline();
			}
		}
		
		/// <summary>
		/// Five vertices go min/min, max/min, max/max, min/max and back to the first, which closes
		/// the loop as a line strip.
		/// </summary>
		private void ThinOutline()
		{
			Vector2 min=new Vector2(Math.Min(start.X,end.X),Math.Min(start.Y,end.Y));
			Vector2 max=new Vector2(Math.Max(start.X,end.X),Math.Max(start.Y,end.Y));
			Vector3 v1=new Vector3(min.X,min.Y,0);
			Vector3 v2=new Vector3(max.X,min.Y,0);
			Vector3 v3=new Vector3(min.X,max.Y,0);
			Vector3 v4=new Vector3(max.X,max.Y,0);
			vertices.Add(new VertexPositionColor(v1,color));
			vertices.Add(new VertexPositionColor(v2,color));
			vertices.Add(new VertexPositionColor(v4,color));
			vertices.Add(new VertexPositionColor(v3,color));
			vertices.Add(new VertexPositionColor(v1,color));
		}
		
		private void ThickOutline()
		{
			Vector2 min=new Vector2(Math.Min(start.X,end.X),Math.Min(start.Y,end.Y));
			Vector2 max=new Vector2(Math.Max(start.X,end.X),Math.Max(start.Y,end.Y));
			// Odd-numbered v are outer corners pushed out by size and even-numbered ones are inner
			// corners pulled in. For example, min (0,0), max (10,10) and size 1 give an outer
			// (-1,-1)–(11,11) and an inner (1,1)–(9,9).
			Vector3 v1=new Vector3(min.X-size,min.Y-size,0);
			Vector3 v2=new Vector3(min.X+size,min.Y+size,0);
			Vector3 v3=new Vector3(max.X+size,min.Y-size,0);
			Vector3 v4=new Vector3(max.X-size,min.Y+size,0);
			Vector3 v5=new Vector3(min.X-size,max.Y+size,0);
			Vector3 v6=new Vector3(min.X+size,max.Y-size,0);
			Vector3 v7=new Vector3(max.X+size,max.Y+size,0);
			Vector3 v8=new Vector3(max.X-size,max.Y-size,0);
			vertices.Add(new VertexPositionColor(v1,color));
			vertices.Add(new VertexPositionColor(v2,color));
			vertices.Add(new VertexPositionColor(v3,color));
			vertices.Add(new VertexPositionColor(v4,color));
			vertices.Add(new VertexPositionColor(v5,color));
			vertices.Add(new VertexPositionColor(v6,color));
			vertices.Add(new VertexPositionColor(v7,color));
			vertices.Add(new VertexPositionColor(v8,color));

			// Each pair of triangles fills one side of the band, in this order: min-X, max-X,
			// min-Y and max-Y.
			indices.Add(1);
			indices.Add(0);
			indices.Add(4);
			
			indices.Add(4);
			indices.Add(5);
			indices.Add(1);
			
			indices.Add(2);
			indices.Add(3);
			indices.Add(7);
			
			indices.Add(7);
			indices.Add(6);
			indices.Add(2);

			indices.Add(2);
			indices.Add(0);
			indices.Add(1);
			
			indices.Add(1);
			indices.Add(3);
			indices.Add(2);
			
			indices.Add(7);
			indices.Add(5);
			indices.Add(4);
			
			indices.Add(4);
			indices.Add(6);
			indices.Add(7);
		}
	}
}
