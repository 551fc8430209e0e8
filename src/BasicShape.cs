/*
 * Keeps a shape defined by a drag from a fixed start point to a moving end point. Each Add moves
 * the end, may snap it, and then has the subclass rebuild its geometry from start and end through
 * CreateShape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
	abstract class BasicShape : Shape
	{
		protected Vector2 start,end;
		protected bool squareconstrain;
		/// <summary>
		/// Counts the further Add calls for which snapping stays on. A constrain press sets it to
		/// 8, and each Add uses one.
		/// </summary>
		private int constraindelay;

		protected abstract void CreateShape();

		public BasicShape(World world, Vector2 p, Color color)
			: base(world)
		{
			this.color=color;
			start=p;
			end=p;
		}
		
		public override void Add(Vector2 pt, float size)
		{
			end=pt;
			if (Input.ButtonHit(Input.Button.ConstrainShape,true,false))
			{
				constraindelay=8;
			}
			if (constraindelay>0)
			{
				constraindelay--;
				if (squareconstrain)
				{
					// Square mode stretches the shorter axis to the length of the longer one and
					// keeps its sign. For example, start (0,0) and end (3,-5) become (5,-5).
					if (Math.Abs(end.X-start.X)<Math.Abs(end.Y-start.Y))
					{
						if (end.X>start.X)
						{
							end.X=start.X+Math.Abs(end.Y-start.Y);
						}
						else
						{
							end.X=start.X-Math.Abs(end.Y-start.Y);
						}
					}
					else
					{
						if (end.Y>start.Y)
						{
							end.Y=start.Y+Math.Abs(end.X-start.X);
						}
						else
						{
							end.Y=start.Y-Math.Abs(end.X-start.X);
						}
					}
				}
				else
				{
					// Otherwise the drag angle is snapped. Angles strictly between π/8 and 3π/8 in
					// any quadrant become a 45° diagonal. Within π/8 of 0 or ±π, X is pinned to
					// the start, and any other angle pins Y.
					float angle=Global.VectorToAngle(end-start);
					if ((angle>-7f*MathHelper.Pi/8f && angle<-5f*MathHelper.Pi/8f) ||
						(angle>-3f*MathHelper.Pi/8f && angle<-MathHelper.Pi/8f) ||
						(angle>MathHelper.Pi/8f && angle<3f*MathHelper.Pi/8f) ||
						(angle>5f*MathHelper.Pi/8f && angle<7f*MathHelper.Pi/8f))
					{
						if (end.Y>start.Y)
						{
							end.Y=start.Y+Math.Abs(end.X-start.X);
						}
						else
						{
							end.Y=start.Y-Math.Abs(end.X-start.X);
						}
					}
					else if ((angle>-MathHelper.PiOver4 && angle<MathHelper.PiOver4) ||
							(angle<-3f*MathHelper.PiOver4 || angle>3f*MathHelper.PiOver4))
					{
						end.X=start.X;
					}
					else
					{
						end.Y=start.Y;
					}
				}
			}
			CreateShape();
		}
	}
}
