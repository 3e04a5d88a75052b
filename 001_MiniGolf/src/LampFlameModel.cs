/*
 * Gives a lamp model a fire particle effect and a fire sound. While meshes are processed, a mesh
 * named SOURCE supplies the flame position, gets a cyclic fire particle effect and is made
 * invisible and non-collidable. The sound is created in SetupEffect. It is started at the stored
 * position on Start and Continue, and stopped on Stop and Exit. It uses whatever m_sourcePos holds
 * when Start runs, which is zero if no SOURCE mesh was found.
 */
using System;
using Microsoft.Xna.Framework;
using OBTANOR.XNA.Audio;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Particles;

namespace MiniGolf
{
	internal class LampFlameModel : DynamicModel
	{
		protected const string SOURCE_MESH_NAME = "SOURCE";
		protected const string FIRE_CUE_NAME = "Fire_Effect";

		protected AudioEffect m_fireAudioEffect;

		/// <summary>
		/// Stays zero when no mesh name starts with SOURCE. If several meshes match, the last one
		/// processed sets it.
		/// </summary>
		protected Vector3 m_sourcePos = Vector3.Zero;


		public LampFlameModel(Level level) : base (level)
		{
		}

		protected override void SetupEffect()
		{
			base.SetupEffect();

			m_fireAudioEffect = new AudioEffect(m_audio_manager, FIRE_CUE_NAME);
		}

		public override void Start()
		{
			base.Start();

            if (m_fireAudioEffect != null)
            {
                m_fireAudioEffect.AddEvent(m_sourcePos, Vector3.Zero, Vector3.Up);
            }
		}

		public override void Continue()
		{
			base.Continue();

            if (m_fireAudioEffect != null)
            {
                m_fireAudioEffect.AddEvent(m_sourcePos, Vector3.Zero, Vector3.Up);
            }
		}

		public override void Stop()
		{
			base.Stop();

            if (m_fireAudioEffect != null)
            {
                m_fireAudioEffect.Stop();
            }

		}

		public override void Exit()
		{
			base.Exit();

            if (m_fireAudioEffect != null)
            {
                m_fireAudioEffect.Stop();
            }

		}

		// impelementation

		protected override void ProcessMeshes()
		{
			base.ProcessMeshes();

			// process each mesh
			foreach (ModelMesh mesh in m_model_data.Model.Meshes)
			{
				// ToUpper makes the prefix match case-insensitive, so "source_flame" and "Source"
				// both count.
				if (mesh.Name.ToUpper().StartsWith(SOURCE_MESH_NAME))
				{
                    ModelMeshEx meshEx = (ModelMeshEx)mesh.Tag;

					// The bounding-sphere centre of the mesh is moved through its parent bone's
					// transform. The original Y translation is then subtracted, giving a height
					// relative to the model.
					m_sourcePos = Vector3.Transform(mesh.BoundingSphere.Center, m_bones_transforms[mesh.ParentBone.Index]);
					m_sourcePos.Y -= m_orgTranslation.Y;

					ParticleEffect fireParticleEffect = new FireParticleEffect();
					fireParticleEffect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);
					fireParticleEffect.MinHorizontalVelocity = 0;
					fireParticleEffect.MaxHorizontalVelocity = 0.1f;
					fireParticleEffect.MinVerticalVelocity = 0.01f;
					fireParticleEffect.MaxVerticalVelocity = 0.05f;
					fireParticleEffect.Gravity = new Vector3(0, 0.4f, 0);
					fireParticleEffect.MinStartSize = 0.1f;
					fireParticleEffect.MaxStartSize = 0.3f;
					fireParticleEffect.MinEndSize = 0.5f;
					fireParticleEffect.MaxEndSize = 0.8f;

					// The emitter is placed only at the source height, with X and Z left at zero,
					// and is added to the model's list of cyclic runtimes.
					CyclicParticleEffectRuntime cyclicParticleEffectRuntime = new CyclicParticleEffectRuntime(fireParticleEffect, 100, new Vector3(0, m_sourcePos.Y, 0));
					m_cyclicParticleEffectRuntimeList.Add(cyclicParticleEffectRuntime);

					// clear the type flags (don't draw this part)
					meshEx.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);

					mesh.Tag = meshEx;
				}
			}
		}
	}
}
