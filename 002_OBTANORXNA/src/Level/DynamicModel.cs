/*
 * Model that slides and turns back and forth between set limits, fires particle and audio effects
 * on a timer, and hands its collision settings to its meshes. Values given through the setter-only
 * properties take effect in two ways: Init ends with SetupEffect, which registers the cyclic audio
 * effect, and ProcessMeshes copies impulse, dumping factor and collision effects into each mesh's
 * ModelMeshEx. Each Update runs the base update first, then UpdatePosition writes
 * DynamicTranslation and DynamicRotation from the accumulated offsets, and then
 * UpdateCyclicEffects fires any effect whose timeout has passed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
    public class DynamicModel : ModelEx
    {
        /// <summary>
        /// Timer state for a repeating particle effect. m_timeout is the game time in ms after
        /// which the next event fires; it starts at 0, so the first event fires on the first update
        /// with a time above zero. m_delay is the repeat period and m_offset is the spawn offset
        /// from the model's translation.
        /// </summary>
        public class CyclicParticleEffectRuntime
        {
            public ParticleEffect m_effect;
            public int m_delay;

            public long m_timeout;
            public Vector3 m_offset = Vector3.Zero;

            public CyclicParticleEffectRuntime(ParticleEffect effect, int delay, Vector3 offset) 
            {
                m_effect = effect;
                m_delay = delay;
                m_offset = offset;
            }
        }

        /// <summary>
        /// The same timer state, used for an audio effect.
        /// </summary>
        public class CyclicAudioEffectRuntime
        {
            public AudioEffect m_effect;
            public int m_delay;

            public long m_timeout;
            public Vector3 m_offset = Vector3.Zero;

            public CyclicAudioEffectRuntime(AudioEffect effect, int delay, Vector3 offset)
            {
                m_effect = effect;
                m_delay = delay;
                m_offset = offset;
            }
        }

        /// <summary>
        /// Copied into every mesh by ProcessMeshes, together with Impulse.
        /// </summary>
        protected float m_dumpingFactor;
        public float DumpingFactor
        {
            set { m_dumpingFactor = value; }
        }

        protected float m_impulse;
        public float Impulse
        {
            set { m_impulse = value; }
        }

        protected ParticleEffect m_collisionParticleEffect;
        public ParticleEffect CollisionParticleEffect
        {
            set { m_collisionParticleEffect = value; }
        }

        protected AudioEffect m_collisionAudioEffect;
        public AudioEffect CollisionAudioEffect
        {
            set { m_collisionAudioEffect = value; }
        }

        protected List<CyclicParticleEffectRuntime> m_cyclicParticleEffectRuntimeList = new List<CyclicParticleEffectRuntime>();
        public List<CyclicParticleEffectRuntime> CyclicParticleEffectRuntimeList
        {
            set { m_cyclicParticleEffectRuntimeList = value; }
        }

        protected CyclicAudioEffectRuntime m_cyclicAudioEffectRuntime;
        public CyclicAudioEffectRuntime CyclicAudioEffectRuntimeVal
        {
            set { m_cyclicAudioEffectRuntime = value; }
        }

        /// <summary>
        /// Per-axis speeds (X, Y, Z) in units per second. The setters store new arrays.
        /// UpdatePosition flips the sign of an entry when it reaches a limit, so the stored speeds
        /// may later be negated.
        /// </summary>
        protected float[] m_translationSpeed = new float[3];
        public Vector3 TranslationSpeed
        {
            set { m_translationSpeed = new float[] { value.X, value.Y, value.Z }; }
        }

        protected float[] m_rotationSpeed = new float[3];
        public Vector3 RotationSpeed
        {
            set { m_rotationSpeed = new float[] { value.X, value.Y, value.Z }; }
        }

        /// <summary>
        /// Translation limits per axis, used only on axes whose speed is nonzero.
        /// </summary>
        protected float[] m_minTranslation = new float[3];
        public Vector3 MinTranslation
        {
            set { m_minTranslation = new float[] { value.X, value.Y, value.Z }; }
        }

        protected float[] m_maxTranslation = new float[3];
        public Vector3 MaxTranslation
        {
            set { m_maxTranslation = new float[] { value.X, value.Y, value.Z }; }
        }

        /// <summary>
        /// Rotation limits in radians per axis; equal minimum and maximum mean free spinning.
        /// </summary>
        protected float[] m_minRotation = new float[3];
        public Vector3 MinRotation
        {
            set { m_minRotation = new float[] { value.X, value.Y, value.Z }; }
        }

        protected float[] m_maxRotation = new float[3];
        public Vector3 MaxRotation
        {
            set { m_maxRotation = new float[] { value.X, value.Y, value.Z }; }
        }

        /// <summary>
        /// Accumulated offsets and angles, which start at zero and are changed only by
        /// UpdatePosition.
        /// </summary>
        protected float[] m_actTraslation = new float[3];
        protected float[] m_actRotation = new float[3];

        public DynamicModel(Level level) : base(level) { }

        public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager, 
            string content_name, bool is_collidable, Matrix transform)
        {
            base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager, content_name, is_collidable, transform);

            SetupEffect();
        }

        public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
        {
            base.Init(graphics, model_data, transform);

            SetupEffect();
        }

        /// <summary>
        /// Registers the cyclic audio effect with the audio manager. Because this runs at the end
        /// of Init, only a runtime assigned before Init is registered here.
        /// </summary>
        protected virtual void SetupEffect()
        {
            if (m_cyclicAudioEffectRuntime != null)
            {
                m_audio_manager.AddAudioEffect(m_cyclicAudioEffectRuntime.m_effect);
            }
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            UpdatePosition(totalMillisec, elapsedMillisec);

            UpdateCyclicEffects(totalMillisec, elapsedMillisec);
        }

        /// <summary>
        /// Moves each axis with a nonzero speed by speed × elapsed seconds and bounces it between
        /// its limits. For example, with speed 2, limits 0..1 and 100 ms frames, the offset goes
        /// 0.2, 0.4 and so on; once it passes 1 it is clamped to 1 and the speed becomes -2.
        /// </summary>
        protected virtual void UpdatePosition(long totalMillisec, long elapsedMillisec)
        {
            bool translation_updated = false;
            bool rotation_updated = false;

            // Translation speeds
            for (int i = 0; i < 3; i++)
            {
                if (m_translationSpeed[i] != 0.0f)
                {
                    translation_updated = true;
                    m_actTraslation[i] += m_translationSpeed[i] * elapsedMillisec * 0.001f;
                    // Only the limit ahead is checked. An offset that starts below the minimum
                    // while moving up therefore rises freely until it passes the maximum.
                    if (m_translationSpeed[i] > 0)
                    {
                        if (m_actTraslation[i] > m_maxTranslation[i])
                        {
                            m_actTraslation[i] = m_maxTranslation[i];
                            m_translationSpeed[i] *= -1.0f;
                        }
                    }
                    else
                    {
                        if (m_actTraslation[i] < m_minTranslation[i])
                        {
                            m_actTraslation[i] = m_minTranslation[i];
                            m_translationSpeed[i] *= -1.0f;
                        }
                    }
                }
            }

            // Rotation speeds
            for (int i = 0; i < 3; i++)
            {
                if (m_rotationSpeed[i] != 0.0f)
                {
                    rotation_updated = true;
                    // The angle is wrapped into -π..π before the limits apply, so a maximum above
                    // π is never exceeded and the angle wraps instead. Equal limits skip the
                    // bounce and leave a continuous spin.
                    m_actRotation[i] = MathHelper.WrapAngle(m_actRotation[i] + m_rotationSpeed[i] * elapsedMillisec * 0.001f);
                    if (m_maxRotation[i] != m_minRotation[i])
                    {
                        if (m_rotationSpeed[i] > 0)
                        {
                            if (m_actRotation[i] > m_maxRotation[i])
                            {
                                m_actRotation[i] = m_maxRotation[i];
                                m_rotationSpeed[i] *= -1.0f;
                            }
                        }
                        else
                        {
                            if (m_actRotation[i] < m_minRotation[i])
                            {
                                m_actRotation[i] = m_minRotation[i];
                                m_rotationSpeed[i] *= -1.0f;
                            }
                        }
                    }
                }
            }

            // A write happens only when an axis moved, so a model whose speeds are all zero keeps
            // any DynamicTranslation and DynamicRotation set elsewhere.
            if (translation_updated)
            {
                DynamicTranslation = new Vector3(m_actTraslation[0], m_actTraslation[1], m_actTraslation[2]);
            }

            if (rotation_updated)
            {
                // Index 1 (Y) is used as yaw, index 0 (X) as pitch and index 2 (Z) as roll.
                DynamicRotation = Matrix.CreateFromYawPitchRoll(m_actRotation[1], m_actRotation[0], m_actRotation[2]);
            }
        }

        /// <summary>
        /// Fires an event once game time passes m_timeout. It then advances the timeout by the
        /// delay, or, when the delay is zero or less, sets it to long.MaxValue so the effect never
        /// fires again. The timeout grows from its previous value, not from the current time: with
        /// delay 500, events fire after 0, 500 and 1000 ms, and if time jumps ahead, one event
        /// fires per update until the timeout catches up.
        /// </summary>
        protected virtual void UpdateCyclicEffects(long totalMillisec, long elapsedMillisec)
        {
            if (m_cyclicAudioEffectRuntime != null)
            {
                if (totalMillisec > m_cyclicAudioEffectRuntime.m_timeout)
                {
                    // The sound is placed at the offset from the current translation, and
                    // Vector3.Up is passed as vn, which AddEvent turns into the emitter's facing.
                    m_cyclicAudioEffectRuntime.m_effect.AddEvent(m_cyclicAudioEffectRuntime.m_offset + this.Translation, Vector3.Zero, Vector3.Up);
                    if (m_cyclicAudioEffectRuntime.m_delay > 0)
                    {
                        m_cyclicAudioEffectRuntime.m_timeout += m_cyclicAudioEffectRuntime.m_delay;
                    }
                    else
                    {
                        m_cyclicAudioEffectRuntime.m_timeout = long.MaxValue;
                    }
                }
            }

            for (int i = 0; i < m_cyclicParticleEffectRuntimeList.Count; i++)
            {
                CyclicParticleEffectRuntime effect_runtime = m_cyclicParticleEffectRuntimeList[i];
                if (totalMillisec > effect_runtime.m_timeout)
                {
                    effect_runtime.m_effect.AddEvent(effect_runtime.m_offset + this.Translation, Vector3.Zero);
                    if (effect_runtime.m_delay > 0)
                    {
                        effect_runtime.m_timeout += effect_runtime.m_delay;
                    }
                    else
                    {
                        effect_runtime.m_timeout = long.MaxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gives every mesh this model's impulse and dumping factor. The particle and audio effects
        /// replace a mesh's own only when they are set, otherwise the mesh keeps its current ones.
        /// </summary>
        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                ModelMeshEx mesh_ex = (ModelMeshEx)mesh.Tag;

                mesh_ex.m_impulse = m_impulse;
                mesh_ex.m_dumping_factor = m_dumpingFactor;
                if (m_collisionParticleEffect != null)
                {
                    mesh_ex.m_particle_effect = m_collisionParticleEffect;
                }

                if (m_collisionAudioEffect != null)
                {
                    mesh_ex.m_audio_effect = m_collisionAudioEffect;
                }

                mesh.Tag = mesh_ex;
            }
        }
    }
}
