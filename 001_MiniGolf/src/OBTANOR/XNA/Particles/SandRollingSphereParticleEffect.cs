/*
 * Sets the constants of a particle effect whose particles stay where they are emitted: gravity,
 * every velocity and the emitter's velocity influence are zero. Each event adds three faint,
 * slowly spinning particles that shrink over about four seconds.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// 球転がし成功時のパーティクルエフェクト
    /// </summary>
    public class SandRollingSphereParticleEffect : ParticleEffect
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public SandRollingSphereParticleEffect()
        {
        }

        /// <summary>
        /// Set the ParticleSystem constants to reasonable default values.
        /// </summary>
        protected override void InitializeConstants()
        {
            // 1イベントあたりの粒子数
            m_particles_per_event = 3;

            m_textureName = "sand_rolling_sphere";
            m_maxParticles = 1000;

            // 表示時間
            m_duration = TimeSpan.FromSeconds(4);
            // Zero gravity plus the zero velocities below leave each particle at its emission
            // point.
            m_gravity = new Vector3(0,0,0);
            m_durationRandomness = .1f;
            m_emitterVelocitySensitivity = 0.0f;

            // 水平速度
            m_minHorizontalVelocity = 0f;
            m_maxHorizontalVelocity = 0f;

            // 垂直速度
            m_minVerticalVelocity = 0f;
            m_maxVerticalVelocity = 0f;

            // 色
            m_minColor = new Color(200,200,200,40);
            // Alpha ranges from 40 to 100 of 255, so particles are pale grey to white and mostly
            // see-through.
            m_maxColor = new Color(255,255,255,100);

            // 回転
            m_minRotateSpeed = -.01f;
            m_maxRotateSpeed = .01f;

            // 粒子の開始時サイズ
            m_minStartSize = 0.2f;
            // Particles start 0.2 to 0.3 in size and end at 0.05 to 0.1, so each shrinks to
            // roughly a quarter to a third of its start size.
            m_maxStartSize = 0.3f;

            // 粒子の終了時サイズ
            m_minEndSize = 0.05f;
            m_maxEndSize = 0.1f;
        }
        #endregion
    }
}
