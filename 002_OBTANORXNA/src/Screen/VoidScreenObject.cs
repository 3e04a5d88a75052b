/*
 * Draws an optional background image, scaled down to fit and centered in the viewport, and turns
 * gamepad polling into an event. HandleInput reads all four pads and compares each with its
 * reading from the previous call. It raises GamePadButtonPressed for a connected pad whose state
 * changed, and the start and stop calls decide whether that polling happens. Subclasses hook in
 * through the virtual methods, and SetupDefValues runs from the constructor, before LoadContent
 * can use the texture name.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System;
using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
    public class VoidScreenObject : IScreenObject, IDisposable
    {
        #region Events handler
        /// <summary>
        /// Event payload carrying both readings of one pad, so a handler can tell which buttons
        /// went from released to pressed by comparing them.
        /// </summary>
        public class GamePadButtonPressedEventArgs : EventArgs
        {
            public GamePadState m_game_pad_state; // the new state of the button
            public GamePadState m_prev_game_pad_state; // the previous state of the button
            public PlayerIndex m_player_index;
            public GamePadButtonPressedEventArgs(GamePadState game_pad_state, GamePadState prev_game_pad_state,
                                                 PlayerIndex player_index)
            {
                m_game_pad_state = game_pad_state;
                m_prev_game_pad_state = prev_game_pad_state;
                m_player_index = player_index;
            }
        }
        /// <summary>
        /// Signature for GamePadButtonPressed; the sender is the screen object that polled the pad.
        /// </summary>
        public delegate void GamePadButtonPressedEventHandler(object sender, GamePadButtonPressedEventArgs e);
        #endregion
        #region Member variables
        /// <summary>
        /// Gate for HandleInput: set by Start and Continue, cleared by Stop and Exit, and false
        /// until Start is called.
        /// </summary>
        protected bool m_ena_update;
        protected GraphicsDeviceManager m_graphics;
        protected ContentManager m_content_manager;
        /// <summary>
        /// Where the background is drawn, computed by LoadContent; it stays empty when no texture
        /// name is given.
        /// </summary>
        protected Rectangle m_display_rectangle;
        protected Texture2D m_background_texture;
        /// <summary>
        /// Tint passed to SpriteBatch.Draw; white draws the texture unchanged.
        /// </summary>
        protected Color m_texture_color = Color.White;
        protected string m_texture_name = "";
        // button state
        protected GamePadState[] m_prev_game_pad_state = { GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular),
                                                           GamePad.GetState(PlayerIndex.Two, GamePadDeadZone.Circular),
                                                           GamePad.GetState(PlayerIndex.Three, GamePadDeadZone.Circular),
                                                           GamePad.GetState(PlayerIndex.Four, GamePadDeadZone.Circular) };
        /// <summary>
        /// Both arrays are indexed by (int)PlayerIndex, One to Four giving 0 to 3, and start with
        /// the same reading taken at construction, so the first poll only reports changes made
        /// since then.
        /// </summary>
        protected GamePadState[] m_game_pad_state = { GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular),
                                                      GamePad.GetState(PlayerIndex.Two, GamePadDeadZone.Circular),
                                                      GamePad.GetState(PlayerIndex.Three, GamePadDeadZone.Circular),
                                                      GamePad.GetState(PlayerIndex.Four, GamePadDeadZone.Circular) };
        protected PlayerIndex m_player_index;
        #endregion
        /// <summary>
        /// SetupDefValues is called last, after the fields are set, so an override can read or
        /// replace them; a subclass override runs before the subclass constructor body.
        /// </summary>
        public VoidScreenObject(ContentManager content_manager, GraphicsDeviceManager graphics, string texture_name)
        {
            m_content_manager = content_manager;
            m_graphics = graphics;
            m_texture_name = texture_name;
            SetupDefValues();
        }
        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
            // The index stays at its default value PlayerIndex.One, since the setter always
            // throws.
            set { throw new Exception("VoidScreenObject doesn't support PlayerIndex settings!"); }
        }
        // events
        public event GamePadButtonPressedEventHandler GamePadButtonPressed;
        #region Initialization
        protected virtual void SetupDefValues()
        {
        }
        #endregion
        #region load/save content
        public virtual void LoadContent()
        {
            // An empty name means no background: the texture stays null and DrawSpriteBatch draws
            // nothing.
            if(m_texture_name != "")
            {
                m_background_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);
                // center bg screen
                Rectangle title_safe_area;
                // The fitting area is the full viewport, including its X and Y offset.
                title_safe_area = new Rectangle(m_graphics.GraphicsDevice.Viewport.X,
                                                m_graphics.GraphicsDevice.Viewport.Y,
                                                m_graphics.GraphicsDevice.Viewport.Width,
                                                m_graphics.GraphicsDevice.Viewport.Height);
                Single ratio_x = 1.0f;
                Single ratio_y = 1.0f;
                // A ratio stays 1 unless the texture is larger than the viewport on that axis; then
                // it shrinks the texture to the viewport, and the smaller ratio fits both axes.
                if(m_background_texture.Width > title_safe_area.Width)
                    ratio_x = (Single)title_safe_area.Width / (Single)m_background_texture.Width;
                if(m_background_texture.Height > title_safe_area.Height)
                    ratio_y = (Single)title_safe_area.Height / (Single)m_background_texture.Height;
                Single ratio = Math.Min(ratio_x, ratio_y);
                int new_bg_width = (int)(m_background_texture.Width * ratio);
                int new_bg_height = (int)(m_background_texture.Height * ratio);
                // For a 1600x900 texture in a 1280x720 viewport at (0,0), both ratios are 0.8,
                // giving 1280x720 at (0,0); an 800x600 texture keeps ratio 1 and is placed at
                // (240,60).
                m_display_rectangle = new Rectangle(title_safe_area.X + (title_safe_area.Width - new_bg_width) / 2,
                                                  title_safe_area.Y + (title_safe_area.Height - new_bg_height) / 2,
                                                  new_bg_width, new_bg_height);
            }
        }
        public virtual void UnloadContent()
        {
        }
        #endregion
        #region Actions
        /// <summary>
        /// Start, Stop, Continue and Exit only toggle the polling gate; Stop and Exit do the same
        /// thing here, as do Start and Continue.
        /// </summary>
        public virtual void Start()
        {
            m_ena_update = true;
        }
        public virtual void Stop()
        {
            m_ena_update = false;
        }
        public virtual void Continue()
        {
            m_ena_update = true;
        }
        public virtual void Exit()
        {
            m_ena_update = false;
        }
        public virtual void Draw(long totalMillisec, long elapsedMillisec)
        {
        }
        /// <summary>
        /// Expects the caller to have called Begin on the batch; the texture is scaled into the
        /// rectangle computed by LoadContent.
        /// </summary>
        public virtual void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            if(m_background_texture != null)
            {
                sprite_batch.Draw(m_background_texture, m_display_rectangle, m_texture_color);
            }
        }
        #endregion
        #region Logic
        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
        }
        #endregion
        public virtual void HandleInput(long totalMillisec, long elapsedMillisec)
        {
            // While disabled the current readings are not refreshed, so prev keeps the last polled
            // state and a change made during the pause fires on the first enabled call.
            if(m_ena_update)
            {
                // check button state
                m_game_pad_state[(int)PlayerIndex.One] = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular);
                m_game_pad_state[(int)PlayerIndex.Two] = GamePad.GetState(PlayerIndex.Two, GamePadDeadZone.Circular);
                m_game_pad_state[(int)PlayerIndex.Three] = GamePad.GetState(PlayerIndex.Three, GamePadDeadZone.Circular);
                m_game_pad_state[(int)PlayerIndex.Four] = GamePad.GetState(PlayerIndex.Four, GamePadDeadZone.Circular);
                // Equals compares the whole pad state, so stick or trigger movement also raises
                // the event, not only buttons; disconnected pads are skipped.
                if(m_game_pad_state[(int)PlayerIndex.One].IsConnected
                &&
                 !m_prev_game_pad_state[(int)PlayerIndex.One].Equals(m_game_pad_state[(int)PlayerIndex.One]))
                    OnGamePadButtonPressed(m_game_pad_state[(int)PlayerIndex.One],
                                           m_prev_game_pad_state[(int)PlayerIndex.One], PlayerIndex.One);
                if(m_game_pad_state[(int)PlayerIndex.Two].IsConnected
                &&
                 !m_prev_game_pad_state[(int)PlayerIndex.Two].Equals(m_game_pad_state[(int)PlayerIndex.Two]))
                    OnGamePadButtonPressed(m_game_pad_state[(int)PlayerIndex.Two],
                                           m_prev_game_pad_state[(int)PlayerIndex.Two], PlayerIndex.Two);
                if(m_game_pad_state[(int)PlayerIndex.Three].IsConnected
                &&
                 !m_prev_game_pad_state[(int)PlayerIndex.Three].Equals(m_game_pad_state[(int)PlayerIndex.Three]))
                   OnGamePadButtonPressed(m_game_pad_state[(int)PlayerIndex.Three],
                                          m_prev_game_pad_state[(int)PlayerIndex.Three], PlayerIndex.Three);
                if(m_game_pad_state[(int)PlayerIndex.Four].IsConnected
                &&
                 !m_prev_game_pad_state[(int)PlayerIndex.Four].Equals(m_game_pad_state[(int)PlayerIndex.Four]))
                    OnGamePadButtonPressed(m_game_pad_state[(int)PlayerIndex.Four],
                                           m_prev_game_pad_state[(int)PlayerIndex.Four], PlayerIndex.Four);
            }
            // Runs even when polling is disabled, so each call ends with prev equal to current and
            // the next comparison only sees new changes.
            m_game_pad_state.CopyTo(m_prev_game_pad_state, 0);
        }
        #region Memory management
        public virtual void Dispose()
        {
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// Virtual so a subclass can react to or filter changes before subscribers see them; the
        /// null check covers the case with no subscribers.
        /// </summary>
        protected virtual void OnGamePadButtonPressed(GamePadState game_pad_state, GamePadState prev_game_pad_state,
                                                      PlayerIndex player_index)
        {
            if(GamePadButtonPressed != null)
                GamePadButtonPressed(this, new GamePadButtonPressedEventArgs(game_pad_state, 
                                                                             prev_game_pad_state,
                                                                             player_index));
        }
        #endregion
    }
}
