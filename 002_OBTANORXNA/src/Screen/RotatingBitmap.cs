/*
 * A Bitmap that spins about its centre. LoadContent sets the pivot to half the bitmap size. Update
 * adds RotationSpeed, in radians per second, scaled by the frame time, to the angle.
 * DrawSpriteBatch draws with that angle and pivot instead of the base drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Menu;

namespace OBTANOR.XNA.Screen
{
    public class RotatingBitmap : Bitmap
    {
        // class data

        protected float m_rotation;

        // properties

        public float RotationSpeed
        {
            get { return m_rotationSpeed; }
            set { m_rotationSpeed = value; }
        }

        /// <summary>
        /// Radians per second; -2π is one full turn each second.
        /// </summary>
        protected float m_rotationSpeed = (float)(-2 * Math.PI);

        protected Vector2 m_origin = Vector2.Zero;

        #region Methods

        public RotatingBitmap(ContentManager content_manager,
                        string texture_name,
                        Vector2 position,
                        Color color)
            : base(content_manager, texture_name, position, color)
        {
        }

        public RotatingBitmap(ContentManager content_manager, string texture_name, Rectangle dest_rect, Rectangle src_rect, Color color)
                : base(content_manager, texture_name, dest_rect, src_rect, color)
            {
            }

        public override void LoadContent()
        {
            // call base
            base.LoadContent();

            // If Width and Height are integers, odd sizes round down, so 65 gives 32.
            m_origin = new Vector2(Width / 2, Height / 2);
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // Milliseconds become seconds through the 0.001 factor: a 16 ms frame at -2π adds
            // about -0.1005 rad. The angle is never wrapped.
            m_rotation += m_rotationSpeed * (float)elapsedMillisec * 0.001f;
        }

        public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
        {
            // With a destination rectangle, SpriteBatch puts the origin at the rectangle's
            // top-left corner, so the image is centred there. The base DrawSpriteBatch is not
            // called.
            sprite_batch.Draw(m_texture,
                                m_dest_rectangle,
                                m_src_rectangle,
                                m_color,
                                m_rotation,
                                m_origin,
                                SpriteEffects.None,
                                0);
        }
        #endregion
    }
}
