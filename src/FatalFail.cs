/*
 * Replaces the whole frame with a report of a caught exception: its message in white on black,
 * with its stack trace below.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
	public class FatalFail
	{
		private const float SCALE=0.7f;
		
		private SpriteBatch batch;
		private Exception e;
		
		public FatalFail(Exception e)
		{
			batch=new SpriteBatch(Global.graphics.GraphicsDevice);
			this.e=e;
		}

		public void Draw()
		{
			Global.graphics.GraphicsDevice.SetRenderTarget(null);
			Global.graphics.GraphicsDevice.Clear(ClearOptions.Target,Color.Black,0,0);
			batch.Begin(SpriteSortMode.Deferred,BlendState.NonPremultiplied);
			Vector2 pos=new Vector2(80,80);
			TextMan.DrawText(Global.gamefont,batch,e.Message,pos,Color.White,0,new Vector2(0.4f),TextMan.DrawFlags.None);
			Vector2 size=TextMan.MeasureText(Global.gamefont,e.Message,new Vector2(0.4f));
			// The stack trace starts 32 units below the measured height of the message at scale
			// 0.4, so a long message pushes it down.
			pos.Y+=size.Y+32;
			TextMan.DrawText(Global.gamefont,batch,e.StackTrace,pos,Color.White,0,new Vector2(0.3f),TextMan.DrawFlags.None);
			batch.End();
		}
	}
}
