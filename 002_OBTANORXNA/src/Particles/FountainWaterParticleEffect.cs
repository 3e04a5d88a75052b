using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Math;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// Implement the fountain effect based on water particles.
    /// </summary>
    public class FountainWaterParticleEffect : ParticleEffect
    {
        /// <summary>
        /// Contructor method. Creates a new particle effect to simulate a fountain of water particles.
        /// </summary>
        public FountainWaterParticleEffect()
        {

        }

        /// <summary>
        /// Initializes the environment and particle attributes
        /// </summary>
        protected override void InitializeConstants()
   		{			
			//Environment
            m_emitterVelocitySensitivity = 0f;
			// Each event spawns 7 particles; with maxParticles at 500, at most 500 particles are
			// held at once.
			m_particles_per_event = 7;
            m_textureName = "fountain_water";
			m_maxParticles = 500;
			m_duration = TimeSpan.FromSeconds(3);
			m_durationRandomness = 0.3f;
			// -Vector3.Up * 3 is (0, -3, 0), a downward pull of 3 units.
			m_gravity = -Vector3.Up * 3;

            //Particle
            m_minHorizontalVelocity = 0.2f;
            m_maxHorizontalVelocity = 0.35f;
            m_minVerticalVelocity = 1.1f;
            m_maxVerticalVelocity = 1.4f;
            m_endVelocity = 2.5f;
			m_minColor = Color.DarkGray;
			m_maxColor = Color.White;
            m_minRotateSpeed = -2f;
            m_maxRotateSpeed = 2f;
			m_minStartSize = 0.1f;
			m_maxStartSize = 0.2f;
            m_minEndSize = 0.7f;
            m_maxEndSize = 1f;
			// Standard alpha blending: result = source * alpha + destination * (1 - alpha).
			m_sourceBlend = Blend.SourceAlpha;
			m_destinationBlend = Blend.InverseSourceAlpha;
   		}
    }
}
