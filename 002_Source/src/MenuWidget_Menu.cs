/*
 * Builds a gamepad-driven game menu from an XML node, then moves a highlight, adjusts sliders and
 * reports choices through delegates that the owner supplies. The constructor turns the node's
 * child elements into a list of MenuItem rows and layout settings, and the AddMenuItem overloads
 * can append more rows later. Update must be called each frame: it waits out any start delay, lets
 * the first pad that presses A become the controlling pad, and turns that pad's buttons into
 * navigation, slider requests and select, change or veto callbacks. Draw walks the same list from
 * top to bottom, colouring rows by selection and active state and asking the slider delegate for
 * each bar's fill. Both paths share m_items, m_count and m_selected.
 */
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace GardaRix
{
	public class MenuWidget_Menu : IMenuWidget
	{
		/// <summary>
		/// Update calls this with the chosen item's name, which may be null, or with m_itemBack on
		/// cancel; the bool it returns is not used here.
		/// </summary>
		public delegate bool MenuSelectDelegate(string item);
		/// <summary>
		/// Receives the chosen item's menu attribute, or m_menuBack on cancel.
		/// </summary>
		public delegate void MenuChangeDelegate(string name);
		/// <summary>
		/// Update sends ValueDown or ValueUp on every frame left or right is held and ignores the
		/// result; Draw sends GetValue and uses the result as a pixel offset into a 256-pixel bar.
		/// </summary>
		public delegate int MenuSliderDelegate(string name,SliderRequest request);
		/// <summary>
		/// Receives the chosen item's veto string, which may be null; returning true stops the
		/// selection and plays the "Astronaut" cue instead.
		/// </summary>
		public delegate bool MenuVetoDelegate(string item);
		/// <summary>
		/// Origin of the first row, from the position element; with centre alignment this is the
		/// horizontal midpoint of each line.
		/// </summary>
		private int m_startX;
		private int m_startY;
		private SpriteBatch m_batch;
		private List<MenuItem> m_items;
		/// <summary>
		/// Gap rows are never drawn and never selectable; they only push later rows down by their
		/// scaled gap.
		/// </summary>
		private enum MenuItemType
		{
			MenuItemType_None,
			MenuItemType_Text,
			MenuItemType_Gap
		}
		/// <summary>
		/// Read by the text Draw helper: Center shifts x left by half the measured width, Right by
		/// the full width, and None or Left draw at x.
		/// </summary>
		private enum Alignment
		{
			None,
			Left,
			Right,
			Center
		}
		public enum SliderRequest
		{
			SliderRequest_None,
			SliderRequest_GetValue,
			SliderRequest_ValueUp,
			SliderRequest_ValueDown
		}
		/// <summary>
		/// One menu row: name is the identifier passed to the delegates, text is what is shown, and
		/// name2 and name3 are extra strings drawn at their offsets from the row origin.
		/// </summary>
		private class MenuItem
		{
			public string text;
			public string name;
			public string menu;
			public string veto;
			public MenuItemType type;
			public int gap;
			public bool hasSlider;
			public bool hasImage;
			public bool useClick;
			public bool active;
			public Texture2D image;
			public Vector2 imageOffset;
			public Vector2 imageSize;
			public string name2;
			public Vector2 name2Offset;
			public Vector2 name2Size;
			public string name3;
			public Vector2 name3Offset;
			public Vector2 name3Size;
			public MenuItem()
			{
				text = null;
				name = null;
				menu = null;
                veto = null;
				type = MenuItemType.MenuItemType_None;
				// Only used for Gap rows, where Draw multiplies it by m_scale.
				gap = DEFAULT_GAP;
				hasSlider = false;
				hasImage = false;
				useClick = false;
				active = true;
				image = null;
				imageOffset = Vector2.Zero;
				imageSize = Vector2.Zero;
				name2 = null;
				name2Offset = Vector2.Zero;
				name2Size = Vector2.Zero;
				name3 = null;
				name3Offset = Vector2.Zero;
				name3Size = Vector2.Zero;
			}
		}
		/// <summary>
		/// Pixel offsets of the slider bar from the row origin; Draw multiplies both by m_scale.
		/// </summary>
		private const float SLIDER_X_ADJUST = 340.0f;
		private const float SLIDER_Y_ADJUST = 10.0f;
		public SpriteFont m_font;
		private const int DEFAULT_GAP = 16;
		private const float DEFAULT_SCALE = 1.0f;
		private const float DEFAULT_DEPTH = 1.0f;
		private const float DEFAULT_ROTATION = 0.0f;
		/// <summary>
		/// Seconds a held up or down waits before the selection steps again.
		/// </summary>
		private const float BUTTON_DEBOUNCE_TIMER = 0.35f;
		/// <summary>
		/// Index into m_items, gap rows included, of the highlighted row.
		/// </summary>
		private int m_selected;
		/// <summary>
		/// Kept equal to m_items.Count; every path that adds to m_items also increments it.
		/// </summary>
		private int m_count;
		private MenuSelectDelegate m_menuSelectDelegate;
		private MenuChangeDelegate m_menuChangeDelegate;
		private MenuSliderDelegate m_menuSliderDelegate;
		private MenuVetoDelegate m_menuVetoDelegate;
		/// <summary>
		/// Both come from the back element and are only used when cancel is pressed.
		/// </summary>
		private string m_menuBack;
		private string m_itemBack;
		/// <summary>
		/// Previous and current state of the controlling pad, compared so that A, B and X act only
		/// on the frame they go down.
		/// </summary>
		private GamePadState m_currPadState;
		private GamePadState m_prevPadState;
		/// <summary>
		/// Scaled size of "A" in the menu font; its Y is the row height, and half of it is the
		/// slider bar height.
		/// </summary>
		private Vector2 m_size;
		private int m_width;
		public	Texture2D m_slider;
		public	Texture2D m_sliderTop;
		private Alignment m_alignment;
		/// <summary>
		/// Starts true, so any input already held when the menu appears is ignored until one frame
		/// arrives with nothing pressed.
		/// </summary>
		private bool m_validate;
		private float m_scale;
		private Vector2 m_origin;
		private float m_depth;
		private float m_rotation;
		private SpriteEffects m_effect;
		private Game1 m_game;
		/// <summary>
		/// Counts slider adjustment frames so that a clicking slider plays its cue only once every
		/// 8 frames.
		/// </summary>
		private	int m_sfxCtr;
		/// <summary>
		/// Seconds from the delay element during which Update returns at once.
		/// </summary>
		private	float m_delay;
		/// <summary>
		/// A negative value means ready to step; the timers start at 0 and drop below zero on the
		/// first Update that reaches them.
		/// </summary>
		private float m_up_timer;
		private float m_down_timer;

        protected bool signinCheck = false; //Has the check to see if we need to sign in again been performed yet

		/// <summary>
		/// Reads the child elements in document order and ignores unknown ones; a later element of
		/// the same kind overwrites settings from an earlier one.
		/// </summary>
		public MenuWidget_Menu(XmlNode node,ContentManager content,SpriteBatch spriteBatch,Game game,MenuSelectDelegate menuSelectDelegate,MenuChangeDelegate menuChangeDelegate,MenuSliderDelegate menuSliderDelegate,MenuVetoDelegate menuVetoDelegate)
		{
			m_startX = 0;
			m_startY = 0;
			m_batch = null;
			m_items = null;
			m_font = null;
			m_size = new Vector2();
			m_selected = 0;
			m_count = 0;
			m_menuSelectDelegate = null;
			m_menuChangeDelegate = null;
			m_menuSliderDelegate = null;
			m_menuVetoDelegate = null;
			m_menuBack = null;
			m_itemBack = null;
			m_alignment = Alignment.None;
			m_validate = true;
			m_scale = DEFAULT_SCALE;
			m_origin = new Vector2(0.0f,0.0f);
			m_depth = DEFAULT_DEPTH;
			m_rotation = DEFAULT_ROTATION;
			m_effect = SpriteEffects.None;
			m_game = (Game1) game;
			m_sfxCtr = 0;
			m_delay = 0.0f;
			m_items = new List<MenuItem>();
			XmlElement elm = (XmlElement)node;
			foreach (XmlNode child in elm.ChildNodes)
			{
				MenuItem menuItem;
				switch (child.Name)
				{
					case "item":
						menuItem = new MenuItem();
						// Any type value other than "gap" makes a text row.
						if (child.Attributes["type"] != null)
						{
							switch (child.Attributes["type"].Value)
							{
								case "gap":
									menuItem.type = MenuItemType.MenuItemType_Gap;
									break;
								default:
									menuItem.type = MenuItemType.MenuItemType_Text;
									break;
							}
						}
						else
						{
							menuItem.type = MenuItemType.MenuItemType_Text;
						}
						if (child.Attributes["slider"] != null)
						{
							// The comparison is case-sensitive, so only the exact lowercase "true"
							// enables the flag; the same holds for click and active.
							if (string.Compare("true",child.Attributes["slider"].Value) == 0)
							{
								menuItem.hasSlider = true;
							}
						}
						if (child.Attributes["click"] != null)
						{
							if (string.Compare("true",child.Attributes["click"].Value) == 0)
							{
								menuItem.useClick = true;
							}
						}
						if (child.Attributes["spacing"] != null)
						{
							// int.Parse throws on a missing or non-integer value, which aborts
							// construction.
							menuItem.gap = int.Parse(child.Attributes["spacing"].Value);
						}
						if (child.Attributes["text"] != null)
						{
							menuItem.text = child.Attributes["text"].Value;
						}
						if (child.Attributes["name"] != null)
						{
							menuItem.name = child.Attributes["name"].Value;
						}
						// This does not set the row's active field; it records the row's index as
						// the starting selection, and if several rows carry it the last one wins.
						if (child.Attributes["active"] != null)
						{
							if (string.Compare("true",child.Attributes["active"].Value) == 0)
							{
								m_selected = m_count;
							}
						}
                        if (child.Attributes["veto"] != null)
                        {
                            menuItem.veto = child.Attributes["veto"].Value;
                        }
						if (child.Attributes["menu"] != null)
						{
							menuItem.menu = child.Attributes["menu"].Value;
						}
						// Gap rows are counted too, so m_selected indices match positions in
						// m_items.
						m_items.Add(menuItem);
						m_count++;
						break;
					case "back":
						if (child.Attributes["menu"] != null)
						{
							m_menuBack = child.Attributes["menu"].Value;
						}
						if (child.Attributes["name"] != null)
						{
							m_itemBack = child.Attributes["name"].Value;
						}
						break;
					case "position":
						// The position element must have both x and y. "center" puts the origin at
						// half the viewport width (640 on a 1280-wide screen) and forces centre
						// alignment, which an align attribute can still change.
						if (string.Compare("center",child.Attributes["x"].Value) == 0)
						{
							m_startX = game.GraphicsDevice.Viewport.Width / 2;
							m_alignment = Alignment.Center;
						}
						else
						{
							m_startX = int.Parse(child.Attributes["x"].Value);
						}
						m_startY = int.Parse(child.Attributes["y"].Value);
						XmlAttribute attribute = null;
						attribute = child.Attributes["align"];
						if (attribute != null)
						{
							// Both spellings select centre alignment; an unknown value leaves the
							// current alignment unchanged.
							switch (child.Attributes["align"].Value)
							{
								case "left":
									m_alignment = Alignment.Left;
									break;
								case "right":
									m_alignment = Alignment.Right;
									break;
								case "centre":
								case "center":
									m_alignment = Alignment.Center;
									break;
								default:
									break;
							}
						}
						break;
					case "font":
						attribute = null;
						attribute = child.Attributes["scale"];
						if (attribute != null)
						{
							// The invariant culture makes "1.5" parse the same way on every system
							// locale.
							m_scale = float.Parse(child.Attributes["scale"].Value,System.Globalization.CultureInfo.InvariantCulture);
						}
						attribute = child.Attributes["name"];
						if (attribute != null)
						{
							// The font is loaded through the game's ContentManager, not the
							// content parameter.
							m_font = game.Content.Load<SpriteFont>(child.Attributes["name"].Value);
						}
						break;
					case "delay":
						attribute = null;
						attribute = child.Attributes["time"];
						if (attribute != null)
						{
							m_delay = float.Parse(child.Attributes["time"].Value,System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					default:
						break;
				}
			}
			// A font element without a name attribute leaves m_font null, so this fallback
			// applies.
			if (m_font == null)
			{
				m_font = game.Content.Load<SpriteFont>("EarsBoldITCBig");
			}
			m_batch = spriteBatch;
			m_slider = content.Load<Texture2D>("Textures\\slider_gradient");
			m_sliderTop = content.Load<Texture2D>("Textures\\slider_solid");
			// This must come after parsing, because it depends on both the final font and the
			// final scale.
			m_size = m_scale * m_font.MeasureString("A");
			m_menuSelectDelegate = menuSelectDelegate;
			m_menuChangeDelegate = menuChangeDelegate;
			m_menuSliderDelegate = menuSliderDelegate;
			m_menuVetoDelegate = menuVetoDelegate;
			m_width = game.GraphicsDevice.Viewport.Width;
		}

        /// <summary>
        /// Opens the one-pane sign-in guide if nobody is signed in or if no signed-in gamer uses
        /// the controlling pad's index.
        /// </summary>
        private void AutoSignIn()
        {
            int index = (int)m_game.m_controll_Index;

            bool autoSignIn = false;

            if (Gamer.SignedInGamers.Count == 0)
            {
                autoSignIn = true;
            }
            else
            {
                //Find the gamer with the the matching player index.
                SignedInGamer gamer = null;
                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (m_game.m_controll_Index == Gamer.SignedInGamers[i].PlayerIndex)
                    {
                        gamer = Gamer.SignedInGamers[i];
                        break;
                    }
                }

                if (gamer == null)
                    autoSignIn = true;
            }

            if (autoSignIn)
            {
                Guide.ShowSignIn(1, false);
            }
        }
		
		/// <summary>
		/// Handles one frame of input, in this order: delay, guide check, timers, controller pick,
		/// pad sampling, validation, sliders, navigation, then select or cancel.
		/// </summary>
		public void Update(GameTime time)
		{
			// While the delay runs, the repeat timers and pad states stay frozen.
			if (m_delay > 0.0f)
			{
				m_delay -= (float)time.ElapsedGameTime.TotalSeconds;
				return;
			}
			// Input is ignored while the system guide is on screen, for example during the sign-in
			// prompt opened above.
			if (Guide.IsVisible)
			{
				return;
			}
			bool up = false;
			bool down = false;
			bool select = false;
			bool cancel = false;
			bool left = false;
			bool right = false;
			if (m_up_timer >= 0.0f)
			{
				m_up_timer -= (float)time.ElapsedGameTime.TotalSeconds;
			}
			if (m_down_timer >= 0.0f)
			{
				m_down_timer -= (float)time.ElapsedGameTime.TotalSeconds;
			}

            // Until a controller is chosen, all four pads are polled, and the first with A down
            // becomes m_controll_Index for the rest of the game.
            if (m_game.controllerSelected == false)
            {
                for (int i = 0; i < 4; i++)
                {
                    GamePadState pState = GamePad.GetState((PlayerIndex)i);

                    if (pState.IsButtonDown(Buttons.A))
                    {
                        //SELECT THIS CONTROLLER
                        m_game.controllerSelected = true;
                        m_game.m_controll_Index = (PlayerIndex)i;

                        System.Diagnostics.Trace.WriteLine("Set default controller to " + m_game.m_controll_Index + ", as int " + (int)m_game.m_controll_Index);

                        AutoSignIn();
                        signinCheck = true;

                        break;
                    }
                }
            }
            else
            {
                // On the next Update after a pick, the flag is cleared and the game is told to
                // reload through force_reload.
                if (signinCheck == true)
                {
                    signinCheck = false;

                    m_game.force_reload = true;
                }
            }

			m_prevPadState = m_currPadState;
			m_currPadState = GamePad.GetState(m_game.m_controll_Index);
			// Releasing the direction resets its timer to -1, so a fresh press moves at once,
			// while holding it repeats every 0.35 seconds.
			if (!m_currPadState.IsButtonDown(Buttons.DPadUp) && !m_currPadState.IsButtonDown(Buttons.LeftThumbstickUp))
			{
				m_up_timer = -1.0f;
			}
			if (!m_currPadState.IsButtonDown(Buttons.DPadDown) && !m_currPadState.IsButtonDown(Buttons.LeftThumbstickDown))
			{
				m_down_timer = -1.0f;
			}
			if (!up)
			{
				// Up and down are level-triggered and gated by the timers, while select and cancel
				// below are edge-triggered.
				up = (m_currPadState.IsButtonDown(Buttons.DPadUp) || m_currPadState.IsButtonDown(Buttons.LeftThumbstickUp)) && m_up_timer < 0.0f;
			}
			if (!down)
			{
				down = (m_currPadState.IsButtonDown(Buttons.DPadDown) || m_currPadState.IsButtonDown(Buttons.LeftThumbstickDown)) && m_down_timer < 0.0f;
			}
			if (!select)
			{
				select = m_currPadState.IsButtonDown(Buttons.A) && !m_prevPadState.IsButtonDown(Buttons.A);
			}
			if (!cancel)
			{
				cancel = m_currPadState.IsButtonDown(Buttons.B) && !m_prevPadState.IsButtonDown(Buttons.B);
				// Either B or X counts as cancel.
				cancel = cancel || (m_currPadState.IsButtonDown(Buttons.X) && !m_prevPadState.IsButtonDown(Buttons.X));
			}
			if (!left)
			{
				// Left and right have no debounce, so a held direction calls the slider delegate
				// on every frame.
				left = m_currPadState.IsButtonDown(Buttons.DPadLeft) || m_currPadState.IsButtonDown(Buttons.LeftThumbstickLeft);
			}
			if (!right)
			{
				right = m_currPadState.IsButtonDown(Buttons.DPadRight) || m_currPadState.IsButtonDown(Buttons.LeftThumbstickRight);
			}
			if (m_validate)
			{
				if (up || down || select || cancel || left || right)
				{
					return;
				}
				m_validate = false;
			}
			if (left && m_items[m_selected].hasSlider)
			{
				m_menuSliderDelegate(m_items[m_selected].name,SliderRequest.SliderRequest_ValueDown);
				if (m_items[m_selected].useClick)
				{
					m_sfxCtr++;
					// With click enabled, a held direction plays the cue every 8th frame, which is
					// about 7.5 times a second at 60 frames per second.
					if (m_sfxCtr >= 8)
					{
						m_sfxCtr = 0;
						m_game.soundBank.PlayCue("MenuSelect");
					}
				}
			}
			if (right && m_items[m_selected].hasSlider)
			{
				m_menuSliderDelegate(m_items[m_selected].name,SliderRequest.SliderRequest_ValueUp);
				if (m_items[m_selected].useClick)
				{
					m_sfxCtr++;
					if (m_sfxCtr >= 8)
					{
						m_sfxCtr = 0;
						m_game.soundBank.PlayCue("MenuSelect");
					}
				}
			}
			// Moving is blocked only while left or right is held on a slider row. The loop wraps
			// from 0 to m_count-1 and skips gap and inactive rows; with rows [Text, Gap, Text] and
			// selection 2, up visits 1 (a gap) and stops at 0. At least one active text row must
			// exist.
			if (up && (!left && !right || !m_items[m_selected].hasSlider) && m_count > 1)
			{
				do
				{
					m_selected--;
					if (m_selected < 0)
					{
						m_selected = m_count - 1;
					}
				}
				while (m_items[m_selected].type == MenuItemType.MenuItemType_Gap || !m_items[m_selected].active);
				m_game.soundBank.PlayCue("MenuSelect");
				m_up_timer = BUTTON_DEBOUNCE_TIMER;
			}
			if (down && (!left && !right || !m_items[m_selected].hasSlider) && m_count > 1)
			{
				do
				{
					m_selected++;
					if (m_selected > m_count - 1)
					{
						m_selected = 0;
					}
				}
				while (m_items[m_selected].type == MenuItemType.MenuItemType_Gap || !m_items[m_selected].active);
				m_game.soundBank.PlayCue("MenuSelect");
				m_down_timer = BUTTON_DEBOUNCE_TIMER;
			}
			if (select)
			{
			    // An inactive row can still be highlighted through SetSelected or the XML active
			    // attribute, but choosing it does nothing.
			    if (m_items[m_selected].active)
			    {
			        if (m_menuVetoDelegate(m_items[m_selected].veto))
                    {
                        m_game.soundBank.PlayCue("Astronaut");
                        return;
                    }

			        string name = m_items[m_selected].name;
			        // The OK cue plays only for a row with a name or a menu, but the select
			        // delegate is called even with a null name.
			        if (name != null || m_items[m_selected].menu != null)
			        {
			            m_game.soundBank.PlayCue("MenuOK");
			        }
			        // The select delegate runs before the menu change, so it sees the menu that is
			        // still current.
			        m_menuSelectDelegate(name);
			        string menu = m_items[m_selected].menu;
			        if (menu != null)
			        {
			            m_menuChangeDelegate(menu);
			        }
			    }
			}
			else if (cancel)
			{
				// The back item goes through the select delegate before the menu change; the back
				// cue plays only when a back menu exists.
				if (m_itemBack != null)
				{
					m_menuSelectDelegate(m_itemBack);
				}
				if (m_menuBack != null)
				{
					m_menuChangeDelegate(m_menuBack);
					m_game.soundBank.PlayCue("MenuBack");
				}
			}
		}

		/// <summary>
		/// Draws every row inside its own Begin and End. x stays fixed, y grows by the row height
		/// for each text row and by the scaled gap for each gap row.
		/// </summary>
		public void Draw(GameTime time)
		{
			m_batch.Begin();
			float x = m_startX;
			float y = m_startY;
			int index = 0;
			foreach (MenuItem menuItem in m_items)
			{
				// Text colours: selected and active is yellow, selected and inactive is light
				// gray, other active rows are white and other inactive rows are gray. name2 and
				// name3 use white or gray to match.
				if (index == m_selected)
				{
					if (menuItem.type == MenuItemType.MenuItemType_Text)
					{
						if (menuItem.active)
						{
							Draw(m_font, menuItem.text, (int)x, (int)y, Color.Yellow);
							if (menuItem.name2 != null)
							{
								string trimmedString = menuItem.name2;
								Vector2 size = m_font.MeasureString (menuItem.name2);

								// A name2 wider than 250 unscaled pixels is rebuilt one character
								// at a time until the next character would reach 250, and then
								// "..." is appended.
								if (size.X > 250)
								{
									trimmedString = "";
									for (int i = 0; i < menuItem.name2.Length; i++)
									{
										size = m_font.MeasureString (trimmedString + menuItem.name2[i]);
										if (size.X < 250)
											trimmedString += menuItem.name2[i];
										else
										{
											trimmedString += "...";
											break;
										}
									}
								}

								Draw(m_font, trimmedString, (int)(x + menuItem.name2Offset.X), (int)(y + menuItem.name2Offset.Y), Color.White);
							}
							if (menuItem.name3 != null)
							{
								// name3 is drawn right-aligned, so its offset marks its right
								// edge; the menu's own alignment is restored afterwards.
								Alignment a = m_alignment;
								m_alignment = Alignment.Right;
								Draw(m_font, menuItem.name3, (int)(x + menuItem.name3Offset.X), (int)(y + menuItem.name3Offset.Y), Color.White);
								m_alignment = a;
							}
						}
						else
						{
							Draw(m_font, menuItem.text, (int)x, (int)y, Color.LightGray);
							if (menuItem.name2 != null)
							{
								string trimmedString = menuItem.name2;
								Vector2 size = m_font.MeasureString (menuItem.name2);

								if (size.X > 250)
								{
									trimmedString = "";
									for (int i = 0; i < menuItem.name2.Length; i++)
									{
										size = m_font.MeasureString (trimmedString + menuItem.name2[i]);
										if (size.X < 250)
											trimmedString += menuItem.name2[i];
										else
										{
											trimmedString += "...";
											break;
										}
									}
								}

								Draw(m_font, trimmedString, (int)(x + menuItem.name2Offset.X), (int)(y + menuItem.name2Offset.Y), Color.LightGray);
							}
							if (menuItem.name3 != null)
							{
								Alignment a = m_alignment;
								m_alignment = Alignment.Right;
								Draw(m_font, menuItem.name3, (int)(x + menuItem.name3Offset.X), (int)(y + menuItem.name3Offset.Y), Color.LightGray);
								m_alignment = a;
							}
						}
						if (menuItem.hasSlider)
						{
							Vector2 imagePos = Vector2.Zero;
							// The source rectangle takes the top-left 256 pixels of width and half
							// the row height from each slider texture.
							Rectangle imageRect = new Rectangle(0,0,256,(int)m_size.Y / 2);
							imagePos.X = x + (m_scale * SLIDER_X_ADJUST);
							imagePos.Y = y + (m_scale * SLIDER_Y_ADJUST);
							m_batch.Draw(m_slider,imagePos,imageRect,Color.White);
							// The value is used as pixels: with a value of 100, the gradient shows
							// over the first 100 pixels and the solid texture covers the remaining
							// 156.
							int val = m_menuSliderDelegate(menuItem.name,SliderRequest.SliderRequest_GetValue);
							imageRect.Width = 256 - val;
							imagePos.X += val;
							m_batch.Draw(m_sliderTop,imagePos,imageRect,Color.White);
						}
						if (menuItem.hasImage)
						{
							Vector2 imagePos = Vector2.Zero;
							imagePos.X = x + menuItem.imageOffset.X;
							imagePos.Y = y + menuItem.imageOffset.Y;
							// The image fills a destination rectangle of imageSize at the row
							// origin plus imageOffset, and m_scale does not apply to it.
							Rectangle imageRect = new Rectangle((int)imagePos.X,(int)imagePos.Y,(int)menuItem.imageSize.X,(int)menuItem.imageSize.Y);
							m_batch.Draw(menuItem.image,imageRect,Color.White);
						}
						y += (int)m_size.Y;
					}
				}
				else
				{
					if (menuItem.type == MenuItemType.MenuItemType_Text)
					{
						if (menuItem.active)
						{
							Draw(m_font, menuItem.text, (int)x, (int)y, Color.White);
							if (menuItem.name2 != null)
							{
								string trimmedString = menuItem.name2;
								Vector2 size = m_font.MeasureString (menuItem.name2);

								if (size.X > 250)
								{
									trimmedString = "";
									for (int i = 0; i < menuItem.name2.Length; i++)
									{
										size = m_font.MeasureString (trimmedString + menuItem.name2[i]);
										if (size.X < 250)
											trimmedString += menuItem.name2[i];
										else
										{
											trimmedString += "...";
											break;
										}
									}
								}

								Draw(m_font, trimmedString, (int)(x + menuItem.name2Offset.X), (int)(y + menuItem.name2Offset.Y), Color.White);
							}
							if (menuItem.name3 != null)
							{
								Alignment a = m_alignment;
								m_alignment = Alignment.Right;
								Draw(m_font, menuItem.name3, (int)(x + menuItem.name3Offset.X), (int)(y + menuItem.name3Offset.Y), Color.White);
								m_alignment = a;
							}
						}
						else
						{
							Draw(m_font, menuItem.text, (int)x, (int)y, Color.Gray);
							if (menuItem.name2 != null)
							{
								string trimmedString = menuItem.name2;
								Vector2 size = m_font.MeasureString (menuItem.name2);

								if (size.X > 250)
								{
									trimmedString = "";
									for (int i = 0; i < menuItem.name2.Length; i++)
									{
										size = m_font.MeasureString (trimmedString + menuItem.name2[i]);
										if (size.X < 250)
											trimmedString += menuItem.name2[i];
										else
										{
											trimmedString += "...";
											break;
										}
									}
								}

								Draw(m_font, trimmedString, (int)(x + menuItem.name2Offset.X), (int)(y + menuItem.name2Offset.Y), Color.Gray);
							}
							if (menuItem.name3 != null)
							{
								Alignment a = m_alignment;
								m_alignment = Alignment.Right;
								Draw(m_font, menuItem.name3, (int)(x + menuItem.name3Offset.X), (int)(y + menuItem.name3Offset.Y), Color.Gray);
								m_alignment = a;
							}
						}
						if (menuItem.hasSlider)
						{
							Vector2 imagePos = Vector2.Zero;
							Rectangle imageRect = new Rectangle(0,0,256,(int)m_size.Y / 2);
							imagePos.X = x + (m_scale * SLIDER_X_ADJUST);
							imagePos.Y = y + (m_scale * SLIDER_Y_ADJUST);
							m_batch.Draw(m_slider,imagePos,imageRect,Color.White);
							int val = m_menuSliderDelegate(menuItem.name,SliderRequest.SliderRequest_GetValue);
							imageRect.Width = 256 - val;
							imagePos.X += val;
							m_batch.Draw(m_sliderTop,imagePos,imageRect,Color.White);
						}
						if (menuItem.hasImage)
						{
							Vector2 imagePos = Vector2.Zero;
							imagePos.X = x + menuItem.imageOffset.X;
							imagePos.Y = y + menuItem.imageOffset.Y;
							Rectangle imageRect = new Rectangle((int)imagePos.X,(int)imagePos.Y,(int)menuItem.imageSize.X,(int)menuItem.imageSize.Y);
							m_batch.Draw(menuItem.image,imageRect,Color.White);
						}
						y += (int)m_size.Y;
					}
				}
				// Gap rows have no text branch above, so their only effect is this scaled spacing;
				// the default gap of 16 at scale 1.5 adds 24 pixels.
				if (menuItem.type == MenuItemType.MenuItemType_Gap)
				{
					y += m_scale * menuItem.gap;
				}
				index++;
			}
			m_batch.End();
		}

		/// <summary>
		/// Skips null or empty text. The alignment shift is multiplied by m_scale, so a
		/// 200-pixel-wide string centred at scale 1.5 is moved left by 150.
		/// </summary>
		private void Draw (SpriteFont font,string message,int x,int y,Color colour)
		{
			if (message != null && message.Length > 0)
			{
				Vector2 pos = Vector2.Zero;
				if (m_alignment == Alignment.Center)
				{
					pos = font.MeasureString(message) / 2.0f;
				}
				if (m_alignment == Alignment.Right)
				{
					pos = font.MeasureString(message);
				}
				pos *= m_scale;
				m_batch.DrawString (font, message, new Vector2(x - pos.X,y), colour, m_rotation, m_origin, m_scale, m_effect, m_depth);
			}
		}
		/// <summary>
		/// Draws at x and y with the given scale and no alignment shift.
		/// </summary>
		private void Draw (SpriteFont font,string message,int x,int y,Color colour,float scale)
		{
			if (message != null && message.Length > 0)
			{
				m_batch.DrawString (font, message, new Vector2(x,y), colour, m_rotation, m_origin, scale, m_effect, m_depth);
			}
		}

		/// <summary>
		/// Returns percent of value, truncated inside the subtraction. For 25 of 80: 8000 - 2000 =
		/// 6000, /100 = 60, and 80 - 60 = 20. For 33 of 10: (1000 - 330) / 100 = 6.7, cut to 6,
		/// which gives 4.
		/// </summary>
		private int PercentageOfValue(int percent,int value)
		{
			float value2 = value * 100;
			float value3 = value * percent;
			float value4 = (value2 - value3) / 100;
			return value - (int)value4;
		}

		/// <summary>
		/// Returns amount as a whole percentage of total, truncated: 1 of 3 gives 33.
		/// </summary>
		private int PercentageOfTotal(int amount,int total)
		{
			float value2 = amount;
			float value3 = total;
			float value4 = (value2 / value3) * 100;
			return (int)value4;
		}

		/// <summary>
		/// Appends an active or inactive text row at the end, without changing the current
		/// selection.
		/// </summary>
		public void AddMenuItem(string name,string text,string menu,bool active)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.type = MenuItemType.MenuItemType_Text;
			menuItem.name = name;
			menuItem.text = text;
			menuItem.menu = menu;
			menuItem.active = active;
			m_items.Add(menuItem);
			m_count++;
		}

		/// <summary>
		/// Also sets hasImage, so Draw draws the image on every frame.
		/// </summary>
		public void AddMenuItem(string name,string text,string menu,bool active,Texture2D image,Vector2 imageOffset,Vector2 imageSize)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.type = MenuItemType.MenuItemType_Text;
			menuItem.name = name;
			menuItem.text = text;
			menuItem.menu = menu;
			menuItem.active = active;
			menuItem.image = image;
			menuItem.imageOffset = imageOffset;
			menuItem.imageSize = imageSize;
			menuItem.hasImage = true;
			m_items.Add(menuItem);
			m_count++;
		}

		/// <summary>
		/// name2 is drawn at its offset and shortened with "..." past 250 pixels.
		/// </summary>
		public void AddMenuItem(string name,string text,string menu,bool active,Texture2D image,Vector2 imageOffset,Vector2 imageSize,string str2,Vector2 str2Offset)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.type = MenuItemType.MenuItemType_Text;
			menuItem.name = name;
			menuItem.text = text;
			menuItem.menu = menu;
			menuItem.active = active;
			menuItem.image = image;
			menuItem.imageOffset = imageOffset;
			menuItem.imageSize = imageSize;
			menuItem.hasImage = true;
			menuItem.name2 = str2;
			menuItem.name2Offset = str2Offset;
			m_items.Add(menuItem);
			m_count++;
		}

		/// <summary>
		/// name3 is drawn right-aligned at its offset.
		/// </summary>
		public void AddMenuItem(string name,string text,string menu,bool active,Texture2D image,Vector2 imageOffset,Vector2 imageSize,string str2,Vector2 str2Offset,string str3,Vector2 str3Offset)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.type = MenuItemType.MenuItemType_Text;
			menuItem.name = name;
			menuItem.text = text;
			menuItem.menu = menu;
			menuItem.active = active;
			menuItem.image = image;
			menuItem.imageOffset = imageOffset;
			menuItem.imageSize = imageSize;
			menuItem.hasImage = true;
			menuItem.name2 = str2;
			menuItem.name2Offset = str2Offset;
			menuItem.name3 = str3;
			menuItem.name3Offset = str3Offset;
			m_items.Add(menuItem);
			m_count++;
		}

		/// <summary>
		/// Returns the raw index into the list, with gap rows counted.
		/// </summary>
		public int Selected()
		{
			return m_selected;
		}

		/// <summary>
		/// Stores the index as given; Update later uses it to index m_items, so it must lie between
		/// 0 and m_count-1.
		/// </summary>
		public void SetSelected(int value)
		{
			m_selected = value;
		}
	}
}
