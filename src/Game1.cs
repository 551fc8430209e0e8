/*
 * Runs the application loop for a drawing program. The back buffer starts at the desktop
 * resolution, and one handler keeps the screen size globals and projection current on device reset
 * and window resize. Each Update first handles sign-in. On the start screen it animates the title
 * doodle until sign-in succeeds. After that it edits a working doodle behind a pause menu and
 * starts tutorials in a chain. Any exception thrown in Update is stored in a FatalFail, and from
 * then on only the error report is updated and drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace InfiniteDoodle
{
	public class Game1 : Game
	{
		SpriteBatch batch;
		FatalFail fatalfail;
		Doodle doodle;
		PauseMenu pausemenu;

		bool menu;

		public Game1()
		{
			Global.graphics=new GraphicsDeviceManager(this);
			Global.graphics.PreferredBackBufferWidth=GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
			Global.graphics.PreferredBackBufferHeight=GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
			Window.AllowUserResizing=true;
			Content.RootDirectory="Content";
			Components.Add(new GamerServicesComponent(this));
		}

		protected override void Initialize()
		{
			// This runs once by hand so the screen globals exist before anything reads them. The
			// doodle is still null here, so nothing is reinitialised. Later device resets and
			// window resizes run it again.
			Graphics_DeviceReset(null,null);
			Global.graphics.DeviceReset+=Graphics_DeviceReset;
			Window.ClientSizeChanged+=Graphics_DeviceReset;
			batch=new SpriteBatch(Global.graphics.GraphicsDevice);
			CreateMenu();
			Svg.LoadFiles();
			Global.svgfont=new SvgFont("alphabet.svg");
			SignInManager.startwitha=false;
			doodle=new Doodle(true);
			base.Initialize();
		}
		
		private void CreateMenu()
		{
		}
		
		private void MenuActivate(object sender, EventArgs e)
		{
			menu=true;
		}
		
		private void MenuDeactivate(object sender, EventArgs e)
		{
			menu=false;
		}

		private void Graphics_DeviceReset(object sender, EventArgs e)
		{
			Viewport viewport=Global.graphics.GraphicsDevice.Viewport;
			Global.screenWidth=viewport.Width;
			Global.screenHeight=viewport.Height;
			Global.centreScreen=new Vector2(Global.screenWidth/2,Global.screenHeight/2);
			// The negative height flips the vertical axis of the orthographic projection.
			Global.projection=Matrix.CreateOrthographic(Global.screenWidth,-Global.screenHeight,-1,1);
			if (doodle!=null)
			{
				doodle.ReInit();
				if (pausemenu!=null)
				{
					pausemenu.ReInit();
				}
			}
		}

		protected override void LoadContent()
		{
			ContentStore.LoadContent(Content);
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
			// After a caught exception nothing else is updated.
			if (fatalfail!=null)
			{
				base.Update(gameTime);
				return;
			}
			try
			{
				if (Global.quit)
				{
					Exit();
				}
				// Frame counter that the tutorial timing below compares against.
				Global.ticker++;
				SignInManager.UpdateAction action=SignInManager.Update();
				if (action==SignInManager.UpdateAction.ReturnToTitle || Global.gototitle)
				{
					Global.gototitle=false;
					SignInManager.Reset();
					Tutorials.Reset();
					doodle=new Doodle(true);
					pausemenu=null;
				}
				else if (action==SignInManager.UpdateAction.None)
				{
					if (!menu)
					{
						Input.Update();
					}
					// On the start screen the doodle animates. A successful sign-in replaces it
					// with a fresh editable doodle named Doodle and loads the tutorials.
					if (doodle.StartScreen)
					{
						doodle.Update();
						if (SignInManager.UpdateTitle())
						{
							Tutorials.tutorialson=true;
							Tutorials.Load();
							doodle=new Doodle(false);
							doodle.Name="Doodle";
						}
					}
					else
					{
						if (pausemenu==null)
						{
							pausemenu=new PauseMenu();
						}
						// Read before the menu updates, so in a frame where the menu closes the
						// doodle, tutorials and pause check still skip their update.
						bool active=pausemenu.Active;
						Doodle newdoodle=pausemenu.Update(doodle);
						if (newdoodle!=null)
						{
							doodle=newdoodle;
						}
						if (!active)
						{
							Tutorials.LaunchTutorial(Tutorials.Tutorial.Welcome);
							if (Tutorials.SeenTutorial(Tutorials.Tutorial.Welcome)!=null)
							{
								Tutorials.LaunchTutorial(Tutorials.Tutorial.Draw);
							}
							int? time=Tutorials.SeenTutorial(Tutorials.Tutorial.Tools);
							// LineWidth waits until the Tools tutorial was seen more than 3000
							// ticks ago, freedraw is the current tool and SelectedTime is above
							// 100.
							if (time!=null && Global.ticker>time.Value+3000 && ToolSelector.CurrentTool==ToolSelector.Tool.Freedraw && ToolSelector.SelectedTime>100)
							{
								Tutorials.LaunchTutorial(Tutorials.Tutorial.LineWidth);
							}
							if (Tutorials.SeenTutorial(Tutorials.Tutorial.LineWidth)!=null && ToolSelector.CurrentTool==ToolSelector.Tool.Freedraw)
							{
								Tutorials.LaunchTutorial(Tutorials.Tutorial.Color);
							}
							if (Tutorials.SeenTutorial(Tutorials.Tutorial.Color)!=null && ToolSelector.CurrentTool==ToolSelector.Tool.Freedraw)
							{
								Tutorials.LaunchTutorial(Tutorials.Tutorial.Undo);
							}
							Tutorials.Update();

							// A pause press shows up in the next frame, because active was already
							// read for this one.
							if (Input.ButtonHit(Input.Button.Pause,true,true))
							{
								pausemenu.Active=true;
							}
							doodle.Update();
							UpdateTitle();
						}
					}
				}
				base.Update(gameTime);
			}
			catch (Exception e)
			{
				// Any exception from the update path is kept here and from then on decides what
				// Update and Draw do.
				fatalfail=new FatalFail(e);
			}
		}
		
		private void UpdateTitle()
		{
			string name=doodle.Name;
			if (name==null)
			{
				name="Untitled";
			}
			// Keeps only the text after the last backslash and marks unsaved work. For example, an
			// unsaved "pics\cat" gives "cat*".
			int pos=name.LastIndexOf('\\');
			if (pos!=-1)
			{
				name=name.Substring(pos+1);
			}
			if (!doodle.Saved)
			{
				name+="*";
			}
			Window.Title=name;
		}

		protected override void Draw(GameTime gameTime)
		{
			if (fatalfail!=null)
			{
				fatalfail.Draw();
				base.Draw(gameTime);
				return;
			}
			// The doodle is drawn first so that the start-screen text, tutorials and pause menu
			// appear over it.
			doodle.Draw();
			
			if (doodle.StartScreen)
			{
				batch.Begin();
				string text=TextMan.GetText("PRESS_START");
				Vector2 scale=new Vector2(0.4f*Global.ScreenScale);
				TextMan.DrawFlags flags=TextMan.DrawFlags.Centred;
				TextMan.DrawText(Global.gamefont,batch,text,Global.centreScreen,Color.Black,0f,scale,flags);
				text=TextMan.GetText("INFINITE_DOODLE");
				scale=new Vector2(1f*Global.ScreenScale);
				Vector2 position=new Vector2(Global.screenWidth/2,250*Global.ScreenScale);
				TextMan.DrawText(Global.gamefont,batch,text,position,Color.Black,0f,scale,flags);
				batch.End();
			}

			Tutorials.Draw();
			if (pausemenu!=null)
			{
				pausemenu.Draw();
			}
				
			base.Draw(gameTime);
		}
	}
}
