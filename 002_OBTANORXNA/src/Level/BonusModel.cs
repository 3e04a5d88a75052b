/*
 * Abstract base for collectible bonus pickups. It binds the model's EXTERNAL and INTERNAL meshes,
 * builds the particle, audio and vibration effects for a pickup, and spins both meshes every
 * frame. Either Init overload loads or adopts the model data, resolves the two meshes by the names
 * BonusModelData supplies, and then calls InitEffects. Update rotates the two meshes' bone
 * transforms, and subclasses decide what a pickup grants by implementing Collided.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
	public abstract class BonusModel : ModelEx
	{
		/// <summary>
		/// Radians per second. 2π·5 is five full turns a second, but only as an upper bound,
		/// because Update scales each axis by a random factor in [0, 1).
		/// </summary>
		protected float EXTERNAL_ROTATION_SPEED = MathHelper.TwoPi * 5.0f;
		/// <summary>
		/// Half a turn per second about Y for the inner mesh, with no random factor.
		/// </summary>
		protected float INTERNAL_ROTATION_SPEED = MathHelper.TwoPi * 0.5f;
		/// <summary>
		/// InitEffects reads this during Init, so a subclass must set its own cue name before Init
		/// runs.
		/// </summary>
		protected string COLLISION_CUE_NAME = "Bonus";

		protected ModelMesh m_ext_mesh;
		protected ModelMesh m_int_mesh;

		public ParticleEffect m_collision_particle_effect;
		public AudioEffect m_collision_audio_effect;
		public VibrationEffect m_collision_vibration_effect;

		public BonusModel(Level level)
			: base(level)
		{
		}

		protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
		{
			// is_collidable is ignored. BonusModelData always passes false to ModelData, so no
			// collision triangles are built for bonuses.
			return new BonusModelData(content_manager, m_graphics.GraphicsDevice, m_particle_system, m_audio_manager, m_vibration_manager, content_name);
		}

		public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager, string content_name, bool is_collidable, Matrix transform)
		{
			base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager, content_name, is_collidable, transform);
			// The as-cast gives null for model data of any other type, so the mesh lookups need a
			// BonusModelData or they throw.
			BonusModelData bmd = m_model_data as BonusModelData;
			m_ext_mesh = m_model_data.Model.Meshes[bmd.EXTERNAL_MESH_NAME];
			m_int_mesh = m_model_data.Model.Meshes[bmd.INTERNAL_MESH_NAME];
			InitEffects();
		}

		public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
		{
			base.Init(graphics, model_data, transform);
			BonusModelData bmd = m_model_data as BonusModelData;
			m_ext_mesh = m_model_data.Model.Meshes[bmd.EXTERNAL_MESH_NAME];
			m_int_mesh = m_model_data.Model.Meshes[bmd.INTERNAL_MESH_NAME];
			InitEffects();
		}

		protected virtual void InitEffects()
		{
            m_collision_particle_effect = new BonusParticleEffect();
			m_collision_particle_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);

			m_collision_audio_effect = new AudioEffect(m_audio_manager, COLLISION_CUE_NAME);

			// Left motor at 0.3 after a 100 ms delay, right motor at 0.4 with no delay, each
			// running for 700 ms.
			VibrationEffect.Vibration vibration = new VibrationEffect.Vibration();
			vibration.m_left_delay_msec = 100;
			vibration.m_right_delay_msec = 0;
			vibration.m_left_motor = 0.3f;
			vibration.m_right_motor = 0.4f;
			vibration.m_left_duration_msec = 700;
			vibration.m_right_duration_msec = 700;
			m_collision_vibration_effect = new VibrationEffect(m_vibration_manager, vibration);
		}

		public override void Update(long totalMillisec, long elapsedMillisec)
		{
			base.Update(totalMillisec, elapsedMillisec);
			{
				// Each axis turns by EXTERNAL_ROTATION_SPEED × elapsed ms × 0.001 × a fresh random
				// factor, and the result is multiplied onto the bone transform. With a 16 ms frame
				// the per-axis angle is at most 10π × 0.016 ≈ 0.50 rad, which gives the outer
				// shell a tumbling spin.
				m_bones_transforms[m_ext_mesh.ParentBone.Index] *= Matrix.CreateFromYawPitchRoll(EXTERNAL_ROTATION_SPEED * elapsedMillisec * (float)m_rnd.NextDouble() * 0.001f
					, EXTERNAL_ROTATION_SPEED * elapsedMillisec * (float)m_rnd.NextDouble() * 0.001f
					, EXTERNAL_ROTATION_SPEED * elapsedMillisec * (float)m_rnd.NextDouble() * 0.001f);
				// Steady spin. At 16 ms this is π × 0.016 ≈ 0.05 rad about Y per frame.
				m_bones_transforms[m_int_mesh.ParentBone.Index] *= Matrix.CreateRotationY(INTERNAL_ROTATION_SPEED * elapsedMillisec * 0.001f);
			}
		}

		/// <summary>
		/// Subclasses apply the pickup's reward here; TimeBonusModel adds play time.
		/// </summary>
		public abstract void Collided();
	}
}
