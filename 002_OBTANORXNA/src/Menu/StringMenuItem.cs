using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;

namespace OBTANOR.XNA.Menu
{
    /// <summary>
    /// A menu item that draws its text with a sprite font. The base draw runs first, then the text
    /// is drawn at the item's position in one of three colours chosen from the enabled and focus
    /// flags. The text is read and written under m_lock so it can be changed from another thread
    /// while drawing.
    /// </summary>
    public class StringMenuItem : MenuItem
    {
        protected SpriteFont m_sprite_font;
        protected string m_text;

        #region Properties

        /// <summary>
        /// The constructors set m_text directly, and everything else goes through this locked
        /// property.
        /// </summary>
        public string Text
        {
            get
            {
                lock (m_lock)
                {
                    return m_text;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_text = value;
                }
            }
        }
        #endregion

        #region Methods

        public StringMenuItem(SpriteFont sprite_font,
                              string text,
                              Vector2 position,
                              Color color,
                              Color focused_color,
                              Color disabled_color,
                              AudioEffect focused_audio_effect)
            : base(position, color, focused_color, disabled_color, focused_audio_effect)
        {
            m_sprite_font = sprite_font;
            m_text = text;
        }

        /// <summary>
        /// Same as the first constructor, but also passes a sub widget container to the base.
        /// </summary>
        public StringMenuItem(SpriteFont sprite_font,
                              string text,
                              Vector2 position,
                              Color color,
                              Color focused_color,
                              Color disabled_color,
                              AudioEffect focused_audio_effect,
                              WidgetContainer sub_widget_container)
            : base(position, color, focused_color, disabled_color, focused_audio_effect, sub_widget_container)
        {
            m_sprite_font = sprite_font;
            m_text = text;
        }

        public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            // call base
            base.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);

            // Disabled wins over focus: a disabled item uses m_disabled_color even if m_focus is
            // set.
            if (m_enabled)
            {
                if (m_focus)
                {
                    // Text takes the lock only for the read; DrawString then runs outside it with
                    // the value read.
                    sprite_batch.DrawString(m_sprite_font, this.Text, m_position, m_focused_color);
                }
                else
                {
                    sprite_batch.DrawString(m_sprite_font, this.Text, m_position, m_color);
                }
            }
            else
            {

                sprite_batch.DrawString(m_sprite_font, this.Text, m_position, m_disabled_color);
            }
        }
        #endregion
    }
}
