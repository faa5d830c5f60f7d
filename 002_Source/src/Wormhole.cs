using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Xml.Serialization;

namespace GardaRix
{
	//Planet class for the Normal wormhole planet
	public class Wormhole : Planet
	{
	protected Model m_model_outside;
	protected Model m_model_outside0;
	protected Model m_model_outside1;
	protected Model m_model_outside2;
	protected Model m_model_outside3;
	protected Model m_model_outside_base;
	protected Model m_model_outside0_base;
	protected Model m_model_outside1_base;
	protected Model m_model_outside2_base;
	protected Model m_model_outside3_base;
	MouseState current_mouse;
	MouseState previous_mouse;
	
	KeyboardState previous_kbState, kbState;
		public Wormhole(Game game)
		#if (WINDOWS || XBOX)
		: base(game)
		#endif
		{
			m_radius = 150.0f;
		}

		public Wormhole(Game game, Game1.PlanetData data)
			#if (WINDOWS || XBOX)
			: base(game, data)
			#endif
		{
			m_radius = 150.0f * data.scale;
		}

		/// <summary>
		/// Return the string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "Wormhole";
		}
		/// <summary>
		/// Called to set up the camera, world, geometry, etc.
		/// </summary>
		public override void Initialize()
		{
			#if PSS || WINDOWS_PHONE
			LoadContent();
			#endif

			base.Initialize();
		}
		/// <summary>
		/// Called per frame; advances logic
		/// </summary>
		/// <param name="gameTime">The game time for this frame</param>
		public override void Update(GameTime gameTime)
		{
			#if (WINDOWS || XBOX)
			UpdateInput(gameTime);
			#endif
			base.Update(gameTime);
		}
		#if (WINDOWS || XBOX)
        /// <summary>
        /// Update the input handling
        /// </summary>
		protected void UpdateInput(GameTime gameTime)
		{
			previous_kbState = kbState;
			kbState = Keyboard.GetState();

			previous_mouse = current_mouse;
			current_mouse = Mouse.GetState();
		}
		#endif

        /// <summary>
        /// Called per frame; renders the model(s)
        /// </summary>
        /// <param name="gameTime">The game time for this frame</param>
        public override void Draw(GameTime gameTime)
		{
			if (!((Game1)Game).m_paused)
			{
				float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (((Game1)Game).speedUp)
					elapsed *= 4;
				m_rot.Z += elapsed * MathHelper.ToRadians(0.05f);
			}


			bool drawModel = Enabled;

			#if WINDOWS_PHONE
			    drawModel = Visible;
			#endif

			IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
			GraphicsDevice device = graphicsDeviceService.GraphicsDevice;



			var oldState = device.RenderState;

			GardaRix.DrawUtils.FuckingRenderState renderstateCopy = new DrawUtils.FuckingRenderState();
			GardaRix.DrawUtils.CopyRenderState(renderstateCopy, device.RenderState);

			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.DepthBufferEnable = true;
			device.RenderState.DepthBufferWriteEnable = true;

			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.DepthBufferEnable = true;
			device.RenderState.DepthBufferWriteEnable = true;

			device.RenderState.BlendFunction = BlendFunction.Add;
			device.RenderState.SourceBlend = Blend.BlendFactor;
			device.RenderState.DestinationBlend = Blend.InverseBlendFactor;

			device.SamplerStates[0] = SamplerState.LinearWrap;

			#if WINDOWS_PHONE
			    drawModel = true;
			#endif

			if (drawModel)
			{
				Matrix[] transforms = new Matrix[m_model.Bones.Count];
				m_model.CopyAbsoluteBoneTransformsTo(transforms);

				foreach (ModelMesh mesh in m_model.Meshes)
				{
					foreach (BasicEffect effect in mesh.Effects)
					{
						effect.EnableDefaultLighting();

						effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale) * Matrix.CreateRotationZ(-m_rot.Z) * Matrix.CreateTranslation(m_position);
						effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(
							((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0), Vector3.Up);
						effect.Projection = Matrix.CreatePerspectiveFieldOfView(
							MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio,
							1.0f, 10000.0f);
					}

					mesh.Draw();
				}
			}


			Matrix[] transforms2 = new Matrix[m_model_outside.Bones.Count];
			m_model_outside.CopyAbsoluteBoneTransformsTo(transforms2);

			foreach (ModelMesh mesh in m_model_outside.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();

					effect.World = transforms2[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale) * Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateTranslation(m_position);
					effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(
						((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0), Vector3.Up);
					effect.Projection = Matrix.CreatePerspectiveFieldOfView(
						MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio,
						1.0f, 10000.0f);
				}

				mesh.Draw();
			}
			GardaRix.DrawUtils.CopyRenderState(device.RenderState, renderstateCopy);
		}
	/// <summary>
	/// Load the wormhole models for the number of objectives in the level.
	/// </summary>
    protected override void LoadContent()
		{
		base.LoadContent();
		m_model = Game.Content.Load<Model>("Models\\" + m_model_name);
		switch (((Game1)Game).m_hud.m_MaxastCollected)
			{
			case 3:
				m_model_outside3 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_3");
				m_model_outside2 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_2");
				m_model_outside1 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1");
				m_model_outside0 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0");

				m_model_outside3_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_3base");
				m_model_outside2_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_2base");
				m_model_outside1_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1base");
				m_model_outside0_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0base");
				break;
			case 2:
				m_model_outside2 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_2");
				m_model_outside1 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1");
				m_model_outside0 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0");

				m_model_outside2_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_2base");
				m_model_outside1_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1base");
				m_model_outside0_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0base");
				break;
			case 1:
				m_model_outside1 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1");
				m_model_outside0 = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0");

				m_model_outside1_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_1base");
				m_model_outside0_base = Game.Content.Load<Model>("Models\\Wormhole0" + ((Game1)Game).m_hud.m_MaxastCollected + "_0base");
			break;
			}
			m_model_outside = m_model_outside0;
			m_model_outside_base = m_model_outside0_base;
		}
	public void UpdateMesh()
		{
			int newmesh;
			//the mesh to load wil be the lower of the two values
			newmesh = (((Game1)Game).m_hud.m_MaxastCollected < ((Game1)Game).m_hud.m_astCollected) ? ((Game1)Game).m_hud.m_MaxastCollected : ((Game1)Game).m_hud.m_astCollected;
			switch (newmesh)
			{
				case 0:
					m_model_outside = m_model_outside0;
					m_model_outside_base = m_model_outside0_base;
					break;
				case 1:
					m_model_outside = m_model_outside1;
					m_model_outside_base = m_model_outside1_base;
					break;
				case 2:
					m_model_outside = m_model_outside2;
					m_model_outside_base = m_model_outside2_base;
					break;
				case 3:
					m_model_outside = m_model_outside3;
					m_model_outside_base = m_model_outside3_base;
					break;
				default:
					break;
			}
		}
		public override void Reset()
		{
			UpdateMesh();
		}
	}

}
