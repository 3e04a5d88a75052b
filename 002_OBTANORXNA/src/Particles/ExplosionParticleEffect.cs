/*
 * Sets up an explosion-style particle effect by filling the inherited fields in
 * InitializeConstants: 10 particles per event, at most 100, a one-second duration, a mostly
 * rightward velocity, gray colours, slight rotation, start sizes of 0.1 to 0.2 and end sizes of
 * 0.5 to 1.0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace OBTANOR.XNA.Particles
{
	public class ExplosionParticleEffect : ParticleEffect {
		public ExplosionParticleEffect() {
		}

		protected override void InitializeConstants() {
			// 追加で生成するパーティクル
			m_particles_per_event = 10;

			// 利用するパーティクルのテクスチャ
			m_textureName = "explosion";

			// パーティクル数の最大値
			m_maxParticles = 100;

			// パーティクルの存続時間の設定
			m_duration = System.TimeSpan.FromSeconds(1);
			m_durationRandomness = 1;

			// X軸方向の速度の最小／最大
			m_minHorizontalVelocity = 0.2f;
			m_maxHorizontalVelocity = 0.3f;

			// Y軸方向の速度の最小／最大
			m_minVerticalVelocity = -0.2f;
			m_maxVerticalVelocity = 0.2f;

			// 終了時の速度（もはやドリフト速度）
			m_endVelocity = 0.0f;

			// 利用するパーティクルの色
			m_minColor = Color.DarkGray;
			m_maxColor = Color.Gray;

			// 回転速度（回転角速度）
			m_minRotateSpeed = -1;
			m_maxRotateSpeed = 1;

			// パーティクルスプライトのサイズ
			m_minStartSize = 0.1f;
			m_maxStartSize = 0.2f;

			m_minEndSize = 0.5f;
			m_maxEndSize = 1.0f;

			// 加算ブレンディング
			m_sourceBlend = Blend.SourceAlpha;
			// Source alpha with a destination factor of One adds each sprite onto what is already
			// drawn, so overlapping particles brighten rather than cover each other.
			m_destinationBlend = Blend.One;
		}
	}
}
