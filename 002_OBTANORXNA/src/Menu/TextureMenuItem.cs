/*
 * A menu item drawn as a texture, with separate images for the normal, focused and disabled
 * states. The constructors only store the asset names. LoadContent resolves them under the
 * textures folder through the content manager and sizes the destination rectangle from the normal
 * texture. DrawSpriteBatch picks image and tint from the enabled and focus flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Helper.Misc;
using OBTANOR.XNA.IO;
using OBTANOR.XNA.Screen;
namespace OBTANOR.XNA.Menu
{
    public class TextureMenuItem : MenuItem
    {
        public TextureMenuItem(ContentManager content_manager, string texture_name, string focused_texture_name, string disabled_texture_name, Vector2 position, Color color, Color focused_color, Color disabled_color, AudioEffect focused_audio_effect) : base(position, color, focused_color, disabled_color, focused_audio_effect)
        {
            m_content_manager = content_manager;
            m_texture_name = texture_name;
            m_focused_texture_name = focused_texture_name;
            m_disabled_texture_name = disabled_texture_name;
        }
        public TextureMenuItem(ContentManager content_manager, string texture_name, string focused_texture_name, string disabled_texture_name, Vector2 position, Color color, Color focused_color, Color disabled_color, AudioEffect focused_audio_effect, WidgetContainer sub_widget_container) : base(position, color, focused_color, disabled_color, focused_audio_effect, sub_widget_container)
        {
            m_content_manager = content_manager;
            m_texture_name = texture_name;
            m_disabled_texture_name = disabled_texture_name;
            m_focused_texture_name = focused_texture_name;
        }
        public override void LoadContent()
        {
            base.LoadContent();
            // Names are relative to Defaults.TEXTURES_FOLDER, which is prepended here.
            m_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);
            m_focused_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_focused_texture_name);
            // An empty disabled name falls back to the normal texture; a null name would throw
            // here.
            if (m_disabled_texture_name.Length != 0)
            {
                m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_disabled_texture_name);
            }
            else
                m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);
            // The rectangle is placed at the item's position at the normal texture's native pixel
            // size.
            m_dest_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_texture.Width, m_texture.Height);
        }
        public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            base.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);
            // The first else belongs to the focus check and the last to the enabled check, so a
            // disabled item uses the disabled image and colour whatever its focus.
            if (m_enabled)
                if (m_focus)
                    sprite_batch.Draw(m_focused_texture, m_dest_rectangle, m_focused_color);
                else
                    sprite_batch.Draw(m_texture, m_dest_rectangle, m_color);
            else
                sprite_batch.Draw(m_disabled_texture, m_dest_rectangle, m_disabled_color);
        }
        protected override void OnFocusChanged()
        {
            base.OnFocusChanged();
        }
        /// <summary>
        /// The textures are the content manager's, which may hand the same asset to other items:
        /// each reference is only nulled, and the manager releases them when it unloads.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (m_texture != null) 
            {
                m_texture = null;
            }
            if (m_focused_texture != null)
            {
                m_focused_texture = null;
            }
            if (m_disabled_texture != null)
            {
                m_disabled_texture = null;
            }
        }
        protected ContentManager m_content_manager;
        protected string m_texture_name;
        protected string m_focused_texture_name;
        /// <summary>
        /// Both constructors overwrite this default with their argument.
        /// </summary>
        protected string m_disabled_texture_name = "";
        protected Texture2D m_texture;
        protected Texture2D m_focused_texture;
        protected Texture2D m_disabled_texture;
        protected Rectangle m_dest_rectangle;
    }
}
