/*
 * Drives a fountain model. When meshes are processed, it finds the mesh whose name starts with
 * SOURCE and sets up a looping water particle emitter and a water sound there. It also turns every
 * WATER mesh into a flagged, splash-emitting surface and keeps the meshes named WATER.001 and
 * WATER.002. Each Update spins those two meshes about Y, in opposite directions, through their
 * bone transforms. Start and Continue play the water sound at the source position, and Stop and
 * Exit silence it. ProcessMeshes must run before Update, which uses both kept meshes.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Particles;

namespace MiniGolf
{
    class FountainModel : DynamicModel
    {
        #region Fields

        protected const string SOURCE_MESH_NAME = "SOURCE";
        protected const string WATER_CUE_NAME = "Fountain_Effect";
        /// <summary>
        /// Radians per second, because Update scales it by elapsed milliseconds × 0.001: a 16 ms
        /// frame turns water 1 by 0.157 × 0.016 ≈ 0.0025 rad. The negative value spins water 2 the
        /// other way.
        /// </summary>
        protected const float WATER_1_ROTATION_SPEED = 0.157f;
        protected const float WATER_2_ROTATION_SPEED = -0.20933335f;

        protected AudioEffect m_waterAudioEffect = null;
        protected ModelMesh m_waterMesh1;
        protected ModelMesh m_waterMesh2;
        /// <summary>
        /// Set in ProcessMeshes from the SOURCE mesh. It stays at the origin if there is no such
        /// mesh, but then the sound is never created either.
        /// </summary>
        protected Vector3 m_sourcePos = Vector3.Zero;

        #endregion

        #region Constructor

        public FountainModel(Level level)
            : base(level)
        {
        }
        #endregion

        #region Methods

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // update water mesh
            m_bones_transforms[m_waterMesh1.ParentBone.Index] *= Matrix.CreateRotationY(WATER_1_ROTATION_SPEED * elapsedMillisec * 0.001f);
            // The rotation is multiplied onto the stored bone transform, so it builds up frame
            // after frame instead of being rebuilt from an angle.
            m_bones_transforms[m_waterMesh2.ParentBone.Index] *= Matrix.CreateRotationY(WATER_2_ROTATION_SPEED * elapsedMillisec * 0.001f);
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            // make water splash particle
            ExplosionParticleEffect splash_effect = new ExplosionParticleEffect();
            // One splash effect instance is shared by every WATER mesh.
            splash_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);

            // process meshes
            foreach (ModelMesh mm in m_model_data.Model.Meshes)
            {
                if (mm.Name.ToUpper().StartsWith(SOURCE_MESH_NAME))
                {
                    // The source position is the bounding-sphere center of the mesh, moved by its
                    // bone transform. The emitter below uses only its Y, placing the emitter at X
                    // = 0, Z = 0.
                    m_sourcePos = Vector3.Transform(mm.BoundingSphere.Center,
                                                               m_bones_transforms[mm.ParentBone.Index]);

                    // add particle effect for source of water
                    FountainWaterParticleEffect water_effect = new FountainWaterParticleEffect();
                    water_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);
                    CyclicParticleEffectRuntime runtime = new CyclicParticleEffectRuntime(water_effect, 50, new Vector3(0.0f, m_sourcePos.Y, 0.0f));
                    m_cyclicParticleEffectRuntimeList.Add(runtime);

                    // water sound emitted at the source position
                    m_waterAudioEffect = new AudioEffect(m_audio_manager, WATER_CUE_NAME);
                }
                else if (mm.Name.ToUpper().StartsWith("WATER"))
                {
                    ModelMeshEx mesh_ex = (ModelMeshEx)mm.Tag;

                    mesh_ex.m_particle_effect = splash_effect;
                    mesh_ex.m_dumping_factor = 0.4f;
                    // The trigger tag (custom flag 2) is added to the existing type flags without clearing them.
                    mesh_ex.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;

                    mm.Tag = mesh_ex;

                    // Exact, upper-cased comparisons, so any other WATER mesh splashes but does
                    // not rotate.
                    if (mm.Name.ToUpper() == "WATER.001")
                        m_waterMesh1 = mm;
                    else if (mm.Name.ToUpper() == "WATER.002")
                        m_waterMesh2 = mm;
                }
            }
        }

        public override void Start()
        {
            base.Start();

            // Without a SOURCE mesh there is no sound, so all four lifecycle methods check for
            // null.
            if (m_waterAudioEffect != null)
                m_waterAudioEffect.AddEvent(m_sourcePos, Vector3.Zero, Vector3.Down);
        }

        public override void Continue()
        {
            base.Continue();

            if (m_waterAudioEffect != null)
                m_waterAudioEffect.AddEvent(m_sourcePos, Vector3.Zero, Vector3.Down);
        }

        public override void Stop()
        {
            base.Stop();

            if (m_waterAudioEffect != null)
                m_waterAudioEffect.Stop();
        }

        public override void Exit()
        {
            base.Exit();

            if (m_waterAudioEffect != null)
                m_waterAudioEffect.Stop();
        }
        #endregion
    }
}
