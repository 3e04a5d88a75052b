using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
    /// <summary>
    /// Implements a widget container which controls all the widget operations
    /// sucha s Draw, Update, Load content, etc.
    /// </summary>
    public class WidgetContainer : IScreenObject, IDisposable
    {
        #region Attributes
        protected ContentManager m_content_manager;

        //handle a list of widgets in order to be able to control focus, activeness, navigation between widgets, etc.
        protected List<Widget> m_widgets_list;

        //Intermediate indices 
        protected int m_active_widget_index = -1;

        // keyboard and game pad handling
        protected KeyboardState m_prev_key_state = Keyboard.GetState();
        /// <summary>
        /// Read from player one at construction; setting PlayerIndex replaces it with the chosen
        /// controller's state.
        /// </summary>
        protected GamePadState m_prev_game_pad_state = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.Circular);

        //background attributes
        protected String m_background_texture_name = "";
        protected Texture2D m_background_texture;
        /// <summary>
        /// Left empty, LoadContent sizes this to the background texture at the origin.
        /// </summary>
        protected Rectangle m_display_rectangle = Rectangle.Empty;
        protected Color m_texture_color = Color.White;

        //specific controller attributes
        protected Keys m_up_key = Keys.Up;
        protected Keys m_down_key = Keys.Down;
        protected Keys m_select_active_key = Keys.Enter;
        protected Buttons m_up_button = Buttons.LeftThumbstickUp;
        protected Buttons m_down_button = Buttons.LeftThumbstickDown;
        protected Buttons m_up_button_1 = Buttons.DPadUp;
        protected Buttons m_down_button_1 = Buttons.DPadDown;
        protected Buttons m_select_active_button = Buttons.A;

        //player index
        protected PlayerIndex m_player_index;
        #endregion

        #region Properties
        /// <summary>
        /// Getter method which returns the list of widgets that compound the widget container itself
        /// </summary>
        public List<Widget> WidgetList
        {
            get { return m_widgets_list; }
        }

        /// <summary>
        /// Setter method which gives the init widget index to be selected
        /// </summary>
        public int InitActiveWidgetIndex
        {
            set 
            {  
                // An empty list would make the modulo below divide by zero, so the request is
                // ignored.
                if (m_widgets_list.Count == 0)
                {
                    return;
                }

                int active_widget = value;
                
                //Check negative
                if (active_widget < 0)
                {
                    // C# % keeps the dividend's sign, so -1 % 3 is -1; adding Count gives 2. For
                    // -3 the result is 3, which the following modulo turns into 0.
                    active_widget = active_widget % m_widgets_list.Count + m_widgets_list.Count;
                }

                //exceed max, modulo
                active_widget = active_widget % m_widgets_list.Count;
                int aw = active_widget;

                //check enabled
                do
                {
                    // Walks to the nearest enabled widget, upward when the wrapped request is
                    // above the current index and downward otherwise. From index -1 any request
                    // walks upward. If no widget is enabled, the walk returns to the requested
                    // index and that disabled widget is taken.
                    if (m_widgets_list[aw].Enabled)
                    {
                        break;
                    }
                    else if (active_widget > m_active_widget_index)
                    {
                        aw ++;
                    }
                    else
                    {
                        aw --;
                    }

                    //check negative
                    if (aw < 0)
                    {
                        aw = aw % m_widgets_list.Count + m_widgets_list.Count;
                    }

                    //positive exceed and modulo
                    aw = aw % m_widgets_list.Count;
                } while (aw != active_widget);

                //Check same index
                if (m_active_widget_index == aw)
                {
                    // Re-requesting the current widget leaves focus untouched.
                    return;
                }

                // change index in order to automatically set focus
                m_active_widget_index = aw;
                // Unlike ActiveWidgetIndex, this does not clear Focus on the previous widget; it
                // only sets InitFocus on the new one.
                m_widgets_list[m_active_widget_index].InitFocus = true;
            }
        }

        /// <summary>
        /// Getter and setter method which stablishes the current selected widget as active
        /// </summary>
        public int ActiveWidgetIndex
        {
            get { return m_active_widget_index; }
            set
            {
                // Same wrapping and enabled-search rules as InitActiveWidgetIndex. Navigation's ++
                // and -- rely on them to wrap past either end. A step from the last widget wraps
                // to 0, which is below the current index, so that search runs downward.
                if (m_widgets_list.Count == 0)
                {
                    return;
                }

                int active_widget = value;
                
                //Check negative
                if (active_widget < 0)
                {
                    active_widget = active_widget % m_widgets_list.Count + m_widgets_list.Count;
                }

                //exceed max, modulo
                active_widget = active_widget % m_widgets_list.Count;
                int aw = active_widget;

                //check enabled
                do
                {
                    if (m_widgets_list[aw].Enabled)
                    {
                        break;
                    }
                    else if (active_widget > m_active_widget_index)
                    {
                        aw ++;
                    }
                    else
                    {
                        aw --;
                    }

                    //check negative
                    if (aw < 0)
                    {
                        aw = aw % m_widgets_list.Count + m_widgets_list.Count;
                    }

                    //positive exceed and modulo
                    aw = aw % m_widgets_list.Count;
                } while (aw != active_widget);

                //Check same index
                if (m_active_widget_index == aw)
                {
                    return;
                }

                //kill event 
                if (m_active_widget_index >= 0)
                {
                    m_widgets_list[m_active_widget_index].Focus = false;
                }

                //change index in order to automatically set focus
                m_active_widget_index = aw;
                // Focus moves only after the old widget lost it, so at most one widget holds Focus
                // through this setter.
                m_widgets_list[m_active_widget_index].Focus = true;
            }
        }
        
        /// <summary>
        /// Getter and setter key which allow control keyboard functions
        /// </summary>
        public Keys SelectActiveKey
        {
            get { return m_select_active_key; }
            set { m_select_active_key = value; }
        }
        
        /// <summary>
        /// Getter and setter method which allow control keyboard functions
        /// </summary>
        public Keys UpKey
        {
            get { return m_up_key; }
            set { m_up_key = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control keyboard functions
        /// </summary>
        public Keys DownKey
        {
            get { return m_down_key; }
            set { m_down_key = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control gamepad functions
        /// </summary>
        public Buttons SelectActiveButton
        {
            get { return m_select_active_button; }
            set { m_select_active_button = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control gamepad functions
        /// </summary>
        public Buttons UpButton
        {
            get { return m_up_button; }
            set { m_up_button = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control gamepad functions
        /// </summary>
        public Buttons DownButton
        {
            get { return m_down_button; }
            set { m_down_button = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control gamepad functions
        /// </summary>
        public Buttons UpButton1
        {
            get { return m_up_button_1; }
            set { m_up_button_1 = value; }
        }

        /// <summary>
        /// Getter and setter method which allow control gamepad functions
        /// </summary>
        public Buttons DownButton1
        {
            get { return m_down_button_1; }
            set { m_down_button_1 = value; }
        }

        /// <summary>
        /// Getter and setter methods which sets the player index in order to
        /// control play options with the specfic controller assigned to the selected player
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
            set 
            {   
                m_player_index = value; 
                // Re-reads the new controller's state so the next edge check does not compare it
                // against buttons held on the previous pad.
                m_prev_game_pad_state = GamePad.GetState(m_player_index, GamePadDeadZone.Circular);
                
                // Widgets share the container's controller so their own HandleGamePad reads the
                // same player.
                foreach (Widget w in m_widgets_list)
                {
                    w.PlayerIndex = m_player_index; 
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor method of the widget container class. Creates a widget container 
        /// with an empty list of widgets and a texture
        /// </summary>
        public WidgetContainer(ContentManager content_manager, List<Widget> widgets_list)
        {
            m_content_manager = content_manager;
            // Stored by reference, so widgets the caller later adds to or removes from the list
            // are seen by the container.
            m_widgets_list = widgets_list;
            SetupDefValues();
        }

        /// <summary>
        /// Constructor method of the widget container class. Creates a widget container 
        /// with a background texture
        /// </summary>
        public WidgetContainer(ContentManager content_manager, List<Widget> widgets_list, String background_texture_name)
        {
            m_content_manager = content_manager;
            m_widgets_list = widgets_list;
            m_background_texture_name = background_texture_name;
            SetupDefValues();
        }

        /// <summary>
        /// Constructor method which creates a widget container with a background texture and
        /// it is placed in determined position in screen
        /// </summary>
        public WidgetContainer(ContentManager content_manager, List<Widget> widgets_list, String background_texture_name, Rectangle display_rectangle)
        {
            m_content_manager = content_manager;
            m_widgets_list = widgets_list;
            m_background_texture_name = background_texture_name;
            m_display_rectangle = display_rectangle;
            SetupDefValues();
        }

        /// <summary>
        /// Constructor method which creates a widget container with a background texture,
        /// it is placed in determined position in screen and its background texture is shown 
        /// with a specific color
        /// </summary>
        public WidgetContainer(ContentManager content_manager, List<Widget> widgets_list, String background_texture_name, Rectangle display_rectangle, Color texture_color)
        {
            m_content_manager = content_manager;
            m_widgets_list = widgets_list;
            m_background_texture_name = background_texture_name;
            m_display_rectangle = display_rectangle;
            m_texture_color = texture_color;
            SetupDefValues();
        }

        /// <summary>
        /// Loads the widget container content
        /// </summary>
        public virtual void LoadContent()
        {
            // An empty name means no background; the widgets are loaded either way.
            if (m_background_texture_name.Length > 0)
            {
                m_background_texture = m_content_manager.Load<Texture2D>(m_background_texture_name);

                if (m_display_rectangle.IsEmpty)
                {
                    m_display_rectangle = new Rectangle(0, 0, m_background_texture.Width, m_background_texture.Height);
                }
            }

            foreach (Widget w in m_widgets_list)
            {
                w.LoadContent();
            }
        }
        
        /// <summary>
        /// Unload the widget container content
        /// </summary>
        public virtual void UnloadContent()
        {
            foreach (Widget w in m_widgets_list)
            {
                w.UnloadContent();
            }
        }
        
        /// <summary>
        /// Handle the input from gamepad control
        /// </summary>
        public virtual void HandleInput(long totalMillisec, long elapsedMillisec)
        {
            //gamepad input
            GamePadState game_pad_state = GamePad.GetState(m_player_index, GamePadDeadZone.Circular);
            HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state, m_prev_game_pad_state);
            // Saved after handling so the next frame can detect press edges against this one.
            m_prev_game_pad_state = game_pad_state;
        }

        /// <summary>
        /// Handles the game pad input and updates the active widget option according to the input entered.
        /// </summary>
        protected virtual void HandleGamePad(long totalMillisec, long elapsedMillisec, GamePadState game_pad_state, GamePadState prev_game_pad_state)
        {
            // Edge-triggered: a move happens only on the frame a button goes down, so holding it
            // steps once. If up and down are pressed together, ++ then -- both run.
            if (game_pad_state.IsButtonDown(m_down_button, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_down_button, Defaults.GAME_PAD_DEAD_ZONE) ||
                game_pad_state.IsButtonDown(m_down_button_1, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_down_button_1, Defaults.GAME_PAD_DEAD_ZONE))
            {
                ActiveWidgetIndex ++;
            }

            if (game_pad_state.IsButtonDown(m_up_button, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_up_button, Defaults.GAME_PAD_DEAD_ZONE) ||
                game_pad_state.IsButtonDown(m_up_button_1, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_up_button_1, Defaults.GAME_PAD_DEAD_ZONE))
            {
                ActiveWidgetIndex --;
            }

            // Select fires on the press edge, and only when a widget is active and enabled.
            if (game_pad_state.IsButtonDown(m_select_active_button) && !prev_game_pad_state.IsButtonDown(m_select_active_button) &&
                m_active_widget_index >= 0 && m_widgets_list[m_active_widget_index].Enabled)
            {
                m_widgets_list[m_active_widget_index].Select();
            }

            // Only the active, enabled widget receives pad input; the others still get Update.
            if (m_active_widget_index >= 0 && m_widgets_list[m_active_widget_index].Enabled)
            {
                m_widgets_list[m_active_widget_index].HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state, prev_game_pad_state);            
            }
        }

        /// <summary>
        /// Disposes the widget container and its widgets; the textures are the content manager's, which
        /// releases them when it unloads.
        /// </summary>
        public virtual void Dispose()
        {
            for (int i = 0; i < m_widgets_list.Count; i ++)
            {
                m_widgets_list[i].Dispose();
            }
            m_background_texture = null;
        }

        /// <summary>
        /// Updates the widget container game logic calling inner widgets update and handle user input.
        /// </summary>
        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            // Input runs before widget updates, so a focus change is visible to them in the same
            // frame.
            HandleInput(totalMillisec, elapsedMillisec);

            foreach (Widget w in m_widgets_list)
            {
                w.Update (totalMillisec, elapsedMillisec);
            }
        }

        /// <summary>
        /// Draws the widget container game logic calling inner widgets.
        /// </summary>
        public virtual void Draw(long totalMillisec, long elapsedMillisec)
        {
            foreach (Widget w in m_widgets_list)
            {
                w.Draw (totalMillisec, elapsedMillisec);
            }
        }

        /// <summary>
        /// Redners the widget container calling inner widgets render with sprite batch
        /// </summary>
        public virtual void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            // Background drawn first so widgets render over it. The caller must have begun the
            // sprite batch.
            if (m_background_texture != null)
            {
                sprite_batch.Draw(m_background_texture, m_display_rectangle, m_texture_color);
            }

            foreach (Widget w in m_widgets_list)
            {
                w.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);
            }
        }

        /// <summary>
        /// Sets the widget container default values for its attributes
        /// </summary>
        protected virtual void SetupDefValues()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Continue()
        {
        }

        public void Exit()
        {
        }
        #endregion
    }
}
