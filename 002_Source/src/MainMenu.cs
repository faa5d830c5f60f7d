/*
 * Runs the front-end menu as a drawable game component. It reads a list of entries from
 * Menu\menu.xml, lets the player move a cursor and pick one, and a pick either loads a
 * difficulty's sub-list, starts a level, or swaps in a help picture. It shares state with Game1
 * through m_gameState, m_gameType, the m_save bitmasks and InitLevel. High scores come from a
 * storage container into one LevelRecord, which Draw shows as a top-ten table. Update reads input
 * before advancing the repeat timer, and Reset returns everything to the top-level list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using System.IO;

using Microsoft.Xna.Framework.Storage;

namespace GardaRix
{
    /// <summary>
    /// This class can be added to the game as a form of GameComponent
    /// It must contains elements of DrawableComponent to work
    /// It can update values such as velocity, rotation, and position
    /// </summary>
    public class MainMenu : DrawableGameComponent
    {
        #region Constants

        /// <summary>
        /// Seconds a held direction waits before it moves the cursor again. m_timer counts time
        /// since the last move, so holding Down steps about every quarter second after the first
        /// press.
        /// </summary>
        protected const float DEBUNKED_TIME = 0.25f;
        protected const float m_threshold = 100.0f;

        #endregion

        #region Enums

        /// <summary>
        /// Chosen from the optional type element of a loaded list: the value 1 gives HelpMenu, and
        /// any other value or no element gives XmlMenu.
        /// </summary>
        protected enum MenuType
        {
            XmlMenu,
            HelpMenu
        }

        #endregion
        #region Structs

        /// <summary>
        /// One list entry. Name is the text shown. Location is what a pick acts on: a list file
        /// under the content Menu folder for top-level entries, a level file passed to InitLevel,
        /// the word exit, or a texture name under textures in help lists.
        /// </summary>
        [Serializable()]
        public struct MenuLevelData
        {
            public string Name;
            public string Location;
        }

        #endregion

        #region Variables

        /// <summary>
        /// In this class only the Set and Get methods at the end read or write these three vectors.
        /// </summary>
        protected Vector3
            m_position = Vector3.Zero, 
            m_rotation = Vector3.Zero,
            m_velocity = Vector3.Zero;

        //The texture to display
        Texture2D SpriteTexture;
        /// <summary>
        /// Area the background texture is stretched over, taken at full scale from
        /// Game1.GetTitleSafeArea in LoadContent.
        /// </summary>
        Rectangle TitleSafe;

        //SpriteBatch and model used by the menu
        SpriteBatch spriteBatch;
        protected Model m_model;
        
        //Level info of completed and selectable levels
        protected MenuLevelData[] m_levelData;
        //Selected level
        protected int m_currentSelection;
        
        
        //Stores menu difficulty selection
        protected int m_limit = -1;
        //Stores the completed info for a difficulty selection
        protected int m_complete;

        /// <summary>
        /// Seconds since the cursor last moved: Update adds each frame's time, and a move sets it
        /// back to zero.
        /// </summary>
        protected float m_timer;
        /// <summary>
        /// Previous and current snapshots make each press count once, because an action fires only
        /// when a key or button is down now and was not down in the previous frame.
        /// </summary>
        KeyboardState previous_kbState, kbState;
        GamePadState gpState;
        GamePadState previous_gpState;

        /// <summary>
        /// Decides what a pick does inside a sub-list; every LoadXMLData call that finds its file
        /// sets it again.
        /// </summary>
        MenuType m_menuType;

        /// <summary>
        /// Scores shown in the top-ten table. Loads add to it, so callers clear it first when they
        /// want only one list.
        /// </summary>
        protected LevelRecord m_levelRecord;

        #endregion

        /// <summary>
        /// Creates the score record up front, so the loaders have a target when LoadContent runs.
        /// </summary>
        public MainMenu(Game game)
            : base(game)
        {
            m_levelRecord = new LevelRecord();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Input is read before the timer grows, so the repeat checks see time up to the previous
        /// frame, and a move resets the timer before this frame's time is added.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateInput();
            base.Update(gameTime);
            m_timer += (float)gameTime.ElapsedGameTime.TotalSeconds; // increme_timer
        }

        /// <summary>
        /// Load the sprite and model
        /// </summary>
        protected override void LoadContent()
        {
            //load textures
            spriteBatch = new SpriteBatch(GraphicsDevice);
            SpriteTexture = Game.Content.Load<Texture2D>("textures\\Menu");
            // A scale of 1.0 asks Game1 for the whole title-safe area, which Draw fills with the
            // background.
            TitleSafe = ((Game1)Game).GetTitleSafeArea(1.0f);

            //menu data
            string path = Path.Combine(Game.Content.RootDirectory, "Menu\\menu.xml");
            // The top-level list is loaded first; then every difficulty list it names is read to
            // fill the all-time table.
            LoadXMLData(path);
            LoadXMLHighScoresTotal(path);
        }

        /// <summary>
        /// Replaces m_levelData and m_menuType from a list file whose LevelData root holds an
        /// optional type element and level elements, each with Name and Location children. A
        /// missing file returns at once and leaves the previous list and type in place. The file is
        /// walked twice, once to size the array and once to fill it.
        /// </summary>
        protected void LoadXMLData(string filename)
        {
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNode node = doc["LevelData"];

            // Counting starts at the first level element and takes every sibling node after it, so
            // the level elements are expected to close out LevelData.
            node = node["level"];
            int length = 0;
            // count number of levels
            while (node != null)
            {
                length++;
                node = node.NextSibling;
            }
            // The array is sized from the first pass and replaces any earlier list.
            m_levelData = new MenuLevelData[length];

            node = doc["LevelData"];
            node = node["type"];
            if(node != null)
            {
                // Convert.ToInt32 throws on text that is not a whole number.
                int temp = Convert.ToInt32(node.InnerText);
                if (temp == 1)
                {
                    m_menuType = MenuType.HelpMenu;
                }
                else m_menuType = MenuType.XmlMenu;
            }
            else m_menuType = MenuType.XmlMenu;

            // Second pass: fills one entry per counted node. A node without a Name or Location
            // child throws here.
            node = doc["LevelData"];
            node = node["level"];
            length = 0;
            // load in the level data for each
            while (node != null)
            {
                m_levelData[length] = new MenuLevelData();
                m_levelData[length].Name = node["Name"].InnerText;
                m_levelData[length].Location = node["Location"].InnerText;
                length++;
                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Adds to m_levelRecord the stored scores of every level named in a list file. It hands
        /// each level's Location to Leaderboard.LoadHighScores, together with the HighScores3.xml
        /// path inside the BlastOff storage container. Nothing is read when the file is missing or
        /// the storage device is not connected; in the second case the record is still
        /// de-duplicated and sorted.
        /// </summary>
        protected void LoadXMLHighScores(string filename)
        {
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNode node = doc["LevelData"];

            node = node["level"];
            int length = 0;
            // count number of levels
            while (node != null)
            {
                length++;
                node = node.NextSibling;
            }

            // Load storage device
            if (((Game1)Game).StorageDevice.IsConnected)
            {
                node = doc["LevelData"];
                node = node["level"];
                length = 0;

                StorageContainer container = null;

                bool success = false;
                // The loop makes at most one attempt: success ends it, and a failure logs the
                // message and breaks with success still false.
                while (!success)
                {
                    try
                    {
                        container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                        success = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                        break;
                    }
                }

                if (success)
                {
                    // load in the level data for each
                    while (node != null)
                    {
                        // Every level reads the same HighScores3.xml, passing its own Location and
                        // false as the last argument.
                        Leaderboard.LoadHighScores(m_levelRecord,
                            Path.Combine(container.Path, "HighScores3.xml"),
                            Game,
                            node["Location"].InnerText, false);
                        length++;
                        node = node.NextSibling;
                    }

                    // After Dispose, polling IsDisposed every 10 ms holds this thread until the
                    // container reports it is closed, before the record is processed.
                    container.Dispose();

                    while (!container.IsDisposed)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            
            // Sort and clean up the list
            m_levelRecord.CleanOutDoublesAdditive();
            // The record is tidied with CleanOutDoublesAdditive and then sorted on every call that
            // finds the file, whether or not anything was loaded.
            m_levelRecord.highScores.Sort();
        }

        /// <summary>
        /// Builds the all-time table. For each top-level entry it loads that entry's own list file
        /// through LoadXMLHighScores, so scores from every level of every difficulty gather in one
        /// record. An entry whose Location names no file, such as exit, adds nothing, because
        /// LoadXMLHighScores returns on a missing file.
        /// </summary>
        protected void LoadXMLHighScoresTotal(string filename)
        {
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNode node = doc["LevelData"];

            node = node["level"];
            int length = 0;
            // count number of levels
            while (node != null)
            {
                length++;
                node = node.NextSibling;
            }

            node = doc["LevelData"];
            node = node["level"];
            length = 0;
            // load in the level data for each
            while (node != null)
            {
                // Each top-level Location is resolved under the content Menu folder, the same way
                // UpdateInput resolves it on a pick.
                string path = Path.Combine(Game.Content.RootDirectory, "Menu\\" + node["Location"].InnerText);
                LoadXMLHighScores(path);
                length++;
                node = node.NextSibling;
            }

            m_levelRecord.CleanOutDoublesAdditive();
            m_levelRecord.highScores.Sort();
            // The name is set last so Draw titles the table All Time TOP 10.
            m_levelRecord.name = "All Time";
        }

        /// <summary>
        /// Copies the device render state before the sprite pass and writes it back after End, so
        /// anything drawn after the menu finds the state as it was. Rows sit at 12% of the window
        /// width and at 20% of its height plus 5% per row; for example, row 3 sits at 35%.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphicsDevice = graphicsDeviceService.GraphicsDevice;
            DrawUtils.FuckingRenderState state = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(state, graphicsDevice.RenderState);

            spriteBatch.Begin();
            spriteBatch.Draw(SpriteTexture, TitleSafe, null, Color.White);

            // In the help state only the background is drawn, and it then holds the help texture.
            if (((Game1)Game).m_gameState != GameState.HelpMenu)
            {
                int i;
                //print options
                for (i = 0; i < m_levelData.Length; i++)
                {
                    // With no limit every entry is white or gold. With a limit, only the first
                    // m_limit + 3 entries are, and the rest are drawn gray. In that range, bit i
                    // of m_complete marks entry i complete: m_complete 5 (bits 0 and 2) shows
                    // entries 0 and 2 in gold.
                    if (m_limit < 0 || i < (m_limit + 3))
                    {
                        if ((m_complete & (1 << i)) > 0)
                        {
                            spriteBatch.DrawString(
                                Game.Content.Load<SpriteFont>("Courier New"),
                                (m_levelData[i].Name != null ? m_levelData[i].Name : "") + " - Complete",
                                new Vector2(Game.Window.ClientBounds.Width * 0.12f, Game.Window.ClientBounds.Height * (0.2f+0.05f*i)), Color.Gold);
                        }
                        else
                        {
                            spriteBatch.DrawString(
                                Game.Content.Load<SpriteFont>("Courier New"),
                                m_levelData[i].Name != null ? m_levelData[i].Name : "",
                                new Vector2(Game.Window.ClientBounds.Width * 0.12f, Game.Window.ClientBounds.Height * (0.2f+0.05f*i)), Color.White);
                        }
                    }
                    else
                    {
                        spriteBatch.DrawString(
                            Game.Content.Load<SpriteFont>("Courier New"),
                            m_levelData[i].Name != null ? m_levelData[i].Name : "",
                            new Vector2(Game.Window.ClientBounds.Width * 0.12f, Game.Window.ClientBounds.Height * (0.2f+0.05f*i)), Color.Gray);
                    }
                }
                // The arrow sits at 8% of the width on the row of m_currentSelection, using the
                // same row formula.
                spriteBatch.DrawString(
                    Game.Content.Load<SpriteFont>("Courier New"),
                    "-> ",
                    new Vector2(Game.Window.ClientBounds.Width * 0.08f, Game.Window.ClientBounds.Height * (0.2f+0.05f*m_currentSelection)), Color.White);

                if (m_levelRecord.name != null)
                {
                    // The title drops any .xml part of the record name before adding TOP 10.
                    spriteBatch.DrawString(
                        Game.Content.Load<SpriteFont>("EarsBoldITCBig"),
                        m_levelRecord.name.Replace(".xml", "") + " TOP 10",
                        new Vector2(Game.Window.ClientBounds.Width * 0.5f, Game.Window.ClientBounds.Height * 0.12f), Color.White);
                }

                // Score rows start at 37% of the height and step 5% each, listing at most the
                // first ten sorted entries, with the rank at 60% of the width, the name at 65% and
                // the score at 85%.
                float position = 0.37f;
                for (int i2 = 0; i2 < m_levelRecord.highScores.Count && i2 < 10; i2++ )
                {
                    spriteBatch.DrawString(
                        Game.Content.Load<SpriteFont>("Courier New"),
                        "" + (i2+1),
                        new Vector2(Game.Window.ClientBounds.Width * 0.6f, Game.Window.ClientBounds.Height * position), Color.White);

                    spriteBatch.DrawString(
                        Game.Content.Load<SpriteFont>("Courier New"),
                        m_levelRecord.highScores[i2].name,
                        new Vector2(Game.Window.ClientBounds.Width * 0.65f, Game.Window.ClientBounds.Height * position), Color.White);

                    spriteBatch.DrawString(
                        Game.Content.Load<SpriteFont>("Courier New"),
                        "" + (m_levelRecord.highScores[i2].score),
                        new Vector2(Game.Window.ClientBounds.Width * 0.85f, Game.Window.ClientBounds.Height * position), Color.White);
                    position += 0.05f;
                }
            }

            spriteBatch.End();

            DrawUtils.CopyRenderState(graphicsDevice.RenderState, state);
        }

        /// <summary>
        /// Reads input for the menu
        /// 
        /// Up goes up
        /// Down goes down
        /// A selects
        /// </summary>
        public void UpdateInput()
        {
            // Both devices are snapshotted first, so every check below compares this frame with
            // the last one; the pad is read at Game1's m_controll_Index.
            previous_kbState = kbState;
            kbState = Keyboard.GetState();

            previous_gpState = gpState;
            gpState = GamePad.GetState(((Game1)Game).m_controll_Index);

            // Outside the help state, Enter or A picks, Space or X loads scores, Up and Down move
            // the cursor, Q exits and Escape or B resets. In the help state, any of Escape, Enter,
            // B or A closes the picture.
            if (((Game1)Game).m_gameState != GameState.HelpMenu)
            {
                if (
                    (kbState.IsKeyDown(Keys.Enter) && !previous_kbState.IsKeyDown(Keys.Enter))
                    || (gpState.Buttons.A == ButtonState.Pressed && previous_gpState.Buttons.A != ButtonState.Pressed)
                    )
                {
                    // At the top level a pick chooses a difficulty by its position. Entries 0 to 3
                    // set the matching state and game type and take that difficulty's completion
                    // bits from m_save; later entries get MenuOther with no limit. An entry whose
                    // Location is exit leaves the game before any of this.
                    if (((Game1)Game).m_gameState == GameState.MainMenu)
                    {
                        if (m_levelData[m_currentSelection].Location.Equals("exit"))
                        {
                            ((Game1)Game).ExitGame();
                            return;
                        }
                        switch (m_currentSelection)
                        {
                            case 0:
                                ((Game1)Game).m_gameState = GameState.MenuEasy;
                                ((Game1)Game).m_gameType = GameState.MenuEasy;

                                // m_limit becomes the number of set bits in the save mask. For
                                // example, easy = 0b1011 gives 3, so m_limit + 3 opens entries 0
                                // to 5.
                                m_limit = 0;
                                m_complete = ((Game1)Game).m_save.easy;
                                for (int i = 0; i < 32; i++)
                                {
                                    if ((((Game1)Game).m_save.easy & (1<<i)) != 0)
                                        m_limit++;
                                }
                                break;
                            case 1:
                                ((Game1)Game).m_gameState = GameState.MenuMedium;
                                ((Game1)Game).m_gameType = GameState.MenuMedium;

                                m_limit = 0;
                                m_complete = ((Game1)Game).m_save.med;
                                for (int i = 0; i < 32; i++)
                                {
                                    if ((((Game1)Game).m_save.med & (1<<i)) != 0)
                                        m_limit++;
                                }
                                break;
                            case 2:
                                ((Game1)Game).m_gameState = GameState.MenuHard;
                                ((Game1)Game).m_gameType = GameState.MenuHard;

                                m_limit = 0;
                                m_complete = ((Game1)Game).m_save.hard;
                                for (int i = 0; i < 32; i++)
                                {
                                    if ((((Game1)Game).m_save.hard & (1<<i)) != 0)
                                        m_limit++;
                                }
                                break;
                            case 3:
                                ((Game1)Game).m_gameState = GameState.MenuInsane;
                                ((Game1)Game).m_gameType = GameState.MenuInsane;

                                m_limit = 0;
                                m_complete = ((Game1)Game).m_save.insane;
                                for (int i = 0; i < 32; i++)
                                {
                                    if ((((Game1)Game).m_save.insane & (1<<i)) != 0)
                                        m_limit++;
                                }
                                break;
                            default:
                                ((Game1)Game).m_gameState = GameState.MenuOther;
                                ((Game1)Game).m_gameType = GameState.MenuOther;

                                m_limit = -1;
                                m_complete = 0;
                                break;
                        }

                        // The picked entry's Location names the sub-list that replaces the
                        // top-level list, and the cursor goes back to the first row.
                        string path = Path.Combine(Game.Content.RootDirectory, "Menu\\" + m_levelData[m_currentSelection].Location);
                        LoadXMLData(path);

                        m_currentSelection = 0;
                    }
                    else if (m_menuType == MenuType.XmlMenu)
                    {
                        ((Game1)Game).m_currentLevelNameMenu = m_levelData[m_currentSelection].Name;
                        //Init level based on the xml filename selected
                        //Then create a level based on the currently selected level
                        ((Game1)Game).currentLvl = (1 << m_currentSelection);
                        ((Game1)Game).InitLevel(m_levelData[m_currentSelection].Location != null ? m_levelData[m_currentSelection].Location : "Level1.xml");
                        // The level has just been started from the entry: currentLvl holds the bit
                        // for the row (row 2 gives 4), and Level1.xml stands in when Location is
                        // null. The component then stops updating and drawing.
                        Enabled = false;
                        Visible = false;
                    }
                    else if (m_menuType == MenuType.HelpMenu)
                    {
                        // In a help list the entry's Location names a texture under textures,
                        // which replaces the background until the help state is left.
                        SpriteTexture = Game.Content.Load<Texture2D>("textures\\"+m_levelData[m_currentSelection].Location);
                        ((Game1)Game).m_gameState = GameState.HelpMenu;
                    }
                }
                
                // Space or X at the top level replaces the table with the scores of every level in
                // the selected difficulty's list, titled by the entry name. Inside a sub-list it
                // adds the selected level's scores, passing true as the last argument, without
                // clearing the table first.
                if (
                    (kbState.IsKeyDown(Keys.Space) && !previous_kbState.IsKeyDown(Keys.Space))
                    || (gpState.Buttons.X == ButtonState.Pressed && previous_gpState.Buttons.X != ButtonState.Pressed)
                    )
                {
                    if (((Game1)Game).m_gameState == GameState.MainMenu)
                    {
                        m_levelRecord.highScores.Clear();
                        string path = Path.Combine(Game.Content.RootDirectory, "Menu\\" + m_levelData[m_currentSelection].Location);
                        LoadXMLHighScores(path);
                        m_levelRecord.name = m_levelData[m_currentSelection].Name;
                    }
                    else
                    {
                        if (((Game1)Game).StorageDevice.IsConnected)
                        {
                            StorageContainer container = null;

                            bool success = false;
                            // As in LoadXMLHighScores, at most one open attempt is made.
                            while (!success)
                            {
                                try
                                {
                                    container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                                    success = true;
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                                    break;
                                }
                            }

                            if (success)
                            {
                                Leaderboard.LoadHighScores(m_levelRecord,
                                    Path.Combine(container.Path, "HighScores3.xml"),
                                    Game,
                                    m_levelData[m_currentSelection].Location, true);

                                container.Dispose();

                                while (!container.IsDisposed)
                                {
                                    System.Threading.Thread.Sleep(10);
                                }
                            }
                        }
                    }
                }

                // Down fires on a fresh press, or on a held key, pad button or stick once more
                // than DEBUNKED_TIME has passed since the last move. The stick counts as down
                // below -0.05. Moving past the last row is wrapped by the modulo at the end of
                // this method.
                if (
                    (kbState.IsKeyDown(Keys.Down) && !(previous_kbState.IsKeyDown(Keys.Down) && m_timer <= DEBUNKED_TIME))
                    || (gpState.DPad.Down == ButtonState.Pressed &&
                        (previous_gpState.DPad.Down != ButtonState.Pressed || m_timer > DEBUNKED_TIME))
                    || (gpState.ThumbSticks.Left.Y < -0.05f && (m_timer > DEBUNKED_TIME || previous_gpState.ThumbSticks.Left.Y > -0.05f))
                    )
                {
                    m_timer = 0.0f;
                    m_currentSelection += 1;
                }

                // Up mirrors Down, with the stick counted as up above 0.05.
                if (
                    (kbState.IsKeyDown(Keys.Up) && !(previous_kbState.IsKeyDown(Keys.Up) && m_timer <= DEBUNKED_TIME))
                    || (gpState.DPad.Up == ButtonState.Pressed &&
                        (previous_gpState.DPad.Up != ButtonState.Pressed || m_timer > DEBUNKED_TIME))
                    || (gpState.ThumbSticks.Left.Y > 0.05f && (m_timer > DEBUNKED_TIME || previous_gpState.ThumbSticks.Left.Y < 0.05f))
                    )
                {
                    m_timer = 0.0f;
                    m_currentSelection -= 1;
                    // Going up from row 0 wraps to the last open row: the list end when there is
                    // no limit, else min(m_limit + 3, length) - 1. For example, m_limit 2 with 10
                    // entries gives row 4.
                    if (m_currentSelection < 0)
                    {
                        if (m_limit < 0)
                        {
                            m_currentSelection = m_levelData.Length - 1;
                        }
                        else
                        {
                            m_currentSelection = (m_limit + 3 > m_levelData.Length ? m_levelData.Length : m_limit + 3) - 1;
                        }
                    }
                }

                if (kbState.IsKeyDown(Keys.Q) && !previous_kbState.IsKeyDown(Keys.Q))
                {
                    ((Game1)Game).ExitGame();
                }

                if (
                    (kbState.IsKeyDown(Keys.Escape) && !previous_kbState.IsKeyDown(Keys.Escape))
                    || (gpState.Buttons.B == ButtonState.Pressed && previous_gpState.Buttons.B != ButtonState.Pressed)
                    )
                {
                    // Escape or B rebuilds the top-level list through Reset.
                    Reset();
                }
            }
            else
            {
                if (
                    (kbState.IsKeyDown(Keys.Escape) && !previous_kbState.IsKeyDown(Keys.Escape))
                    || (kbState.IsKeyDown(Keys.Enter) && !previous_kbState.IsKeyDown(Keys.Enter))
                    || (gpState.Buttons.B == ButtonState.Pressed && previous_gpState.Buttons.B != ButtonState.Pressed)
                    || (gpState.Buttons.A == ButtonState.Pressed && previous_gpState.Buttons.A != ButtonState.Pressed)
                    )
                {
                    // Leaving help restores the menu background and sets MenuOther; the help list
                    // stays in m_levelData.
                    SpriteTexture = Game.Content.Load<Texture2D>("textures\\menu");
                    ((Game1)Game).m_gameState = GameState.MenuOther;
                }
            }

            // Keeps the cursor inside the open rows. With 6 entries and no limit, row 6 becomes 0;
            // with m_limit 0 only rows 0 to 2 are open, so row 3 becomes 0. This is skipped until
            // a list has loaded.
            if (m_levelData != null)
            {
                if (m_limit < 0)
                {
                    m_currentSelection = Math.Abs(m_currentSelection % m_levelData.Length);
                }
                else
                {
                    
                    m_currentSelection = Math.Abs(m_currentSelection % (m_limit + 3 > m_levelData.Length ? m_levelData.Length : m_limit + 3));
                }
                
            }
        }

        /// <summary>
        /// Reset menu
        /// </summary>
        public void Reset()
        {
            //force difficulty selection
            m_limit = -1;
            // Clearing the limit and the completion bits returns the menu to an unrestricted list.
            m_complete = 0;

            // A fresh input snapshot is taken, so the next UpdateInput compares against the state
            // at reset time.
            previous_kbState = kbState;
            kbState = Keyboard.GetState();

            previous_gpState = gpState;
            gpState = GamePad.GetState(((Game1)Game).m_controll_Index);

            //Reload menu
            SpriteTexture = Game.Content.Load<Texture2D>("textures\\Menu");
            // The table is emptied before LoadXMLHighScoresTotal refills it with all-time scores,
            // and the state is set to MainMenu before the top-level list reloads.
            m_levelRecord.highScores.Clear();
            string path = Path.Combine(Game.Content.RootDirectory, "Menu\\menu.xml");
            ((Game1)Game).m_gameState = GameState.MainMenu;
            LoadXMLData(path);
            LoadXMLHighScoresTotal(path);
            // The cursor returns to the first row of the reloaded list.
            m_currentSelection = 0;
        }

        /// <summary>
        /// Set position 
        /// </summary>
        /// <param name="pos"> Position Vector3 </param>
        public void SetPosition(Vector3 pos) { m_position = pos; }

        /// <summary>
        /// Set rotation 
        /// </summary>
        /// <param name="rot"> Rotation Vector3 </param>
        public void SetRotation(Vector3 rot) { m_rotation = rot; }

        /// <summary>
        /// Set velocity 
        /// </summary>
        /// <param name="vel"> Velocity Vector3 </param>
        public void SetVelocity(Vector3 vel) { m_velocity = vel; }

        /// <summary>
        /// Get position 
        /// </summary>
        /// <returns> Position Vector3 </returns>
        public Vector3 GetPosition() { return m_position; }

        /// <summary>
        /// Get rotation 
        /// </summary>
        /// <returns> Rotation Vector3 </returns>
        public Vector3 GetRotation() { return m_rotation; }

        /// <summary>
        /// Get velocity 
        /// </summary>
        /// <returns> Velocity Vector3 </returns>
        public Vector3 GetVelocity() { return m_velocity; }
        
    }
}
