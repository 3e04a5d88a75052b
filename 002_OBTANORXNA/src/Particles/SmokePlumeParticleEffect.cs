/*
 * Supplies the tuning values of a smoke-plume particle effect by overriding InitializeConstants to
 * fill the fields inherited from ParticleEffect; nothing else is changed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles
{
    public class SmokePlumeParticleEffect : ParticleEffect
    {
        public SmokePlumeParticleEffect()
        {
        }

        protected override void InitializeConstants()
        {
            m_particles_per_event = 4;
            m_textureName = "smoke";
            m_maxParticles = 1000;
            m_duration = TimeSpan.FromSeconds(6);
            // Gravity points along positive Y, opposite to a falling force.
            m_gravity = new Vector3(0, 1.5f, 0);
            m_durationRandomness = 1.5f;
            m_emitterVelocitySensitivity = 0.7f;
            m_minHorizontalVelocity = 0.05f;
            m_maxHorizontalVelocity = 0.2f;
            m_minVerticalVelocity = 0.7f;
            m_maxVerticalVelocity = 1.0f;
            m_minColor = new Color(100, 100, 100, 255);
            m_maxColor = new Color(255, 255, 255, 128);
            m_minRotateSpeed = -4f;
            m_maxRotateSpeed = 4f;
            // The end size range, 10 to 15, is exactly twice the start range of 5 to 7.5.
            m_minStartSize = 5f;
            m_maxStartSize = 7.5f;
            m_minEndSize = 10f;
            m_maxEndSize = 15f;
        }
    }
}
