/*
 * Runs the game's front-end menus as a drawable component. Each menu screen is an XML file whose
 * widget nodes become widgets of a fresh Menu, and the menu widget reports back through four
 * callbacks: item select, screen change, slider and veto. LoadContent reads the difficulty tiers
 * from Menu/menu.xml. Picking a tier loads that tier's level list and saved high scores and marks
 * each level from the save bitmasks; the level screen then shows stars and best scores. Picking a
 * level there hands its location to the game and hides the menu. Volume sliders edit the saved
 * 0–255 values, so Init must run before any slider request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace GardaRix
{
    public class MenuManager : DrawableGameComponent
    {        
        /// <summary>
        /// One difficulty tier read from the LevelData file by LoadXMLData: Name is the label shown
        /// on the start screen and matched against "Easy", "Medium" and so on, and Location is a
        /// level-list file under the Menu content folder.
        /// </summary>
        [Serializable()]
        public struct MenuLevelData
        {
            public string Name;
            public string Location;
        }

        /// <summary>
        /// Step added to or taken from a 0–255 volume per slider request, so one press from 254
        /// gives 257, which is then clamped to 255.
        /// </summary>
        const int SLIDER_CHANGE_SPEED = 3;
        const int DEFAULT_MUS_VOLUME = 128;
        const int DEFAULT_SFX_VOLUME = 192;

        /// <summary>
        /// Turns a saved 0–255 volume into the category gain: 128 gives 0.5, 192 gives 0.75 and 255
        /// gives about 0.996, so full volume is never quite 1.0.
        /// </summary>
        const float MUS_MULTIPLIER = 1.0f / 256.0f;
        const float SFX_MULTIPLIER = 1.0f / 256.0f;

        public Menu m_menu = null;

        private ContentManager m_content = null;
        private SpriteBatch m_batch = null;
        private Game m_game = null;
        /// <summary>
        /// Filled by LoadXMLData and indexed by the selected item of the start menu; it stays null
        /// if the file is missing, and m_levels then stays 0.
        /// </summary>
        MenuLevelData[] m_levelData = null;
        int m_levels;
        string m_nextName = "";

        /// <summary>
        /// Completion grade of one level, chosen in SetActiveMenuItems; the medal values start at 2
        /// and follow Complete = 1 in declaration order.
        /// </summary>
        enum LevelState
        {
            LevelState_None = 0,
            LevelState_Complete = 1,
            LevelState_Complete_Brick,
            LevelState_Complete_Gold,
            LevelState_Complete_Silver,
            LevelState_Complete_Bronze
        }

        /// <summary>
        /// One row of the level-select screen, rebuilt by LoadLevel each time a tier is picked.
        /// </summary>
        class LevelInfo
        {
            /// <summary>
            /// Text shown in the menu; SetActiveMenuItems may replace it with a placeholder, while
            /// DisplayName keeps the real name that is passed to the game when the level starts.
            /// </summary>
            public string name;
            public string DisplayName;
            public string location;
            public LevelState state;
            /// <summary>
            /// Passed to the level menu as the item's availability flag.
            /// </summary>
            public bool active;

            //leaderboard
            public string highScoreName;
            /// <summary>
            /// Best score from the loaded high-score table; it stays 0 and highScoreName stays null
            /// when no record matches this level.
            /// </summary>
            public float score;

            public LevelInfo()
            {
                name = null;
                location = null;
                state = LevelState.LevelState_None;
                active = false;

                highScoreName = null;
                score = 0;
            }
        }

        /// <summary>
        /// Kept in the same order as the level nodes, so position i lines up with bit i of the save
        /// masks and with the selected item index of the level menu.
        /// </summary>
        private List<LevelInfo> m_levelInfo;

        private AudioCategory musicCategory, soundCategory;

        /// <summary>
        /// Gates Update of the menu; cleared together with m_visible once a level starts, and set
        /// again by Load.
        /// </summary>
        private bool m_enabled = false;
        private bool m_visible = true;
        /// <summary>
        /// True only while the level-select screen is shown, so the default branch of
        /// MenuItem_Select starts a level only from that screen.
        /// </summary>
        private bool m_loadLevel = false;
        private string m_title;
        private bool m_loadNext;

        protected LevelRecordTable m_levelRecords;

        /// <summary>
        /// Index of the level last started; LoadNext moves it on by one.
        /// </summary>
        public int m_selection;

        /// <summary>
        /// Last volume test cue; it is replaced only after it stops playing, so repeated slider
        /// steps do not stack sounds.
        /// </summary>
        Cue sfxCue;

        public MenuManager(Game game)
            : base(game)
        {
            // Menu widgets load their assets through this separate manager rooted at Content,
            // while star textures come from the game's own Content manager.
            m_content = new ContentManager(game.Services, "Content");
            m_game = game;
            m_levels = 0;
            m_levelInfo = new List<LevelInfo>();
            m_enabled = false;
            m_visible = true;
            m_loadLevel = false;
            m_levelRecords = new LevelRecordTable();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Must be called before any slider request, because it sets the two audio categories and
        /// the cue the slider code uses. It also applies the saved volumes at once, so a saved
        /// sound volume of 192 starts the default category at 0.75.
        /// </summary>
        public void Init(AudioEngine engine)
        {
            musicCategory = engine.GetCategory("Music");
            musicCategory.SetVolume(MUS_MULTIPLIER * ((Game1)base.Game).m_save.musicVolume);
            soundCategory = engine.GetCategory("Default");
            soundCategory.SetVolume(SFX_MULTIPLIER * ((Game1)base.Game).m_save.soundVolume);
            sfxCue = ((Game1)base.Game).soundBank.GetCue("VolumeTest");
        }


        /// <summary>
        /// The SpriteBatch must exist before any Load call, since CreateMenuWidget hands m_batch to
        /// every widget it builds.
        /// </summary>
        protected override void LoadContent()
        {
            m_batch = new SpriteBatch(GraphicsDevice);
            string fileName = System.IO.Path.Combine(Game.Content.RootDirectory, "Menu/menu.xml");
            LoadXMLData(fileName);
        }

        /// <summary>
        /// The menu is updated only while enabled but drawn whenever visible; both flags drop
        /// together when a level starts.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (m_enabled)
            {
                if (m_menu != null)
                {
                    m_menu.Update(gameTime);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_visible)
            {
                if (m_menu != null)
                {
                    m_menu.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Replaces the current screen: every call builds a new Menu from the named file and resets
        /// m_loadLevel, so Menu_Change must set that flag again after calling this.
        /// </summary>
        public void Load(string name)
        {
            if (name == null)
            {
                new System.ArgumentNullException("name", "The name parameter cannot be null.");
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                // Backslash paths from the menu files are rewritten with forward slashes before
                // opening.
                StreamReader stream = File.OpenText(name.Replace('\\', '/'));
                string file = stream.ReadToEnd();
                doc.LoadXml(file);

                stream.Close();
                stream.Dispose();
            }
            catch
            {
            }

            // Built before parsing is checked, so the previous screen's widgets are discarded even
            // when the file could not be read.
            m_menu = new Menu();

            if (doc != null)
            {
                // first select "menu" child nodes (widgets) from xml file
                XmlNode widgetsNode = doc["menu"]; /* "menu" - this name must be used in the xml files !! */
                // Starts at the first widget child of the menu root and walks every following
                // sibling, so each node after it is treated as a widget node.
                widgetsNode = widgetsNode["widget"];
                while (widgetsNode != null)
                {
                    CreateMenuWidget(widgetsNode);
                    widgetsNode = widgetsNode.NextSibling;
                }
            }

            m_enabled = true;
            m_visible = true;
            m_loadLevel = false;
        }

        /// <summary>
        /// Builds one widget from its type attribute; a type not listed here adds nothing to the
        /// menu.
        /// </summary>
        private void CreateMenuWidget(XmlNode node)
        {
            XmlAttributeCollection attribs = node.Attributes;
            string type = node.Attributes["type"].Value;
            switch (type)
            {
                case "background":
                    {
                        m_menu.Add(new MenuWidget_Background(node, m_content, m_batch, m_game));
                        break;
                    }

                case "cheat":
                    {
                        m_menu.Add(new MenuWidget_Cheat(node, m_content, m_batch, m_game));
                        break;
                    }

                // Only the menu widget is wired to this class, through the select, screen change,
                // slider and veto callbacks, which is how user input reaches MenuItem_Select,
                // Menu_Change, Menu_SliderRequest and MenuVeto.
                case "menu":
                    {
                        m_menu.Add(new MenuWidget_Menu(node, m_content, m_batch, m_game, new MenuWidget_Menu.MenuSelectDelegate(MenuItem_Select),
                            new MenuWidget_Menu.MenuChangeDelegate(Menu_Change), new MenuWidget_Menu.MenuSliderDelegate(Menu_SliderRequest),
                            new MenuWidget_Menu.MenuVetoDelegate(MenuVeto)));
                        break;
                    }

                case "text":
                    {
                        m_menu.Add(new MenuWidget_Text(node, m_content, m_batch, m_game));
                        break;
                    }

                case "image":
                    {
                        m_menu.Add(new MenuWidget_Image(node, m_content, m_batch, m_game));
                        break;
                    }
            }
        }

        /// <summary>
        /// Called when a tier is picked: the selected item of the current menu indexes m_levelData,
        /// so the start screen's items must be in the same order as the tiers in menu.xml. It reads
        /// high scores if a storage device is connected, then rebuilds m_levelInfo from that tier's
        /// level file.
        /// </summary>
        private void LoadLevel()
        {
            MenuWidget_Menu pMenu = m_menu.GetMenuWidget();
            int level = pMenu.Selected();
            StorageContainer mContainer = null;

            // Open a storage container.
            if (((Game1)base.Game).StorageDevice.IsConnected)
            {
                bool complete = false;

                // The loop body runs at most once: a successful open sets complete, and a failure
                // breaks out with complete still false, which skips the high-score load.
                while (!complete)
                {
                    try
                    {
                        mContainer = ((Game1)base.Game).StorageDevice.OpenContainer("BlastOff");
                        complete = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                        break;
                    }
                }

                if (complete)
                {
                    // Loads every saved high-score table from HighScores3.xml in the container
                    // into m_levelRecords before the level nodes are matched against it.
                    Leaderboard.LoadHighScoresAll(m_levelRecords, System.IO.Path.Combine(mContainer.Path, "HighScores3.xml"), base.Game, "", true);
                    mContainer.Dispose();

                    // Waits in 10 ms steps until the container reports it is disposed, before the
                    // level file is read.
                    while (!mContainer.IsDisposed)
                    {
                        Thread.Sleep(10);
                    }
                }
            }

            string fileName = System.IO.Path.Combine(Game.Content.RootDirectory, "Menu/" + m_levelData[level].Location);
            XmlDocument doc = new XmlDocument();

            doc.Load(fileName);

            // Cleared so that picking another tier never leaves rows from the previous tier
            // behind.
            m_levelInfo.Clear();

            XmlNode node = doc["LevelData"];
            node = node["level"];
            while (node != null)
            {
                LevelInfo level_info = new LevelInfo();
                level_info.name = node["Name"].InnerText;
                // Both fields start from the same Name text; only name may later be overwritten
                // with a placeholder.
                level_info.DisplayName = node["Name"].InnerText;
                level_info.location = node["Location"].InnerText;

                foreach (LevelRecord rec in m_levelRecords.table)
                {
                    // A record matches when its name equals the level's Location text; if several
                    // records match, the last one found wins.
                    if (level_info.location.Equals(rec.name))
                    {
                        for (int i = 0; i < rec.highScores.Count; ++i)
                        {
                            // Takes the first entry in the record's list whose name is not this
                            // fixed one, so entries under that name never appear as a level's best
                            // score.
                            if (!rec.highScores[i].name.Equals("Ixrero"))
                            {
                                level_info.highScoreName = rec.highScores[i].name;
                                level_info.score = rec.highScores[i].score;
                                break;
                            }
                        }
                    }
                }

                m_levelInfo.Add(level_info);

                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Each int is a bitmask in which bit i refers to level i of m_levelInfo. A level takes the
        /// first set bit in the order brick, gold, silver, bronze, plain save. For example, with
        /// gold = 4 and save = 5, level 0 becomes Complete and level 2 becomes Gold. maxShow of -1
        /// means no trial limit; otherwise only levels below maxShow may be played.
        /// </summary>
        private void SetActiveMenuItems(int saveBits, int brickBits, int goldBits, int silverBits,
            int bronzeBits, int maxShow)
        {
            bool bTrial = true;

            if (maxShow == -1)
            {
                bTrial = false;
            }

            // Runs in step with the foreach, so the position in m_levelInfo is the bit number
            // tested in every mask.
            int index = 0;

            int save = saveBits;
            int brick = brickBits;
            int gold = goldBits;
            int silver = silverBits;
            int bronze = bronzeBits;

            int totalComplete = 0;

            foreach (LevelInfo level in m_levelInfo)
            {
                if ((brick & (1 << index)) > 0)
                {
                    level.state = LevelState.LevelState_Complete_Brick;
                    level.active = true;
                    totalComplete++;
                }
                else if ((gold & (1 << index)) > 0)
                {
                    level.state = LevelState.LevelState_Complete_Gold;
                    level.active = true;
                    totalComplete++;
                }
                else if ((silver & (1 << index)) > 0)
                {
                    level.state = LevelState.LevelState_Complete_Silver;
                    level.active = true;
                    totalComplete++;
                }
                else if ((bronze & (1 << index)) > 0)
                {
                    level.state = LevelState.LevelState_Complete_Bronze;
                    level.active = true;
                    totalComplete++;
                }
                else if ((save & (1 << index)) > 0)
                {
                    level.state = LevelState.LevelState_Complete;
                    level.active = true;
                    totalComplete++;
                }
                else
                {
                    level.state = LevelState.LevelState_None;
                    level.active = false;
                }

                index++;
            }

            // In trial mode up to three locked levels below maxShow are opened. Any level at or
            // past maxShow, cleared or not, is locked and renamed, and with maxShow 1 only level 0
            // can be played.
            if (bTrial)
            {
                int nowShow = 0;

                for (int i = 0; i < m_levelInfo.Count; i++)
                {
                    if (m_levelInfo[i].active == false)
                    {
                        // 3 locations avail so far
                        if (nowShow < 3 && i < maxShow)
                        {
                            m_levelInfo[i].active = true;
                            nowShow++;
                        }
                        else if (i >= maxShow)
                        {
                            m_levelInfo[i].name = "unavailable in trial";
                        }
                        else
                        {
                            m_levelInfo[i].name = "????";
                        }
                    }
                    else if (i >= maxShow)
                    {
                        m_levelInfo[i].active = false;
                        m_levelInfo[i].name = "unavailable in trial";
                    }
                }
            }
            else
            {
                // Outside trial mode the first three locked levels in list order are opened on top
                // of the cleared ones, and the rest keep a hidden name. For example, with levels 0
                // and 1 cleared out of six, levels 2 to 4 open and level 5 shows "????".
                int nowShow = 0;

                for (int i = 0; i < m_levelInfo.Count; i++)
                {
                    if (m_levelInfo[i].active == false)
                    {
                        if (nowShow < 3)
                        {
                            m_levelInfo[i].active = true;
                            nowShow++;
                        }
                        else
                        {
                            m_levelInfo[i].name = "????";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used for the custom tier, where no save bits are read, so every level keeps its real
        /// name and state None.
        /// </summary>
        private void ActivateAllMenuItems()
        {
            foreach (LevelInfo level in m_levelInfo)
            {
                level.active = true;
            }
        }

        /// <summary>
        /// Starts the level after the last one started; the caller must make sure another entry
        /// exists, since the List indexer throws past the end. currentLvl gets the single bit for
        /// the new index, in the same layout as the save masks.
        /// </summary>
        public void LoadNext()
        {
            m_selection++;

            ((Game1)base.Game).m_currentLevelNameMenu =
                m_levelInfo[m_selection].DisplayName;

            ((Game1)base.Game).currentLvl = 1 << m_selection;

            ((Game1)base.Game).InitLevel(m_levelInfo[m_selection].location);

            m_enabled = false;
            m_visible = false;
        }

        /// <summary>
        /// Always returns false whatever the item, including the one case listed.
        /// </summary>
        public bool MenuVeto(string item)
        {
            switch (item)
            {
                case "live guide":
                    break;


            }
            return false;
        }

        /// <summary>
        /// Handles the action string of the chosen menu item and always returns false. A tier name
        /// fills m_levelInfo and m_title, which the level-select screen later reads in Menu_Change.
        /// Any other string starts the chosen level, but only while that screen is showing.
        /// </summary>
        public bool MenuItem_Select(string item)
        {
            switch (item)
            {
                case "SAVE_AREA":
                    {
                        ((Game1)m_game).StorageDevice = null;
                        // Clears the game's storage device and then reads the property back into a
                        // local.
                        StorageDevice device = ((Game1)m_game).StorageDevice;
                        break;
                    }

                case "MARKETPLACE":
                    {
                        SignedInGamer signedGamer = null;
                        // Looks for the signed-in gamer on the controlling pad; if several match,
                        // the last one in the list is used.
                        for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                        {
                            if (((Game1)m_game).m_controll_Index == Gamer.SignedInGamers[i].PlayerIndex)
                            {
                                signedGamer = Gamer.SignedInGamers[i];
                            }
                        }

                        if (signedGamer != null)
                        {
                            // The marketplace opens only for a Live sign-in with purchase rights;
                            // every other case shows a one-button message box with no callback.
                            if (signedGamer.IsSignedInToLive && signedGamer.Privileges.AllowPurchaseContent)
                            {
                                Guide.ShowMarketplace(((Game1)m_game).m_controll_Index);
                            }
                            else
                            {
                                List<string> buttons = new List<string>();
                                buttons.Add("Ok");

                                Guide.BeginShowMessageBox(
                                    ((Game1)m_game).m_controll_Index,
                                    "Error Incorrect Privilages",
                                    "The account signed in does not have the required privilages. Please sign in with another account.",
                                    buttons,
                                    0,
                                    MessageBoxIcon.Alert,
                                    null,
                                    null
                                    );
                            }
                        }
                        else
                        {
                            List<string> buttons = new List<string>();
                            buttons.Add("Ok");

                            Guide.BeginShowMessageBox(
                                ((Game1)m_game).m_controll_Index,
                                "Error Not signed in",
                                "You are not signed in to buy this game please sign in with a XBox Live account.",
                                buttons,
                                0,
                                MessageBoxIcon.Alert,
                                null,
                                null
                                );
                        }
                        break;
                    }

                case "QUIT":
                    {
                        ((Game1)m_game).ExitGame();
                        break;
                    }

                case "FORCEQUIT":
                    {
                        m_game.Exit();
                        break;
                    }

                case "SELECT_PROFILE":
                    {
                        break;
                    }

                // Easy and Insane pass -1, so trial limits never apply to them.
                case "Easy":
                    {
                        ((Game1)m_game).m_gameType = GameState.MenuEasy;
                        LoadLevel();
                        SetActiveMenuItems(((Game1)m_game).m_save.easy, ((Game1)m_game).m_save.easyBrick, ((Game1)m_game).m_save.easyGold,
                            ((Game1)m_game).m_save.easySilver, ((Game1)m_game).m_save.easyBronze, -1);

                        m_title = item;
                        break;
                    }

                case "Medium":
                    {
                        ((Game1)m_game).m_gameType = GameState.MenuMedium;
                        // In trial mode Medium offers its first three levels and Hard only its
                        // first one; outside trial both pass -1.
                        int maxShow = -1;
                        if (Guide.IsTrialMode)
                        {
                            maxShow = 3;
                        }
                        LoadLevel();
                        SetActiveMenuItems( ((Game1)m_game).m_save.med, ((Game1)m_game).m_save.medBrick, ((Game1)m_game).m_save.medGold,
                            ((Game1)m_game).m_save.medSilver, ((Game1)m_game).m_save.medBronze, maxShow);

                        m_title = item;
                        break;
                    }

                case "Hard":
                    {
                        ((Game1)m_game).m_gameType = GameState.MenuHard;
                        int maxShow = -1;
                        if (Guide.IsTrialMode)
                        {
                            maxShow = 1;
                        }
                        LoadLevel();
                        SetActiveMenuItems( ((Game1)m_game).m_save.hard, ((Game1)m_game).m_save.hardBrick,
                            ((Game1)m_game).m_save.hardGold, ((Game1)m_game).m_save.hardSilver, ((Game1)m_game).m_save.hardBronze, maxShow);
                        m_title = item;
                        break;
                    }

                case "Insane":
                    {
                        ((Game1)m_game).m_gameType = GameState.MenuInsane;
                        LoadLevel();
                        SetActiveMenuItems( ((Game1)m_game).m_save.insane, ((Game1)m_game).m_save.insaneBrick,
                            ((Game1)m_game).m_save.insaneGold, ((Game1)m_game).m_save.insaneSilver, ((Game1)m_game).m_save.insaneBronze, -1);
                        m_title = item;
                        break;
                    }

                // The custom tier reads no save masks: every level is opened and keeps state None,
                // so no stars are drawn.
                case "Custom":
                    {
                        ((Game1)m_game).m_gameType = GameState.MenuOther;
                        LoadLevel();
                        ActivateAllMenuItems();

                        m_title = item;
                        break;
                    }

                default:

                    // Set only after the level-select screen has been filled, so an unknown item
                    // on any other screen only reaches the trace line below.
                    if (m_loadLevel == true)
                    {
                        MenuWidget_Menu level = m_menu.GetMenuWidget();
                        // The selected index of the level menu indexes m_levelInfo directly, which
                        // holds because both were built in the same order.
                        int selected = level.Selected();

                        m_selection = selected;

                        ((Game1)base.Game).m_currentLevelNameMenu =
                            m_levelInfo[selected].DisplayName;

                        ((Game1)base.Game).currentLvl = 1 << selected;

                        ((Game1)base.Game).InitLevel(m_levelInfo[selected].location);

                        m_enabled = false;
                        m_visible = false;

                        // Picks the song by tier, 0 to 3 from Easy to Insane; the custom tier
                        // matches no case and starts no song here.
                        switch (((Game1)m_game).m_gameType)
                        {
                            case GameState.MenuEasy:
                                {
                                    ((Game1)m_game).PlaySong(0);
                                    break;
                                }
                            case GameState.MenuMedium:
                                {
                                    ((Game1)m_game).PlaySong(1);
                                    break;
                                }
                            case GameState.MenuHard:
                                {
                                    ((Game1)m_game).PlaySong(2);
                                    break;
                                }
                            case GameState.MenuInsane:
                                {
                                    ((Game1)m_game).PlaySong(3);
                                    break;
                                }
                        }
                    }

                    // Reached for every string that no case matched, including level picks that
                    // were just started.
                    System.Diagnostics.Trace.WriteLine("Unsuported menu item in selected delegate: " + item);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Called with the file path of the next screen: it loads that screen, then fills its menu
        /// widget when the path is the start screen or the level screen. The match is by exact
        /// string, backslashes included, so any other spelling of these paths gets no items.
        /// </summary>
        public void Menu_Change(string name)
        {
            System.Diagnostics.Trace.WriteLine("Loading " + name);

            Load(name);
            m_loadLevel = false;

            switch (name)
            {
                case "Content\\Menu\\gsg_menu_start.xml":
                    {
                        MenuWidget_Menu level = m_menu.GetMenuWidget();

                        // Adds one item per tier from menu.xml, each leading to the level screen,
                        // with its availability worked out below.
                        for (int i = 0; i < m_levels; i++)
                        {
                            bool available = true;

                            if (m_levelData[i].Name == "Insane")
                            {
                                // A tier mask counts as cleared only when its value is at least
                                // 4095 (binary 111111111111), since then value + 1 is no longer
                                // below 4096. Insane needs Easy, Medium and Hard cleared, Hard
                                // needs Easy and Medium, and Medium needs Easy.
                                if (((Game1)base.Game).m_save.easy + 1 < 4096
                                    || ((Game1)base.Game).m_save.med + 1 < 4096
                                    || ((Game1)base.Game).m_save.hard + 1 < 4096)
                                {
                                    available = false;
                                }
                            }


                            if (m_levelData[i].Name == "Hard")
                            {
                                if (((Game1)base.Game).m_save.easy + 1 < 4096
                                    || ((Game1)base.Game).m_save.med + 1 < 4096)
                                {
                                    available = false;
                                }
                            }

                            if (m_levelData[i].Name == "Medium")
                            {
                                if (((Game1)base.Game).m_save.easy + 1 < 4096)
                                {
                                    available = false;
                                }
                            }

                            // In trial mode Medium and Hard are always locked, whatever the save
                            // says.
                            if (Guide.IsTrialMode)
                            {
                                if (m_levelData[i].Name == "Hard")
                                {
                                    available = false;
                                }
                                if (m_levelData[i].Name == "Medium")
                                {
                                    available = false;
                                }
                            }

                            level.AddMenuItem(m_levelData[i].Name, m_levelData[i].Name, "Content\\Menu\\gsg_menu_level.xml",
                                available);

                        }

                        break;
                    }
                case "Content\\Menu\\gsg_menu_level.xml":
                    {
                        // Expects m_levelInfo and m_title to have been set by the tier case of
                        // MenuItem_Select; it adds one item per level in list order.
                        MenuWidget_Menu level = m_menu.GetMenuWidget();

                        int index = 0;
                        foreach (LevelInfo sublevel in m_levelInfo)
                        {
                            Texture2D texture = null;

                            switch (sublevel.state)
                            {
                                case LevelState.LevelState_Complete_Brick:
                                    {
                                        texture = base.Game.Content.Load<Texture2D>("Textures\\hbstar");
                                        break;
                                    }
                                case LevelState.LevelState_Complete_Gold:
                                    {
                                        texture = base.Game.Content.Load<Texture2D>("Textures\\goldstar");
                                        break;
                                    }
                                case LevelState.LevelState_Complete_Silver:
                                    {
                                        texture = base.Game.Content.Load<Texture2D>("Textures\\silverstar");
                                        break;
                                    }
                                case LevelState.LevelState_Complete_Bronze:
                                    {
                                        texture = base.Game.Content.Load<Texture2D>("Textures\\bronzestar");
                                        break;
                                    }
                                // A level that is only saved as complete, with no medal bit, also
                                // shows the bronze star.
                                case LevelState.LevelState_Complete:
                                    {
                                        texture = base.Game.Content.Load<Texture2D>("Textures\\bronzestar");
                                        break;
                                    }
                            }

                            // Levels with state None are added as plain text, with no icon and no
                            // score.
                            if (texture == null)
                            {
                                level.AddMenuItem(sublevel.name, sublevel.name, null, m_levelInfo[index].active);
                            }
                            else
                            {
                                string msg0 = null;
                                Vector2 pos0 = new Vector2();
                                string msg1 = null;
                                Vector2 pos1 = new Vector2();
                                // With no matching high score both strings stay null at zero
                                // positions. Otherwise the name goes at x 500 and the score, cut
                                // to a whole number, at x 800, so a score of 1234.9 shows as
                                // "1234".
                                if (sublevel.highScoreName != null)
                                {
                                    msg0 = sublevel.highScoreName;
                                    pos0.X = 500.0f;
                                    msg1 = ""+(int)sublevel.score;
                                    pos1.X = 800.0f;
                                }
                                // The star is drawn 64 units to the left of the item, at 32 by 32.
                                level.AddMenuItem(sublevel.name, sublevel.name, null
                                    , m_levelInfo[index].active, texture, new Vector2(-64.0f, 0.0f)
                                                , new Vector2(32.0f, 32.0f), msg0, pos0, msg1, pos1);
                            }
                            index++;
                        }
                        // Set after Load cleared it, which enables the level-start branch of
                        // MenuItem_Select.
                        m_loadLevel = true;
                        // Text widget 0 of the level screen gets the tier name saved when the tier
                        // was picked.
                        MenuWidget_Text title = m_menu.GetTextWidget(0);
                        title.ChangeText(m_title);
                        break;
                    }
            }
        }
        /// <summary>
        /// Answers the slider widget for the two volume sliders. A get request returns the saved
        /// 0–255 value, while up and down change it by 3, clamp it to 0–255, push it to the audio
        /// category, and return 0. Unknown names and requests also return 0.
        /// </summary>
        private int Menu_SliderRequest(string name, MenuWidget_Menu.SliderRequest request)
        {
            switch (name)
            {
                case "MUS_VOLUME":
                    {
                        switch (request)
                        {
                            case MenuWidget_Menu.SliderRequest.SliderRequest_GetValue:
                                {
                                    return ((Game1)base.Game).m_save.musicVolume;
                                }

                            case MenuWidget_Menu.SliderRequest.SliderRequest_ValueUp:
                                {
                                    ((Game1)base.Game).m_save.musicVolume += SLIDER_CHANGE_SPEED;
                                    if (((Game1)base.Game).m_save.musicVolume > 255)
                                    {
                                        ((Game1)base.Game).m_save.musicVolume = 255;
                                    }
                                    musicCategory.SetVolume(MUS_MULTIPLIER * ((Game1)base.Game).m_save.musicVolume);
                                    break;
                                }

                            case MenuWidget_Menu.SliderRequest.SliderRequest_ValueDown:
                                {
                                    ((Game1)base.Game).m_save.musicVolume -= SLIDER_CHANGE_SPEED;
                                    if (((Game1)base.Game).m_save.musicVolume < 0)
                                    {
                                        ((Game1)base.Game).m_save.musicVolume = 0;
                                    }
                                    musicCategory.SetVolume(MUS_MULTIPLIER * ((Game1)base.Game).m_save.musicVolume);
                                    break;
                                }
                        }

                        break;
                    }

                case "SFX_VOLUME":
                    {
                        switch (request)
                        {
                            case MenuWidget_Menu.SliderRequest.SliderRequest_GetValue:
                                {
                                    return ((Game1)base.Game).m_save.soundVolume;
                                }

                            case MenuWidget_Menu.SliderRequest.SliderRequest_ValueUp:
                                {
                                    ((Game1)base.Game).m_save.soundVolume += SLIDER_CHANGE_SPEED;
                                    if (((Game1)base.Game).m_save.soundVolume > 255)
                                    {
                                        ((Game1)base.Game).m_save.soundVolume = 255;
                                    }
                                    soundCategory.SetVolume(SFX_MULTIPLIER * ((Game1)base.Game).m_save.soundVolume);

                                    // A test sound plays after each sound change, but a new cue is
                                    // fetched only when the last one has finished.
                                    if (!sfxCue.IsPlaying)
                                    {
                                        sfxCue = ((Game1)base.Game).soundBank.GetCue("VolumeTest");
                                        sfxCue.Play();
                                    }
                                    break;

                                }

                            case MenuWidget_Menu.SliderRequest.SliderRequest_ValueDown:
                                {
                                    ((Game1)base.Game).m_save.soundVolume -= SLIDER_CHANGE_SPEED;
                                    if (((Game1)base.Game).m_save.soundVolume < 0)
                                    {
                                        ((Game1)base.Game).m_save.soundVolume = 0;
                                    }
                                    soundCategory.SetVolume(SFX_MULTIPLIER * ((Game1)base.Game).m_save.soundVolume);



                                    if (!sfxCue.IsPlaying)
                                    {
                                        sfxCue = ((Game1)base.Game).soundBank.GetCue("VolumeTest");
                                        sfxCue.Play();
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Reads the tier list in two passes over the level nodes: first counting them, then
        /// filling an array of exactly that size. A missing file returns early and leaves
        /// m_levelData null and m_levels at 0, so the start screen gets no tier items.
        /// </summary>
        protected void LoadXMLData(string filename)
        {
            if (File.Exists(filename) == false)
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            XmlNode node = doc["LevelData"];
            node = node["level"];
            int index = 0;
            while (node != null)
            {
                index++;
                node = node.NextSibling;
            }

            m_levels = index;

            m_levelData = new MenuLevelData[index];

            node = doc["LevelData"];
            node = node["level"];
            index = 0;
            while (node != null)
            {
                m_levelData[index] = new MenuLevelData();
                // Each level node must have Name and Location children; their inner text is stored
                // as it stands.
                m_levelData[index].Name = node["Name"].InnerText;
                m_levelData[index].Location = node["Location"].InnerText;
                index++;
                node = node.NextSibling;
            }

        }
    }
}
