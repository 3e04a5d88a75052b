/*
 * Base for on-screen widgets. It holds position, colors, focus and the controlling player, plays
 * audio cues on focus changes and selection, and raises the FocusChanged and Selected events.
 * Derived widgets load and draw their own content and react to the controller through
 * HandleGamePad, which HandleInput calls with the current and previous pad states. Start and the
 * PlayerIndex setter take fresh input snapshots, so later comparisons start from the state at that
 * moment.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Audio;

namespace OBTANOR.XNA.Screen
{
    public abstract class Widget : IScreenObject, IDisposable
    {
        protected object m_lock = new object();
        
        protected object m_tag;
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        protected PlayerIndex m_player_index;

        protected KeyboardState m_prev_key_state;
        protected GamePadState m_prev_game_pad_state;

        protected bool m_enabled = true;
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        protected bool m_focus;

        /// <summary>
        /// Sets focus without the focus sound, but still raises FocusChanged when the value
        /// changes.
        /// </summary>
        public bool InitFocus 
        {
            set
            {
                if (m_focus != value)
                {
                    m_focus = value;
                    OnFocusChanged();
                }
            }
        }

        /// <summary>
        /// Unlike InitFocus, any change plays the focused audio cue, both on gaining and on losing
        /// focus; setting the same value does nothing.
        /// </summary>
        public bool Focus
        {
        	get { return m_focus; }
        	set
        	{
                if (m_focus != value)
                {
                    m_focus = value;

                    if (m_focused_audio_effect != null)
                    {
                        m_focused_audio_effect.AddEvent();
                    }

                    OnFocusChanged();
                }
            }
        }

        protected virtual void OnFocusChanged()
        {
            // Copying the handler first means a concurrent unsubscribe cannot leave it null
            // between the check and the call.
            FocusChangedEventHandler handler = FocusChanged;

            if (handler != null)
            {
                handler(this, new FocusChangedEventArgs(m_focus));
            }
        }

        public class FocusChangedEventArgs : EventArgs
        {
            private bool m_focus;
            public bool Focus { get { return m_focus; } }

            public FocusChangedEventArgs(bool focus)
            {
                m_focus = focus;
            }
        }

        public delegate void FocusChangedEventHandler(object sender, FocusChangedEventArgs e);

        public event FocusChangedEventHandler FocusChanged;

        protected Color m_color = Color.White;
        protected Color m_focused_color = Color.White;
        protected Color m_disabled_color = Color.LightGray;
        protected AudioEffect m_focused_audio_effect;
        protected AudioEffect m_selected_audio_effect;

        protected WidgetContainer m_sub_widget_container;

        public virtual Vector2 Position
        {
            get { return m_position; }
            set
            {
                if (m_position.Equals(value)) return;                

                m_position = value;
            }
        }
        protected Vector2 m_position = Vector2.Zero;

        /// <summary>
        /// Changing the player takes new keyboard and pad snapshots and passes the index on to any
        /// sub-widget container.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
            set
            {
                m_player_index = value;
                m_prev_key_state = Keyboard.GetState();
                m_prev_game_pad_state = GamePad.GetState(m_player_index, GamePadDeadZone.Circular);

                if (m_sub_widget_container != null)
                {
                    m_sub_widget_container.PlayerIndex = m_player_index;
                }
            }
        }

        public delegate void SelectedEventHandler(object sender, EventArgs e);

        public event SelectedEventHandler Selected;

        /// <summary>
        /// SetupDefValues runs last in this constructor, so an override in a derived class runs
        /// before the derived constructor body.
        /// </summary>
        public Widget(Vector2 position, Color color, Color focused_color, Color disabled_color, 
            AudioEffect focused_audio_effect, AudioEffect selected_audio_effect)
        {
            m_position = position;
            m_color = color;
            m_focused_color = focused_color;
            m_disabled_color = disabled_color;
            m_focused_audio_effect = focused_audio_effect;
            m_selected_audio_effect = selected_audio_effect;

            SetupDefValues();
        }

        protected abstract void SetupDefValues();

        public abstract void LoadContent();
        public abstract void UnloadContent();
        public abstract void Draw(long totalMillisec, long elapsedMillisec);

        public void Select()
        {
            OnSelected();
        }

        /// <summary>
        /// The selection sound plays only when at least one handler is subscribed; with no handler,
        /// Select does nothing.
        /// </summary>
        protected virtual void OnSelected()
        {
            SelectedEventHandler selected = Selected;

            if (selected != null)
            {
                if (m_selected_audio_effect != null)
                {
                    m_selected_audio_effect.AddEvent();
                }

                selected(this, new EventArgs());
            }
        }

        public virtual void Dispose()
        {
        }

        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
        }

        public abstract void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch);

        /// <summary>
        /// Reads the pad with a circular dead zone and passes the previous state, so HandleGamePad
        /// can detect button transitions. The current state is then kept for the next frame.
        /// </summary>
        public virtual void HandleInput(long totalMillisec, long elapsedMillisec)
        {
            GamePadState game_pad_state = GamePad.GetState(this.PlayerIndex, GamePadDeadZone.Circular);

            this.HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state, m_prev_game_pad_state);

            m_prev_game_pad_state = game_pad_state;
        }

        public virtual void HandleGamePad(long totalMillisec, long elapsedMillisec, GamePadState game_pad_state, GamePadState prev_game_pad_state)
        {
        }

        /// <summary>
        /// Resets both input snapshots, so the first HandleInput compares against the state at the
        /// time Start was called.
        /// </summary>
        public virtual void Start()
        {
            m_prev_key_state = Keyboard.GetState();
            m_prev_game_pad_state = GamePad.GetState(this.PlayerIndex, GamePadDeadZone.Circular);
        }

        public virtual void Stop()
        {
        }

        public virtual void Continue()
        {
        }

        public virtual void Exit()
        {
        }
    }
}
