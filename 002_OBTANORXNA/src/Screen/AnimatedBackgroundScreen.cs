/*
 * Draws a screen background from a fixed image plus two overlaid layers whose visible window
 * drifts diagonally across larger textures and bounces off their edges. InitObject adds the three
 * bitmaps to the base screen's object list. LoadContent measures how far each window may move once
 * the textures are loaded. Each Update then moves the windows after the base update has run. Drift
 * speeds and offsets live in static fields, so every instance of this screen continues the same
 * motion instead of starting over.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
    public class AnimatedBackgroundScreen : Screen
    {
        #region Const
        protected const string STATIC_BACKGROUND_TEXTURE_NAME = "static_background";

        protected const string ANIMATED_BACKGROUND_TEXTURE_NAME_0 = "animated_background_0";
        protected const string ANIMATED_BACKGROUND_TEXTURE_NAME_1 = "animated_background_1";
        #endregion // Const

        #region Declarations

        /// <summary>
        /// Drift speed of each layer in source-texture pixels per second. Its length sets how many
        /// layers InitSpeeds and UpdatePositions walk, so it must not exceed the two-element arrays
        /// below.
        /// </summary>
        protected static float[] ANIMATED_BACKGROUND_LIN_SPEED = { 20.0f, 15.0f};
        /// <summary>
        /// Per-layer velocity, shared by all instances; InitSpeeds fills it and UpdatePositions
        /// flips the sign of a component at each bounce.
        /// </summary>
        private static Vector2[] g_animated_background_speed = 
            {
                Vector2.Zero,
                Vector2.Zero
            };
        /// <summary>
        /// Top-left corner of each layer's source window, kept as floats so the sub-pixel steps of
        /// short frames add up before the integer cast in UpdatePositions.
        /// </summary>
        private static Vector2[] g_animated_background_offset =
            {
                Vector2.Zero,
                Vector2.Zero
            };
        private static Random g_rnd = new Random((int)DateTime.Now.Ticks);
        private static bool g_initialized = false;

        protected Bitmap m_static_background_bitmap;
        protected Bitmap[] m_animated_background_bitmap = new Bitmap[2];

        /// <summary>
        /// Largest allowed window offset per layer, texture size minus video size, filled in
        /// LoadContent.
        /// </summary>
        private Point[] m_max_offset = new Point[2] { Point.Zero, Point.Zero };

        #endregion // Declarations

        #region Implementation
        public AnimatedBackgroundScreen(
            ContentManager content_manager,
            GraphicsDeviceManager graphics,
            AudioManager audio_manager,
            VibrationManager vibration_manager) 
            : base(
                content_manager,
                graphics,
                audio_manager,
                vibration_manager)
        {
        }
        /// <summary>
        /// Called from the base constructor; C# runs this class's field initializers before that,
        /// so the bitmap array already exists here. List order is draw order: static image, then
        /// layer 0, then layer 1 on top.
        /// </summary>
        protected override void InitObject()
        {
            m_static_background_bitmap = new Bitmap(m_content_manager, STATIC_BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);
            m_screen_object_list.Add(m_static_background_bitmap);

            Rectangle
                video_rect = new Rectangle(0, 0, Defaults.VIDEO_SIZE_X, Defaults.VIDEO_SIZE_Y);


            m_animated_background_bitmap[0] = new Bitmap(m_content_manager, ANIMATED_BACKGROUND_TEXTURE_NAME_0, video_rect, video_rect, Color.White);
            m_screen_object_list.Add(m_animated_background_bitmap[0]);
            m_animated_background_bitmap[1] = new Bitmap(m_content_manager, ANIMATED_BACKGROUND_TEXTURE_NAME_1, video_rect, video_rect, Color.White);
            m_screen_object_list.Add(m_animated_background_bitmap[1]);
        }
        public override void LoadContent()
        {
            // Base loading loads every object in the list, so the bitmap sizes read below are
            // valid only after this call.
            base.LoadContent();
            for (int i=0;i< m_max_offset.Length;++i)
            {
                // For example, a 1600 by 900 texture on a 1280 by 720 video size gives a maximum
                // offset of 320 by 180.
                m_max_offset[i].X = m_animated_background_bitmap[i].Width - Defaults.VIDEO_SIZE_X;
                m_max_offset[i].Y = m_animated_background_bitmap[i].Height - Defaults.VIDEO_SIZE_Y;

                // A texture smaller than the video area on either axis cannot fill the screen and
                // stops loading with NotSupportedException.
                if (m_max_offset[i].X < 0)
                    throw new NotSupportedException();
                if (m_max_offset[i].Y < 0)
                    throw new NotSupportedException();
            }

            InitSpeeds();
        }
        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // Runs after the base update, so the source rectangles set here are used by the next
            // Draw.
            UpdatePositions(totalMillisec, elapsedMillisec);
        }
        /// <summary>
        /// Runs once per process, at the end of LoadContent, once m_max_offset is known, so the
        /// starting offsets fall anywhere in the drift range.
        /// </summary>
        private void InitSpeeds()
        {
            if (g_initialized)
                return;

            for (int i = 0; i < ANIMATED_BACKGROUND_LIN_SPEED.Length; ++i)
            {
                // Next(1, 7) returns 1 through 6, so the angle lies between pi/16 and 6pi/16 and
                // both components start positive; 4 gives pi/4, turning a speed of 20 into about
                // 14.1 per axis.
                float angle = g_rnd.Next(1, 7) * (float)Math.PI / 16f;
                g_animated_background_speed[i].X = (float)Math.Cos(angle) * ANIMATED_BACKGROUND_LIN_SPEED[i];
                g_animated_background_speed[i].Y = (float)Math.Sin(angle) * ANIMATED_BACKGROUND_LIN_SPEED[i];
                // Offsets are drawn over the range of whichever instance loads first; later
                // instances reuse them.
                g_animated_background_offset[i].X = (float)(g_rnd.NextDouble() * m_max_offset[i].X);
                g_animated_background_offset[i].Y = (float)(g_rnd.NextDouble() * m_max_offset[i].Y);

            }

            g_initialized = true;
        }
        private void UpdatePositions(long totalMillisec, long elapsedMillisec)
        {
            for (int i = 0; i < ANIMATED_BACKGROUND_LIN_SPEED.Length; ++i)
            {
                // Milliseconds times 0.001 gives seconds: a 16 ms frame at 14.1 pixels per second
                // moves about 0.23 pixels.
                g_animated_background_offset[i] += g_animated_background_speed[i] *elapsedMillisec * 0.001f;

                // Leaving the range pulls the offset one pixel back inside and reverses that
                // component, so the window bounces instead of wrapping, with X and Y handled
                // separately.
                if (g_animated_background_offset[i].X < 0)
                {
                    g_animated_background_offset[i].X = 1;
                    g_animated_background_speed[i].X = g_animated_background_speed[i].X * (-1);

                }
                else if (g_animated_background_offset[i].X >= m_max_offset[i].X)
                {
                    g_animated_background_offset[i].X = m_max_offset[i].X - 1;
                    g_animated_background_speed[i].X = g_animated_background_speed[i].X * (-1);
                }

                if (g_animated_background_offset[i].Y < 0)
                {
                    g_animated_background_offset[i].Y = 1;
                    g_animated_background_speed[i].Y = g_animated_background_speed[i].Y * (-1);
                }
                else if (g_animated_background_offset[i].Y >= m_max_offset[i].Y)
                {
                    g_animated_background_offset[i].Y = m_max_offset[i].Y - 1;
                    g_animated_background_speed[i].Y = g_animated_background_speed[i].Y * (-1);
                }

                m_animated_background_bitmap[i].SrcRectangle = new Rectangle((int)g_animated_background_offset[i].X, (int)g_animated_background_offset[i].Y, Defaults.VIDEO_SIZE_X, Defaults.VIDEO_SIZE_Y);
            }
        }
        #endregion // Implementation
    }
}
