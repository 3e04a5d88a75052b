/*
 * Fire particle settings passed to ParticleEffect through InitializeConstants: texture, particle
 * count and lifetime, velocities, colour and size ranges, and additive blending.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles 
{
	public class FireParticleEffect : ParticleEffect
	{
		public FireParticleEffect()
			: base()
		{

		}

		protected override void InitializeConstants()
		{
            m_particles_per_event = 4;

			m_textureName = "fire";

			// Set the values that will be used to control the system.
			m_maxParticles = 1000;

			m_duration = TimeSpan.FromSeconds(2.0);

			m_durationRandomness = 1;

            m_minHorizontalVelocity = 0;
            m_maxHorizontalVelocity = 0.3f;

            m_minVerticalVelocity = 0.05f;
            m_maxVerticalVelocity = 0.1f;

            // Positive Y gravity pushes the particles upward, so the flames rise.
            m_gravity = new Vector3(0, 0.7f, 0);

            // Alpha of 50–100 keeps each particle faint, so overlapping particles add up.
            m_minColor = new Color(255, 80, 80, 50);
            m_maxColor = new Color(255, 200, 200, 100);

            m_minStartSize = 0.3f;
            m_maxStartSize = 0.7f;

            m_minEndSize = 1.0f;
            m_maxEndSize = 2.0f;

            // Use additive blending.
            m_sourceBlend = Blend.SourceAlpha;
            // The source is scaled by its alpha and added to the destination unchanged.
            m_destinationBlend = Blend.One;
		}
	}
}
