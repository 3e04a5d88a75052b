/*
 * Drives a flame prop. On effect setup it creates the fire sound cue and a cyclic fire particle
 * emitter, and records the model's world position as the sound source. On mesh processing it gives
 * every mesh an explosion particle effect and a particle flag. Start and Continue each add a fire
 * sound event at that recorded position, while Stop and Exit both halt the sound. If SetupEffect
 * has not run, the sound object is still null and these four calls only do the base work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Level;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;

namespace MiniGolf
{
    class FlameModel : DynamicModel
    {
        protected const string SOURCE_MESH_NAME = "SOURCE";
        protected const string FIRE_CUE_NAME = "Fire_Effect";

        protected AudioEffect m_fireAudioEffect;
        protected Vector3 m_sourcePos = Vector3.Zero;

        public FlameModel(Level level)
            : base(level)
        {
        }

        #region SetupEffect

        protected override void SetupEffect()
        {
            base.SetupEffect();

            m_fireAudioEffect = new AudioEffect(m_audio_manager, FIRE_CUE_NAME);
            // Transforming the origin by the model transform gives the model's world position. It
            // is taken once here, so the sound source stays where the model was at setup.
            m_sourcePos = Vector3.Transform(Vector3.Zero, this.Transform);

            ParticleEffect fire_effect = new FireParticleEffect();
            fire_effect.Init(m_content_manager, m_graphics.GraphicsDevice, this.m_particle_system);
            CyclicParticleEffectRuntime fire =
                new CyclicParticleEffectRuntime(fire_effect, 100, new Vector3(0.0f, 0.2f, 0.0f));
            // Adding the runtime to m_cyclicParticleEffectRuntimeList hands it to the base class's
            // list of cyclic effects rather than driving it from this class.
            this.m_cyclicParticleEffectRuntimeList.Add(fire);
        }

        #endregion

        #region Start, Continue, End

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
                // Continue repeats what Start does, so resuming adds a fresh sound event at the
                // same stored source position.
                m_fireAudioEffect.AddEvent(m_sourcePos, Vector3.Zero, Vector3.Up);
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_fireAudioEffect != null)
            {
                // Stop and Exit end the sound the same way, after their base versions have run.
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

        #endregion

        #region ProcessMeshes

        /// <summary>
        /// Every mesh gets the same shared explosion effect instance, a damping value of 0.4 and
        /// the particle tag (custom flag 2).
        /// </summary>
        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            ParticleEffect explosion_particle_effect = new ExplosionParticleEffect();
            explosion_particle_effect.Init(
                    m_content_manager,
                    m_graphics.GraphicsDevice,
                    m_particle_system
                    );
            foreach (ModelMesh mm in m_model_data.Model.Meshes)
            {
                ModelMeshEx mme = (ModelMeshEx)mm.Tag;
                mme.m_particle_effect = explosion_particle_effect;
                mme.m_dumping_factor = 0.4f;
                // The bitwise OR keeps every flag the base processing already set and only adds
                // CUSTOM_FLAG_2.
                mme.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;

                mm.Tag = mme;
            }
        }

        #endregion
    }
}
