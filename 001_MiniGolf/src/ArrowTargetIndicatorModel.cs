/*
 * Makes an indicator model bob up and down in place. Every update sets its dynamic translation to
 * a sine of the total game time along Y, and its model data is loaded as ArrowIndicatorModelData
 * with shadows turned off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Level;

namespace MiniGolf
{
    class ArrowTargetIndicatorModel : ModelEx
    {
        protected float MAX_TRANSLATION = 0.2f;
        protected float TRANSLATION_PERIOD = 2.0f * (float)Math.PI;
      
        public ArrowTargetIndicatorModel(Level level)
            : base(level)
        {

        }

        protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
        {
            m_shadow_enabled = false;
           return new ArrowIndicatorModelData(content_manager,  m_graphics.GraphicsDevice,m_particle_system,m_audio_manager,m_vibration_manager, content_name);
        }
        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);
            // TRANSLATION_PERIOD of 2π times seconds gives one full cycle per second: at 250 ms,
            // sin(π/2) = 1, so the offset peaks at +0.2 on Y.
            DynamicTranslation = Vector3.UnitY * MAX_TRANSLATION * (float)Math.Sin(TRANSLATION_PERIOD*totalMillisec*0.001f);
        }

    }
}
