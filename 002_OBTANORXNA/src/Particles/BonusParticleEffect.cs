using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// Short burst of golden sparkles when a bonus is collected, drawn with additive blending.
    /// </summary>
    public class BonusParticleEffect : ParticleEffect
    {
        public BonusParticleEffect()
            : base()
        {
        }

        /// <summary>
        /// About 30 sparkles per event spread in every direction, slow down, fall slightly and
        /// shrink over a lifetime of at most 1 second.
        /// </summary>
        protected override void InitializeConstants()
        {
            m_particles_per_event = 30;

            m_textureName = "bonus";

            // Room for ten bursts at once.
            m_maxParticles = 300;

            m_duration = TimeSpan.FromSeconds(1);
            m_durationRandomness = 1;

            // The bonus does not move, so the event velocity is ignored.
            m_emitterVelocitySensitivity = 0;

            m_minHorizontalVelocity = 0.3f;
            m_maxHorizontalVelocity = 0.8f;

            m_minVerticalVelocity = 0.2f;
            m_maxVerticalVelocity = 0.8f;

            // The sparkles come almost to a stop by the end of their life.
            m_endVelocity = 0.1f;

            m_gravity = new Vector3(0, -0.5f, 0);

            m_minColor = new Color(255, 200, 60, 200);
            m_maxColor = new Color(255, 255, 200, 255);

            m_minRotateSpeed = -3;
            m_maxRotateSpeed = 3;

            // The end sizes are below the start sizes, so the sparkles shrink as they fade.
            m_minStartSize = 0.15f;
            m_maxStartSize = 0.3f;

            m_minEndSize = 0.02f;
            m_maxEndSize = 0.05f;

            // Use additive blending.
            m_sourceBlend = Blend.SourceAlpha;
            m_destinationBlend = Blend.One;
        }
    }
}
