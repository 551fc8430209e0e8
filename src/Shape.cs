/*
 * Holds a coloured 2D mesh as vertex and index lists, drawn either as a triangle list or as a line
 * strip. CreateBuffers, reached through Finish, Transform and DeepCopy, uploads the lists to GPU
 * buffers. It also recomputes the overall bound and the per-triangle bounds that the hit tests
 * use. Until buffers exist, Draw copies the lists into shared static arrays on every call. Save
 * writes a type tag followed by primitive type, colour, vertex positions and indices, and Load
 * reads the same fields starting from the primitive type.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
	class Shape
	{
		protected enum PrimType
		{
			ColorPolys = 0,
			ColorLine = 1
		};
		
		/// <summary>
		/// ColorPolys draws the indices as a triangle list. ColorLine draws the vertices in order
		/// as a line strip and ignores the indices.
		/// </summary>
		protected PrimType primtype;
		protected Color color;
		protected World world;
		private VertexBuffer vertexbuffer;
		private IndexBuffer indexbuffer;
		private Rect bound;
		
		public float Size
		{
			get
			{
				// Mean of the bound's width and height. PointInShape uses it to skip shapes too
				// small to pick.
				return (bound.Width+bound.Height)/2f;
			}
		}

		public Rect Bound
		{
			get
			{
				return bound;
			}
		}

		public bool Valid
		{
			get
			{
				// A shape is valid only if it has at least one index, or if it is a line with two
				// or more vertices.
				return (indices.Count>0 || (primtype==PrimType.ColorLine && vertices.Count>1));
			}
		}

		public virtual Shape DeepClone()
		{
			// Always produces a plain Shape holding the copied geometry, whatever the runtime type
			// of this object.
			Shape newshape=new Shape(world);
			DeepCopy(newshape);
			return newshape;
		}

		/// <summary>
		/// Copies the vertex and index lists element by element so the new shape owns its own
		/// lists, then builds its buffers and bounds.
		/// </summary>
		protected void DeepCopy(Shape newshape)
		{
			if (vertices!=null)
			{
				newshape.vertices=new List<VertexPositionColor>(vertices.Count);
				for (int i=0;i<vertices.Count;i++)
				{
					newshape.vertices.Add(vertices[i]);
				}
			}
			if (indices!=null)
			{
				newshape.indices=new List<short>(indices.Count);
				for (int i=0;i<indices.Count;i++)
				{
					newshape.indices.Add(indices[i]);
				}
			}
			newshape.primtype=primtype;
			newshape.color=color;
			newshape.world=world;
			newshape.CreateBuffers();
		}
		
		protected List<VertexPositionColor> vertices=new List<VertexPositionColor>();		//temp storage of verts
		protected List<short> indices=new List<short>();									//temp storage of indices
		/// <summary>
		/// Shared by every shape for the unbuffered draw path, so that path holds at most 32768
		/// vertices and 32768 indices.
		/// </summary>
		private static VertexPositionColor[] vertarray=new VertexPositionColor[32768];		//temp storage of verts for DrawUserIndexedPrimitives
		private static short[] indarray=new short[32768];									//holds 32768 / 3 = 10923 triangs
		private List<Rect> polybounds=new List<Rect>();										//temp storage for bounds on each tri
		
		public Shape()
		{
		}
		
		public Shape(World world)
		{
			this.world=world;
			if (world!=null)
			{
				world.Used=true;
			}
		}
		
		public Shape(World world, BinaryReader reader)
		{
			this.world=world;
			Load(reader);
		}
		
		public World World
		{
			get 
			{
				return world;
			}
		}
		
		public Rect TransformedBound(Matrix transform)
		{
			// Returns the bound of the vertices after applying transform, without changing the
			// stored vertices.
			List<VertexPositionColor> transformed=new List<VertexPositionColor>(vertices.Count);
			for (int i=0;i<vertices.Count;i++)
			{
				Vector3 pos=Vector3.Transform(vertices[i].Position,transform);
				transformed.Add(new VertexPositionColor(pos,vertices[i].Color));
			}
			return CalculateBound(transformed);
		}
		
		public virtual void Add(Vector2 pt, float size)
		{
		}
		
		public virtual bool CheckFinish()
		{
			return (Input.ButtonHit(Input.Button.Draw,false,false));
		}
		
		public void Finish()
		{
			CreateBuffers();
		}
		
		public virtual void Transform(Matrix matrix, float scale, float rotation)
		{
			// Bakes the matrix into the vertices, then rebuilds the buffers and bounds.
			for (int i=0;i<vertices.Count;i++)
			{
				Vector3 pos=Vector3.Transform(vertices[i].Position, matrix);
				vertices[i]=new VertexPositionColor(pos, vertices[i].Color);
			}
			CreateBuffers();
		}
		
		protected void CreateBuffers()
		{
			// Old buffers and triangle bounds are dropped first, so a shape with no vertices ends
			// up with none.
			vertexbuffer=null;
			indexbuffer=null;
			polybounds.Clear();
			if (vertices.Count==0)
			{
				return;
			}
			vertexbuffer=new VertexBuffer(Global.graphics.GraphicsDevice,typeof(VertexPositionColor),vertices.Count,BufferUsage.WriteOnly);
			vertexbuffer.SetData(vertices.ToArray());
			if (indices.Count>0)
			{
				indexbuffer=new IndexBuffer(Global.graphics.GraphicsDevice,IndexElementSize.SixteenBits,indices.Count,BufferUsage.WriteOnly);
				indexbuffer.SetData(indices.ToArray());
			}
			bound=CalculateBound(vertices);
			if (primtype==PrimType.ColorPolys && indices.Count>0)
			{
				// Builds one bound per triangle in index order, so polybounds[n] matches triangle
				// n in PolyAtPos.
				for (int n=0;n<indices.Count;n+=3)
				{
					Rect bound=new Rect(Single.MaxValue,Single.MinValue,Single.MaxValue,Single.MinValue);
					bound.ExtendBound(vertices[indices[n]].Position);
					bound.ExtendBound(vertices[indices[n+1]].Position);
					bound.ExtendBound(vertices[indices[n+2]].Position);
					polybounds.Add(bound);
				}
			}
			if (world!=null)
			{
				world.Used=true;
			}
		}
		
		private static Rect CalculateBound(List<VertexPositionColor> verts)
		{
			// Starts inverted at the float extremes so that the first ExtendBound call takes that
			// point. An empty list returns this inverted rectangle.
			Rect bound=new Rect(Single.MaxValue,Single.MinValue,Single.MaxValue,Single.MinValue);
			for (int i=0;i<verts.Count;i++)
			{
				bound.ExtendBound(verts[i].Position);
			}
			return bound;
		}
		
		protected void DeleteBuffers()
		{
			vertexbuffer=null;
			indexbuffer=null;
		}
		
		public bool PointInShape(Vector2 pt, float minsize)
		{
			Mapping? map=world.CurrentView;
			if (map==null)
			{
				return false;
			}
			// minsize comes in screen units and is converted to world units before both the size
			// test and the distance test.
			minsize=map.Value.ScreenDistToWorld(minsize);
			if (Size<minsize)
			{
				return false;
			}
			pt=map.Value.ScreenToWorld(pt);
			if (primtype==PrimType.ColorPolys)
			{
				return (PolyAtPos(pt)!=-1);
			}
			else
			{
				Vector3 pt3=new Vector3(pt,0);
				// PointToLineDist returns a squared distance, so it is compared with minsize
				// squared. For example, 4 world units gives 16.
				float minsq=minsize*minsize;
				for (int i=0;i<vertices.Count-1;i++)
				{
					float dist=PointToLineDist(vertices[i].Position,vertices[i+1].Position,pt3);
					if (dist<minsq)
					{
						return true;
					}
				}
				return false;
			}
		}

		public Color? GetColorAtPos(Vector2 pt)
		{
			if (primtype==PrimType.ColorLine)
			{
				return null;
			}
			// pt is taken in world coordinates. The result is the colour of the first vertex of
			// the triangle that was hit.
			int tri=PolyAtPos(pt);
			if (tri!=-1)
			{
				return vertices[indices[tri*3]].Color;
			}
			return null;
		}
		
		private int PolyAtPos(Vector2 pt)
		{
			if (indices==null || indices.Count==0)
			{
				return -1;
			}
			if (!bound.Within(pt))
			{
				return -1;
			}
			Vector3 pt3=new Vector3(pt,0);
			// Walks the triangles from last to first so the most recently added one under the
			// point wins. The per-triangle bound rejects most of them before the exact InTriangle
			// test.
			for (int n=indices.Count/3-1;n>=0;n--)
			{
				if (!polybounds[n].Within(pt))
				{
					continue;
				}
				Vector3 v=vertices[indices[n*3]].Position;
				Vector3 w=vertices[indices[n*3+1]].Position;
				Vector3 x=vertices[indices[n*3+2]].Position;
				if (Global.InTriangle(v,w,x,pt3))
				{
					return n;
				}
			}
			return -1;
		}
		
		private float PointToLineDist(Vector3 v, Vector3 w, Vector3 p)
		{
			Vector3 line=w-v;
			float lsq=line.X*line.X+line.Y*line.Y;
			// A zero-length segment is treated as the single point v.
			if (lsq==0)
			{
				return (p-v).LengthSquared();
			}
			// t is where the projection falls along the segment: below 0 the nearest point is v,
			// and above 1 it is w.
			float t=Vector3.Dot(p-v,w-v)/lsq;
			if (t<0)
			{
				return (p-v).LengthSquared();
			}
			else if (t>1)
			{
				return (p-w).LengthSquared();
			}
			Vector3 projection=v+t*(w-v);
			return (p-projection).LengthSquared();
		}
		
		public void Draw(BasicEffect effect, Matrix transform)
		{
			if (world!=null)
			{
				Mapping? map=world.CurrentView;
				if (map==null)
				{
					return;
				}
				effect.View=map.Value.GetView();
				effect.World=transform;
			}
			effect.CurrentTechnique.Passes[0].Apply();
			if (primtype==PrimType.ColorPolys)
			{
				// Built buffers are used when they exist. Otherwise the lists are copied into the
				// shared static arrays on each call, as for a shape that is unfinished or has just
				// been loaded.
				if (vertexbuffer!=null)
				{
					Global.graphics.GraphicsDevice.SetVertexBuffer(vertexbuffer);
					Global.graphics.GraphicsDevice.Indices=indexbuffer;
					Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,0,0,vertices.Count,0,indices.Count/3);
					return;
				}
				else if (vertices!=null && vertices.Count>0)
				{
					vertices.CopyTo(vertarray);
					indices.CopyTo(indarray);
					Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,vertarray,0,vertices.Count,indarray,0,indices.Count/3);
				}
			}
			else if (primtype==PrimType.ColorLine)
			{
				if (vertexbuffer!=null)
				{
					Global.graphics.GraphicsDevice.SetVertexBuffer(vertexbuffer);
					Global.graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,0,vertices.Count-1);
				}
				else if (vertices!=null && vertices.Count>0)
				{
					vertices.CopyTo(vertarray);
					Global.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip,vertarray,0,vertices.Count-1);
				}
			}
		}

		public virtual void Load(BinaryReader reader)
		{
			// Save writes a ShapeType tag before these fields, so the reader must already be past
			// it. Alpha is forced to 255, every vertex takes the shape colour with Z set to 0, and
			// no buffers or bounds are built here.
			primtype=(PrimType)reader.ReadInt32();
			color.R=reader.ReadByte();
			color.G=reader.ReadByte();
			color.B=reader.ReadByte();
			color.A=255;
			int num=reader.ReadInt32();
			for (int i=0;i<num;i++)
			{
				VertexPositionColor vertex=new VertexPositionColor();
				vertex.Position.X=reader.ReadSingle();
				vertex.Position.Y=reader.ReadSingle();
				vertex.Position.Z=0;
				vertex.Color=color;
				vertices.Add(vertex);
			}
			num=reader.ReadInt32();
			for (int i=0;i<num;i++)
			{
				indices.Add(reader.ReadInt16());
			}
		}
		
		public virtual void Save(BinaryWriter writer)
		{
			writer.Write((int)ShapeType.Shape);
			writer.Write((int)primtype);
			writer.Write(color.R);
			writer.Write(color.G);
			writer.Write(color.B);
			writer.Write(vertices.Count);
			for (int i=0;i<vertices.Count;i++)
			{
				writer.Write(vertices[i].Position.X);
				writer.Write(vertices[i].Position.Y);
			}
			writer.Write(indices.Count);
			for (int i=0;i<indices.Count;i++)
			{
				writer.Write(indices[i]);
			}
		}
	}
}
