/*
 * Runs the whole game on XNA: it owns audio, the menu manager, the intro movie, input, the camera,
 * the save record and the game components that make up each level. Update waits for the intro
 * movie to reach its last frame. It then tracks the signed-in gamer and the chosen controller,
 * reads input, moves the camera, and acts on the goToNext flag that ToNextLevel sets when a level
 * is won. A level goes from InitLevel to LoadLevel, which parses an XML file into LevelData, and
 * then to CreateLevel, which replaces the previous level's components and frames the camera around
 * the new objects. Progress is kept in SaveData as per-difficulty bit masks that SaveLevel and
 * UnlockDiff change, and LoadSavedData and SaveSavedData move them to and from an XML file through
 * the StorageDevice property, which blocks until a device is chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;
using Ixrero;
using SwfSharp.XNA;
using System.Threading;

namespace GardaRix
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Default volumes. Both the constructor and LoadSavedData write them into SaveData before
        /// any file is read, so a gamer with no save file starts at these levels.
        /// </summary>
        private const int DEFAULT_MUS_VOLUME = 128;
        private const int DEFAULT_SFX_VOLUME = 192;
        
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Viewport width divided by height, set once in LoadContent. With the 1280 by 720 back
        /// buffer requested in the constructor it is about 1.778, and Draw uses it for the particle
        /// projection.
        /// </summary>
        public float aspectRatio;
        public SpaceShip m_playerShip;
        private StarField m_background;
        public Hud m_hud;
        public Tutorial m_tut;
        public EndofLevelScreen m_end;
        public EndScreen m_endScreen;
        public Leaderboard m_Leaderboard;

        public Grid m_grid;

        public SellScreen m_sellScreen;

        public float ViewScale { get { return m_viewScale; } }
        public float WorldScale { get { return m_worldScale; } }
        /// <summary>
        /// Counts CreateLevel calls for the whole session. In trial mode every fifth load (5, 10,
        /// 15 and so on) makes the sell screen visible.
        /// </summary>
        public int m_levelLoadCount = 0;

        /// <summary>
        /// The one pad whose state, signed-in gamer and Guide message boxes the game follows.
        /// Update, UpdateInput and the storage prompts read only this index.
        /// </summary>
        public Microsoft.Xna.Framework.PlayerIndex m_controll_Index = PlayerIndex.One;

        public Ixrero.Particle m_particleSystem;

        /// <summary>
        /// The screen the game is on now. Update and Draw branch on PlayingGame, and LoadContent,
        /// CreateLevel, Reset and the return-to-menu paths switch it.
        /// </summary>
        public GameState m_gameState;
        /// <summary>
        /// The chosen difficulty, stored as one of the Menu values. SaveLevel, the GetLevel
        /// methods, ToNextLevel and the return-to-menu paths branch on it, and any value other than
        /// the four difficulty values takes their default branches.
        /// </summary>
        public GameState m_gameType = GameState.MenuOther;

        /// <summary>
        /// Set once the trial time limit has sent the player to the upsell menu, so the checks in
        /// Update and Reset act only once per session.
        /// </summary>
        public bool force_end = false;
        /// <summary>
        /// SaveLevel ORs this value directly into the SaveData masks, so there it acts as a bit
        /// pattern, while ToNextLevel compares it as a number in trial mode.
        /// </summary>
        public int currentLvl;
        /// <summary>
        /// CreateLevel hands this to SetRotation on every new ship, and ToNextLevel sets it back to
        /// zero before the next level is built.
        /// </summary>
        public float oldRotation;

        /// <summary>
        /// Adds a GamerService component to your game. It doesnt't matter where in the 
        /// list you add it.
        /// </summary>
        static GamerServicesComponent gamerServicesComponent;

        /// <summary>
        /// Provides an accessor to a shared GamerServices component, should your game require it.
        /// </summary>
        public static GamerServicesComponent GamerServicesComponent
        {
            get { return Game1.gamerServicesComponent; }
        }

        /// <summary>
        /// Trial length in minutes, compared with TotalGameTime.TotalMinutes. With 7, a player on
        /// the main menu is sent to the upsell screen after 7 minutes, and a player anywhere else
        /// after 7.5.
        /// </summary>
        public float trial_time = 7;
        /// <summary>
        /// Total game minutes, copied in each Update only in trial mode. Reset compares it with
        /// trial_time so that restarting a level after the limit also ends the trial.
        /// </summary>
        public float m_current_time = 0;
       
        /// <summary>
        /// The progress record that XmlSerializer writes and reads. Its fields are the file format,
        /// so renaming one makes older files leave that field at its default when loaded.
        /// </summary>
        [Serializable()]
        public struct SaveData
        {
            /// <summary>
            /// Completion masks, one per difficulty. Update tests bits 0 to 11 to decide whether
            /// every level is done, SaveLevel ORs currentLvl in, and UnlockDiff overwrites the mask
            /// with 0xFFFFFFF, which has those twelve bits set.
            /// </summary>
            public int easy;
            public int med;
            public int hard;
            public int insane;

            /// <summary>
            /// SaveLevel ORs currentLvl into these when the HUD score reaches the level's
            /// brickedScore. GetLevelBrick returns the one for the current difficulty.
            /// </summary>
            public int easyBrick;
            public int medBrick;
            public int hardBrick;
            public int insaneBrick;

            /// <summary>
            /// SaveLevel ORs currentLvl into these when the HUD's collected count is at least the
            /// number of astronauts in the level. GetLevelGold returns the one for the current
            /// difficulty.
            /// </summary>
            public int easyGold;
            public int medGold;
            public int hardGold;
            public int insaneGold;

            /// <summary>
            /// SaveLevel sets the same bits here as in the completion masks on every finish, and
            /// UnlockDiff fills them as well, so in this class silver follows completion.
            /// </summary>
            public int easySilver;
            public int medSilver;
            public int hardSilver;
            public int insaneSilver;

            public int easyBronze;
            public int medBronze;
            public int hardBronze;
            public int insaneBronze;

            /// <summary>
            /// Each flag is set the first time its finish screen is shown, so that screen appears
            /// only once per saved record even though all twelve bits stay set afterwards.
            /// </summary>
            public bool showEasyFinnish;
            public bool showMediumFinnish;
            public bool showHardFinnish;
            public bool showInsaneFinnish;

            public int musicVolume;
            public int soundVolume;
        }
        /// <summary>
        /// The in-memory progress record. The constructor and LoadSavedData fill it with defaults,
        /// and changes last only once SaveSavedData runs, which SaveLevel, UnlockDiff, the return
        /// to the menu in Update and UnloadContent trigger.
        /// </summary>
        public SaveData m_save;

        /// <summary>
        /// Accessor to allow XNA assets to force the StorageDevice is required, or
        /// to return the last one used. This should be called any time you call 
        /// an XNA API that requires the device, such as when opening a container.
        /// </summary>
        public StorageDevice StorageDevice
        {
            // Blocks the calling thread until a connected device is held. While it waits, it keeps
            // the gamer services and the screen alive by itself.
            get
            {
                // success becomes true only after a usable device is held. Any exception from a
                // Guide call lands in the catch below, which pumps gamer services and starts the
                // whole selection again.
                bool success = false;
                while (!success)
                {
                    try
                    {
                        // If we don't have a device, or if the device we have is not 
                        // connected, then it needs to be reselected.
                        if (m_storageDevice == null || !m_storageDevice.IsConnected)
                        {

                            bool lostDevice = false;

                            // A device that was held but is no longer connected has been removed.
                            // The code waits for any open Guide screen, shows an alert, and waits
                            // for that box to close before asking for a new device.
                            if (m_storageDevice != null)
                            {
                                gamerServicesComponent.Update(new GameTime());
                                // This wait pattern repeats through the class. The game thread is
                                // stuck here, so each pass sleeps 10 ms, pumps the gamer services
                                // component so the Guide can progress, and clears and presents a
                                // black frame so the display keeps updating.
                                while (Guide.IsVisible)
                                {
                                    Thread.Sleep(10);
                                    gamerServicesComponent.Update(new GameTime());
                                    this.GraphicsDevice.Clear(Color.Black);
                                    this.GraphicsDevice.Present();
                                }

                                if (!Guide.IsVisible)
                                {
                                    Guide.BeginShowMessageBox(m_controll_Index, "Error", "Storage Device Has Been Lost. Please Check the device is inserted correctly.", new string[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                                    gamerServicesComponent.Update(new GameTime());
                                    while (Guide.IsVisible)
                                    {
                                        Thread.Sleep(10);
                                        gamerServicesComponent.Update(new GameTime());
                                        this.GraphicsDevice.Clear(Color.Black);
                                        this.GraphicsDevice.Present();
                                    }
                                }
                            }

                            // Reselct a storage device.
                            m_storageDevice = null;

                            // Repeats until the player picks a device. Each round waits out any
                            // Guide screen, opens the selector asynchronously and polls it to
                            // completion with the same sleep, pump and present cycle.
                            while (m_storageDevice == null)
                            {
                                gamerServicesComponent.Update(new GameTime());
                                // Reset every round. It becomes true if a Guide screen is seen
                                // open while the selector is running or just after it completes,
                                // which marks that the player was shown a picker this round.
                                lostDevice = false;
                                while (Guide.IsVisible)
                                {
                                    Thread.Sleep(10);
                                    gamerServicesComponent.Update(new GameTime());
                                    this.GraphicsDevice.Clear(Color.Black);
                                    this.GraphicsDevice.Present();
                                }

                                // The selector gets no callback or state. Completion is detected
                                // by polling IsCompleted in the loop below instead.
                                IAsyncResult result =
                                    Guide.BeginShowStorageDeviceSelector(null, null);

                                while (!result.IsCompleted)
                                {
                                    Thread.Sleep(10);
                                    gamerServicesComponent.Update(new GameTime());
                                    this.GraphicsDevice.Clear(Color.Black);
                                    this.GraphicsDevice.Present();
                                    if (Guide.IsVisible)
                                    {
                                        lostDevice = true;
                                    }
                                }

                                if (Guide.IsVisible)
                                {
                                    lostDevice = true;
                                }

                                // A cancelled selection comes back as null. That case shows a
                                // warning, and the outer loop then opens the selector again.
                                m_storageDevice =
                                    Guide.EndShowStorageDeviceSelector(result);

                                if (m_storageDevice == null)
                                {
                                    gamerServicesComponent.Update(new GameTime());
                                    while (Guide.IsVisible)
                                    {
                                        Thread.Sleep(10);
                                        gamerServicesComponent.Update(new GameTime());
                                        this.GraphicsDevice.Clear(Color.Black);
                                        this.GraphicsDevice.Present();
                                    }
                                    Guide.BeginShowMessageBox(m_controll_Index, "Error", "Device not selected please select a device", new string[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
                                    gamerServicesComponent.Update(new GameTime());
                                    while (Guide.IsVisible)
                                    {
                                        Thread.Sleep(10);
                                        gamerServicesComponent.Update(new GameTime());
                                        this.GraphicsDevice.Clear(Color.Black);
                                        this.GraphicsDevice.Present();
                                    }
                                }
                                else if (!lostDevice && m_loadedDevice)
                                {
                                    // Reached when a device came back without any Guide screen
                                    // being seen and a device had been loaded before. The player
                                    // is told the game took the only device available. This box is
                                    // only started, not waited on.
                                    gamerServicesComponent.Update(new GameTime());
                                    while (Guide.IsVisible)
                                    {
                                        Thread.Sleep(10);
                                        gamerServicesComponent.Update(new GameTime());
                                        this.GraphicsDevice.Clear(Color.Black);
                                        this.GraphicsDevice.Present();
                                    }
                                    Guide.BeginShowMessageBox(m_controll_Index, "Warning", "Selecting Only Storage Device Available", new string[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
                                }
                            }
                        }
                       
                        // Set after the first successful pass and never cleared here. It only
                        // controls whether the warning above can appear.
                        m_loadedDevice = true;
                        success = true;

                    }
                    catch
                    {
                        gamerServicesComponent.Update(new GameTime());
                    }
                }

                // Return the selected device.
                return m_storageDevice;
            }
            set
            {
                // Assigning null makes the next read of the property open the device selector
                // again.
                m_storageDevice = value;
            }
        }
       
        private bool m_loadedDevice;


        /// <summary>
        /// The world extent that fits on screen at the base camera depth. CreateLevel divides the
        /// distance from the camera to each edge of the level bounds by these to get the zoom
        /// factor.
        /// </summary>
        protected float screenHeight = 1300;
        protected float screenWidth = 2300;
        /// <summary>
        /// Base camera height. CreateLevel multiplies it by the zoom factor, so a level that needs
        /// 1.65 times the view puts the camera at Z 4950.
        /// </summary>
        protected float startCameraPositionZ = 3000;
        /// <summary>
        /// Written only by CreateLevel: the zoom factor, and the zoom factor times (moveScale + 1).
        /// ViewScale and WorldScale expose them read-only.
        /// </summary>
        protected float m_viewScale = 1;
        protected float m_worldScale = 1;

        /// <summary>
        /// cameraPosition is the live camera that Update moves and Draw uses for the particle view.
        /// startCameraPosition is the level's framing point that CreateLevel sets and that the
        /// camera drifts around and is clamped against.
        /// </summary>
        public Vector3 cameraPosition = new Vector3(0, 700, 3000);
        public Vector3 startCameraPosition = new Vector3(0, 700, 3000);
        /// <summary>
        /// CreateLevel gives this a new, empty LinkedList on every level load.
        /// </summary>
        public Game1.ReplayData m_current_try;
        private MenuManager m_menuManager;
        public Game1.ReplayData m_best_known;
        public string m_player_Name = "AAAAA";

        /* Asset Lists */
        public List<Planet> m_PlanetList = null;
        /// <summary>
        /// Both lists are rebuilt by CreateLevel. SaveLevel reads the astronaut list's Count to
        /// award gold, so it has to hold a level's list before SaveLevel runs.
        /// </summary>
        public List<Astronaught> m_AstronaughtList = null;
        /// <summary>
        /// The LevelData of the running level. The camera code reads shipFocus and moveScale from
        /// it every frame, and ToNextLevel may overwrite its nextLevel with TrialMenu.
        /// </summary>
        public Game1.LevelData m_currentLevel;
        /// <summary>
        /// When true, Update reloads the save for the signed-in gamer even if the gamertag has not
        /// changed. It is cleared once a gamer is found and loaded.
        /// </summary>
        public bool force_reload = false;

        /// <summary>
        /// Snapshot of the device render state taken right after base.Initialize. Draw copies it
        /// back onto the device at the start of every frame, so state left over from the previous
        /// frame does not carry into the next.
        /// </summary>
        private DrawUtils.FuckingRenderState m_initialRenderState;

        /// <summary>
        /// XACT objects built in Initialize. audioEngine.Update runs first in every Update, so cues
        /// keep advancing during the intro, menus and pause.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.AudioEngine audioEngine;
        public Microsoft.Xna.Framework.Audio.WaveBank streamingWaveBank;
        public Microsoft.Xna.Framework.Audio.WaveBank waveBank;
        public Microsoft.Xna.Framework.Audio.SoundBank soundBank;

        public String m_currentLevelName = "Level1.xml";
        public String m_currentLevelNameMenu = "Level1.xml";

        /// <summary>
        /// Cleared at the start of every post-intro Update. It is true only while X is held during
        /// the pre-launch conditions checked there.
        /// </summary>
        public bool speedUp = false;

        /// <summary>
        /// The signed-in gamer bound to m_controll_Index. When it is set, save files are named from
        /// its Gamertag instead of the shared file, and Update reloads the save when it changes.
        /// </summary>
        public Microsoft.Xna.Framework.GamerServices.SignedInGamer m_SIgamer = null;
        Microsoft.Xna.Framework.Storage.StorageDevice m_storageDevice;
        /// <summary>
        /// UpdateInput copies each current state into its previous field before reading new ones,
        /// so checks of the form down now and up before fire once per press.
        /// </summary>
        private Microsoft.Xna.Framework.Input.MouseState current_mouse;
        private Microsoft.Xna.Framework.Input.MouseState previous_mouse;
        private Microsoft.Xna.Framework.Input.KeyboardState previous_kbState;
        private Microsoft.Xna.Framework.Input.KeyboardState kbState;
        public bool m_paused = false;
        public bool m_quitToMenu;
        public bool m_retryLevel;
        private Microsoft.Xna.Framework.Input.GamePadState gpState;
        private Microsoft.Xna.Framework.Input.GamePadState previous_gpState;
        /// <summary>
        /// While false, Update skips signed-in gamer tracking, and UpdateInput does not force a
        /// pause when the Guide opens. Losing the gamer sets it back to false.
        /// </summary>
        public bool controllerSelected = false;
        /// <summary>
        /// Set when the disconnect warning is raised so it is raised once. While it is true, input
        /// is not read.
        /// </summary>
        public bool controllerDisconnected = false;
        private Pause m_pause;
        /// <summary>
        /// Set by ToNextLevel and consumed by the next Update. That Update chooses between the
        /// menu, the trial upsell, a finish screen or the next level, then clears the flag.
        /// </summary>
        private bool goToNext;
        public System.Random random = new System.Random();

        /// <summary>
        /// The replay structs are marked Serializable like the others. CreateLevel resets the point
        /// list for each level.
        /// </summary>
        [Serializable()]
        public struct ReplayData
        {
            public LinkedList<ReplayPoint> data;
        }

        [Serializable()]
        public struct ReplayPoint
        {
            public float game_time;
            public float ship_rotation;
            public float ship_boost;
            public Vector2 ship_position;
        }

        /// <summary>
        /// Filled by LoadPlanetData from one planet element, with a default for every absent child.
        /// It nests further PlanetData and AstronaughtData for child elements, and ShipData reuses
        /// it for the start and end bodies, which read only five fields.
        /// </summary>
        [Serializable()]
        public struct PlanetData
        {
            /* The scale of the object */
            public float scale;
            public float force;
            public Vector3 position;
            public Vector3 rotation;
            public string modelName;

            /// <summary>
            /// Picks the class CreateLevel builds: planet, blackhole, pulsar or quasar. Any other
            /// text falls back to a plain Planet.
            /// </summary>
            public string type;

            /* Animation Variables */
            public float rotationOffset;
            /// <summary>
            /// CreateLevel adds this to the collision radius when it grows the level bounds, so the
            /// framing covers the full extra reach.
            /// </summary>
            public float rotationRadius;
            public float revolutionPerSec;

            public float turnPerSec;
            public float turnOffset;

            public float pulsePerSec;
            public string pulseType;
            public float pulseOffset;
            public float pulseWaveOffset;

            public float pushForce;

            public float coneAngle;
            public bool isStar;

            public float heatConstant;

            public PlanetData[] planetData;
            public AstronaughtData[] astronaughtData;
        }

        /// <summary>
        /// Thresholds read by LoadScores. Of these, SaveLevel compares the HUD score only against
        /// brickedScore.
        /// </summary>
        [Serializable()]
        public struct ScoreData
        {
            public int brickedScore;
            public int goldScore;
            public int silverScore;
            public int bronzeScore;
        }

        /// <summary>
        /// Filled from the ship element in LoadLevel, with defaults such as thrust 1, maxThrust
        /// 0.25, 150 fuel and a burn rate of 10 when children are absent.
        /// </summary>
        [Serializable()]
        public struct ShipData
        {
            public PlanetData start;
            public PlanetData end;
            /* The scale of the object */
            public float scale;
            public float thrust;
            public float turningSpeed;
            public float maxThrust;
            public float maxLaunch;
            public float startingFuel;
            public float maxFuel;
            public float burnRate;
            public Vector3 position;
            public Vector3 rotation;
            public string modelName;
            public float maxAir;
            public float maxHeat;
            public float cooling;
        }

        [Serializable()]
        public struct AstronaughtData
        {
            public float scale;
            public float value;
            public Vector3 position;
            public Vector3 rotation;
            public string modelName;
            public float rotationOffset;
            public float rotationRadius;
            public float revolutionPerSec;
        }

        [Serializable()]
        public struct NebularData
        {
            public float scale;
            public string modelName;
            public Vector3 position;
        }

        [Serializable()]
        public struct BackgroundData
        {
            public float scale;
            public string modelName;
            public NebularData[] nebData;
        }

        /// <summary>
        /// Everything LoadLevel reads from one level file, handed whole to CreateLevel and kept as
        /// m_currentLevel.
        /// </summary>
        [Serializable()]
        public struct LevelData
        {
            public String Song;

            public PlanetData[] planetData;
            public AstronaughtData[] astronaughtData;

            public ShipData ship;
            public BackgroundData background;

            public String Tutorial;
            /// <summary>
            /// Copied into the HUD as the collection target. When absent it defaults to the number
            /// of astronauts in the file.
            /// </summary>
            public int astroNeeded;
            /// <summary>
            /// Multiplies the zoom factor CreateLevel computes, on top of a fixed 1.1 margin.
            /// </summary>
            public float viewScale;
            /// <summary>
            /// Limits how far the camera may drift from the framing point (HUD ScreenHeight times
            /// this) and widens the world scale by (moveScale + 1).
            /// </summary>
            public float moveScale;
            /// <summary>
            /// The weight of the ship in the camera target. The default 0.2 puts the target 20
            /// percent of the way from the framing point to the ship.
            /// </summary>
            public float shipFocus;
            /// <summary>
            /// Update checks this for the values menu and TrialMenu when a level is won. Any other
            /// value takes the menu manager's LoadNext path.
            /// </summary>
            public String nextLevel;

            public String Name;
            public ScoreData Scores;
        }

        /// <summary>
        /// Registers the gamer services component before anything else so Guide and SignedInGamer
        /// calls work. It then asks for a 1280 by 720 back buffer with 24-bit depth and 8-bit
        /// stencil, adds the menu manager as a component, and fills m_save with zero masks and
        /// default volumes so a valid record exists before any file is loaded.
        /// </summary>
        public Game1()
        {
            // The static field is assigned by each Game1 instance. The StorageDevice getter and
            // the save methods pump it directly while they block.
            gamerServicesComponent = new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this);
            this.Components.Add(gamerServicesComponent);

            // Started lasts only until LoadContent switches to MainMenu.
            m_gameState = GameState.Started;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            Content.RootDirectory = "Content";

            m_menuManager = new MenuManager(this);
            this.Components.Add(m_menuManager);

            m_particleSystem = new Ixrero.Particle();

            m_save = new SaveData();
            m_save.easy = 0;
            m_save.med = 0;
            m_save.hard = 0;
            m_save.insane = 0;

            m_save.easyBrick = 0;
            m_save.medBrick = 0;
            m_save.hardBrick = 0;
            m_save.insaneBrick = 0;

            m_save.easyGold = 0;
            m_save.medGold = 0;
            m_save.hardGold = 0;
            m_save.insaneGold = 0;

            m_save.easySilver = 0;
            m_save.medSilver = 0;
            m_save.hardSilver = 0;
            m_save.insaneSilver = 0;

            m_save.easyBronze = 0;
            m_save.medBronze = 0;
            m_save.hardBronze = 0;
            m_save.insaneBronze = 0;

            m_save.showEasyFinnish = false;
            m_save.showMediumFinnish = false;
            m_save.showHardFinnish = false;
            m_save.showInsaneFinnish = false;

            m_save.musicVolume = DEFAULT_MUS_VOLUME;
            m_save.soundVolume = DEFAULT_SFX_VOLUME;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The XACT chain is built in dependency order: engine, in-memory wave bank, streaming
            // wave bank (offset 0, packet size 256) and sound bank. The engine is updated once
            // before the first cue is fetched.
            this.audioEngine = new Microsoft.Xna.Framework.Audio.AudioEngine("Content\\Audio\\GravitySpaceGame.xgs");
            this.waveBank = new Microsoft.Xna.Framework.Audio.WaveBank(this.audioEngine, "Content\\Audio\\Wave Bank.xwb");
            this.streamingWaveBank = new Microsoft.Xna.Framework.Audio.WaveBank(this.audioEngine, "Content\\Audio\\Streaming Wave Bank.xwb", 0, 256);
            this.soundBank = new Microsoft.Xna.Framework.Audio.SoundBank(this.audioEngine, "Content\\Audio\\Sound Bank.xsb");
            this.audioEngine.Update();


           
            // Starts cue 0 here and sets m_last_song to match, so a later PlaySong(0) leaves this
            // music running rather than restarting it.
            this.m_music = soundBank.GetCue("Music");
            this.m_music.Play();
            this.m_last_song = 0;

            this.renderer = new SwfSharp.XNA.Renderer(this);

            // In XNA this initializes the registered components and calls LoadContent. The
            // render-state snapshot below therefore captures the device after that setup.
            base.Initialize();

            m_initialRenderState = new DrawUtils.FuckingRenderState();
            // CopyRenderState takes the destination first. Here the device state is copied into
            // the snapshot; Draw reverses the arguments to restore it.
            DrawUtils.CopyRenderState(m_initialRenderState, graphics.GraphicsDevice.RenderState);

            // The menu manager gets the audio engine only after audio and components are set up,
            // so it must not need the engine any earlier.
            m_menuManager.Init(this.audioEngine);
        }

        protected int m_last_song;
        /// <summary>
        /// Switches music only when no cue exists or a different index is asked for. PlaySong(2)
        /// while 2 plays does nothing; PlaySong(1) stops the current cue and starts the cue named
        /// Music 2.
        /// </summary>
        public void PlaySong(int song)
        {
            if (m_music == null || m_last_song != song)
            {
                if (m_music != null)
                {
                    // AsAuthored applies the stop behaviour set up in the XACT project instead of
                    // cutting the cue off at once.
                    m_music.Stop(AudioStopOptions.AsAuthored);
                }
                switch (song)
                {
                    case 0:
                        this.m_music = soundBank.GetCue("Music");
                        break;
                    case 1:
                        this.m_music = soundBank.GetCue("Music 2");
                        break;
                    case 2:
                        this.m_music = soundBank.GetCue("Music 3");
                        break;
                    case 3:
                        this.m_music = soundBank.GetCue("Music 4");
                        break;
                }
                // The index is recorded before Play so repeated calls with the same value are
                // ignored. Indices 0 to 3 are the ones mapped to cues.
                m_last_song = song;
                m_music.Play();
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.Cue m_music;
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Computed from the actual viewport, so with a 1280 by 720 viewport the particle
            // projection uses 1280 / 720 ≈ 1.778.
            aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width /
                            (float)graphics.GraphicsDevice.Viewport.Height;

            // From here the game counts as being in the main menu, although Update holds back
            // input and game logic until the intro movie ends.
            m_gameState = GameState.MainMenu;
           
            m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
            
            // Particle effects are described in an XML file and loaded through the content manager
            // into the Particles folder. Both Update and Draw drive this system.
            m_particleSystem.LoadParticleEffects("Content\\Particles\\particles.xml", Content, GraphicsDevice, "Particles");

            // The pause screen shares the sprite batch made above, so it has to be built after it.
            m_pause = new Pause(spriteBatch, this);
            
            // Loads the logo movie from the content folder and creates it on the SwfSharp renderer
            // built in Initialize. Update and Draw treat this movie reaching its last frame as the
            // end of the intro.
            SwfSharp.SwfTemplate t = SwfSharp.SwfTemplate.LoadSwf(System.IO.Path.Combine(Content.RootDirectory, "Flash/Ixrero_Logo_Animate_HBF.swf"));

            swfMovies = t.Create(renderer);
        }

        public SwfSharp.IRoot swfMovies;
        public SwfSharp.IRenderer renderer;

        public void LoadSavedData()
        {
            // In trial mode nothing is read, and m_save keeps whatever it already holds.
            if (Guide.IsTrialMode)
            {
                return;
            }
            // Resets to defaults before touching storage. A failed open, an absent file or an
            // empty file therefore all leave a fresh record rather than the previous gamer's
            // progress.
            m_save = new SaveData();
            m_save.easy = 0;
            m_save.med = 0;
            m_save.hard = 0;
            m_save.insane = 0;

            m_save.easyBrick = 0;
            m_save.medBrick = 0;
            m_save.hardBrick = 0;
            m_save.insaneBrick = 0;

            m_save.easyGold = 0;
            m_save.medGold = 0;
            m_save.hardGold = 0;
            m_save.insaneGold = 0;

            m_save.easySilver = 0;
            m_save.medSilver = 0;
            m_save.hardSilver = 0;
            m_save.insaneSilver = 0;

            m_save.easyBronze = 0;
            m_save.medBronze = 0;
            m_save.hardBronze = 0;
            m_save.insaneBronze = 0;

            m_save.showEasyFinnish = false;
            m_save.showMediumFinnish = false;
            m_save.showHardFinnish = false;
            m_save.showInsaneFinnish = false;

            m_save.musicVolume = DEFAULT_MUS_VOLUME;
            m_save.soundVolume = DEFAULT_SFX_VOLUME;

            // Reading the property may block inside the device selector before this line returns.
            Microsoft.Xna.Framework.Storage.StorageDevice device = this.StorageDevice;
            if (device.IsConnected)
            {
                bool success = false;
                StorageContainer container = null;
                // The body runs at most once. Success ends the loop, and an exception from
                // OpenContainer prints its message and returns with the defaults still in m_save.
                while (!success)
                {
                    try
                    {
                        container = device.OpenContainer("BlastOff");
                        success = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                        return;
                    }
                }

                // Gives the gamer services component one update, plus a 10 ms sleep and a second
                // update if the Guide is showing, before the file is touched.
                if (!Guide.IsVisible)
                {
                    gamerServicesComponent.Update(new GameTime());
                }
                if (Guide.IsVisible)
                {
                    System.Threading.Thread.Sleep(10);
                    gamerServicesComponent.Update(new GameTime());
                }
                
                // A signed-in gamer gets a file named from the gamertag followed by 2.xml, and
                // without one the shared Save3.xml is used. Changing gamers in Update therefore
                // also changes the file.
                String filePath = Path.Combine(container.Path, "Save3.xml");
                if (m_SIgamer != null)
                {
                    filePath = Path.Combine(container.Path, m_SIgamer.Gamertag + "2.xml");
                }
                if (System.IO.File.Exists(filePath))
                {
                    using (FileStream stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // An empty file is not passed to the serializer, which needs a root
                        // element. XML that does not match SaveData makes Deserialize throw, and
                        // nothing here catches it.
                        if (stream.Length > 0)
                        {
                            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Game1.SaveData));
                            m_save = (Game1.SaveData)xmlSerializer.Deserialize(stream);
                            // Each Dispose is followed by a wait that polls IsDisposed every 10 ms
                            // before the code moves on.
                            container.Dispose();
                            while (!container.IsDisposed)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            container.Dispose();
                            while (!container.IsDisposed)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                            // UnloadContent only calls SaveSavedData, so an empty save file is
                            // replaced by one holding the defaults set above.
                            this.UnloadContent();
                        }
                    }
                }
                else
                {
                    container.Dispose();
                    while (!container.IsDisposed)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    // As with the empty file, an absent save file is created by UnloadContent from
                    // the defaults, so the next load finds one.
                    this.UnloadContent();
                }

                // A last check that closes the container if none of the branches above already
                // did.
                if (!container.IsDisposed)
                {
                    container.Dispose();
                    while (!container.IsDisposed)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        public bool UnlockDiff(int diff)
        {
            // Becomes true only when the chosen difficulty's mask was not already exactly
            // 0xFFFFFFF. A player who finished all twelve hard levels by play has 0xFFF there, so
            // UnlockDiff(2) still returns true.
            bool bDisplayMessage = false;
            switch (diff)
            {
                // Each case writes 0xFFFFFFF into the completion and silver masks of the chosen
                // difficulty and every easier one. Case 3 opens all four, and case 0 opens only
                // easy.
                case 3:
                    if (m_save.insane != 0xFFFFFFF)
                    {
                        bDisplayMessage = true;
                    }
                    m_save.insane = 0xFFFFFFF;
                    m_save.hard = 0xFFFFFFF;
                    m_save.med = 0xFFFFFFF;
                    m_save.easy = 0xFFFFFFF;

                    m_save.insaneSilver = 0xFFFFFFF;
                    m_save.hardSilver = 0xFFFFFFF;
                    m_save.medSilver = 0xFFFFFFF;
                    m_save.easySilver = 0xFFFFFFF;
                    break;
                case 2:
                    if (m_save.hard != 0xFFFFFFF)
                    {
                        bDisplayMessage = true;
                    }
                    m_save.hard = 0xFFFFFFF;
                    m_save.med = 0xFFFFFFF;
                    m_save.easy = 0xFFFFFFF;


                    m_save.hardSilver = 0xFFFFFFF;
                    m_save.medSilver = 0xFFFFFFF;
                    m_save.easySilver = 0xFFFFFFF;
                    break;
                case 1:
                    if (m_save.med != 0xFFFFFFF)
                    {
                        bDisplayMessage = true;
                    }
                    m_save.med = 0xFFFFFFF;
                    m_save.easy = 0xFFFFFFF;

                    m_save.medSilver = 0xFFFFFFF;
                    m_save.easySilver = 0xFFFFFFF;
                    break;
                case 0:
                    if (m_save.easy != 0xFFFFFFF)
                    {
                        bDisplayMessage = true;
                    }
                    m_save.easy = 0xFFFFFFF;
                    m_save.easySilver = 0xFFFFFFF;
                    break;
                // Any other diff changes nothing, but the record is still saved below.
                default:
                    break;
            }

            // Saves on every call, so an unlock lasts even if the game ends right after.
            SaveSavedData();

            return bDisplayMessage;
        }

        public void SaveSavedData()
        {
            // Trial mode never writes a save file.
            if (Guide.IsTrialMode)
            {
                return;
            }
            // Pumps gamer services once, and again after a 10 ms sleep if the Guide is showing, so
            // a pending Guide action can move forward before the device is read.
            if (!Guide.IsVisible)
            {
                gamerServicesComponent.Update(new GameTime());
            }
            if (Guide.IsVisible)
            {
                System.Threading.Thread.Sleep(10);
                gamerServicesComponent.Update(new GameTime());
            }
            // Reading the property may block in the device selector until the player picks a
            // device.
            Microsoft.Xna.Framework.Storage.StorageDevice device = this.StorageDevice;
            if (device.IsConnected)
            {
                StorageContainer container;
                // If the container cannot be opened, the message is printed and the save is
                // dropped, and m_save stays only in memory.
                try
                {
                    container = device.OpenContainer("BlastOff");
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                    return;
                }
                // Must follow the same naming rule as LoadSavedData, gamertag plus 2.xml or
                // Save3.xml, or the two methods would read and write different files.
                string filePath = Path.Combine(container.Path, "Save3.xml");
                if (m_SIgamer != null)
                {
                    filePath = Path.Combine(container.Path, m_SIgamer.Gamertag + "2.xml");
                }
                // FileMode.Create truncates an existing file, so the whole record is rewritten
                // each time. Exceptions from File.Open or Serialize are not caught here.
                using (FileStream stream = System.IO.File.Open(filePath, FileMode.Create, FileAccess.Write))
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Game1.SaveData));
                    xmlSerializer.Serialize(stream, m_save);
                }
                // The container is closed and the method waits for IsDisposed, as the load path
                // does, before returning.
                container.Dispose();
                while (!container.IsDisposed)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Saving here writes the current record when content is unloaded at shutdown.
            // LoadSavedData also calls this method to create a save file from defaults.
            this.SaveSavedData();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        /// 
        protected override void Update(GameTime gameTime)
        {
            // Runs before every other step, including the intro and paused frames, so audio never
            // stalls.
            audioEngine.Update();
            /* Trial Mode Code */

            if (Guide.IsTrialMode)
            {
                // Kept for Reset, which has no GameTime of its own.
                m_current_time = (float)gameTime.TotalGameTime.TotalMinutes;
                // && binds tighter than ||, so this reads: over the limit while on the main menu,
                // or over the limit plus half a minute anywhere. Both require force_end to be
                // unset. With trial_time 7, a player in a level gets until 7.5 minutes.
                if (gameTime.TotalGameTime.TotalMinutes > this.trial_time && !this.force_end && m_gameState == GameState.MainMenu ||
                    gameTime.TotalGameTime.TotalMinutes > this.trial_time + 0.5f && !this.force_end)
                {
                    this.force_end = true;
                    m_menuManager.Load("Content\\Menu\\upsell_quit.xml");
                    m_gameState = GameState.MainMenu;
                }
            }

            // Everything up to the matching else waits for the intro movie to reach its last
            // frame. Until then, only the movie advances.
            if (swfMovies.CurrentFrame >= swfMovies.Definition.Frames.Count - 1)
            {
                // Gamer tracking runs only after a controller has been chosen.
                if (controllerSelected)
                {
                    SignedInGamer selected = null;

                    // Scans every signed-in gamer for the one whose PlayerIndex matches the chosen
                    // pad.
                    for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
                    {
                        if (m_controll_Index == SignedInGamer.SignedInGamers[i].PlayerIndex)
                        {
                            selected = SignedInGamer.SignedInGamers[i];
                        }
                    }

                    // With no gamer on the chosen pad, the game goes back to the main menu. It
                    // drops the gamer and the controller choice, hides the leaderboard and end
                    // screen, clears the level and unpauses. It does this when a gamer had been
                    // known, or when no Guide screen is open.
                    if (selected == null)
                    {
                        if (m_SIgamer != null || !Guide.IsVisible)
                        {
                            m_gameState = GameState.MainMenu;
                            m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                            m_SIgamer = null;
                            controllerSelected = false;
                            if (m_Leaderboard != null)
                            {
                                m_Leaderboard.Enabled = false;
                                m_Leaderboard.Visible = false;
                            }
                            if (m_endScreen != null)
                            {
                                m_endScreen.Visible = false;
                                m_endScreen.Enabled = false;
                            }
                            ClearLevelObjects();
                            m_menuManager.Visible = true;
                            m_menuManager.Enabled = true;
                            m_paused = false;
                        }

                    }
                    // Reloads the save when forced, when no gamer was known, or when the gamertag
                    // changed. If selected is null, m_SIgamer becomes null, nothing loads and
                    // force_reload stays as it was.
                    if (force_reload || m_SIgamer == null || selected == null || selected.Gamertag != m_SIgamer.Gamertag)
                    {
                        m_SIgamer = selected;
                        if (m_SIgamer != null)
                        {
                            force_reload = false;
                            LoadSavedData();
                        }
                    }
                }

                // The disconnect check runs whether or not a controller was selected. The warning
                // is raised only while no Guide screen is open, and only once per disconnection.
                GamePadState padState = GamePad.GetState(m_controll_Index);
                if (!padState.IsConnected && !Guide.IsVisible && !controllerDisconnected)
                {
                    Guide.BeginShowMessageBox(m_controll_Index, "Warning", "Your game controller has been disconnected. Please reconnect your game controller", new string[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
                    controllerDisconnected = true;
                    System.Diagnostics.Trace.WriteLine("Controller disconnected");
                   
                }

                speedUp = false;
                // While disconnected, the Guide is pumped so the warning can close, and the pad is
                // polled until it reports connected. UpdateInput is skipped, so the input states
                // keep their values from before the disconnection.
                if (controllerDisconnected)
                {
                    if (Guide.IsVisible)
                    {
                        gamerServicesComponent.Update(gameTime);
                    }
                    if (GamePad.GetState(m_controll_Index).IsConnected)
                    {
                        controllerDisconnected = false;
                        System.Diagnostics.Trace.WriteLine("Reconnected controller");
                    }
                }
                else
                {
                    UpdateInput();
                    if (m_playerShip != null)
                    {
                        // speedUp needs a visible, unlaunched ship with launch power exactly 0.0
                        // and X held. It is checked by button level, not by press edge, so holding
                        // X keeps it true.
                        if (!m_playerShip.m_launched && m_playerShip.Visible && m_playerShip.m_LaunchPower == 0.0)
                        {
                            if (gpState.Buttons.X == ButtonState.Pressed)
                            {
                                speedUp = true; 
                            }
                        }
                    }
                }
                // Camera work and restart input apply only while a level is playing.
                if (m_gameState == GameState.PlayingGame)
                {
                    // Any open Guide screen pauses play. Nothing here clears the flag afterwards,
                    // so play stays paused after the Guide closes until something unpauses it.
                    m_paused = m_paused || Guide.IsVisible;

                    if (!m_paused)
                    {
                        // Restart fires on the press edge of R or the left shoulder. A launched,
                        // unfinished ship is exploded, a ship that is not launched or is finished
                        // is left alone, and with no ship Reset runs at once.
                        if ((kbState.IsKeyDown(Keys.R) && !previous_kbState.IsKeyDown(Keys.R))
                            || (gpState.Buttons.LeftShoulder == ButtonState.Pressed
                            && previous_gpState.Buttons.LeftShoulder != ButtonState.Pressed))
                        {
                            if (m_playerShip != null)
                            {
                                if (m_playerShip.m_launched && !m_playerShip.Finished)
                                {
                                    m_playerShip.Explode();
                                }
                            }
                            else
                            {
                                Reset();
                            }
                        }

                        if (m_playerShip != null)
                        {
                            // Vector from the framing point to the ship's camera target, flattened
                            // to the XY plane. Only its length is used, to set the follow speed.
                            Vector3 direction = m_playerShip.GetCameraTargetPosition() - startCameraPosition;
                            direction.Z = 0;



                            // The target blends the ship target and the framing point by
                            // shipFocus. With 0.2, a ship target at X 1000 and a framing point at
                            // X 0 give a target X of 200.
                            float focus = m_currentLevel.shipFocus;
                            Vector3 target = m_playerShip.GetCameraTargetPosition() * focus + (startCameraPosition) * (1 - focus);
                            if (!m_playerShip.Dead && !m_playerShip.Finished)
                            {
                                // The share of the gap closed this frame falls with squared
                                // distance. A ship target 3000 units away gives 900000 / 9000000 =
                                // 0.1; inside about 949 units alpha reaches 1 and the camera jumps
                                // to the target. At zero distance the float division gives
                                // infinity, and Min turns it into 1.
                                float alpha = Math.Min(900000 / direction.LengthSquared(), 1.0f);
                                cameraPosition += (target - cameraPosition) * alpha;
                                cameraPosition.Z = startCameraPosition.Z;
                                Vector3 offset = cameraPosition - startCameraPosition;
                                offset.Z = 0;
                                // Keeps the drift from the framing point within HUD ScreenHeight
                                // times moveScale. With ScreenHeight 2145 and moveScale 0.5, the
                                // offset is cut to 1072.5 units along the same direction. This
                                // branch needs m_hud and the level data loaded.
                                if (m_hud != null && offset.Length() > m_hud.ScreenHeight * m_currentLevel.moveScale)
                                {
                                    offset.Normalize();
                                    offset *= m_hud.ScreenHeight * m_currentLevel.moveScale;
                                    cameraPosition = startCameraPosition + offset;
                                }
                            }
                            else if (m_playerShip.Dead)
                            {
                                // A dead ship makes the camera glide at a fixed step of 10 ×
                                // m_hud.ScreenHeight / screenHeight, which equals 10 times the
                                // zoom factor set in CreateLevel (1.65 gives 16.5 units per
                                // update). Once within one step it snaps to the target and Reset
                                // restarts the level.
                                direction = target - cameraPosition;
                                direction.Z = 0;
                                if (direction.Length() <= 10 * m_hud.ScreenHeight/screenHeight)
                                {
                                    cameraPosition = target;
                                    cameraPosition.Z = startCameraPosition.Z;
                                    Reset();
                                }
                                else
                                {
                                    direction.Normalize();
                                    direction *= 10 * m_hud.ScreenHeight/screenHeight;
                                    cameraPosition = cameraPosition + direction;
                                }
                            }
                            else if (m_playerShip.Finished)
                            {
                                // While finishing, focus is shipFocus when m_finnishTimer equals
                                // FINNISHTIME and grows toward 1 as the timer falls to zero. With
                                // shipFocus 0.2 and the timer at half, focus is 0.2 + 0.8 × 0.5 =
                                // 0.6.
                                focus = m_currentLevel.shipFocus + (1 - m_currentLevel.shipFocus) * (1 - m_playerShip.m_finnishTimer / (m_playerShip.FINNISHTIME));
                                target = m_playerShip.GetCameraTargetPosition() * focus + (startCameraPosition) * (1 - focus);
                                direction = target - cameraPosition;
                                direction.Z = 0;
                                // Unlike the live branch there is no easing here: the camera snaps
                                // to the target each frame. Its height shrinks from the full start
                                // depth to 10 percent of it, for example 55 percent at the timer's
                                // halfway point.
                                cameraPosition = target;
                                cameraPosition.Z = startCameraPosition.Z * (0.1f + 0.9f * m_playerShip.m_finnishTimer / (m_playerShip.FINNISHTIME));                                
                            }
                        }
                    }
                }
                // Handles a won level one Update after ToNextLevel asked for it, so the current
                // frame's components finish first.
                if (goToNext)
                {
                    if (Guide.IsTrialMode)
                    {
                        // A trial that has run past the limit ends here instead of moving on. The
                        // method updates the components once and returns, so the sell-screen and
                        // pause handling below are skipped this frame.
                        if (gameTime.TotalGameTime.TotalMinutes > this.trial_time && !this.force_end)
                        {
                            m_Leaderboard.Enabled = false;
                            m_Leaderboard.Visible = false;
                            this.ClearLevelObjects();
                            this.force_end = true;
                            m_menuManager.Load("Content\\Menu\\upsell_quit.xml");
                            m_gameState = GameState.MainMenu;
                            this.goToNext = false;
                            m_menuManager.Enabled = true;
                            m_menuManager.Visible = true;
                            m_paused = false;
                            base.Update(gameTime);
                            return;
                        }
                    }
                    /* Create the level */
                    if (m_currentLevel.nextLevel.Equals("menu"))
                    {
                        // nextLevel menu marks the end of a difficulty's run. The level is cleared
                        // and the player goes back to the menus.
                        m_Leaderboard.Enabled = false;
                        m_Leaderboard.Visible = false;
                        bool finnished = true;
                        this.ClearLevelObjects();
                        switch (this.m_gameType)
                        {
                            case GameState.MenuEasy:
                                // Complete only if bits 0 to 11 of the mask are all set, that is,
                                // the low twelve bits equal 0xFFF. A single clear bit, such as bit
                                // 5 (value 32), keeps finnished false.
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.easy & (1 << i)) == 0);
                                }

                                // The first time a difficulty is complete, its finish screen shows
                                // and the flag is set. Otherwise the main menu is loaded and the
                                // level list for the same difficulty is opened with m_selection
                                // highlighted.
                                if (!m_save.showEasyFinnish && finnished != false)
                                {
                                    // In trial mode the easy finish uses its own menu file.
                                    if (Guide.IsTrialMode)
                                    {
                                        m_menuManager.Load("Content\\Menu\\finish_easy_trial.xml");
                                    }
                                    else
                                    {
                                        m_menuManager.Load("Content\\Menu\\finish_easy.xml");
                                    }
                                    m_save.showEasyFinnish = true;

                                }
                                else
                                {
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    m_menuManager.MenuItem_Select("Easy");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }
                                    }

                                }
                                break;
                            case GameState.MenuMedium:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.med & (1 << i)) == 0);
                                }

                                if (!m_save.showMediumFinnish && finnished != false)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_medium.xml");
                                    m_save.showMediumFinnish = true;
                                }
                                else
                                {
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            // Medium, hard and insane first highlight main-menu
                                            // entry 1, 2 or 3 before selecting the difficulty by
                                            // name. The easy path skips this and keeps the menu's
                                            // default highlight.
                                            wid.SetSelected(1);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Medium");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }
                                    }
                                }
                                break;
                            case GameState.MenuHard:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.hard & (1 << i)) == 0);
                                }

                                if (!m_save.showHardFinnish && finnished != false)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_hard.xml");
                                    m_save.showHardFinnish = true;
                                }
                                else
                                {
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(2);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Hard");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }

                                    }
                                }
                                break;
                            case GameState.MenuInsane:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.insane & (1 << i)) == 0);
                                }
                                if (!m_save.showInsaneFinnish && finnished != false)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_insane.xml");
                                    m_save.showInsaneFinnish = true;
                                }
                                else
                                {
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(3);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Insane");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }

                                    }
                                }

    
                                break;
                            default:
                                m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                break;

                        }
                        // Saves so that a finish flag set above lasts, then hands control back to
                        // the menu manager.
                        SaveSavedData();
                        m_gameState = GameState.MainMenu;
                        m_menuManager.Enabled = true;
                        m_menuManager.Visible = true;
                    }
                    else if (m_currentLevel.nextLevel.Equals("TrialMenu"))
                    {
                        // TrialMenu is written into nextLevel by ToNextLevel in trial mode. It
                        // ends play at the upsell levels menu.
                        m_Leaderboard.Enabled = false;
                        m_Leaderboard.Visible = false;
                        ClearLevelObjects();
                        m_menuManager.Load("Content\\Menu\\upsell_levels.xml");
                        m_gameState = GameState.MainMenu;
                        m_menuManager.Enabled = true;
                        m_menuManager.Visible = true;
                    }
                    else
                    {
                        // For any other nextLevel, a difficulty can become complete in the middle
                        // of the sequence. If so, and its finish screen has not been shown, that
                        // screen replaces the next level.
                        bool show = false;
                        bool finnished = true;
                        switch (this.m_gameType)
                        {
                            case GameState.MenuEasy:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.easy & (1 << i)) == 0);
                                }
                                if (finnished && !m_save.showEasyFinnish)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_easy.xml");
                                    m_save.showEasyFinnish = true;
                                    show = true;
                                }

                                break;
                            case GameState.MenuMedium:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.med & (1 << i)) == 0);
                                }

                                if (finnished && !m_save.showMediumFinnish)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_medium.xml");
                                    m_save.showMediumFinnish = true;
                                    show = true;
                                }

                                break;
                            case GameState.MenuHard:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.hard & (1 << i)) == 0);
                                }

                                if (finnished && !m_save.showHardFinnish)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_hard.xml");
                                    m_save.showHardFinnish = true;
                                    show = true;
                                }
                                break;
                            case GameState.MenuInsane:
                                for (int i = 0; i < 12; i++)
                                {
                                    finnished = finnished && !((m_save.insane & (1 << i)) == 0);
                                }
                                if (finnished && !m_save.showInsaneFinnish)
                                {
                                    m_menuManager.Load("Content\\Menu\\finish_insane.xml");
                                    m_save.showInsaneFinnish = true;
                                    show = true;
                                }
                                break;
                        }
                        
                        // Showing a finish screen leaves the level, so objects are cleared and the
                        // new flag is saved at once.
                        if (show)
                        {
                            m_Leaderboard.Enabled = false;
                            m_Leaderboard.Visible = false;
                            ClearLevelObjects();
                            this.SaveSavedData();
                            m_gameState = GameState.MainMenu;
                            m_menuManager.Enabled = true;
                            m_menuManager.Visible = true;
                        }
                        else
                        {
                            // With no finish screen due, the menu manager's LoadNext moves play
                            // on.
                            m_menuManager.LoadNext();
                        }
                    }
                    // Cleared after every branch, so a won level is handled exactly once.
                    goToNext = false;
                    m_paused = false;
                }

                // While the sell screen shows, only it and the particles update. base.Update is
                // skipped, so every other component, the ship included, stands still.
                if (m_sellScreen != null && m_sellScreen.Visible)
                {
                    m_sellScreen.Update(gameTime);
                    m_particleSystem.Update(gameTime);
                }
                else
                {
                    if (!m_paused)
                    {
                        // Unpaused frames reset the pause menu to its first item, so it opens
                        // there next time. They then update particles and components, and check
                        // collisions only while a launched ship is alive and not finished.
                        m_pause.m_selected = 0;
                        m_particleSystem.Update(gameTime);
                        base.Update(gameTime);
                        if (m_gameState == GameState.PlayingGame)
                        {
                            if (m_playerShip != null && m_playerShip.m_launched && !m_playerShip.Dead && !m_playerShip.Finished)
                            {
                                UpdateCollision();
                            }
                        }
                    }
                    else
                    {
                        // While paused with the Guide open, only gamer services are pumped.
                        // Otherwise the pause menu and the ship's PauseUpdate run.
                        if (Guide.IsVisible)
                        {
                            gamerServicesComponent.Update(gameTime);
                        }
                        else
                        {
                            m_pause.Update(gameTime);

                            if (m_playerShip != null)
                            {
                                m_playerShip.PauseUpdate(gameTime);
                            }
                        }
                    }
                }

            }
            else
            {
                // During the intro only the movie advances, by the elapsed seconds of this frame.
                swfMovies.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Restores the startup render state before the clear, so every frame starts from the
            // same device state.
            DrawUtils.CopyRenderState(graphics.GraphicsDevice.RenderState, m_initialRenderState);
            graphics.GraphicsDevice.Clear(Color.Black);
            // Until its last frame, the intro movie is the only thing drawn.
            if (swfMovies.CurrentFrame < swfMovies.Definition.Frames.Count - 1)
            {
                swfMovies.Draw();
                return;
            }
            // The state is saved before the components draw and restored after, so their changes
            // do not reach the particle pass. It is saved again before the particles so the HUD
            // and pause screen start from the same state.
            DrawUtils.FuckingRenderState savedState = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(savedState, graphics.GraphicsDevice.RenderState);

            base.Draw(gameTime);
            DrawUtils.CopyRenderState(graphics.GraphicsDevice.RenderState, savedState);

            DrawUtils.CopyRenderState(savedState, graphics.GraphicsDevice.RenderState);
            if (m_gameState == GameState.PlayingGame)
            {
                // Particles use a view looking down the Z axis from cameraPosition to the point
                // below it on the z = 0 plane, with a 45 degree field of view and clip planes at 1
                // and 10000. They are not drawn while the sell screen shows.
                if(!m_sellScreen.Visible)
                    m_particleSystem.Draw(gameTime, Matrix.CreateLookAt(cameraPosition, new Vector3(cameraPosition.X, cameraPosition.Y, 0), Vector3.Up), Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f));
            }
            DrawUtils.CopyRenderState(graphics.GraphicsDevice.RenderState, savedState);

            // The HUD is drawn after the components and particles, so it lies over them. It is
            // hidden while the sell screen shows.
            if (m_hud != null && m_gameState == GameState.PlayingGame && m_sellScreen != null && !m_sellScreen.Visible)
            {
                m_hud.Draw(gameTime);
            }
            // The pause overlay is drawn last, over everything else.
            if (m_paused)
            {
                m_pause.Draw(gameTime);
            }
        }

        /// <summary>
        /// Gets our first player controller and stores their current
        /// controller state.
        /// </summary>
        protected void UpdateInput()
        {
            // Shifts each current state into previous before reading new ones. That gives the
            // press-edge checks here and in Update one frame of history.
            this.previous_kbState = kbState;
            kbState = Keyboard.GetState();
            this.previous_mouse = this.current_mouse;
            this.current_mouse = Mouse.GetState();

            this.previous_gpState = gpState;
            gpState = GamePad.GetState(m_controll_Index);
            // m_quitToMenu and m_retryLevel are one-shot requests handled here and cleared as they
            // are read. Quit loads the second main-menu file and clears the level.
            if (m_quitToMenu)
            {
                m_quitToMenu = false;
                m_gameState = GameState.MainMenu;
                m_menuManager.Load("Content\\Menu\\gsg_menu_main_2.xml");
                this.ClearLevelObjects();
            }
            else if (m_retryLevel)
            {
                // Retry explodes a launched, unfinished ship. In every other case it resets the
                // level directly.
                m_retryLevel = false;
                if (m_playerShip != null)
                {
                    if (m_playerShip.m_launched && !m_playerShip.Finished)
                    {
                        m_playerShip.Explode();
                    }
                    else
                    {
                        Reset();
                    }
                }
                else
                {
                    Reset();
                }
            }

            if (m_gameState == GameState.PlayingGame)
            {
                // While the sell screen shows, pausing and leaving with Escape or Back are both
                // ignored.
                if (m_sellScreen == null || !m_sellScreen.Visible)
                {
                    // The press edge of P or Start toggles pause.
                    if ((kbState.IsKeyDown(Keys.P) && !previous_kbState.IsKeyDown(Keys.P))
                        || (gpState.Buttons.Start == ButtonState.Pressed
                        && previous_gpState.Buttons.Start != ButtonState.Pressed))
                    {
                        //Toggle Pause on Press of "P" key.
                        m_paused = !m_paused;

                    }

                    // With a controller selected, an open Guide screen forces the pause on, even
                    // on a frame where the toggle above turned it off.
                    if (Guide.IsVisible && controllerSelected)
                    {
                        m_paused = true;
                    }

                    // Pausing before any launch power has built up clears m_canlaunch on the ship.
                    if (m_paused && m_playerShip.m_LaunchPower <= 0.0f)
                    {
                        m_playerShip.m_canlaunch = false;
                    }
                    // Escape or Back, on its press edge while unpaused and before the ship
                    // finishes, goes back to the current difficulty's level menu by the same steps
                    // as the end-of-run path in Update. It then clears the level and sets the
                    // state to MainMenu.
                    if (!m_paused && !m_playerShip.Finished)
                    {
                        if ((kbState.IsKeyDown(Keys.Escape) && !previous_kbState.IsKeyDown(Keys.Escape))

                            || (gpState.Buttons.Back == ButtonState.Pressed
                            && previous_gpState.Buttons.Back != ButtonState.Pressed))
                        {
                            switch (this.m_gameType)
                            {
                                case GameState.MenuEasy:

                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    m_menuManager.MenuItem_Select("Easy");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }

                                    }
                                    break;
                                case GameState.MenuMedium:

                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(1);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Medium");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }

                                    }
                                    break;
                                case GameState.MenuHard:
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(2);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Hard");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }
                                    }
                                    break;
                                case GameState.MenuInsane:
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(3);
                                        }
                                    }
                                    m_menuManager.MenuItem_Select("Insane");
                                    m_menuManager.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                                    if (m_menuManager.m_menu != null)
                                    {
                                        MenuWidget_Menu wid = m_menuManager.m_menu.GetMenuWidget();
                                        if (wid != null)
                                        {
                                            wid.SetSelected(m_menuManager.m_selection);
                                        }

                                    }
                                    break;
                                default:
                                    m_menuManager.Load("Content\\Menu\\gsg_menu_main.xml");
                                    break;

                            }
                            this.ClearLevelObjects();
                            m_gameState = GameState.MainMenu;
                        }
                    }
                }
            }
        }

        protected void UpdateCollision()
        {
            if (m_playerShip != null)
            {
                m_playerShip.UpdateCollision();
            }
        }

        public void Reset()
        {
            // A restart after the trial limit ends the trial instead, with the same steps Update
            // uses. It relies on m_current_time, which only Update sets in trial mode.
            if (Guide.IsTrialMode && this.m_current_time > this.trial_time && !this.force_end)
            {
                m_Leaderboard.Enabled = false;
                m_Leaderboard.Visible = false;
                this.ClearLevelObjects();
                this.force_end = true;
                m_menuManager.Load("Content\\Menu\\upsell_quit.xml");
                m_gameState = GameState.MainMenu;
                this.goToNext = false;
                m_menuManager.Enabled = true;
                m_menuManager.Visible = true;
                m_paused = false;
                return;
            }
            // A normal restart hides the tutorial, goes back to PlayingGame, and resets every
            // astronaut, the HUD and the ship in place without rebuilding the level.
            m_tut.Visible = false;
            m_gameState = GameState.PlayingGame;
            if (m_AstronaughtList != null && m_AstronaughtList.Count > 0)
            {
                for (int i = 0; i < m_AstronaughtList.Count; i++)
                {
                    m_AstronaughtList[i].Reset();
                }
            }
            m_hud.Reset();
            m_playerShip.Reset();
            // The end screen is replaced by a fresh instance rather than reset. The old one is
            // removed from Components first, so only one is registered.
            this.Components.Remove(m_endScreen);
            m_endScreen = new EndScreen(this);
            m_endScreen.Visible = false;
            m_endScreen.Enabled = false;
            m_Leaderboard.Reset();
            m_Leaderboard.Visible = false;
            m_Leaderboard.Enabled = false;
            this.Components.Add(m_endScreen);

        }

        public void ResetCamera()
        {
            cameraPosition = startCameraPosition;
        }

        public List<Planet> GetPlanetList()
        {
            return m_PlanetList;
        }

        public List<Astronaught> GetAstronaughtList()
        {
            return m_AstronaughtList;
        }

        public Rectangle GetTitleSafeArea(float percent)
        {
            Viewport Viewport = graphics.GraphicsDevice.Viewport;
            Rectangle retval = new Rectangle(Viewport.X,
                                       graphics.GraphicsDevice.Viewport.Y,
                                       graphics.GraphicsDevice.Viewport.Width,
                                       graphics.GraphicsDevice.Viewport.Height);

            // Takes a fraction of the viewport. With 0.8 on 1280 by 720 the border is 0.1, giving
            // (128, 72, 1024, 576). X and Y come from the size alone, so the viewport's own X and
            // Y do not carry into the result.
            float border = (1 - percent) / 2.0f;

            retval.X = (int)(border * retval.Width);
            retval.Y = (int)(border * retval.Height);

            retval.Width = (int)(percent * retval.Width);
            retval.Height = (int)(percent * retval.Height);

            return retval;
        }

        public void InitLevel(String level)
        {
            if (m_Leaderboard != null)
            {
                m_Leaderboard.Visible = false;
                m_Leaderboard.Enabled = false;
            }
            m_currentLevelName = level;
            // Reading StorageDevice may block in the selector. LoadLevel runs only when the device
            // is connected, while the state becomes PlayingGame either way.
            if (StorageDevice.IsConnected)
            {
                LoadLevel(StorageDevice, level);
            }
            m_gameState = GameState.PlayingGame;
        }

        public void StopTutorial()
        {
        }

        public int GetLevelBrick()
        {
            // Returns the brick mask for the current difficulty, or 0 when m_gameType is not one
            // of the four difficulty values.
            int value = 0;
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    value = m_save.easyBrick;
                    break;
                case GameState.MenuMedium:
                    value = m_save.medBrick;
                    break;
                case GameState.MenuHard:
                    value = m_save.hardBrick;
                    break;
                case GameState.MenuInsane:
                    value = m_save.insaneBrick;
                    break;
                default:
                    break;
            }
            return value;
        }

        public int GetLevelGold()
        {
            // Returns the gold mask for the current difficulty, or 0 when m_gameType is not one of
            // the four difficulty values.
            int value = 0;
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    value = m_save.easyGold;
                    break;
                case GameState.MenuMedium:
                    value = m_save.medGold;
                    break;
                case GameState.MenuHard:
                    value = m_save.hardGold;
                    break;
                case GameState.MenuInsane:
                    value = m_save.insaneGold;
                    break;
                default:
                    break;
            }
            return value;
        }

        public int GetLevelSilver()
        {
            // Returns the silver mask for the current difficulty, or 0 when m_gameType is not one
            // of the four difficulty values.
            int value = 0;
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    value = m_save.easySilver;
                    break;
                case GameState.MenuMedium:
                    value = m_save.medSilver;
                    break;
                case GameState.MenuHard:
                    value = m_save.hardSilver;
                    break;
                case GameState.MenuInsane:
                    value = m_save.insaneSilver;
                    break;
                default:
                    break;
            }
            return value;
        }

        public int GetLevelBronze()
        {
            // Returns the bronze mask for the current difficulty, or 0 when m_gameType is not one
            // of the four difficulty values.
            int value = 0;
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    value = m_save.easyBronze;
                    break;
                case GameState.MenuMedium:
                    value = m_save.medBronze;
                    break;
                case GameState.MenuHard:
                    value = m_save.hardBronze;
                    break;
                case GameState.MenuInsane:
                    value = m_save.insaneBronze;
                    break;
                default:
                    break;
            }
            return value;
        }

        public void ToNextLevel()
        {
            // Only sets the request; the next Update acts on it. The ship's starting rotation for
            // the next level goes back to zero.
            this.goToNext = true;
            this.oldRotation = 0;
            // Progress is saved before nextLevel may be rewritten below, so the finished level
            // counts even when the trial stops here.
            this.SaveLevel();
            if (Guide.IsTrialMode)
            {
                // In trial mode, medium stops once currentLvl is 4 or more, and hard once it is 1
                // or more, by pointing nextLevel at TrialMenu. Other difficulties are left
                // unchanged here.
                switch (this.m_gameType)
                {
                    case GameState.MenuMedium:
                        if (currentLvl >= 4)
                        {
                            m_currentLevel.nextLevel = "TrialMenu";
                        }
                        break;
                    case GameState.MenuHard:
                        if (currentLvl >= 1)
                        {
                            m_currentLevel.nextLevel = "TrialMenu";
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public void SaveLevel()
        {
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    // Each difficulty ORs currentLvl into its masks. Completion and silver are set
                    // on every finish; brick and gold depend on the checks below.
                    m_save.easy |= currentLvl;
                    // Brick is awarded when the HUD score is at or above the level's brickedScore.
                    // With no Scores element that threshold is 0, so any score of 0 or more earns
                    // it.
                    if (m_hud.m_score >= m_currentLevel.Scores.brickedScore)
                    {
                        m_save.easyBrick |= currentLvl;
                    }
                    // Gold is awarded when the HUD's collected count is at least the number of
                    // astronauts in the level. A level with no astronauts therefore earns gold on
                    // any finish.
                    if (m_AstronaughtList.Count <= m_hud.m_astCollected )
                    {
                        m_save.easyGold |= currentLvl;
                    }
                    m_save.easySilver |= currentLvl;
                    break;
                case GameState.MenuMedium:
                    m_save.med |= currentLvl;
                    if (m_hud.m_score >= m_currentLevel.Scores.brickedScore)
                    {
                        m_save.medBrick |= currentLvl;
                    }
                    if (m_AstronaughtList.Count <= m_hud.m_astCollected )
                    {
                        m_save.medGold |= currentLvl;
                    }
                    m_save.medSilver |= currentLvl;
                    break;
                case GameState.MenuHard:
                    m_save.hard |= currentLvl;
                    if (m_hud.m_score >= m_currentLevel.Scores.brickedScore)
                    {
                        m_save.hardBrick |= currentLvl;
                    }
                    if (m_AstronaughtList.Count <= m_hud.m_astCollected )
                    {
                        m_save.hardGold |= currentLvl;
                    }
                    m_save.hardSilver |= currentLvl;
                    break;
                case GameState.MenuInsane:
                    m_save.insane |= currentLvl;
                    if (m_hud.m_score >= m_currentLevel.Scores.brickedScore)
                    {
                        m_save.insaneBrick |= currentLvl;
                    }
                    if (m_AstronaughtList.Count <= m_hud.m_astCollected )
                    {
                        m_save.insaneGold |= currentLvl;
                    }
                    m_save.insaneSilver |= currentLvl;
                    break;
                default:
                    break;
            }
            // Each level finish is saved at once, so progress survives a quit before the next
            // level loads.
            this.SaveSavedData();
        }

        public void ToEndLevel()
        {
            // Shows the end screen and switches the state. The level's components stay registered
            // behind it.
            m_endScreen.Visible = true;
            m_endScreen.Enabled = true;
            m_gameState = GameState.EndOfLevelScreen;
        }

        public void ToLeaderBoard()
        {   
            m_endScreen.Visible = false;
            m_endScreen.Enabled = false;
            m_Leaderboard.Enabled = true;
            m_Leaderboard.Visible = true;
            // Scores are refreshed after the leaderboard is made visible and enabled.
            m_Leaderboard.UpdateScores();
            m_gameState = GameState.Leaderboard;
        }

        public void ClearLevelObjects()
        {
            // Hides and disables the level's objects but leaves them registered. CreateLevel
            // removes them from Components when the next level is built.
            if (m_PlanetList != null && m_PlanetList.Count > 0)
            {
                for (int i = 0; i < m_PlanetList.Count; i++)
                {
                    m_PlanetList[i].Visible = false;
                    m_PlanetList[i].Enabled = false;
                }
            }
            if (m_AstronaughtList != null && m_AstronaughtList.Count > 0)
            {
                for (int i = 0; i < m_AstronaughtList.Count; i++)
                {
                    m_AstronaughtList[i].Visible = false;
                    m_AstronaughtList[i].Enabled = false;
                }
            }
            if (m_playerShip != null)
            {
                // The ship gets its own Hide call before being disabled and made invisible like
                // the other objects.
                m_playerShip.Hide();
                m_playerShip.Enabled = false;
                m_playerShip.Visible = false;
            }
            if (m_background != null)
            {
                m_background.Visible = false;
                m_background.Enabled = false;
            }
            if (m_grid != null)
            {
                m_grid.Visible = false;
                m_grid.Enabled = false;
            }
            if (m_hud != null)
            {
                m_hud.Visible = false;
                m_hud.Enabled = false;
            }
            if (m_tut != null)
            {
                m_tut.Visible = false;
                m_tut.Enabled = false;
            }
        }

        private void LoadPlanetData(out PlanetData data, System.Xml.XmlNode node)
        {
            data = new PlanetData();

            // Position is three comma-separated integers read with Convert.ToInt32. "10,20,30"
            // works, a decimal such as "10.5" throws FormatException, and fewer than three parts
            // throws IndexOutOfRangeException.
            if (node["position"] != null)
            {
                String positionString = node["position"].InnerText;
                char[] delimiterChars = { ',' };
                String[] positions = positionString.Split(delimiterChars);
                data.position = new Vector3(Convert.ToInt32(positions[0]), Convert.ToInt32(positions[1]), Convert.ToInt32(positions[2]));
            }
            else
            {
                data.position = Vector3.Zero;
            }
            if (node["rotation"] != null)
            {
                String rotationString = node["rotation"].InnerText;
                char[] delimiterChars = { ',' };
                String[] rotation = rotationString.Split(delimiterChars);
                // Rotation parts are decimals read with the invariant culture, so "0.5" parses the
                // same on any system locale.
                data.rotation = new Vector3((float)Convert.ToDecimal(rotation[0], System.Globalization.CultureInfo.InvariantCulture),
                        (float)Convert.ToDecimal(rotation[1], System.Globalization.CultureInfo.InvariantCulture),
                        (float)Convert.ToDecimal(rotation[2], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                data.rotation = Vector3.Zero;
            }
            if (node["scale"] != null)
            {
                String scaleString = node["scale"].InnerText;
                data.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.scale = 1.0f;
            }
            if (node["force"] != null)
            {
                String forceString = node["force"].InnerText;
                data.force = (float)Convert.ToDecimal(forceString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.force = 0.0f;
            }
            if (node["model"] != null)
            {
                data.modelName = node["model"].InnerText;
            }
            else
            {
                data.modelName = "Jupiter";
            }
            if (node["type"] != null)
            {
                data.type = node["type"].InnerText;
            }
            else
            {
                data.type = "planet";
            }
            if (node["rotationOffset"] != null)
            {
                String rotOffsetString = node["rotationOffset"].InnerText;
                // Given in degrees and stored in radians. 90 becomes 90 / 180 × π ≈ 1.5708. No
                // other angle field here is converted.
                data.rotationOffset = (float)Convert.ToDecimal(rotOffsetString, System.Globalization.CultureInfo.InvariantCulture) / 180.0f * (float)Math.PI;
            }
            else
            {
                data.rotationOffset = 0.0f;
            }
            if (node["rotationRadius"] != null)
            {
                String rotRadiusString = node["rotationRadius"].InnerText;
                data.rotationRadius = (float)Convert.ToDecimal(rotRadiusString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.rotationRadius = 0.0f;
            }
            if (node["revolutionsPerSecond"] != null)
            {
                String revolutionsString = node["revolutionsPerSecond"].InnerText;
                data.revolutionPerSec = (float)Convert.ToDecimal(revolutionsString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Defaults such as 0.5 revolutions and 0.2 turns per second apply only when the
                // element is absent. An element that is present but empty makes Convert throw.
                data.revolutionPerSec = 0.5f;
            }
            if (node["pulsePerSecond"] != null)
            {
                String pulseString = node["pulsePerSecond"].InnerText;
                data.pulsePerSec = (float)Convert.ToDecimal(pulseString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.pulsePerSec = 0.0f;
            }
            if (node["pulseType"] != null)
            {
                data.pulseType = node["pulseType"].InnerText;
            }
            else
            {
                data.pulseType = "Sin";
            }
            if (node["pulseOffset"] != null)
            {
                String offsetString = node["pulseOffset"].InnerText;
                data.pulseOffset = (float)Convert.ToDecimal(offsetString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.pulseOffset = 0.0f;
            }
            if (node["pulseWaveOffset"] != null)
            {
                String offsetString = node["pulseWaveOffset"].InnerText;
                data.pulseWaveOffset = (float)Convert.ToDecimal(offsetString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.pulseWaveOffset = 0.0f;
            }
            if (node["turnPerSecond"] != null)
            {
                String turnString = node["turnPerSecond"].InnerText;
                data.turnPerSec = (float)Convert.ToDecimal(turnString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.turnPerSec = 0.2f;
            }
            if (node["turnOffset"] != null)
            {
                String turnOffsetString = node["turnOffset"].InnerText;
                data.turnOffset = (float)Convert.ToDecimal(turnOffsetString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.turnOffset = 0.0f;
            }

            if (node["coneAngle"] != null)
            {
                String valueString = node["coneAngle"].InnerText;
                data.coneAngle = (float)Convert.ToDecimal(valueString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.coneAngle = 0.9f;
            }
            if (node["pushForce"] != null)
            {
                String valueString = node["pushForce"].InnerText;
                data.pushForce = (float)Convert.ToDecimal(valueString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.pushForce = 1;
            }
            if (node["isStar"] != null)
            {
                // Any nonzero number marks a star, so "1" and "0.5" are true and "0" is false.
                // Text such as "true" throws, because it is parsed as a decimal.
                data.isStar = Convert.ToDecimal(node["isStar"].InnerText, System.Globalization.CultureInfo.InvariantCulture) != 0;
            }
            else
            {
                data.isStar = false;
            }

            if (node["heatConstant"] != null)
            {
                String heatString = node["heatConstant"].InnerText;
                data.heatConstant = (float)Convert.ToDecimal(heatString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.heatConstant = 1f;
            }
            // Child planets are read in two passes: count, then fill an array of that size.
            // node["planet"] gives the first child element named planet, and the walk over its
            // siblings keeps only nodes named planet, skipping comments and other elements.
            System.Xml.XmlNode tempNode = node["planet"];
            int count = 0;
            while (tempNode != null)
            {
                if (tempNode.Name.Equals("planet"))
                {
                    count++;
                }
                tempNode = tempNode.NextSibling;
            }
            data.planetData = new PlanetData[count];
            tempNode = node["planet"];
            count = 0;
            while (tempNode != null)
            {
                if (tempNode.Name.Equals("planet"))
                {
                    // Recurses through LoadPlanetData, so planets can nest to any depth, each
                    // level read with the same defaults.
                    LoadPlanetData(out data.planetData[count], tempNode);
                    count++;
                }
                tempNode = tempNode.NextSibling;
            }

            tempNode = node["astronaught"];
            count = 0;
            while (tempNode != null)
            {
                if (tempNode.Name.Equals("astronaught"))
                {
                    count++;
                }
                tempNode = tempNode.NextSibling;
            }

            data.astronaughtData = new AstronaughtData[count];
            tempNode = node["astronaught"];
            count = 0;
            while (tempNode != null)
            {
                if (tempNode.Name.Equals("astronaught"))
                {
                    LoadAstronaughtData(out data.astronaughtData[count], tempNode);
                    count++;
                }
                tempNode = tempNode.NextSibling;
            }
        }

        private void LoadAstronaughtData(out AstronaughtData data, System.Xml.XmlNode node)
        {
            data = new AstronaughtData();

            if (node["position"] != null)
            {
                String positionString = node["position"].InnerText;
                char[] delimiterChars = { ',' };
                String[] positions = positionString.Split(delimiterChars);
                // Same format rules as for planets: integer positions, invariant-culture decimals
                // elsewhere, and rotationOffset given in degrees and stored in radians.
                data.position = new Vector3(Convert.ToInt32(positions[0]), Convert.ToInt32(positions[1]), Convert.ToInt32(positions[2]));
            }
            else
            {
                data.position = Vector3.Zero;
            }
            if (node["rotation"] != null)
            {
                String rotationString = node["rotation"].InnerText;
                char[] delimiterChars = { ',' };
                String[] rotation = rotationString.Split(delimiterChars);
                data.rotation = new Vector3((float)Convert.ToDecimal(rotation[0], System.Globalization.CultureInfo.InvariantCulture),
                        (float)Convert.ToDecimal(rotation[1], System.Globalization.CultureInfo.InvariantCulture),
                        (float)Convert.ToDecimal(rotation[2], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                data.rotation = Vector3.Zero;
            }
            if (node["scale"] != null)
            {
                String scaleString = node["scale"].InnerText;
                data.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.scale = 1.0f;
            }

            if (node["value"] != null)
            {
                String valueString = node["value"].InnerText;
                data.value = (float)Convert.ToDecimal(valueString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.value = 1.0f;
            }

            if (node["model"] != null)
            {
                data.modelName = node["model"].InnerText;
            }
            else
            {
                data.modelName = "Astronaught";
            }
            if (node["rotationOffset"] != null)
            {
                String rotOffsetString = node["rotationOffset"].InnerText;
                data.rotationOffset = (float)Convert.ToDecimal(rotOffsetString, System.Globalization.CultureInfo.InvariantCulture) / 180.0f * (float)Math.PI;
            }
            else
            {
                data.rotationOffset = 0.0f;
            }
            if (node["rotationRadius"] != null)
            {
                String rotRadiusString = node["rotationRadius"].InnerText;
                data.rotationRadius = (float)Convert.ToDecimal(rotRadiusString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.rotationRadius = 0.0f;
            }
            if (node["revolutionsPerSecond"] != null)
            {
                String revolutionsString = node["revolutionsPerSecond"].InnerText;
                data.revolutionPerSec = (float)Convert.ToDecimal(revolutionsString, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.revolutionPerSec = 0.5f;
            }
        }

        private void LoadScores(out ScoreData data, System.Xml.XmlNode node)
        {
            data = new ScoreData();
            data.brickedScore = 0;
            data.goldScore = 0;
            data.silverScore = 0;
            data.bronzeScore = 0;
            // A null node, which happens when the level has no Scores element, leaves all four
            // thresholds at 0.
            if (node != null)
            {
                if (node["brick"] != null)
                {
                    data.brickedScore = (int)Convert.ToDecimal(node["brick"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    // Integer division truncates toward zero. A brick score of 5450 gives gold
                    // 4400 and silver 3400. A brick score of 1500 gives gold 500 and silver (−500)
                    // / 100 × 100 = −500.
                    data.goldScore = (data.brickedScore - 1000) / 100 * 100;
                    data.silverScore = (data.brickedScore - 2000) / 100 * 100;
                    data.bronzeScore = 0;
                }
                else
                {
                    data.brickedScore = 0;
                }
                if (node["gold"] != null)
                {
                    // Explicit gold, silver and bronze elements override the values derived from
                    // brick, whichever order they appear in the file.
                    data.goldScore = (int)Convert.ToDecimal(node["gold"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (node["silver"] != null)
                {
                    data.silverScore = (int)Convert.ToDecimal(node["silver"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (node["bronze"] != null)
                {
                    data.bronzeScore = (int)Convert.ToDecimal(node["bronze"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else
            {
                data.brickedScore = 0;
                data.goldScore = 0;
                data.silverScore = 0;
                data.bronzeScore = 0;
            }

        }

        private void LoadLevel(Microsoft.Xna.Framework.Storage.StorageDevice device, String level)
        {
            // The container is used only for its TitleName. The level path is TitleName joined
            // with the file name, which resolves against the working directory.
            StorageContainer container = device.OpenContainer("Content\\Level");
            String filePath = Path.Combine(container.TitleName, level);
            // Disposed and awaited before the file is read, since only the path string is needed.
            container.Dispose();
            while (!container.IsDisposed)
            {
                System.Threading.Thread.Sleep(10);
            }
            // If the level file does not exist, the method returns and m_currentLevel and the
            // registered components stay as they were.
            if (!System.IO.File.Exists(filePath))
            {
                return;
            }

            LevelData data = new LevelData();
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // XmlDocument.Load errors propagate to the caller.
            document.Load(filePath);
            System.Xml.XmlNode node = document["LevelData"];


            /* Get Ship Details */
            node = node["ship"];
            // node moves down into ship, into start or end, then back up with ParentNode, so the
            // lookups that follow read the ship element's own children.
            if (node != null)
            {
                // Start and end read only position, rotation, scale, force and model. Their other
                // PlanetData fields stay at struct defaults (zero, false, null), not at the
                // defaults LoadPlanetData would give.
                if (node["start"] != null)
                {
                    node = node["start"];
                    data.ship.start = new PlanetData();
                    if (node["position"] != null)
                    {
                        String positionString = node["position"].InnerText;
                        char[] delimiterChars = { ',' };
                        String[] positions = positionString.Split(delimiterChars);
                        data.ship.start.position = new Vector3(Convert.ToInt32(positions[0]), Convert.ToInt32(positions[1]), Convert.ToInt32(positions[2]));
                    }
                    else
                    {
                        data.ship.start.position = Vector3.Zero;
                    }
                    if (node["rotation"] != null)
                    {
                        String rotationString = node["rotation"].InnerText;
                        char[] delimiterChars = { ',' };
                        String[] rotation = rotationString.Split(delimiterChars);
                        data.ship.start.rotation = new Vector3((float)Convert.ToDecimal(rotation[0], System.Globalization.CultureInfo.InvariantCulture),
                                (float)Convert.ToDecimal(rotation[1], System.Globalization.CultureInfo.InvariantCulture),
                                (float)Convert.ToDecimal(rotation[2], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        data.ship.start.rotation = Vector3.Zero;
                    }
                    if (node["scale"] != null)
                    {
                        String scaleString = node["scale"].InnerText;
                        data.ship.start.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data.ship.start.scale = 1.0f;
                    }
                    if (node["force"] != null)
                    {
                        String forceString = node["force"].InnerText;
                        data.ship.start.force = (float)Convert.ToDecimal(forceString, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data.ship.start.force = 0.0f;
                    }
                    if (node["model"] != null)
                    {
                        data.ship.start.modelName = node["model"].InnerText;
                    }
                    else
                    {
                        data.ship.start.modelName = "Jupiter";
                    }

                    // This climb back to the ship element is required, or the end and ship-field
                    // lookups below would search inside start.
                    node = node.ParentNode;
                }
                if (node["end"] != null)
                {
                    node = node["end"];
                    data.ship.end = new PlanetData();
                    if (node["position"] != null)
                    {
                        String positionString = node["position"].InnerText;
                        char[] delimiterChars = { ',' };
                        String[] positions = positionString.Split(delimiterChars);
                        data.ship.end.position = new Vector3(Convert.ToInt32(positions[0]), Convert.ToInt32(positions[1]), Convert.ToInt32(positions[2]));
                    }
                    else
                    {
                        data.ship.end.position = Vector3.Zero;
                    }
                    if (node["rotation"] != null)
                    {
                        String rotationString = node["rotation"].InnerText;
                        char[] delimiterChars = { ',' };
                        String[] rotation = rotationString.Split(delimiterChars);
                        data.ship.end.rotation = new Vector3((float)Convert.ToDecimal(rotation[0], System.Globalization.CultureInfo.InvariantCulture),
                                (float)Convert.ToDecimal(rotation[1], System.Globalization.CultureInfo.InvariantCulture),
                                (float)Convert.ToDecimal(rotation[2], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        data.ship.end.rotation = Vector3.Zero;
                    }
                    if (node["scale"] != null)
                    {
                        String scaleString = node["scale"].InnerText;
                        data.ship.end.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data.ship.end.scale = 1.0f;
                    }
                    if (node["force"] != null)
                    {
                        String forceString = node["force"].InnerText;
                        data.ship.end.force = (float)Convert.ToDecimal(forceString, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data.ship.end.force = 0.0f;
                    }
                    if (node["model"] != null)
                    {
                        data.ship.end.modelName = node["model"].InnerText;
                    }
                    else
                    {
                        data.ship.end.modelName = "Jupiter";
                    }

                    node = node.ParentNode;
                }

                // Fields of the ship itself. Each absent child takes the default written in its
                // else branch.
                if (node["position"] != null)
                {
                    String positionString = node["position"].InnerText;
                    char[] delimiterChars = { ',' };
                    String[] positions = positionString.Split(delimiterChars);
                    data.ship.position = new Vector3(Convert.ToInt32(positions[0]), Convert.ToInt32(positions[1]), Convert.ToInt32(positions[2]));
                }
                else
                {
                    data.ship.position = Vector3.Zero;
                }
                if (node["rotation"] != null)
                {
                    String rotationString = node["rotation"].InnerText;
                    char[] delimiterChars = { ',' };
                    String[] rotation = rotationString.Split(delimiterChars);
                    data.ship.rotation = new Vector3((float)Convert.ToDecimal(rotation[0], System.Globalization.CultureInfo.InvariantCulture),
                            (float)Convert.ToDecimal(rotation[1], System.Globalization.CultureInfo.InvariantCulture),
                            (float)Convert.ToDecimal(rotation[2], System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    data.ship.rotation = Vector3.Zero;
                }
                if (node["scale"] != null)
                {
                    String scaleString = node["scale"].InnerText;
                    data.ship.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.scale = 1.0f;
                }
                if (node["thrust"] != null)
                {
                    String thrustString = node["thrust"].InnerText;
                    data.ship.thrust = (float)Convert.ToDecimal(thrustString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.thrust = 1.0f;
                }
                if (node["turnSpeed"] != null)
                {
                    String nodeValue = node["turnSpeed"].InnerText;
                    data.ship.turningSpeed = (float)Convert.ToDecimal(nodeValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.turningSpeed = 0.1f;
                }
                if (node["maxThrust"] != null)
                {
                    String thrustString = node["maxThrust"].InnerText;
                    data.ship.maxThrust = (float)Convert.ToDecimal(thrustString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.maxThrust = 0.25f;
                }
                if (node["startingFuel"] != null)
                {
                    String fuelString = node["startingFuel"].InnerText;
                    data.ship.startingFuel = (float)Convert.ToDecimal(fuelString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.startingFuel = 150.0f;
                }
                if (node["maxFuel"] != null)
                {
                    String maxFuelString = node["maxFuel"].InnerText;
                    data.ship.maxFuel = (float)Convert.ToDecimal(maxFuelString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.maxFuel = 150.0f;
                }
                if (node["burnRate"] != null)
                {
                    String burnRateString = node["burnRate"].InnerText;
                    data.ship.burnRate = (float)Convert.ToDecimal(burnRateString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.burnRate = 10.0f;
                }
                if (node["model"] != null)
                {
                    data.ship.modelName = node["model"].InnerText;
                }
                else
                {
                    data.ship.modelName = "Jupiter";
                }
                if (node["maxLaunch"] != null)
                {
                    String launchString = node["maxLaunch"].InnerText;
                    data.ship.maxLaunch = (float)Convert.ToDecimal(launchString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.maxLaunch = 0.25f;
                }
                if (node["air"] != null)
                {
                    String airString = node["air"].InnerText;
                    data.ship.maxAir = (float)Convert.ToDecimal(airString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.maxAir = 100.0f;
                }
                if (node["maxHeat"] != null)
                {
                    String heatString = node["maxHeat"].InnerText;
                    data.ship.maxHeat = (float)Convert.ToDecimal(heatString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.maxHeat = 100.0f;
                }
                if (node["coolingConstant"] != null)
                {
                    String coolingString = node["coolingConstant"].InnerText;
                    data.ship.cooling = (float)Convert.ToDecimal(coolingString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.ship.cooling = 10.0f;
                }
                node = node.ParentNode;
            }

            node = document["LevelData"];
            // The Scores element is passed as is, and LoadScores handles it being null.
            this.LoadScores(out data.Scores, node["Scores"]);
            /* Get Background Data */
            if (node["background"] != null)
            {
                // If the background element exists, model defaults to none and scale to 1. If it
                // does not, the BackgroundData fields keep their struct defaults.
                node = node["background"];
                if (node["model"] != null)
                {
                    data.background.modelName = node["model"].InnerText;
                }
                else
                {
                    data.background.modelName = "none";
                }
                if (node["scale"] != null)
                {
                    String scaleString = node["scale"].InnerText;
                    data.background.scale = (float)Convert.ToDecimal(scaleString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    data.background.scale = 1.0f;
                }
                System.Xml.XmlNode tempNode = node["nebula"];
                int count = 0;
                while (tempNode != null)
                {
                    if (tempNode.Name.Equals("nebula"))
                    {
                        count++;
                    }
                    tempNode = tempNode.NextSibling;
                }
                data.background.nebData = null;
                node = node.ParentNode;
            }

            node = document["LevelData"];
            if (node["tutorial"] != null)
            {
                data.Tutorial = node["tutorial"].InnerText;
            }
            else
            {
                data.Tutorial = "";
            }
            /* Get All Planet Data */
            node = node["planet"];

            // Planets and astronauts at the top level use the same count-then-fill passes as the
            // nested lists in LoadPlanetData, filtered by node name.
            int numNodes = 0;
            while (node != null)
            {
                if (node.Name.Equals("planet"))
                {
                    numNodes++;
                }
                node = node.NextSibling;
            }

            data.planetData = new PlanetData[numNodes];

            node = document["LevelData"];
            node = node["planet"];
            numNodes = 0;
            while (node != null)
            {
                if (node.Name.Equals("planet"))
                {
                    LoadPlanetData(out data.planetData[numNodes], node);
                    numNodes++;
                }
                node = node.NextSibling;
            }

            /* Load Astronaught Data */
            node = document["LevelData"];
            node = node["astronaught"];

            numNodes = 0;
            while (node != null)
            {
                if (node.Name.Equals("astronaught"))
                {
                    numNodes++;
                }
                node = node.NextSibling;
            }

            data.astronaughtData = new AstronaughtData[numNodes];

            node = document["LevelData"];
            node = node["astronaught"];
            numNodes = 0;
            while (node != null)
            {
                if (node.Name.Equals("astronaught"))
                {
                    LoadAstronaughtData(out data.astronaughtData[numNodes], node);
                    numNodes++;
                }
                node = node.NextSibling;
            }

            /* Load Miscellaneous Data */
            node = document["LevelData"];
            // astroNeeded is parsed with Convert.ToInt32 and no culture. When absent it equals the
            // number of astronaut elements, so every astronaut is needed.
            if (node["astroNeeded"] != null)
            {
                data.astroNeeded = System.Convert.ToInt32(node["astroNeeded"].InnerText);
            }
            else
            {
                data.astroNeeded = data.astronaughtData.Length;
            }

            if (node["viewScale"] != null)
            {
                data.viewScale = (float)Convert.ToDecimal(node["viewScale"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.viewScale = 1.0f;
            }
            if (node["moveScale"] != null)
            {
                data.moveScale = (float)Convert.ToDecimal(node["moveScale"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.moveScale = 1.0f;
            }
            // Without shipFocus the camera target sits 20 percent of the way toward the ship.
            if (node["shipFocus"] != null)
            {
                data.shipFocus = (float)Convert.ToDecimal(node["shipFocus"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                data.shipFocus = 0.2f;
            }

            node = document["LevelData"];
            // Without nextLevel the level names itself. Update then sees neither menu nor
            // TrialMenu and takes the LoadNext path.
            if (node["nextLevel"] != null)
            {
                data.nextLevel = node["nextLevel"].InnerText;
            }
            else
            {
                data.nextLevel = level;
            }

            // Name is the file name as passed in, not a title read from the file.
            data.Name = level;

            container.Dispose();
            while (!container.IsDisposed)
            {
                System.Threading.Thread.Sleep(10);
            }
            // The parsed data goes to CreateLevel, which builds the components.
            this.CreateLevel(data);
            container.Dispose();
        }

        public void CreateLevel(LevelData data)
        {
            // Each level load starts an empty replay list.
            m_current_try.data = new LinkedList<ReplayPoint>();
            m_levelLoadCount++;
            this.Components.Remove(m_sellScreen);
            m_sellScreen = new SellScreen(this);
            // The sell screen is rebuilt on every load. In trial mode it shows on each load count
            // divisible by 5, and SellScreen.screenCount goes up each time it does.
            if (Guide.IsTrialMode && m_levelLoadCount % 5 == 0)
            {
                m_sellScreen.Visible = true;
                m_sellScreen.Enabled = true;
                SellScreen.screenCount++;
            }
            else
            {
                m_sellScreen.Visible = false;
                m_sellScreen.Enabled = false;
            }

            /* Set game state to Playing */
            m_gameState = GameState.PlayingGame;
            // m_currentLevel is replaced before any component is built, so constructors and the
            // camera code read the new level's data.
            m_currentLevel = data;
            /* Remove current assets */
            if (m_PlanetList != null && m_PlanetList.Count > 0)
            {
                // The previous level's objects are removed from Components here. ClearLevelObjects
                // only hid them.
                for (int i = 0; i < m_PlanetList.Count; i++)
                {
                    this.Components.Remove(m_PlanetList[i]);
                }
            }
            if (m_AstronaughtList != null && m_AstronaughtList.Count > 0)
            {
                for (int i = 0; i < m_AstronaughtList.Count; i++)
                {
                    this.Components.Remove(m_AstronaughtList[i]);
                }
            }
            // The old ship gets Unload before it is removed. Removing a null reference from
            // Components is allowed, so the first level passes through these lines too.
            if (m_playerShip != null)
            {
                m_playerShip.Unload();
            }
            this.Components.Remove(m_playerShip);
            this.Components.Remove(m_background);
            this.Components.Remove(m_grid);
            this.Components.Remove(m_hud);
            this.Components.Remove(m_endScreen);
            this.Components.Remove(m_Leaderboard);
            this.Components.Remove(m_tut);

            // Background and grid are new for every level. The background is placed at the current
            // camera height and repositioned once framing is known.
            m_background = new StarField(this, data.background);
            m_background.SetPosition(new Vector3(0, cameraPosition.Y, -100));
            this.Components.Add(m_background);
            m_grid = new Grid(this);
            this.Components.Add(m_grid);
            /* Set up HUD */
            if (m_hud == null)
            {
                // The HUD is created once and kept across levels. Later loads re-enable it, zero
                // its stored power and reset its score.
                m_hud = new Hud(this);
            }
            else
            {
                m_hud.Enabled = true;
                m_hud.old_power = 0f;
                m_hud.ResetScore();
            }
            // The collection target comes from astroNeeded, and the collected count starts at
            // zero.
            m_hud.m_MaxastCollected = data.astroNeeded;
            m_hud.m_astCollected = 0;
            // Leaderboard and end screen are new per level. They are registered below, hidden and
            // disabled.
            m_Leaderboard = new Leaderboard(this);
            m_endScreen = new EndScreen(this);
            m_tut = null;
            switch (this.m_gameType)
            {
                case GameState.MenuEasy:
                    break;
                case GameState.MenuMedium:
                    break;
                case GameState.MenuHard:
                    break;
                case GameState.MenuInsane:
                    break;
            }
            // A new tutorial is built every level with the level's tutorial name.
            m_tut  = new Tutorial(this);
            m_tut.m_TutName = data.Tutorial;
            /* Create Player Ship */
            m_playerShip = new SpaceShip(this, data.ship);
            // The new ship starts at oldRotation, which ToNextLevel sets to zero.
            m_playerShip.SetRotation(this.oldRotation);
            int pointCount = 1;
            Vector3 averagePos = m_playerShip.m_Wormhole.GetPosition();
            averagePos = averagePos + ((m_playerShip.m_startingPlanet.GetPosition() - averagePos) / (float)++pointCount);
            this.Components.Add(m_playerShip);

            /* Create all planet objects from data */
            m_PlanetList = new List<Planet>();
            m_AstronaughtList = new List<Astronaught>();
            // Picks the class from the type string: planet, blackhole, pulsar or quasar. Any other
            // value, a typo included, builds a plain Planet.
            for (int i = 0; i < data.planetData.Length; i++)
            {
                Planet planet = null;
                if (data.planetData[i].type.Equals("planet"))
                {
                    planet = new Planet(this, data.planetData[i]);
                }
                else if (data.planetData[i].type.Equals("blackhole"))
                {
                    planet = new BlackHole(this, data.planetData[i]);
                }
                else if (data.planetData[i].type.Equals("pulsar"))
                {
                    planet = new Pulsar(this, data.planetData[i]);
                }
                else if (data.planetData[i].type.Equals("quasar"))
                {
                    planet = new Quasar(this, data.planetData[i]);
                }
                else
                {
                    // An unknown type still adds a body to the list, so the level keeps the same
                    // number of bodies.
                    planet = new Planet(this, data.planetData[i]);
                }
                m_PlanetList.Add(planet);
                this.Components.Add(planet);
                averagePos = averagePos + ((m_PlanetList[i].GetPosition() - averagePos) / (float)++pointCount);
            }

            // Astronauts are added after the planets and take part in the bounds below.
            for (int i = 0; i < data.astronaughtData.Length; i++)
            {
                m_AstronaughtList.Add(new Astronaught(this, data.astronaughtData[i]));
                this.Components.Add(m_AstronaughtList[i]);
            }


            // The level bounds start at the starting planet's centre and grow to cover it, the
            // wormhole, every planet and every astronaut, each padded by its collision radius.
            Vector3 min = m_playerShip.m_startingPlanet.GetPosition();
            Vector3 max = m_playerShip.m_startingPlanet.GetPosition();
            Vector3 objectPos = m_playerShip.m_startingPlanet.GetPosition();

            if (min.X > objectPos.X - m_playerShip.m_startingPlanet.GetCollisionRadius())
            {
                min.X = objectPos.X - m_playerShip.m_startingPlanet.GetCollisionRadius();
            }
            if (max.X < objectPos.X + m_playerShip.m_startingPlanet.GetCollisionRadius())
            {
                max.X = objectPos.X + m_playerShip.m_startingPlanet.GetCollisionRadius();
            }
            if (min.Y > objectPos.Y - m_playerShip.m_startingPlanet.GetCollisionRadius())
            {
                min.Y = objectPos.Y - m_playerShip.m_startingPlanet.GetCollisionRadius();
            }
            if (max.Y < objectPos.Y + m_playerShip.m_startingPlanet.GetCollisionRadius())
            {
                max.Y = objectPos.Y + m_playerShip.m_startingPlanet.GetCollisionRadius();
            }

            objectPos = m_playerShip.m_Wormhole.GetPosition();
            if (min.X > objectPos.X - m_playerShip.m_Wormhole.GetCollisionRadius())
            {
                min.X = objectPos.X - m_playerShip.m_Wormhole.GetCollisionRadius();
            }
            if (max.X < objectPos.X + m_playerShip.m_Wormhole.GetCollisionRadius())
            {
                max.X = objectPos.X + m_playerShip.m_Wormhole.GetCollisionRadius();
            }
            if (min.Y > objectPos.Y - m_playerShip.m_Wormhole.GetCollisionRadius())
            {
                min.Y = objectPos.Y - m_playerShip.m_Wormhole.GetCollisionRadius();
            }
            if (max.Y < objectPos.Y + m_playerShip.m_Wormhole.GetCollisionRadius())
            {
                max.Y = objectPos.Y + m_playerShip.m_Wormhole.GetCollisionRadius();
            }

            // Planets and astronauts are also padded by RotationRadius, so the bounds include that
            // extra reach around their positions.
            for (int i = 0; i < m_PlanetList.Count; i++)
            {
                objectPos = m_PlanetList[i].GetPosition();
                if (min.X > objectPos.X - m_PlanetList[i].GetCollisionRadius() - m_PlanetList[i].RotationRadius)
                {
                    min.X = objectPos.X - m_PlanetList[i].GetCollisionRadius() - m_PlanetList[i].RotationRadius;
                }
                if (max.X < objectPos.X + m_PlanetList[i].GetCollisionRadius() + m_PlanetList[i].RotationRadius)
                {
                    max.X = objectPos.X + m_PlanetList[i].GetCollisionRadius() + m_PlanetList[i].RotationRadius;
                }
                if (min.Y > objectPos.Y - m_PlanetList[i].GetCollisionRadius() - m_PlanetList[i].RotationRadius)
                {
                    min.Y = objectPos.Y - m_PlanetList[i].GetCollisionRadius() - m_PlanetList[i].RotationRadius;
                }
                if (max.Y < objectPos.Y + m_PlanetList[i].GetCollisionRadius() + m_PlanetList[i].RotationRadius)
                {
                    max.Y = objectPos.Y + m_PlanetList[i].GetCollisionRadius() + m_PlanetList[i].RotationRadius;
                }
            }

            for (int i = 0; i < m_AstronaughtList.Count; i++)
            {
                objectPos = m_AstronaughtList[i].GetPosition();
                if (min.X > objectPos.X - m_AstronaughtList[i].GetCollisionRadius() - m_AstronaughtList[i].RotationRadius)
                {
                    min.X = objectPos.X - m_AstronaughtList[i].GetCollisionRadius() - m_AstronaughtList[i].RotationRadius;
                }
                if (max.X < objectPos.X + m_AstronaughtList[i].GetCollisionRadius() + m_AstronaughtList[i].RotationRadius)
                {
                    max.X = objectPos.X + m_AstronaughtList[i].GetCollisionRadius() + m_AstronaughtList[i].RotationRadius;
                }
                if (min.Y > objectPos.Y - m_AstronaughtList[i].GetCollisionRadius() - m_AstronaughtList[i].RotationRadius)
                {
                    min.Y = objectPos.Y - m_AstronaughtList[i].GetCollisionRadius() - m_AstronaughtList[i].RotationRadius;
                }
                if (max.Y < objectPos.Y + m_AstronaughtList[i].GetCollisionRadius() + m_AstronaughtList[i].RotationRadius)
                {
                    max.Y = objectPos.Y + m_AstronaughtList[i].GetCollisionRadius() + m_AstronaughtList[i].RotationRadius;
                }
            }
            // The framing point is the centre of the bounds. The running average built above is
            // replaced by this value.
            averagePos = (max + min) / 2;

            // The camera starts 20 percent of the way from the framing point toward the ship, at
            // the base height.
            cameraPosition = new Vector3(averagePos.X, averagePos.Y, startCameraPositionZ);
            startCameraPosition = cameraPosition;
            cameraPosition = m_playerShip.GetPosition() * 0.2f + startCameraPosition * 0.8f;
            cameraPosition.Z = startCameraPosition.Z;
            // The zoom factor is the largest distance from the camera to an edge of the bounds,
            // divided by the screen width or height. If the right edge is 3450 units away and
            // everything else is nearer, 3450 / 2300 = 1.5.
            float mult_finish = Math.Max(Math.Max((max.X - cameraPosition.X) / screenWidth, (cameraPosition.X - min.X) / screenWidth),
                                             Math.Max((max.Y - cameraPosition.Y) / screenHeight, (cameraPosition.Y - min.Y) / screenHeight));
            // Adds the level's viewScale and a 10 percent margin. 1.5 with viewScale 1 becomes
            // 1.65.
            mult_finish *= (data.viewScale) * 1.1f;

            // The background is scaled past the world scale by 0.4 so camera drift does not show
            // its edges. With a zoom of 1.65 and moveScale 1, the scale is 3.3 + 0.4 = 3.7.
            m_background.SetScale(new Vector3(mult_finish * (data.moveScale + 1) + 0.4f, mult_finish * (data.moveScale + 1) + 0.4f, 1));
            // With a zoom of 1.65, the camera sits at Z 4950 and the HUD works in a 2145 by 3795
            // world area. The world scale is 3.3.
            cameraPosition.Z = startCameraPositionZ * mult_finish;
            m_hud.ScreenHeight = screenHeight * mult_finish;
            m_hud.ScreenWidth = screenWidth * mult_finish;
            m_viewScale = mult_finish;
            m_worldScale = mult_finish * (data.moveScale + 1);

            m_background.SetupNebulas(data.background.nebData);
            startCameraPosition.Z = cameraPosition.Z;
            // The background is centred under the framing point at Z −400, behind the level
            // objects.
            m_background.SetPosition(new Vector3(startCameraPosition.X, startCameraPosition.Y, -400));
            // HUD, tutorial, end screen, leaderboard and sell screen are registered after the
            // world objects. The end screen and leaderboard start hidden and disabled.
            this.Components.Add(m_hud);
            this.Components.Add(m_tut);
            this.Components.Add(m_endScreen);
            m_endScreen.Visible = false;
            m_endScreen.Enabled = false;
            this.Components.Add(m_Leaderboard);
            m_Leaderboard.Visible = false;
            m_Leaderboard.Enabled = false;
            this.Components.Add(m_sellScreen);
        }

        public void ExitGame()
        {
            // In trial mode, quitting shows the upsell menu instead of closing the game.
            if (Guide.IsTrialMode)
            {
                m_menuManager.Load("Content\\Menu\\upsell_quit.xml");
            }
            else
            {
                this.Exit();
            }
        }
    }
}
