/*
 * Sets the emission constants for the small puff particles used on rolling surfaces: four
 * particles per event and at most 300 alive. Each particle lasts about 0.6 s, with random
 * variation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles
{
    public class RollingSphereParticleEffect : ParticleEffect
    {
        #region Methods

        public RollingSphereParticleEffect()
            :base()
        {}

        protected override void InitializeConstants()
        {
            m_particles_per_event = 4;

            m_textureName = "rolling_sphere";
            m_maxParticles = 300;

            m_duration = TimeSpan.FromSeconds(0.6);
            // Positive Y gravity makes the particles drift upward. They grow from 0.005–0.02 to
            // 0.5–1.0 in size, and their alpha ranges between 255 and 128.
            m_gravity = new Vector3(0.0f, 0.5f, 0.0f);

            m_durationRandomness = 1.5f;
            m_emitterVelocitySensitivity = 0.7f;
            m_minHorizontalVelocity = 0.0f;
            m_maxHorizontalVelocity = 0.2f;
            m_minVerticalVelocity = -0.5f;
            m_maxVerticalVelocity = 0.5f;

            m_minColor = new Color(200, 200, 200, 255);
            m_maxColor = new Color(255, 255, 255, 128);

            m_minRotateSpeed = -4.0f;
            m_maxRotateSpeed = +4.0f;

            m_minStartSize = 0.005f;
            m_maxStartSize = 0.02f;
            m_minEndSize = 0.5f;
            m_maxEndSize = 1.0f;
        }
        #endregion

    }
}
