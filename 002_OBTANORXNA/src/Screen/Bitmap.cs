using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
    /// <summary>
    /// Implements a specific bitmap widget which has a forefront upon which is placed over the background image 
    /// to which the widget has been assigned 
    /// </summary>
    public class Bitmap : Widget
    {
        #region Attributes
        protected ContentManager m_content_manager;
        protected String m_texture_name;
        protected Texture2D m_texture;
        protected Rectangle m_dest_rectangle;
        protected Rectangle m_src_rectangle;
        protected bool m_setRect = true;
        #endregion

        #region Properties
        public String TextureName
        {
            get { return m_texture_name; }
            // Setting the name reloads at once, so the content manager must be usable. m_setRect
            // is already false after the first load, so the rectangles keep the old size.
            set { m_texture_name = value; LoadContent(); }
        }

        public int Width
        {
            // Width and Height dereference m_texture, which is null before LoadContent and after
            // Dispose.
            get { return m_texture.Width; }
        }

        public int Height
        {
            get { return m_texture.Height; }
        }

        public Rectangle SrcRectangle
        {
            set { m_src_rectangle = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a new bitmap given its content manager, texture name,
        /// position in screen and a color that is interpreted as a tint of the basic texture
        /// </summary>
        public Bitmap(ContentManager content_manager, String texture_name, Vector2 position, Color color) :
            base(position, color, color, color, null, null)
        { 
            // The position constructor leaves m_setRect true so the rectangles are taken from the
            // texture size on first load.
            m_content_manager = content_manager;
            m_texture_name = texture_name;
        }

        /// <summary>
        /// Creates a new bitmap given its content manager, texture name,
        /// destination and source rectangles and a color that is interpreted as a tint of the basic texture
        /// </summary>
        public Bitmap(ContentManager content_manager, String texture_name, Rectangle dest_rect,
                      Rectangle src_rect, Color color)
            : base(new Vector2(dest_rect.X, dest_rect.Y), color, color, color, null, null)
        {
            m_content_manager = content_manager;
            m_texture_name = texture_name;
            m_dest_rectangle = dest_rect;
            m_src_rectangle = src_rect;
            // Explicit rectangles are kept; LoadContent must not overwrite them.
            m_setRect = false;
        }

        /// <summary>
        /// Unloads the content assigned to the bitmap widget, specifically, its background texture,
        /// destroy and set it to null.
        /// </summary>
        public override void Dispose()
        {
            // The texture is the content manager's, which releases it when it unloads.
            base.Dispose();
            if (m_texture != null)
            {
                m_texture = null;
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Sets the widget default values for its attributes
        /// </summary>
        protected override void SetupDefValues()
        {
        }

        /// <summary>
        /// Loads the bitmap widget content
        /// </summary>
        public override void LoadContent()
        {
            // The name is resolved under a "Textures" subfolder of the content root.
            m_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);
            if (m_setRect) 
            {
                // The position is truncated to whole pixels, and the rectangles are filled only
                // once.
                m_dest_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_texture.Width, m_texture.Height);
                m_src_rectangle = new Rectangle(0, 0, m_texture.Width, m_texture.Height);
                m_setRect = false;
            }
        }

        /// <summary>
        /// Unload the bitmap widget content
        /// </summary>
        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Draws the widget game logic
        /// </summary>
        public override void Draw(long totalMillisec, long elapsedMillisec)
        {
            
        }

        /// <summary>
        /// Draws the widget rendering with sprite batch. It is meant for rendering in 2D
        /// </summary>
        public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch) 
        {
            sprite_batch.Draw(m_texture, m_dest_rectangle,m_src_rectangle, m_color);
        }
        #endregion
    }
}
