/*
 * Shows the top-five score table for the current level, lets the player type a name for a new
 * entry, and writes the table back to a save file. LoadContent or UpdateScores reads the level's
 * scores from the storage container, adds a DevTeam row and a row named "12345" that holds the
 * player's current score, and hands the list to the name inputter. Draw renders the rows and sets
 * m_did_not_make when that row is outside the top five, and Update reads the flag to choose
 * between name entry and the confirm or retry keys. Confirm and retry both put the typed name into
 * the placeholder row and save; confirm then goes to the next level and retry restarts. The static
 * helpers share one chain of fallback paths and the m_loadedLocal flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Xml;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace GardaRix
{
    public class Leaderboard : GameObject
    {
        public LevelRecord LevelData { get { return m_levelData; } }

        /// <summary>
        /// These three static paths form the fallback chain that every load and save helper
        /// follows.
        /// </summary>
        static public string SERVER_SCORE_LIST_PATH = "S:\\GravitySpaceGame\\HighScore.xml";
        static public string SERVER_SCORE_LIST_PATH_BACKUP = "S:\\GravitySpaceGame\\HighScore2.xml";
        static public string SERVER_SCORE_LIST_PATH_LOCAL = "Content/HighScore.xml";

        Texture2D SpriteTexture;
        Rectangle TitleSafe;
        SpriteBatch spriteBatch;
        protected LevelRecord m_levelData;
        protected bool m_did_not_make;
        /// <summary>
        /// Seconds left before input is read. It is restarted at 0.05 when name entry finishes, so
        /// the key that ended entry is not read again as a confirm.
        /// </summary>
        protected float delay = 0.05f;
        NameInputter m_nameInput;
        /// <summary>
        /// Set when a helper had to fall back to the local file. It is static, so it stays set
        /// across instances.
        /// </summary>
        protected static bool m_loadedLocal = false;
        GamePadState prev_gpState;
        /// <summary>
        /// Becomes true once Enter and the A button have both been seen up. Confirming with Enter
        /// or A requires it, so a press held over from name entry cannot skip the screen.
        /// </summary>
        bool EnterReleased;
        KeyboardState previous_kbState;

        public Leaderboard(Game game)
            : base(game)
        {
            m_levelData = new LevelRecord();
            string n = "Unknown";
            // The name falls back to "Unknown" when no gamer is signed in.
            if (((Game1)Game).m_SIgamer != null)
                n = ((Game1)Game).m_SIgamer.Gamertag;

            m_nameInput = new NameInputter(n, game);

            // Every construction overwrites the static paths, so after this the main, backup and
            // local paths all name HighScore.xml under the content root directory.
            SERVER_SCORE_LIST_PATH_LOCAL = GetLocalFileName();

            SERVER_SCORE_LIST_PATH = SERVER_SCORE_LIST_PATH_LOCAL;
            SERVER_SCORE_LIST_PATH_BACKUP = SERVER_SCORE_LIST_PATH_LOCAL;
        }

        protected string GetLocalFileName()
        {
            return Path.Combine(((Game1)Game).Content.RootDirectory, "HighScore.xml");
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (delay <= 0.0f)
            {
                // m_did_not_make comes from the previous Draw. When the player's row is not in the
                // top five, there is no name to enter, so input goes straight to confirm and retry
                // handling.
                if (m_nameInput.Finished || (m_did_not_make))
                {
                    UpdateInput(gameTime);
                    m_nameInput.Update(gameTime);
                }
                else
                {
                    m_nameInput.Update(gameTime);
                    // When entry completes, the short delay starts again before confirm keys are
                    // read.
                    if (m_nameInput.Finished)
                        delay = 0.05f;
                }
            }
            else
            {
                // While waiting, the keyboard state is still recorded. A key that is already down
                // when the delay ends is then not seen as a new press.
                delay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                KeyboardState kbState = Keyboard.GetState();
                previous_kbState = kbState;
            }
        }

        public void UpdateInput(GameTime gameTime)
        {
            KeyboardState kbState = Keyboard.GetState();
            GamePadState gpState = GamePad.GetState(((Game1)Game).m_controll_Index);
            // EnterReleased is only set while neither Enter nor A is held.
            if (!kbState.IsKeyDown(Keys.Enter))
            {
                if (gpState.Buttons.A != ButtonState.Pressed)
                    EnterReleased = true;
            }
            // Confirm fires on a fresh Enter or A press once EnterReleased is set, or on a fresh
            // Escape press at any time. A press is fresh when the key is down now and was up in
            // the saved previous state.
            if ((EnterReleased && kbState.IsKeyDown(Keys.Enter) && !previous_kbState.IsKeyDown(Keys.Enter))
                || (kbState.IsKeyDown(Keys.Escape) && !previous_kbState.IsKeyDown(Keys.Escape))
                || ( (   EnterReleased
                            && gpState.Buttons.A == ButtonState.Pressed
                            && prev_gpState.Buttons.A != ButtonState.Pressed
                        )
                  )
                )
            {
                // Every row still named with the placeholder gets the typed name, and the game
                // keeps that name as the player name.
                foreach (ScoreRecord s in m_levelData.highScores)
                    if(s.name.Equals("12345"))
                    {
                        s.name = m_nameInput.GetName();
                        ((Game1)Game).m_player_Name = s.name;
                    }
                ((Game1)Game).soundBank.PlayCue("MenuOK");

                StorageDevice storageDevice = ((Game1)Game).StorageDevice;
                // Saving and the move to the next level both sit inside this check. With no
                // connected storage device, confirm only renames the row and plays the sound.
                if (((Game1)Game).StorageDevice.IsConnected)
                {
                    StorageContainer container = null;
                    bool SuccessOpeningContainer = false;
                    // The loop runs at most once: success sets the flag, while failure logs and
                    // breaks with the flag still false, so saving is skipped.
                    while (!SuccessOpeningContainer)
                    {
                        try
                        {
                            container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                            SuccessOpeningContainer = true;
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                            break;
                        }
                    }
                    if (SuccessOpeningContainer)
                    {
                        SaveHighScores(m_levelData, Path.Combine(container.Path, "HighScores3.xml"));

                        container.Dispose();
                        // Waits in 10 ms steps until the container reports that it is disposed.
                        while (!container.IsDisposed)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    ((Game1)Game).ToNextLevel();
                }
            }

            // Retry fires on a fresh R, left shoulder or B press and does not need EnterReleased.
            if ((kbState.IsKeyDown(Keys.R) && !previous_kbState.IsKeyDown(Keys.R))
                || (      (       gpState.Buttons.LeftShoulder == ButtonState.Pressed
                            && prev_gpState.Buttons.LeftShoulder != ButtonState.Pressed
                         )
                        || (    gpState.Buttons.B == ButtonState.Pressed
                            && prev_gpState.Buttons.B != ButtonState.Pressed
                           )
                   )
                )
            {
                foreach (ScoreRecord s in m_levelData.highScores)
                    if (s.name.Equals("12345"))
                    {
                        s.name = m_nameInput.GetName();
                        ((Game1)Game).m_player_Name = s.name;
                    }
                ((Game1)Game).soundBank.PlayCue("MenuOK");

                StorageDevice sd = ((Game1)Game).StorageDevice;
                if (((Game1)Game).StorageDevice.IsConnected)
                {
                    StorageContainer container = null;
                    bool SuccessOpeningContainer = false;
                    while (!SuccessOpeningContainer)
                    {
                        try
                        {
                            container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                            SuccessOpeningContainer = true;
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                            break;
                        }
                    }

                    if (SuccessOpeningContainer)
                    {
                        SaveHighScores(m_levelData, Path.Combine(container.Path, "HighScores3.xml"));

                        container.Dispose();
                        while (!container.IsDisposed)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
                ((Game1)Game).SaveLevel();
                ((Game1)Game).Reset();
                ((Game1)Game).ResetCamera();
            }

            // Saved last so the next call can tell fresh presses from held ones.
            previous_kbState = kbState;
            prev_gpState = gpState;
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            SpriteTexture = Game.Content.Load<Texture2D>(@"textures\high_scores");
            // The title-safe area at full size frames the background and fixes every text position
            // in Draw.
            TitleSafe = ((Game1)Game).GetTitleSafeArea(1.0f);

            StorageDevice storageDevice = ((Game1)Game).StorageDevice;
            if (((Game1)Game).StorageDevice.IsConnected)
            {
                StorageContainer container = null;
                bool SuccessOpeningContainer = false;
                while (!SuccessOpeningContainer)
                {
                    try
                    {
                        container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                        SuccessOpeningContainer = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                        break;
                    }
                }
                if (SuccessOpeningContainer)
                {
                    // Reads this level's rows, plus the DevTeam and placeholder rows, from the
                    // container's own file.
                    LoadHighScores(m_levelData, Path.Combine(container.Path, "HighScores3.xml"), Game);

                    container.Dispose();
                    while (!container.IsDisposed)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                  // The name inputter receives the scores only when a storage device is connected.
                  m_nameInput.AddScores(m_levelData);
            }

        }
        /// <summary>
        /// Performs the same load as LoadContent without the sprite setup, so a later call
        /// refreshes the current level's rows and passes them to the name inputter again.
        /// </summary>
        public void UpdateScores()
        {
            StorageDevice storageDevice = ((Game1)Game).StorageDevice;
            if (((Game1)Game).StorageDevice.IsConnected)
            {
                StorageContainer container = null;
                bool SuccessOpeningContainer = false;
                while (!SuccessOpeningContainer)
                {
                    try
                    {
                        container = ((Game1)Game).StorageDevice.OpenContainer("BlastOff");
                        SuccessOpeningContainer = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unable To Open storage container: " + e.Message);
                        break;
                    }
                }
                if (SuccessOpeningContainer)
                {
                    LoadHighScores(m_levelData, Path.Combine(container.Path, "HighScores3.xml"), Game);

                    container.Dispose();
                    while (!container.IsDisposed)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                m_nameInput.AddScores(m_levelData);
            }
        }

        /// <summary>
        /// Rows start at 37% of the title-safe height, and each further row is 5% lower, so the
        /// fifth row sits at 57%.
        /// </summary>
        const float BAR_HEIGHT = 0.37f;
        const float BAR_HEIGHT_STEP = 0.05f;

        public override void Draw(GameTime gameTime)
        {
            IGraphicsDeviceService graphicsService =
                (IGraphicsDeviceService)Game.Services.GetService(
                typeof(IGraphicsDeviceService));
            GraphicsDevice graphicsDevice = graphicsService.GraphicsDevice;


            // The render state is copied before SpriteBatch changes it and copied back after End.
            // Drawing later in the frame then sees the state it had before.
            DrawUtils.FuckingRenderState fucking_render_state = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(fucking_render_state, graphicsDevice.RenderState);

            spriteBatch.Begin();

            spriteBatch.Draw(SpriteTexture, TitleSafe, Color.White);

            String title = ((Game1)Game).m_currentLevelNameMenu + " - Top 5 ";
            SpriteFont font = Game.Content.Load<SpriteFont>(@"EarsBoldITCBig");
            if (font != null)
            {

                Vector2 T_size = font.MeasureString(title);
                // The title is centred horizontally at 18% of the title-safe height.
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>(@"EarsBoldITCBig"), title, new Vector2(0.5f * TitleSafe.Width - T_size.X / 2.0f, .18f * TitleSafe.Height), new Color(51, 123, 221));
            }
            float height = BAR_HEIGHT;
            // The player is assumed to have missed the table until the placeholder row turns up
            // among the rows drawn. Update reads the result on the next frame.
            m_did_not_make = true;
            // Draws at most five rows, or fewer if the list is shorter. The list is in sorted
            // order, highest score first.
            for (int i = 0; i < m_levelData.highScores.Count && i < 5; ++i)
            {
                if (m_levelData.highScores[i].name.Equals("12345"))
                {
                    string text = "";
                    string name = m_nameInput.GetName();
                    Vector2 size = font.MeasureString(name);
                    // Names wider than 450 pixels are cut. Characters are added while the prefix
                    // plus the next character stays under 450, then "..." is appended, so the
                    // result can end a little past 450. For example, if 20 characters measure 448
                    // and the 21st pushes the width to 455, the row shows those 20 characters and
                    // "...".
                    if (size.X > 450.0f)
                    {
                        for (int j = 0; j < name.Length; j++)
                        {
                            size = font.MeasureString(text + name[j] + "");
                            if (size.X < 450.0f)
                            {
                                text = text + name[j];
                            }
                            else
                            {
                                text = text + "...";
                                break;
                            }
                        }
                    }
                    else
                        text = name;

                    // The player's own row shows the name being typed, in goldenrod, instead of
                    // the placeholder.
                    spriteBatch.DrawString(font, text, new Vector2(0.25f * TitleSafe.Width, height * TitleSafe.Height), Color.Goldenrod);
                    m_did_not_make = false;

                    size = font.MeasureString(m_levelData.highScores[i].score + "");
                    // Scores are right-aligned against 75% of the width, and names are
                    // left-aligned at 25%.
                    spriteBatch.DrawString(font, m_levelData.highScores[i].score + "", new Vector2(0.75f * TitleSafe.Width - size.X, height * TitleSafe.Height), Color.Goldenrod);
                }
                else
                {
                    string text = "";
                    Vector2 size = font.MeasureString(m_levelData.highScores[i].name);
                    if (size.X > 450.0f)
                    {
                        for (int j = 0; j < m_levelData.highScores[i].name.Length; j++)
                        {
                            size = font.MeasureString(text + m_levelData.highScores[i].name[j] + "");
                            if (size.X < 450.0f)
                            {
                                text = text + m_levelData.highScores[i].name[j];
                            }
                            else
                            {
                                text = text + "...";
                                break;
                            }
                        }
                    }
                    else
                        text = m_levelData.highScores[i].name;

                    spriteBatch.DrawString(font, text, new Vector2(0.25f * TitleSafe.Width, height * TitleSafe.Height), Color.White);

                    size = font.MeasureString(m_levelData.highScores[i].score + "");
                    spriteBatch.DrawString(font, m_levelData.highScores[i].score + "", new Vector2(0.75f * TitleSafe.Width - size.X, height * TitleSafe.Height), Color.White);
                }
                height += BAR_HEIGHT_STEP;
            }
            spriteBatch.End();

            DrawUtils.CopyRenderState(graphicsDevice.RenderState, fucking_render_state);
        }

        /// <summary>
        /// Rebuilds scores for the current level. The list is cleared, the matching level node is
        /// read, a DevTeam row with the level's bricked score is added if none exists, and a
        /// "12345" row with the HUD score is added. The list is then sorted so the highest score
        /// comes first.
        /// </summary>
        public static void LoadHighScores(LevelRecord scores, string filename, Game Game)
        {
            scores.highScores.Clear();
            // A missing file is replaced by the backup path, then by the local path.
            if (!File.Exists(filename))
            {
                filename = SERVER_SCORE_LIST_PATH_BACKUP;
                if (!File.Exists(filename))
                {
                    filename = SERVER_SCORE_LIST_PATH_LOCAL;
                }
            }

            // Open the file containing the high scores
            XmlDocument doc = new XmlDocument();

            try
            {
                // The file is read as text and parsed. A read or parse failure falls through to
                // loading the backup and then the local file.
                System.IO.StreamReader sr = System.IO.File.OpenText(filename);
                string input = sr.ReadToEnd();

                sr.Close();
                sr.Dispose();
                doc.LoadXml(input);
            }
            catch
            {
                try
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                }
                catch
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                }
            }

            // A document with no Data root is swapped for the backup, and then for the local file.
            XmlNode node = doc["Data"];
            if (node == null)
            {
                doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                node = doc["Data"];
                if (node == null)
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                    node = doc["Data"];
                }
            }

            node = node.FirstChild;
            while (node != null)
            {
                // Only a child whose name element matches the current level name is loaded.
                // Children without a name element are skipped.
                if (node["name"] != null &&
                    node["name"].InnerText.Equals(((Game1)Game).m_currentLevelName))
                {
                    scores.Load(node);
                    bool found = false;
                    foreach (ScoreRecord s in scores.highScores)
                    {
                        if (s.name.Equals("DevTeam"))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The DevTeam row is added only once, even if the file already holds one.
                        scores.highScores.Add(new ScoreRecord("DevTeam", (float)((Game1)Game).m_currentLevel.Scores.brickedScore));
                    }

                    // "12345" marks the player's pending row until UpdateInput replaces it with
                    // the typed name.
                    scores.highScores.Add(new ScoreRecord("12345", (float)((Game1)Game).m_hud.m_score));
                    // Sort uses ScoreRecord.CompareTo, which orders highest score first.
                    scores.highScores.Sort();

                    return;
                }
                node = node.NextSibling;
            }
            // When no node matches, the same two rows are added to the empty list, as long as a
            // HUD exists.
            if (((Game1)Game).m_hud != null)
            {
                bool found = false;
                foreach (ScoreRecord s in scores.highScores)
                {
                    if (s.name.Equals("DevTeam"))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    scores.highScores.Add(new ScoreRecord("DevTeam", (float)((Game1)Game).m_currentLevel.Scores.brickedScore));
                }

                scores.highScores.Add(new ScoreRecord("12345", (float)((Game1)Game).m_hud.m_score));
                scores.highScores.Sort();

                return;
            }
        }

        /// <summary>
        /// Loads the rows of a named level without adding DevTeam or placeholder rows. When clean
        /// is false, rows are appended to what the list already holds.
        /// </summary>
        public static void LoadHighScores(LevelRecord scores, string filename, Game Game, string level, bool clean)
        {
            if (clean)
                scores.highScores.Clear();
            if (!File.Exists(filename))
            {
                filename = SERVER_SCORE_LIST_PATH_BACKUP;
                if (!File.Exists(filename))
                {
                    filename = SERVER_SCORE_LIST_PATH_LOCAL;
                }
            }

            // Open the file containing the high scores
            XmlDocument doc = new XmlDocument();
            try
            {
                System.IO.StreamReader sr = System.IO.File.OpenText(filename);
                string input = sr.ReadToEnd();

                sr.Close();
                sr.Dispose();
                doc.LoadXml(input);
            }
            catch
            {
                try
                {

                    doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                }
                catch
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                }

            }

            XmlNode node = doc["Data"];
            if (node == null)
            {
                doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                node = doc["Data"];
                if (node == null)
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                    node = doc["Data"];
                }
            }

            node = node.FirstChild;
            while (node != null)
            {
                if (node["name"] != null &&
                    node["name"].InnerText.Equals(level))
                {
                    scores.Load(node);
                    return;
                }
                node = node.NextSibling;
            }
            // When no node has this level's name, only the name is set and the list is left as it
            // was.
            scores.name = level;
        
        }

        /// <summary>
        /// Collects every named level node in the file as a separate LevelRecord appended to the
        /// table. When clean is false, any existing entries are kept.
        /// </summary>
        public static void LoadHighScoresAll(LevelRecordTable scores, string filename, Game Game, string level, bool clean)
        {
            if (clean)
                scores.table.Clear();
            if (!File.Exists(filename))
            {
                filename = SERVER_SCORE_LIST_PATH_BACKUP;
                if (!File.Exists(filename))
                {
                    filename = SERVER_SCORE_LIST_PATH_LOCAL;
                }
            }

            // Open the file containing the high scores
            XmlDocument doc = new XmlDocument();
            try
            {
                System.IO.StreamReader sr = System.IO.File.OpenText(filename);
                string input = sr.ReadToEnd();

                sr.Close();
                sr.Dispose();
                doc.LoadXml(input);
            }
            catch
            {
                try
                {

                    doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                }
                catch
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                }

            }

            XmlNode node = doc["Data"];
            if (node == null)
            {
                doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                node = doc["Data"];
                if (node == null)
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                    node = doc["Data"];
                }
            }

            node = node.FirstChild;
            while (node != null)
            {
                if (node["name"] != null)
                {
                    LevelRecord rec = new LevelRecord();
                    rec.name = (node["name"]).InnerText;
                    rec.Load(node);
                    scores.table.Add(rec);
                }
                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Only EnterReleased is cleared, so the next confirm waits until Enter and A have been
        /// seen up again.
        /// </summary>
        public override void Reset()
        {
            EnterReleased = false;
        }

        /// <summary>
        /// Writes the scores into the current level's node in the given file, creating the file
        /// from the local copy when it is missing. The document is always saved to filename, even
        /// when it was loaded from a fallback path.
        /// </summary>
        protected void SaveHighScores(LevelRecord scores, string filename)
        {
            if (!File.Exists(filename))
            {
                File.Copy(SERVER_SCORE_LIST_PATH_LOCAL, filename);
            }

            XmlDocument doc = new XmlDocument();

            try
            {
                System.IO.StreamReader sr = System.IO.File.OpenText(filename);
                string input = sr.ReadToEnd();

                sr.Close();
                sr.Dispose();
                doc.LoadXml(input);
            }
            catch
            {
                try
                {

                    doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                }
                catch
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                }

            }

            XmlNode node = doc["Data"];
            if (node == null)
            {
                doc.Load(SERVER_SCORE_LIST_PATH_BACKUP);
                node = doc["Data"];
                if (node == null)
                {
                    doc.Load(SERVER_SCORE_LIST_PATH_LOCAL);
                    m_loadedLocal = true;
                    node = doc["Data"];
                }
            }

            node = node.FirstChild;
            while (node != null)
            {
                if (node["name"] != null &&
                    node["name"].InnerText.Equals(((Game1)Game).m_currentLevelName))
                {
                    // Overwrites this level's Record children with the in-memory rows, then saves
                    // the whole document.
                    scores.Save(node);
                    try
                    {
                        doc.Save(filename);
                    }
                    catch
                    {
                        System.Console.WriteLine("Unable To Load leader board");
                    }
                    return;
                }
                node = node.NextSibling;
            }

            node = doc["Data"];
            // When no node matches, the last child of Data is cloned as a template and inserted
            // after it. The clone gets the current level name and is filled with the rows.
            node = node.LastChild;
            XmlNode val = node.Clone();
            val.Name.Replace(node.Name, ((Game1)Game).m_currentLevelName);
            doc["Data"].InsertAfter(val, node);
            val["name"].InnerText = ((Game1)Game).m_currentLevelName;
            scores.Save(val);

            try
            {
                doc.Save(filename);
            }
            catch
            {
                System.Console.WriteLine("Unable To Save leader board");
            }
        }
    }

}
