/*
 * Menu entry widget that draws nothing itself but may own a sub-container of widgets. It passes
 * LoadContent, UnloadContent and Dispose on to that container whenever one exists, and Update and
 * sprite drawing only while the item has focus. Both constructors pass null as the base's last
 * argument; the second then stores the given container itself.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Audio;

namespace OBTANOR.XNA.Menu
{
    public class MenuItem : Widget
    {
        public MenuItem(
            Vector2 position,
            Color color,
            Color focused_color,
            Color disabled_color,            
            AudioEffect focused_audio_effect) :
            base(
                position,
                color,
                focused_color,
                disabled_color,
                focused_audio_effect,
                null)
        {
        }
        //
        public MenuItem(
            Vector2 position,
            Color color,
            Color focused_color,
            Color disabled_color,            
            AudioEffect focused_audio_effect,
            WidgetContainer sub_widget_container) :
            base(
                position,
                color,
                focused_color,
                disabled_color,                
                focused_audio_effect,
                null)
        {
            // Assigned after the base constructor has finished, so base construction sees no
            // sub-container.
            m_sub_widget_container = sub_widget_container;
        }

        protected override void SetupDefValues()
        {
            
        }

        public override void LoadContent()
        {
            //
            if (m_sub_widget_container != null)
            {
                m_sub_widget_container.LoadContent();
            }
        }

        public override void UnloadContent()
        {
            //
            if (m_sub_widget_container != null)
            {
                m_sub_widget_container.UnloadContent();
            }
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            //
            base.Update(totalMillisec, elapsedMillisec);
            //
            if (m_sub_widget_container != null && m_focus)
            {
                // The sub-container updates only while this item has focus. Without a container,
                // only the base update runs.
                m_sub_widget_container.Update(totalMillisec, elapsedMillisec);
            }
        }

        public override void Dispose()
        {
            //
            if (m_sub_widget_container != null)
            {
                // The container is disposed before the base.
                m_sub_widget_container.Dispose();
            }
            //
            base.Dispose();
        }

        /// <summary>
        /// Nothing is drawn in the 3D pass; the sub-container is drawn only in DrawSpriteBatch.
        /// </summary>
        public override void Draw(long totalMillisec, long elapsedMillisec)
        {
            //
        }

        public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {            
            //
            if (m_sub_widget_container != null && m_focus)
            {
                // Shown only while this item has focus, so an unfocused item draws nothing here.
                m_sub_widget_container.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);
            }
        }
    }
}
