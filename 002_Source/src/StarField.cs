/*
 * Draws a slowly turning star background in three passes: a cylinder model, the main starfield
 * model chosen at load, and zero or more nebula models. The nebulas' models, positions and scales
 * sit in three parallel arrays filled by one of the SetupNebulas overloads. Update advances
 * m_rot.Y, which among the passes here only the cylinder uses; the other passes turn by m_rot.Z.
 * Each pass views the scene from the game's camera looking straight down to the z = 0 plane
 * beneath it. Draw copies the device render state first and copies it back at the end, so the
 * blending it sets does not reach later drawing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
namespace GardaRix
{
    public class StarField : GameObject
    {
        /// <summary>
        /// Bounds for rand.Next in the random SetupNebulas; the upper bound is exclusive, so 0 to 3
        /// nebulas are made.
        /// </summary>
        const int MINNEBULA = 0, MAXNEBULA = 4;

        Model cylinder;
        Model[] nebulas;

        /// <summary>
        /// Parallel to nebulas: entry i holds the position and scale used to draw nebulas[i].
        /// </summary>
        Vector3[] nebulasPos;
        float[] nebulasScale;

        /// <summary>
        /// Refreshed by UpdateInput each frame, with the previous value shifted before the new
        /// read.
        /// </summary>
        MouseState current_mouse, previous_mouse;

        protected KeyboardState previous_kbState, kbState;

        public StarField(Game game)
            : base(game)
        {
        }

        public StarField(Game game, Game1.BackgroundData data)
            : base(game)
        {
            m_model_name = data.modelName;
            SetScale(data.scale);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Adds one full turn (2π) every 120 seconds; at 60 frames per second each frame adds
            // about 2π / 7200 ≈ 0.00087 radians.
            m_rot.Y += (float)(gameTime.ElapsedGameTime.TotalSeconds / 120.0 * 2.0 * Math.PI);

            UpdateInput(gameTime);
            base.Update(gameTime);
        }

        protected void UpdateInput(GameTime gameTime)
        {
            // Shift before reading so the previous state holds the last frame's keys.
            previous_kbState = kbState;
            kbState = Keyboard.GetState();
                        


            previous_mouse = current_mouse;
            current_mouse = Mouse.GetState();
        }

        public override void Draw(GameTime gameTime)
        {
            //Draw here normally..but take care of fucking renderstates
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsDeviceService.GraphicsDevice;
            RenderState state = device.RenderState;
            //swap fucking render state back
            DrawUtils.FuckingRenderState renderState = new DrawUtils.FuckingRenderState();
            // Snapshot of the device state taken before any changes here; it is copied back at the
            // end of Draw.
            DrawUtils.CopyRenderState(renderState, device.RenderState);

            device.SamplerStates[ 0 ] = SamplerState.LinearWrap;

            
            //draw cylinder..bad coding for more starfield efect
            Matrix[ ] modelTransforms1 = new Matrix[ cylinder.Bones.Count ];
            cylinder.CopyAbsoluteBoneTransformsTo(modelTransforms1);

            foreach (ModelMesh mesh in cylinder.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // The cylinder spins about Z by m_rot.Y, applied before the bone transform,
                    // scale and translation.
                    effect.World = Matrix.CreateRotationZ(m_rot.Y) * modelTransforms1[ mesh.ParentBone.Index ]
                        * Matrix.CreateScale(m_scale) * Matrix.CreateTranslation(m_position);

                    // Camera looks from cameraPosition straight down to the same X and Y at z = 0,
                    // with a 45° field of view, near plane 1 and far plane 10000.
                    effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0.0f), Vector3.Up);
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio, 1.0f, 10000.0f);
                }
                mesh.Draw();
            }


            // Alpha blending for the main model and nebulas: result = source·alpha +
            // destination·(1 − alpha), with depth testing and writing on.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.BlendFunction = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            device.SamplerStates[ 0 ] = SamplerState.LinearWrap;

            Matrix[ ] modelTransforms2 = new Matrix[ m_model.Bones.Count ];
            m_model.CopyAbsoluteBoneTransformsTo(modelTransforms2);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Unlike the cylinder, the starfield model turns by m_rot.Z, which Update here
                    // does not change.
                    effect.World = modelTransforms2[ mesh.ParentBone.Index ] * Matrix.CreateScale(m_scale) * Matrix.CreateRotationZ(m_rot.Z)
                        * Matrix.CreateTranslation(m_position);

                    effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0.0f), Vector3.Up);
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio, 1.0f, 10000.0f);
                }
                mesh.Draw();
            }
            ///draw nebulas if any
            {
                // curNeb pairs each model with its position and scale, since foreach gives no
                // index.
                int curNeb = 0;
                if (nebulas != null)
                {
                    foreach (Model mdl in nebulas)
                    {
                        Matrix[ ] modelTransforms = new Matrix[ mdl.Bones.Count ];
                        mdl.CopyAbsoluteBoneTransformsTo(modelTransforms);

                        foreach (ModelMesh mesh in mdl.Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                // Each nebula uses its own scale and position but shares the
                                // starfield's m_rot.Z rotation.
                                effect.World = modelTransforms[ mesh.ParentBone.Index ] * Matrix.CreateScale(nebulasScale[ curNeb ])
                                    * Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateTranslation(nebulasPos[ curNeb ]);

                                effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0.0f), Vector3.Up);
                                effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio, 1.0f, 10000.0f);
                            }
                            mesh.Draw();
                        }
                        curNeb++;
                    }
                }
                base.Draw(gameTime);                
                // Put back the saved state so later objects draw with the settings they had
                // before.
                DrawUtils.CopyRenderState(device.RenderState, renderState);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            Random random = new Random();
            // The name "none" picks one of starfield1 to starfield4 at random, since Next(1, 5)
            // excludes 5; any other name loads that model directly.
            if (m_model_name != "none")
            {
                m_model = Game.Content.Load<Model>("Models\\" + m_model_name);
            } else
            {
                m_model = Game.Content.Load<Model>("Models\\" + "starfield" + random.Next(1, 5));
            }
            // The cylinder is loaded whatever model name was given.
            cylinder = Game.Content.Load<Model>("Models\\" + "starfield_cylinder");
        }


        /// <summary>
        /// Loads nebulas exactly as listed; a null array leaves any earlier nebulas in place.
        /// </summary>
        public void SetupNebulas(Game1.NebularData[ ] nebData)
        {
            if (nebData != null)
            {
                nebulas = new Model[ nebData.Length ];
                nebulasPos = new Vector3[ nebulas.Length ];
                nebulasScale = new float[ nebulas.Length ];
                for (int i = 0; i < nebData.Length; i++)
                {
                    nebulas[ i ] = Game.Content.Load<Model>("Models\\" + nebData[ i ].modelName);
                    nebulasPos[ i ] = nebData[ i ].position;
                    nebulasScale[ i ] = nebData[ i ].scale;
                }
            }
        }

        /// <summary>
        /// Builds a random set of nebulas spread over the play area, each at scale 1.
        /// </summary>
        public void SetupNebulas()
        {
            Random rand = new Random();

            nebulas = new Model[ rand.Next(MINNEBULA, MAXNEBULA) ];
            nebulasPos = new Vector3[ nebulas.Length ];
            nebulasScale = new float[ nebulas.Length ];
            for (int i = 0; i < nebulas.Length; i++)
            {
                // Picks nebula1 or nebula2, since Next(2) returns 0 or 1.
                nebulas[ i ] = Game.Content.Load<Model>("Models\\" + "nebula" + (rand.Next(2) + 1).ToString());
                nebulasScale[ i ] = 1;
                //nebula models are so big they need to be far away from each other
                bool farEnough = false;
                if (i == 0)
                {
                    farEnough = true;
                    // The first nebula has nothing to keep away from, so one draw is accepted; X
                    // lies within ±ScreenWidth·WorldScale and Y within ±ScreenHeight·WorldScale,
                    // all at z = 0.
                    nebulasPos[ i ] = new Vector3((float)((rand.NextDouble() - 0.5) * 2.0) * ((Game1)Game).m_hud.ScreenWidth * ((Game1)Game).WorldScale
                    , (float)((rand.NextDouble() - 0.5) * 2.0) * ((Game1)Game).m_hud.ScreenHeight * ((Game1)Game).WorldScale, 0);
                }


                // Redraws the candidate until it is more than 1500 units from every earlier
                // nebula.
                while (!farEnough)
                {
                    farEnough = true;
                    nebulasPos[ i ] = new Vector3((float)((rand.NextDouble() - 0.5) * 2.0) * ((Game1)Game).m_hud.ScreenWidth * ((Game1)Game).WorldScale,
                     (float)((rand.NextDouble() - 0.5) * 2.0) * ((Game1)Game).m_hud.ScreenHeight * ((Game1)Game).WorldScale, 0);


                    for (int j = 0; j < i; j++)
                    {
                        // With &=, a single close pair is enough to force another draw.
                        farEnough &= (nebulasPos[ i ] - nebulasPos[ j ]).Length() > 1500.0f;

                    }
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
