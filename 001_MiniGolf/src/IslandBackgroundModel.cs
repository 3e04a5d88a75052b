/*
 * Island background that bobs every mesh whose name starts with SEA, plays an ocean sound at a
 * hidden OCEAN_SF marker, and sends smoke and eruptions from a hidden VULCAN_SMOKE marker.
 * ProcessMeshes gives each sea mesh a random starting offset and speed in parallel lists and
 * creates the effects at the markers. Each Init then saves the sea meshes' bone transforms as they
 * stand once base.Init returns. Update rebuilds each sea bone from that saved transform plus a
 * vertical offset, and fires eruptions and smoke on separate timers. Start and Continue queue the
 * ocean sound; Stop and Exit halt it.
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
    class IslandBackgroundModel : BackgroundTerrainModel
    {
        #region Constructors
        public IslandBackgroundModel(OBTANOR.XNA.Level.Level level, BackgroundTagData tagData)
            : base(level, tagData)
        {
        }
        #endregion

        #region Constants
        /// <summary>
        /// Eruptions come every 5 to 15 seconds: Update draws the gap from this value plus or minus
        /// 5000 ms.
        /// </summary>
        protected const int VULCAN_ERUPTION_DELAY = 10 * 1000;
        /// <summary>
        /// Milliseconds between smoke puffs.
        /// </summary>
        protected const int VULCAN_SMOKE_DELAY = 100;

        protected const string OCEAN_CUE_NAME = "Ocean_Effect";
        protected const string VULCAN_CUE_NAME = "Vulcan_Effect";
        protected const string SEA_MESH_NAME = "SEA";

        /// <summary>
        /// Largest vertical offset of a sea mesh from its saved transform.
        /// </summary>
        protected const float MAX_DELTA_HEIGHT = 0.02f;
        /// <summary>
        /// Largest sea bobbing speed, in units per second, since Update scales it by elapsed
        /// seconds.
        /// </summary>
        protected const float MAX_HEIGHT_SPEED = 0.05f;
        protected const float MAX_ROT_SPEED = 0.314f;
        #endregion

        #region Members
        /// <summary>
        /// Both timeouts start at 0, so the first Update with positive time fires an eruption and a
        /// smoke puff.
        /// </summary>
        protected long m_vulcanEruptionTimeout = 0;
        protected long m_vulcanSmokeTimeout = 0;
        
        protected AudioEffect m_oceanAudioEffect;

        protected AudioEffect m_vulcanAudioEffect;
        protected SmokePlumeParticleEffect m_vulcanSmokeEffect;
        protected VulcanEruptionParticleEffect m_vulcanEruptionEffect;

        /// <summary>
        /// Velocity handed to each smoke puff; each eruption shifts its X and Z by -0.2, 0 or 0.2,
        /// so it drifts as a random walk.
        /// </summary>
        protected Vector3 m_windSpeed = new Vector3(0, 0, -5);

        protected Vector3 m_oceanAudioEffectPos = Vector3.Zero;
        protected Vector3 m_vulcanEffectPos = Vector3.Zero;

        /// <summary>
        /// Parallel lists indexed by sea mesh; the three filled in ProcessMeshes grow together, and
        /// m_seaOrgBoneTransform is added to in Init.
        /// </summary>
        protected List<ModelMesh> m_seaMesh = new List<ModelMesh>();
        protected List<Matrix> m_seaOrgBoneTransform = new List<Matrix>();
        protected List<float> m_seaDeltaHeight = new List<float>();
        protected List<float> m_seaHeightSpeed = new List<float>();
        #endregion

        #region Overriden methods
        public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, OBTANOR.XNA.Particles.ParticleSystem particle_system, AudioManager audio_manager, OBTANOR.XNA.Vibration.VibrationManager vibration_manager, string content_name, bool is_collidable, Matrix transform)
        {
            base.Init(content_manager, graphics, particle_system, audio_manager, 
                vibration_manager, content_name, is_collidable, transform);

            // Saves the untouched bone transform so Update can offset from a fixed base instead of
            // compounding each frame's offset.
            foreach (ModelMesh mesh in m_seaMesh)
            {
                m_seaOrgBoneTransform.Add(m_bones_transforms[mesh.ParentBone.Index]);
            }
        }

        public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
        {
            base.Init(graphics, model_data, transform);

            foreach (ModelMesh mesh in m_seaMesh)
            {
                m_seaOrgBoneTransform.Add(m_bones_transforms[mesh.ParentBone.Index]);
            }
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            for (int i = 0; i < m_seaMesh.Count; ++i)
            {
                // Applies the current offset as the saved transform followed by a Y translation,
                // so offsets do not add up across frames.
                Matrix t = Matrix.CreateTranslation(0, m_seaDeltaHeight[i], 0);
                m_bones_transforms[m_seaMesh[i].ParentBone.Index] =
                    Matrix.Multiply(m_seaOrgBoneTransform[i], t);

                // Next(10) is 0 to 9, so about three frames in ten nudge the speed by a value in
                // [-0.15, 0.15), then clamp it to ±MAX_HEIGHT_SPEED.
                if (m_rnd.Next(10) > 6)
                {
                    m_seaHeightSpeed[i] += ((float)m_rnd.NextDouble() - 0.5f) * 0.3f;
                    if (Math.Abs(m_seaHeightSpeed[i]) > MAX_HEIGHT_SPEED)
                    {
                        m_seaHeightSpeed[i] = Math.Sign(m_seaHeightSpeed[i]) * MAX_HEIGHT_SPEED;
                    }
                }
                // Integrates speed over elapsed time: at speed 0.05 and 20 ms, the offset grows by
                // 0.001.
                m_seaDeltaHeight[i] += m_seaHeightSpeed[i] * elapsedMillisec * 0.001f;

                // Past ±0.02 the offset is pinned to the limit and the speed flips sign, so the
                // surface bounces back.
                if (Math.Abs(m_seaDeltaHeight[i]) > MAX_DELTA_HEIGHT)
                {
                    m_seaDeltaHeight[i] = Math.Sign(m_seaDeltaHeight[i]) * MAX_DELTA_HEIGHT;
                    m_seaHeightSpeed[i] *= -1;
                }
            }

            if (totalMillisec > m_vulcanEruptionTimeout)
            {
                // Next(5000, 15000) gives 5000 to 14999 ms until the next eruption.
                m_vulcanEruptionTimeout = totalMillisec + m_rnd.Next(
                    VULCAN_ERUPTION_DELAY - 5000, VULCAN_ERUPTION_DELAY + 5000);

                // The eruption point is moved by a whole -2 to 2 on X and Z around the marker.
                Vector3 p = new Vector3(
                    m_vulcanEffectPos.X + m_rnd.Next(-2, 3),
                    m_vulcanEffectPos.Y,
                    m_vulcanEffectPos.Z + m_rnd.Next(-2, 3));
                m_vulcanAudioEffect.AddEvent(p, Vector3.Zero, Vector3.Down);
                // Particle count is 70% to 130% of ParticlesPerEvent: for 20 it is Next(14, 26),
                // so 14 to 25.
                m_vulcanEruptionEffect.AddEvent(p, Vector3.Zero,
                    m_rnd.Next((int)(m_vulcanEruptionEffect.ParticlesPerEvent * 0.7f),
                               (int)(m_vulcanEruptionEffect.ParticlesPerEvent * 1.3f)));

                // Next(-1, 2) gives -1, 0 or 1, so wind X and Z change by up to 0.2 either way
                // for each eruption.
                m_windSpeed.X += m_rnd.Next(-1, 2) * 0.2f;
                m_windSpeed.Z += m_rnd.Next(-1, 2) * 0.2f;
            }

            if (totalMillisec > m_vulcanSmokeTimeout)
            {
                // Smoke uses a fixed delay and the current wind, so the puffs lean as m_windSpeed
                // drifts.
                m_vulcanSmokeTimeout = totalMillisec + VULCAN_SMOKE_DELAY;

                Vector3 p = new Vector3(
                    m_vulcanEffectPos.X + m_rnd.Next(-2, 3),
                    m_vulcanEffectPos.Y,
                    m_vulcanEffectPos.Z + m_rnd.Next(-2, 3));
                m_vulcanSmokeEffect.AddEvent(p, m_windSpeed);
            }
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // Sea meshes stay visible; only their bone is moved by Update.
                if (mesh.Name.ToUpper().StartsWith(SEA_MESH_NAME))
                {
                    // Each sea mesh starts at a random offset in [0, MAX_DELTA_HEIGHT) and a speed
                    // in [0, MAX_HEIGHT_SPEED), so the meshes move out of step.
                    m_seaDeltaHeight.Add((float)m_rnd.NextDouble() * MAX_DELTA_HEIGHT);
                    m_seaHeightSpeed.Add((float)m_rnd.NextDouble() * MAX_HEIGHT_SPEED);
                    m_seaMesh.Add(mesh);
                }
                else
                if (mesh.Name.ToUpper().StartsWith("OCEAN_SF"))
                {
                    // Hides the marker and flags it CUSTOM_FLAG_2; the edited tag is stored back
                    // on the mesh.
                    ModelMeshEx mm = (ModelMeshEx)mesh.Tag;
                    mm.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;
                    mm.m_type &= ~ModelMeshEx.TYPE.VISIBLE;                    
                    mesh.Tag = mm;

                    // Save the audio effect position.                        
                    m_oceanAudioEffectPos = Vector3.Transform(mesh.BoundingSphere.Center,
                        m_bones_transforms[mesh.ParentBone.Index]);


                    // Created only when an OCEAN_SF mesh exists, which is why Start through Exit
                    // test it for null.
                    m_oceanAudioEffect = new AudioEffect(
                        m_audio_manager, OCEAN_CUE_NAME);

                }
                else
                {
                    // With several VULCAN_SMOKE meshes, the last one processed sets the position
                    // and effects.
                    if (mesh.Name.ToUpper().StartsWith("VULCAN_SMOKE"))
                    {
                        ModelMeshEx mm = (ModelMeshEx)mesh.Tag;
                        mm.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;
                        mm.m_type &= ~ModelMeshEx.TYPE.VISIBLE;
                        mesh.Tag = mm;

                        // Save the particle effect position.                        
                        m_vulcanEffectPos = Vector3.Transform(mesh.BoundingSphere.Center,
                            m_bones_transforms[mesh.ParentBone.Index]);
                        m_vulcanSmokeEffect = new SmokePlumeParticleEffect();
                        m_vulcanSmokeEffect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);

                        m_vulcanEruptionEffect = new VulcanEruptionParticleEffect();
                        m_vulcanEruptionEffect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);

                        m_vulcanAudioEffect = new AudioEffect(
                            m_audio_manager, VULCAN_CUE_NAME);
                    }
                }
            }
        }


        public override void Start()
        {
            base.Start();

            // Play back ground audio effect
            if (m_oceanAudioEffect != null)
            {                
                m_oceanAudioEffect.AddEvent(m_oceanAudioEffectPos, Vector3.Zero, Vector3.Down);
            }
        }

        public override void Continue()
        {
            base.Continue();
            if (m_oceanAudioEffect != null)
            {
                m_oceanAudioEffect.AddEvent(m_oceanAudioEffectPos, Vector3.Zero, Vector3.Down);
            }
        }

        public override void Stop()
        {
            base.Stop();
            if (m_oceanAudioEffect != null)
            {
                // Stop and Exit only halt the ocean sound; the volcano effects are driven by
                // Update alone.
                m_oceanAudioEffect.Stop();
            }
        }

        public override void Exit()
        {
            base.Exit();
            if (m_oceanAudioEffect != null)
            {
                m_oceanAudioEffect.Stop();
            }
        }
        #endregion

    }
}
