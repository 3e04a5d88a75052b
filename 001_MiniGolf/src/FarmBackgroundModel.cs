/*
 * Background model that turns each mesh whose name starts with WATER_EFFECT_1, in any case, into a
 * hidden fountain emitter at that mesh's bone-transformed bounding-sphere centre. ProcessMeshes
 * appends to three parallel lists at the same index: a position, a looping audio effect and a
 * fountain particle effect. Every other method walks these lists by index, so they must stay the
 * same length. Update fires a particle burst at each emitter once per WATER_DELAY, Start and
 * Continue queue the audio at each emitter, and Stop and Exit halt it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Level;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.IO;
using OBTANOR.XNA.Particles;

namespace MiniGolf
{
    class FarmBackgroundModel:BackgroundTerrainModel
    {
        #region Constructors
        public FarmBackgroundModel(OBTANOR.XNA.Level.Level level, BackgroundTagData tagData)
            : base(level, tagData)
        {
        }
        #endregion

        #region Constants
        protected const string WATER_CUE_NAME = "Fountain_Effect";
        /// <summary>
        /// Milliseconds between fountain bursts, compared with the totalMillisec passed to Update.
        /// </summary>
        protected const int WATER_DELAY = 50;
        #endregion

        #region Members
        /// <summary>
        /// Game time in milliseconds after which the next burst is due; starting at 0 lets the
        /// first Update with positive time fire at once.
        /// </summary>
        protected long m_waterTimeout = 0;

        protected List<Vector3> m_waterEffectPosList = new List<Vector3>();

        protected List<AudioEffect> m_waterAudioEffectList = new List<AudioEffect>();
        protected List<OBTANOR.XNA.Particles.FountainWaterParticleEffect> m_waterEffectList =
            new List<OBTANOR.XNA.Particles.FountainWaterParticleEffect>();
        #endregion

        #region Overriden methods
        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // The strict comparison spaces the bursts: at total 1000 the timeout becomes 1050, so
            // the next burst comes on the first Update past 1050.
            if (totalMillisec > m_waterTimeout)
            {
                m_waterTimeout = totalMillisec + WATER_DELAY;
                for (int i = 0; i < m_waterEffectPosList.Count; ++i)
                {
                    // Random.Next(-1, 2) returns -1, 0 or 1, so the jitter is -0.5, 0 or 0.5 on X
                    // and Z, around the emitter.
                    Vector3 p = new Vector3(
                        m_waterEffectPosList[i].X + m_rnd.Next(-1, 2) * 0.5f,
                        m_waterEffectPosList[i].Y,
                        m_waterEffectPosList[i].Z + m_rnd.Next(-1, 2) * 0.5f);

                    m_waterEffectList[i].AddEvent(p, Vector3.Zero);
                }
            }
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // ToUpper makes the prefix test case-insensitive; meshes without the prefix are
                // left as the base class set them.
                if (mesh.Name.ToUpper().StartsWith("WATER_EFFECT_1"))
                {
                    // Marks the mesh with CUSTOM_FLAG_2 and clears VISIBLE so the marker is not
                    // drawn; the edited tag is stored back on the mesh.
                    ModelMeshEx mm = (ModelMeshEx)mesh.Tag;
                    mm.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;
                    mm.m_type &= ~ModelMeshEx.TYPE.VISIBLE;
                    mesh.Tag = mm;

                    // Save the particle effect position.                        
                    m_waterEffectPosList.Add(Vector3.Transform(mesh.BoundingSphere.Center,
                        m_bones_transforms[mesh.ParentBone.Index]));

                    m_waterAudioEffectList.Add(new AudioEffect(
                        m_audio_manager, WATER_CUE_NAME));

                    // Init the water particle effect
                    FountainWaterParticleEffect f = new FountainWaterParticleEffect();
                    f.Duration = TimeSpan.FromSeconds(2.5);
                    f.ParticlesPerEvent = 10;
                    // Vector3.Forward is (0, 0, -1), so the gravity is (0, -0.4, 0.5): a pull
                    // downward and along +Z.
                    f.Gravity = -Vector3.Up * 0.4f - Vector3.Forward * 0.5f;
                    f.MinHorizontalVelocity = 0.7f;
                    f.MaxHorizontalVelocity = 1.2f;
                    f.MinVerticalVelocity = 0.1f;
                    f.MaxVerticalVelocity = 0.2f;
                    f.EndVelocity = 0.5f;
                    f.MinStartSize = 0.7f;
                    f.MaxStartSize = 0.9f;
                    f.MinEndSize = 1.1f;
                    f.MaxEndSize = 1.3f;
                    f.MinColor = new Color(.8f, .8f, 1f);

                    // The effect is initialised before it is stored, so Update can add events to
                    // it straight away.
                    f.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);
                    m_waterEffectList.Add(f);
                }
            }            
        }

        public override void Start()
        {
            base.Start();
            // Play back ground audio effect
            
            for (int i = 0; i < m_waterAudioEffectList.Count; ++i)
            {
                if (m_waterAudioEffectList[i] != null)
                {
                    // Queues the looping water sound at the emitter with the same index, since the
                    // audio and position lists are filled together.
                    m_waterAudioEffectList[i].AddEvent(m_waterEffectPosList[i], Vector3.Zero, Vector3.Up);
                }
            }
            
        }

        public override void Continue()
        {
            base.Continue();

            for (int i = 0; i < m_waterAudioEffectList.Count; ++i)
            {
                if (m_waterAudioEffectList[i] != null)
                {
                    // Continue queues the sound again the same way as Start, after the base class
                    // resumes.
                    m_waterAudioEffectList[i].AddEvent(m_waterEffectPosList[i], Vector3.Zero, Vector3.Up);
                }
            }
        }

        public override void Stop()
        {
            base.Stop();

            for (int i = 0; i < m_waterAudioEffectList.Count; ++i)
            {
                if (m_waterAudioEffectList[i] != null)
                {
                    // Stop and Exit both halt every emitter's sound; positions and particle
                    // effects are kept.
                    m_waterAudioEffectList[i].Stop();
                }
            }
        }

        public override void Exit()
        {
            base.Exit();

            for (int i = 0; i < m_waterAudioEffectList.Count; ++i)
            {
                if (m_waterAudioEffectList[i] != null)
                {
                    m_waterAudioEffectList[i].Stop();
                }
            }
        }
        #endregion

    }
}
