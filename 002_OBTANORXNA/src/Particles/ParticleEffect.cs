using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// Base of every particle effect. A subclass sets the protected settings in
    /// InitializeConstants, which the constructor calls. Init loads the texture and registers the
    /// effect with a ParticleSystem, which then calls SetCamera, Update and Draw. AddEvent emits
    /// particles and may be called from another thread; the particles are guarded by m_lock.
    /// </summary>
    /// <remarks>
    /// Only the emission velocity is fixed when a particle is emitted. Duration, gravity, end
    /// velocity, sizes, colours and rotate speeds are read at update/draw time, so properties set
    /// after Init still apply. Each particle is drawn as a camera-facing quad built on the CPU.
    /// </remarks>
    public abstract class ParticleEffect
    {
        /// <summary>
        /// Content folder of the particle textures; m_textureName is loaded from here.
        /// </summary>
        protected const string TEXTURE_FOLDER = "Textures\\";

        /// <summary>
        /// Indices are 16 bit, so the pool is capped at the number of quads they can address.
        /// </summary>
        private const int MAX_QUADS = (short.MaxValue + 1) / 4;

        /// <summary>
        /// One live particle. The random values are kept so the look is computed from the
        /// current settings at draw time.
        /// </summary>
        private struct Particle
        {
            public Vector3 m_position;
            public Vector3 m_velocity;
            // Seconds since emission.
            public float m_age;
            public float m_random_duration;
            public float m_random_start_size;
            public float m_random_end_size;
            public float m_random_color;
            public float m_random_rotate;
        }

        #region Settings

        protected int m_particles_per_event = 1;

        /// <summary>
        /// Pool size. When it is full, new particles are refused until old ones die.
        /// </summary>
        protected int m_maxParticles = 100;

        /// <summary>
        /// Texture name inside TEXTURE_FOLDER.
        /// </summary>
        protected string m_textureName = "";

        protected TimeSpan m_duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A particle ages (1 + r * m_durationRandomness) times faster, with r random in [0, 1],
        /// so 0 gives every particle the full duration.
        /// </summary>
        protected float m_durationRandomness = 0;

        /// <summary>
        /// Fraction of the event velocity passed on to its particles.
        /// </summary>
        protected float m_emitterVelocitySensitivity = 1;

        protected float m_minHorizontalVelocity = 0;
        protected float m_maxHorizontalVelocity = 0;
        protected float m_minVerticalVelocity = 0;
        protected float m_maxVerticalVelocity = 0;

        /// <summary>
        /// Speed at the end of the life as a fraction of the start speed: 1 keeps the speed,
        /// 0 brings the particle to a stop.
        /// </summary>
        protected float m_endVelocity = 1;

        protected Vector3 m_gravity = Vector3.Zero;

        protected Color m_minColor = Color.White;
        protected Color m_maxColor = Color.White;

        /// <summary>
        /// Radians per second.
        /// </summary>
        protected float m_minRotateSpeed = 0;
        protected float m_maxRotateSpeed = 0;

        /// <summary>
        /// Width of the quad in world units.
        /// </summary>
        protected float m_minStartSize = 1;
        protected float m_maxStartSize = 1;
        protected float m_minEndSize = 1;
        protected float m_maxEndSize = 1;

        /// <summary>
        /// Blend factors, used for both colour and alpha. They are read once, in Init.
        /// </summary>
        protected Blend m_sourceBlend = Blend.SourceAlpha;
        protected Blend m_destinationBlend = Blend.InverseSourceAlpha;

        #endregion

        #region Runtime

        private object m_lock = new object();

        private Random m_random = new Random();

        // Oldest first; only the first m_particle_count entries are alive.
        private Particle[] m_particles;
        private int m_particle_count;

        // Written only by Draw.
        private ParticleVertex[] m_vertices;
        private short[] m_indices;

        private Matrix m_view = Matrix.Identity;
        private Matrix m_projection = Matrix.Identity;

        private Texture2D m_texture;
        private BasicEffect m_basic_effect;
        private BlendState m_blend_state;

        #endregion

        #region Properties

        public int ParticlesPerEvent
        {
            get { return m_particles_per_event; }
            set { m_particles_per_event = value; }
        }

        public TimeSpan Duration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        public Vector3 Gravity
        {
            get { return m_gravity; }
            set { m_gravity = value; }
        }

        public float MinHorizontalVelocity
        {
            get { return m_minHorizontalVelocity; }
            set { m_minHorizontalVelocity = value; }
        }

        public float MaxHorizontalVelocity
        {
            get { return m_maxHorizontalVelocity; }
            set { m_maxHorizontalVelocity = value; }
        }

        public float MinVerticalVelocity
        {
            get { return m_minVerticalVelocity; }
            set { m_minVerticalVelocity = value; }
        }

        public float MaxVerticalVelocity
        {
            get { return m_maxVerticalVelocity; }
            set { m_maxVerticalVelocity = value; }
        }

        public float EndVelocity
        {
            get { return m_endVelocity; }
            set { m_endVelocity = value; }
        }

        public float MinStartSize
        {
            get { return m_minStartSize; }
            set { m_minStartSize = value; }
        }

        public float MaxStartSize
        {
            get { return m_maxStartSize; }
            set { m_maxStartSize = value; }
        }

        public float MinEndSize
        {
            get { return m_minEndSize; }
            set { m_minEndSize = value; }
        }

        public float MaxEndSize
        {
            get { return m_maxEndSize; }
            set { m_maxEndSize = value; }
        }

        public Color MinColor
        {
            get { return m_minColor; }
            set { m_minColor = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the subclass settings. Public and parameterless, as effects are also created by
        /// class name through reflection.
        /// </summary>
        public ParticleEffect()
        {
            InitializeConstants();
        }

        /// <summary>
        /// Sets the protected settings of the effect. Called once, by the constructor.
        /// </summary>
        protected abstract void InitializeConstants();

        /// <summary>
        /// Loads the texture, creates the effect, the blend state and the particle pool, and
        /// registers this effect with the particle system.
        /// </summary>
        public void Init(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system)
        {
            m_texture = content_manager.Load<Texture2D>(TEXTURE_FOLDER + m_textureName);

            m_basic_effect = new BasicEffect(graphics_device);
            m_basic_effect.TextureEnabled = true;
            m_basic_effect.VertexColorEnabled = true;
            m_basic_effect.LightingEnabled = false;
            m_basic_effect.Texture = m_texture;
            m_basic_effect.World = Matrix.Identity;

            m_blend_state = new BlendState();
            m_blend_state.ColorSourceBlend = m_sourceBlend;
            m_blend_state.AlphaSourceBlend = m_sourceBlend;
            m_blend_state.ColorDestinationBlend = m_destinationBlend;
            m_blend_state.AlphaDestinationBlend = m_destinationBlend;
            m_blend_state.ColorBlendFunction = BlendFunction.Add;
            m_blend_state.AlphaBlendFunction = BlendFunction.Add;

            int max_particles = Math.Max(0, Math.Min(m_maxParticles, MAX_QUADS));

            // The index pattern never changes: two triangles per quad.
            short[] indices = new short[max_particles * 6];
            for (int i = 0; i < max_particles; i++)
            {
                short v = (short)(i * 4);
                indices[i * 6 + 0] = v;
                indices[i * 6 + 1] = (short)(v + 1);
                indices[i * 6 + 2] = (short)(v + 2);
                indices[i * 6 + 3] = v;
                indices[i * 6 + 4] = (short)(v + 2);
                indices[i * 6 + 5] = (short)(v + 3);
            }

            lock (m_lock)
            {
                m_particles = new Particle[max_particles];
                m_particle_count = 0;
                m_vertices = new ParticleVertex[max_particles * 4];
                m_indices = indices;
            }

            particle_system.Add(this);
        }

        /// <summary>
        /// Emits ParticlesPerEvent particles at position.
        /// </summary>
        public void AddEvent(Vector3 position, Vector3 velocity)
        {
            AddEvent(position, velocity, m_particles_per_event);
        }

        /// <summary>
        /// Emits the given number of particles at position. Each one moves with velocity scaled by
        /// m_emitterVelocitySensitivity, plus a random horizontal velocity in a random XZ
        /// direction and a random vertical velocity. Particles beyond the pool size are dropped.
        /// Does nothing before Init.
        /// </summary>
        public void AddEvent(Vector3 position, Vector3 velocity, int particles)
        {
            lock (m_lock)
            {
                if (m_particles == null)
                {
                    return;
                }

                for (int i = 0; i < particles && m_particle_count < m_particles.Length; i++)
                {
                    Particle particle = new Particle();

                    particle.m_position = position;

                    Vector3 particle_velocity = velocity * m_emitterVelocitySensitivity;

                    float horizontal_velocity = MathHelper.Lerp(m_minHorizontalVelocity, m_maxHorizontalVelocity, NextFloat());
                    double horizontal_angle = m_random.NextDouble() * MathHelper.TwoPi;
                    particle_velocity.X += horizontal_velocity * (float)Math.Cos(horizontal_angle);
                    particle_velocity.Z += horizontal_velocity * (float)Math.Sin(horizontal_angle);

                    particle_velocity.Y += MathHelper.Lerp(m_minVerticalVelocity, m_maxVerticalVelocity, NextFloat());

                    particle.m_velocity = particle_velocity;
                    particle.m_age = 0;
                    particle.m_random_duration = NextFloat();
                    particle.m_random_start_size = NextFloat();
                    particle.m_random_end_size = NextFloat();
                    particle.m_random_color = NextFloat();
                    particle.m_random_rotate = NextFloat();

                    m_particles[m_particle_count++] = particle;
                }
            }
        }

        /// <summary>
        /// Ages the particles by elapsedMillisec and drops those whose life is over.
        /// </summary>
        public void Update(long totalMillisec, long elapsedMillisec)
        {
            float elapsed = elapsedMillisec / 1000.0f;
            float duration = (float)m_duration.TotalSeconds;

            lock (m_lock)
            {
                int alive = 0;

                for (int i = 0; i < m_particle_count; i++)
                {
                    Particle particle = m_particles[i];
                    particle.m_age += elapsed;

                    if (NormalizedAge(ref particle, duration) < 1.0f)
                    {
                        // Compacted in place, so the oldest stay first.
                        m_particles[alive++] = particle;
                    }
                }

                m_particle_count = alive;
            }
        }

        /// <summary>
        /// Draws the live particles as camera-facing quads with the blend state of this effect.
        /// Depth, rasterizer and sampler states are set by the ParticleSystem.
        /// </summary>
        public void Draw(long totalMillisec, long elapsedMillisec, GraphicsDevice device)
        {
            if (m_basic_effect == null)
            {
                return;
            }

            Matrix view;
            Matrix projection;
            int quad_count;

            lock (m_lock)
            {
                view = m_view;
                projection = m_projection;
                quad_count = BuildQuads(view);
            }

            if (quad_count == 0)
            {
                return;
            }

            m_basic_effect.View = view;
            m_basic_effect.Projection = projection;

            device.BlendState = m_blend_state;

            foreach (EffectPass pass in m_basic_effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                    m_vertices, 0, quad_count * 4,
                    m_indices, 0, quad_count * 2);
            }
        }

        /// <summary>
        /// Stores the camera used by the next Draw.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            lock (m_lock)
            {
                m_view = view;
                m_projection = projection;
            }
        }

        /// <summary>
        /// Age over lifetime, 1 or more once the particle is dead.
        /// </summary>
        private float NormalizedAge(ref Particle particle, float duration)
        {
            if (duration <= 0)
            {
                return 1.0f;
            }

            return ScaledAge(ref particle) / duration;
        }

        /// <summary>
        /// Age sped up by the duration randomness; movement, rotation and fading all use it.
        /// </summary>
        private float ScaledAge(ref Particle particle)
        {
            return particle.m_age * (1.0f + particle.m_random_duration * m_durationRandomness);
        }

        /// <summary>
        /// Fills m_vertices with one quad per live particle and returns the quad count. Called
        /// under m_lock.
        /// </summary>
        private int BuildQuads(Matrix view)
        {
            float duration = (float)m_duration.TotalSeconds;

            // The camera axes in world space are the rows of the inverse view matrix.
            Matrix camera_world = Matrix.Invert(view);
            Vector3 camera_right = camera_world.Right;
            Vector3 camera_up = camera_world.Up;

            int quad_count = 0;

            for (int i = 0; i < m_particle_count; i++)
            {
                Particle particle = m_particles[i];

                float normalized_age = NormalizedAge(ref particle, duration);
                if (normalized_age >= 1.0f)
                {
                    continue;
                }
                float age = ScaledAge(ref particle);

                // The speed changes linearly from the start speed to m_endVelocity times it, so
                // the distance travelled is its integral over the life so far.
                Vector3 position = particle.m_position;
                float start_velocity = particle.m_velocity.Length();
                if (start_velocity > 0)
                {
                    float end_velocity = start_velocity * m_endVelocity;
                    float velocity_integral = start_velocity * normalized_age +
                        (end_velocity - start_velocity) * normalized_age * normalized_age / 2;
                    position += particle.m_velocity / start_velocity * velocity_integral * duration;
                }
                position += m_gravity * age * normalized_age;

                float start_size = MathHelper.Lerp(m_minStartSize, m_maxStartSize, particle.m_random_start_size);
                float end_size = MathHelper.Lerp(m_minEndSize, m_maxEndSize, particle.m_random_end_size);
                float half_size = MathHelper.Lerp(start_size, end_size, normalized_age) * 0.5f;

                // Fades in quickly and out slowly: 0 at birth, about 1 at a third of the life
                // and 0 at the end.
                Color color = Color.Lerp(m_minColor, m_maxColor, particle.m_random_color);
                float fade = normalized_age * (1 - normalized_age) * (1 - normalized_age) * 6.7f;
                color.A = (byte)MathHelper.Clamp(color.A * fade, 0, 255);

                float rotation = MathHelper.Lerp(m_minRotateSpeed, m_maxRotateSpeed, particle.m_random_rotate) * age;
                float cos = (float)Math.Cos(rotation);
                float sin = (float)Math.Sin(rotation);
                Vector3 right = (camera_right * cos + camera_up * sin) * half_size;
                Vector3 up = (camera_up * cos - camera_right * sin) * half_size;

                int v = quad_count * 4;
                SetVertex(v + 0, position - right + up, color, new Vector2(0, 0));
                SetVertex(v + 1, position + right + up, color, new Vector2(1, 0));
                SetVertex(v + 2, position + right - up, color, new Vector2(1, 1));
                SetVertex(v + 3, position - right - up, color, new Vector2(0, 1));

                quad_count++;
            }

            return quad_count;
        }

        private void SetVertex(int index, Vector3 position, Color color, Vector2 texture_coordinate)
        {
            m_vertices[index].Position = position;
            m_vertices[index].Color = color;
            m_vertices[index].TextureCoordinate = texture_coordinate;
        }

        /// <summary>
        /// Random value in [0, 1). Called under m_lock, as Random is not thread-safe.
        /// </summary>
        private float NextFloat()
        {
            return (float)m_random.NextDouble();
        }

        #endregion
    }
}
