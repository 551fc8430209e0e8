/*
 * Builds a filled axis-aligned rectangle between the drag points, with square snapping, as four
 * vertices and two triangles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
	class RectangleFill : BasicShape
	{
		public RectangleFill(World world, Vector2 p, Color color)
			: base(world,p,color)
		{
			squareconstrain=true;
		}

		protected override void CreateShape()
		{
			vertices.Clear();
			indices.Clear();
			// Using min and max makes the corners the same whichever way the drag goes.
			Vector2 min=new Vector2(Math.Min(start.X,end.X),Math.Min(start.Y,end.Y));
			Vector2 max=new Vector2(Math.Max(start.X,end.X),Math.Max(start.Y,end.Y));
			Vector3 v1=new Vector3(min.X,min.Y,0);
			Vector3 v2=new Vector3(max.X,min.Y,0);
			Vector3 v3=new Vector3(min.X,max.Y,0);
			Vector3 v4=new Vector3(max.X,max.Y,0);
			vertices.Add(new VertexPositionColor(v1,color));
			vertices.Add(new VertexPositionColor(v2,color));
			vertices.Add(new VertexPositionColor(v3,color));
			vertices.Add(new VertexPositionColor(v4,color));
			
			// Triangles (0,2,3) and (1,0,3) share the diagonal from v1 to v4.
			indices.Add(0);
			indices.Add(2);
			indices.Add(3);
			indices.Add(1);
			indices.Add(0);
			indices.Add(3);
		}
	}
}
