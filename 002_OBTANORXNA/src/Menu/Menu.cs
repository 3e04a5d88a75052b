/*
 * Abstract base for menu screens that own a WidgetContainer. The constructor calls SetupDefValues,
 * and LoadContent lets the subclass build the container in InitWidgetContainer before loading it.
 * Start and Continue turn updates on, while Stop and Exit turn them off. Update and HandleInput
 * pass through to the container only while updates are on, but DrawSpriteBatch always draws.
 * m_disposeLock keeps Dispose from dropping the container during an update, input or draw pass.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Rendering;


using OBTANOR.XNA.Audio;

using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Screen;


namespace OBTANOR.XNA.Menu
{
    public abstract class Menu : IScreenObject, IDisposable
    {
        /// <summary>
        /// Gates Update and HandleInput only; drawing ignores it.
        /// </summary>
        protected bool m_ena_update;

        protected GraphicsDeviceManager m_graphics;

        protected ContentManager m_content_manager;

        protected WidgetContainer m_widget_container;

        protected Rectangle m_display_rectangle;

        protected Texture2D m_background_texture;

        protected object m_disposeLock = new object();

        protected PlayerIndex m_player_index = PlayerIndex.One;

        protected Color m_texture_color = Color.White;

        #region Properties


        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
            set
            {
                // Before the container exists only the field changes; the container is not given
                // the value later by this setter.
                m_player_index = value;

                if (m_widget_container != null)
                {
                    // widget container
                    m_widget_container.PlayerIndex = m_player_index;
                }
            }
        }
        #endregion

        #region Methods
        public Menu(ContentManager content_manager, GraphicsDeviceManager graphics)
        {
            m_content_manager = content_manager;
            m_graphics = graphics;

            // init members
            SetupDefValues();
        }

        /// <summary>
        /// Runs from the base constructor, so an override sees the derived class's field
        /// initializers but not values set in its constructor body.
        /// </summary>
        protected virtual void SetupDefValues() { }

        public virtual void LoadContent()
        {
            // init
            InitWidgetContainer();

            // InitWidgetContainer must assign m_widget_container, or this call throws
            // NullReferenceException.
            m_widget_container.LoadContent();
        }

        protected abstract void InitWidgetContainer();

        /// <summary>
        /// The null check lets this run before LoadContent or after Dispose.
        /// </summary>
        public virtual void UnloadContent()
        {
            if (m_widget_container != null)
            {
                m_widget_container.UnloadContent();
            }
        }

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

        public virtual void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            if (m_background_texture != null)
            {
                // Drawn first and outside the lock, so widgets end up on top of the background.
                sprite_batch.Draw(m_background_texture, this.m_display_rectangle, m_texture_color);
            }

            // Shares the lock with Dispose, so the container cannot be disposed partway through
            // this draw.
            lock (m_disposeLock)
            {
                // can include items disposed on error...
                if (m_widget_container != null)
                {
                    m_widget_container.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);
                }
            }
        }

        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            //leave out update
            if (!m_ena_update)
            {
                return;
            }

            lock (m_disposeLock)
            {
                // can include items disposed on error...
                if (m_widget_container != null)
                {
                    m_widget_container.Update(totalMillisec, elapsedMillisec);
                }
            }
        }

        public virtual void HandleInput(long totalMillisec, long elapsedMillisec)
        {
            // leave out rest
            if (!m_ena_update)
            {
                return;
            }

            lock (m_disposeLock)
            {
                // skip if dispose occurs
                if (m_widget_container != null)
                {
                    m_widget_container.HandleInput(totalMillisec, elapsedMillisec);
                }
            }
        }
        #endregion

        #region IDisposable Members
        public virtual void Dispose()
        {
            // Afterwards updates are off and the container is null, so the other methods do
            // nothing with it. A second call finds null and skips the container.
            lock (m_disposeLock)
            {
                m_ena_update = false;
                if (m_widget_container != null)
                {
                    m_widget_container.Dispose();
                    m_widget_container = null;
                }
            }
        }
        #endregion
    }
}
