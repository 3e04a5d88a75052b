/*
 * Sets up an eruption-style particle effect by overriding the base class's constant setup with
 * fixed values for texture name, particle counts, lifetime, gravity, velocity ranges, colors,
 * rotation, sizes and alpha blending.
 */
namespace OBTANOR.XNA.Particles
{
	#region Using Statements
	using System;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	#endregion
	public class VulcanEruptionParticleEffect : ParticleEffect
	{
		#region Constructors

		public VulcanEruptionParticleEffect()
			: base()
		{
		}
		#endregion

		protected override void InitializeConstants()
		{
			m_emitterVelocitySensitivity = 0.0f;
			m_particles_per_event = 20;

			m_textureName = "vulcan_eruption";

			// Set the particle system configurable options to some randomish values.
			m_maxParticles = 500;

			m_duration = TimeSpan.FromSeconds(3);

			m_durationRandomness = .3f;

			// Negating Vector3.Up and scaling by 2 gives a downward gravity vector of length 2.
			m_gravity = -Vector3.Up * 2.0f;

			m_minHorizontalVelocity = 1;
			m_maxHorizontalVelocity = 2.0f;

			m_minVerticalVelocity = 1.5f;
			m_maxVerticalVelocity = 2;

			m_endVelocity = 2.5f;

			m_minColor = Color.DarkGray;
			m_maxColor = Color.White;

			m_minRotateSpeed = -2;
			m_maxRotateSpeed = 2;

			m_minStartSize = 1;
			m_maxStartSize = 2;

			m_minEndSize = 2.5f;
			m_maxEndSize = 3;

			// Use alpha blending.
			m_sourceBlend = Blend.SourceAlpha;
			// Standard alpha blending: the source is weighted by its alpha and the destination by
			// one minus that alpha.
			m_destinationBlend = Blend.InverseSourceAlpha;
		}
	}
}
