/*
 * A texture menu item whose focused state pulses: the destination rectangle grows and shrinks
 * around the focused texture's size while it has focus. LoadContent turns the pixel limits and
 * cycle time into per-millisecond speeds, and OnFocusChanged starts or stops the cycle. Update
 * advances the size each frame through the GROW and SRINK phases, and the base class draws the
 * textures into m_dest_rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;
namespace OBTANOR.XNA.Menu
{
    public class BlinkTextureMenuItem : TextureMenuItem
    {
        public BlinkTextureMenuItem(ContentManager content_manager, string texture_name, string focused_texture_name, string disabled_texture_name, Vector2 position, Color color, Color focused_color, Color disabled_color, AudioEffect focused_audio_effect) : base(content_manager, texture_name, focused_texture_name, disabled_texture_name, position, color, focused_color, disabled_color, focused_audio_effect)
        {
        }
        public BlinkTextureMenuItem(ContentManager content_manager, string texture_name, string focused_texture_name, string disabled_texture_name, Vector2 position, Color color, Color focused_color, Color disabled_color, AudioEffect focused_audio_effect, WidgetContainer sub_widget_container) : base(content_manager, texture_name, focused_texture_name, disabled_texture_name, position, color, focused_color, disabled_color, focused_audio_effect, sub_widget_container)
        {
        }
        protected enum BLINK_PHASE
        {
            IDLE,
            GROW,
            SRINK
        };
        public override void LoadContent()
        {
            base.LoadContent();

            // grow and shrink by a fixed number of pixels around the texture size
            m_max_delta_x = m_focused_texture.Width + DEF_BLINK_GROW_PIX;
            // The width limits sit a fixed number of pixels either side of the focused width,
            // floored at 50. Height limits scale by the texture's aspect; e.g. 200×100 gives
            // widths 180..220 and heights 90..110.
            m_min_delta_x = m_focused_texture.Width - DEF_BLINK_SRINK_PIX;

            // but keep it bigger than the min size
            if (m_min_delta_x < 50)
                m_min_delta_x = 50;
            
            // height is ratio of width grow or shrink
            float ratio = ((float)m_focused_texture.Height / (float)m_focused_texture.Width);
            m_max_delta_y = m_focused_texture.Height + (int)((float)DEF_BLINK_GROW_PIX * ratio);
            m_min_delta_y = m_focused_texture.Height - (int)((float)DEF_BLINK_SRINK_PIX * ratio);

            // keep min height as well, not too thin and not too small
            if (m_min_delta_y < 10 )
                m_min_delta_y = 10 ;

            // Both ranges are covered in DEF_BLINK_RATE_MSEC. For 200×100 that is 40/500 = 0.08
            // px/ms wide and 20/500 = 0.04 px/ms high.
            m_blink_speed_width = (m_max_delta_x - m_min_delta_x) / DEF_BLINK_RATE_MSEC;
            m_blink_speed_height = ((int)(m_max_delta_y) - m_min_delta_y) / DEF_BLINK_RATE_MSEC;

            // Sized from the focused texture, so from here on every state draws at that size
            // rather than the base-size rectangle.
            m_org_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_focused_texture.Width, m_focused_texture.Height);
            m_dest_rectangle = m_org_rectangle;
        }
        protected override void OnFocusChanged()
        {
            base.OnFocusChanged();

            if (m_focus)
            {
                // Each focus restarts growth from the original size.
                m_blink_phase = BLINK_PHASE.GROW;
                m_delta_x = 0.0f;
                m_delta_y = 0.0f;
            }
            else
            {
                // Losing focus snaps back to the original rectangle and stops the pulse.
                m_dest_rectangle = m_org_rectangle;
                m_blink_phase = BLINK_PHASE.IDLE;
            }
        }
        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            long et = elapsedMillisec;
            // Capping a frame at 50 ms limits one step to 4 px of width at 0.08 px/ms, even after
            // a long stall.
            if (et > 50) et = 50;

            switch (m_blink_phase)
            {
                case BLINK_PHASE.GROW :
                    m_delta_x += m_blink_speed_width * (float)et;
                    m_delta_y += m_blink_speed_height * (float)et;
                    // The check uses last frame's rectangle, so the turn happens one frame after a
                    // limit is reached.
                    if (m_dest_rectangle.Width >= m_max_delta_x || m_dest_rectangle.Height >= m_max_delta_y)
                        m_blink_phase = BLINK_PHASE.SRINK;
                    else
                    {
                        m_dest_rectangle = m_org_rectangle;
                        // Inflate adds its amount to each side, so half the delta on each side
                        // gives total growth equal to the delta. The casts truncate toward zero.
                        m_dest_rectangle.Inflate((int)(m_delta_x * 0.5f), (int)(m_delta_y * 0.5f));
                    }
                    break;
                case BLINK_PHASE.SRINK :
                    m_delta_x += -m_blink_speed_width * (float)et;
                    m_delta_y += -m_blink_speed_height * (float)et;
                    if (m_dest_rectangle.Width <= m_min_delta_x || m_dest_rectangle.Height <= m_min_delta_y)
                    {
                        // The delta is not reset on turning, so the size swings between the two
                        // limits. For 200 px wide, a full shrink from 220 to 180 takes about 500
                        // ms.
                        if (Focus && Enabled)                       
                            m_blink_phase = BLINK_PHASE.GROW;
                        else
                            m_blink_phase = BLINK_PHASE.IDLE;
                    }
                    else
                    {
                        m_dest_rectangle = m_org_rectangle;
                        m_dest_rectangle.Inflate((int)(m_delta_x * 0.5f), (int)(m_delta_y * 0.5f));
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// LoadContent reads these, so a subclass must change them before loading.
        /// </summary>
        protected float DEF_BLINK_RATE_MSEC = 500;
        protected int DEF_BLINK_GROW_PIX = 20;
        protected int DEF_BLINK_SRINK_PIX = 20;

        protected float m_blink_speed_width;
        protected float m_blink_speed_height;
        protected int m_max_delta_x;
        protected int m_min_delta_x;
        protected float m_max_delta_y;
        protected float m_min_delta_y;
        protected float m_delta_x;
        protected float m_delta_y;
        protected Rectangle m_org_rectangle;
        protected BLINK_PHASE m_blink_phase = BLINK_PHASE.IDLE;
    }
}
