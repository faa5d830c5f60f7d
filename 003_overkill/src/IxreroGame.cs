/*
 * Base game class that allows one live instance, plays a Flash logo animation after content loads,
 * and then hands each frame to the subclass's HBDraw and HBUpdate. Update pumps the live-share
 * connection and gamer services every frame, including during the logo. Draw and Update never call
 * the Game base versions, so subclasses reach them through BaseDraw and BaseUpdate.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using SwfSharp;
using SwfSharp.XNA;

using Ixrero.LiveSharing;
using System.Reflection;


namespace Ixrero
{
    public abstract class IxreroGame : Game
    {
        #region Singleton Pattern
        /// <summary>
        /// Held weakly: once a previous game has been collected, the property reads null and a new
        /// instance may be constructed.
        /// </summary>
        static WeakReference _instanceRef = null;

        static internal IxreroGame Instance
        {
            get 
            {
                if (_instanceRef != null)
                    return _instanceRef.Target as IxreroGame;
                else
                    return null;
            }
            set { _instanceRef = new WeakReference(value); }
        }
        #endregion

        #region Properties
        public static string GameName
        {
            get
            {
                // Reads the title attribute of the assembly that defines the concrete game type.
                // Throws NullReferenceException if no instance is alive or if the assembly has no
                // AssemblyTitleAttribute.
                return (Attribute.GetCustomAttribute(Instance.GetType().Assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute).Title;
            }
        }

        public AudioEngine AudioEngine
        {
            get { return audioEngine; }
            protected set { audioEngine = value; }
        }

        public GraphicsDeviceManager GraphicsManager { get; private set; }

        public GamerServicesComponent GamerServices { get; private set; }

        public LiveShareConnection ShareConnection { get; private set; }
        #endregion

        AudioEngine audioEngine;

        IRenderer m_hbfLogoRenderer = null;
        IRoot m_hbfLogo = null;

        protected IxreroGame()
        {
            // Constructing a second game while the first is still reachable throws.
            if (Instance == null)
                Instance = this;
            else
                throw new Exception("Only one instance of the 'IxreroGame' class can be created at any one time!");

            GamerServices = new GamerServicesComponent(this);
            GraphicsManager = new GraphicsDeviceManager(this);

            // The component is initialized here and updated by hand on every Update call.
            GamerServices.Initialize();
        }

        public void InitializeLiveShareConnection()
        {
            // Later calls keep the first connection.
            if (ShareConnection == null)
            {
                ShareConnection = new LiveShareConnection();
            }            
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            m_hbfLogoRenderer = new Renderer(this);
            // Once the logo is loaded, Draw and Update run the intro, and HBDraw and HBUpdate are
            // not called until it is cleared.
            m_hbfLogo = SwfTemplate.LoadSwf(Path.Combine(Content.RootDirectory, "IxreroContent", "Ixrero_Logo_Animate_HBF.swf")).Create(m_hbfLogoRenderer);
            base.LoadContent();
        }

        protected void BaseDraw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        protected void BaseUpdate(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        protected abstract void HBDraw(GameTime gameTime);
        protected abstract void HBUpdate(GameTime gameTime);

        protected override void Draw(GameTime gameTime)
        {
            if (m_hbfLogo == null)
            {
                HBDraw(gameTime);
                return;
            }

            GraphicsDevice.Clear(Color.Black);
            m_hbfLogo.Draw();
            return;
        }

        protected override void Update(GameTime gameTime)
        {
            if(ShareConnection != null)
            {
                ShareConnection.Update();
            }

            GamerServices.Update(gameTime);
            Ixrero.GamerServices.GuideHelper.Update(gameTime);

            if (m_hbfLogo == null)
            {
                HBUpdate(gameTime);
                return;
            }

            else if (m_hbfLogo.CurrentFrame < m_hbfLogo.Definition.Frames.Count - 1)
            {
                // The logo advances by elapsed seconds until it reaches its last frame. With 60
                // frames, it plays while CurrentFrame is below 59.
                m_hbfLogo.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                return;
            }
            else
            {
                // Dropping both references before collecting lets the animation's memory be
                // reclaimed. The subclass update then runs in this same frame.
                m_hbfLogo = null;
                m_hbfLogoRenderer = null;

                // Collect memory now, otherwise the game starts off janky!
                // Force a gen 2 collection (clear all objects)
                GC.Collect();
                // Waiting for finalizers and collecting again also frees objects that only pending
                // finalizers kept alive.
                GC.WaitForPendingFinalizers();
                GC.Collect();

                HBUpdate(gameTime);
            }
        }
    }
}
