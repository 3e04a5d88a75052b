/*
 * Simulates a rolling, bouncing ball whose collision volume is the bounding sphere of one named
 * mesh, scaled by its bone and the model transform. Each update, DoUpdateCollisions integrates the
 * velocity from the level's forces, moves a working copy of the sphere, and gathers hits from
 * every collidable model. It then pushes the sphere out of the surfaces and splits the velocity
 * into a bounce part and a slide part. The new sphere, translation, rotation and velocity are
 * published together under m_lock, which Position, DynamicTranslation and GetSpeedAndPosition also
 * take. AddCollisionEvents turns the same hits into particle, audio and vibration events.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Helper.Misc;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Helper.Math;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Particles;
using MathHelper = OBTANOR.XNA.Helper.Math.MathHelper;

namespace OBTANOR.XNA.Level
{
    /// <summary>
    /// Implements a sphere model.
    /// </summary>
    public class SphereModel : ModelEx
    {
        #region Attributes
        //semisphere attributes and constants
        protected int PARTICLE_PER_LOOP = 1;
        /// <summary>
        /// Share of the normal velocity kept after a bounce; it is multiplied with the damping and
        /// energy-loss factors in DoUpdateCollisions.
        /// </summary>
        protected float ELASTIC_FACTOR;
        /// <summary>
        /// Scales the tangential (sliding) velocity on contact; the default of 1 keeps it whole.
        /// </summary>
        protected float GRIP;
        /// <summary>
        /// Key of the mesh whose bounding sphere and bone scale InitSphere reads, so it must name a
        /// mesh in the loaded model.
        /// </summary>
        protected string SPHERE_MESH_NAME;
        protected BoundingSphere m_sphere = new BoundingSphere();
        /// <summary>
        /// Working copy moved during DoUpdateCollisions and copied into m_sphere only at the end,
        /// inside the lock.
        /// </summary>
        private BoundingSphere m_aux_sphere = new BoundingSphere();
        /// <summary>
        /// When true, DoUpdateCollisions zeroes all motion and skips the collision tests.
        /// </summary>
        protected bool m_still;
        #endregion

        #region Properties
        public bool Still
        {
            get { return m_still; }
            set { m_still = value; }
        }

        public override Vector3 DynamicTranslation
        {
            get { return base.DynamicTranslation; }
            // Setting the base translation and the sphere center in one lock keeps the two equal
            // for readers such as Position.
            set
            {
                lock (m_lock)
                {
                    base.DynamicTranslation = value;
                    m_sphere.Center = DynamicTranslation;
                }
            }
        }

        public float ElasticFactor 
        {
            get { return ELASTIC_FACTOR; }
            set { ELASTIC_FACTOR = value; }
        }

        public float Grip
        {
            get { return GRIP; }
            set { GRIP = value; }
        }

        public Vector3 Position
        {
            get
            {
                Vector3 position;
                lock (m_lock)
                {
                    position = m_sphere.Center;
                }
                return position;
            }
            set
            {
                lock (m_lock)
                {
                    // Returns early on an unchanged value. Otherwise DynamicTranslation takes
                    // m_lock again on the same thread, which C# lock allows.
                    if (m_sphere.Center.Equals(value))
                    {
                        return;
                    }
                    m_sphere.Center = value;
                    DynamicTranslation = m_sphere.Center;
                }
            }
        }

        public float Radius
        {
            get { return m_sphere.Radius;}
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Contructor method. Creates a new solid model with the parameters passed as arguments.
        /// </summary>
        public SphereModel(Level level) : base(level)
        {

        }

        /// <summary>
        /// Sets the default values of the solid model attributes.
        /// </summary>
        protected override void SetupDefValues()
        {
            base.SetupDefValues();
		    // Defaults: half the normal speed survives a bounce and sliding keeps full grip.
		    ELASTIC_FACTOR = 0.5f;
            GRIP = 1f;
            SPHERE_MESH_NAME = "SPHERE";
        }
       
        /// <summary>
        /// Initializes the model from content
        /// </summary>
        public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, 
                                  ParticleSystem particle_system, AudioManager audio_manager, 
                                  VibrationManager vibration_manager, string content_name, bool is_collidable,
                                  Matrix transform) 
        {
            base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager,
                      content_name, is_collidable, transform);
            // InitSphere reads m_model_data, so it comes after base.Init.
            InitSphere(transform);
        }

        /// <summary>
        /// Initializes the model using the model data passed as argument.
        /// </summary>
        public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
        {
            base.Init(graphics, model_data, transform);
            InitSphere(transform);
        }

        //Inits the bounding sphere scaled by the mesh and model transformations
        protected void InitSphere(Matrix transform) 
        {
            Vector3 position, abs_scale, scale; Quaternion rotation;
            // Only the scale of the mesh bone's absolute transform is used; the rotation and
            // position outputs are overwritten or ignored.
            GeometryHelper.GetAbsoluteTransform (m_model_data.Model.Meshes[SPHERE_MESH_NAME].ParentBone).
                           Decompose(out abs_scale, out rotation, out position);
            transform.Decompose(out scale, out rotation, out position);
            // Per-axis product of bone scale and model scale. Example: bone scale (2,1,1) with
            // transform scale 0.5 gives (1,0.5,0.5).
            abs_scale = abs_scale * scale;
            m_sphere = m_model_data.Model.Meshes[SPHERE_MESH_NAME].BoundingSphere;
            // The largest scale component keeps the sphere enclosing the mesh under non-uniform
            // scale; with the example above, a mesh radius of 1 stays 1.
            m_sphere.Radius = m_sphere.Radius * System.Math.Max(System.Math.Max(abs_scale.X, abs_scale.Y), abs_scale.Z);
        }

        /// <summary>
        /// Checks collisions with bonus.
        /// </summary>
        protected override bool DoUpdateBonusCollisions(Level level, long totalElapsedMillisec, long elapsedMillisec)
        {
            return level.CheckBonusCollisions(m_sphere, totalElapsedMillisec, elapsedMillisec);
        }

        /// <summary>
        /// Update collisions when colliding with obstacles
        /// </summary>
        protected override bool DoUpdateCollisions(Level level, List<CollisionHit> collision_hits, long totalElapsedMillisec, 
                                                   long elapsedMillisec, ref COLLISION_TYPE collision_type)
        {
		    bool has_collide = false;

            // A still sphere gets zero velocity parts, an identity rotation, no hits, and a false
            // result.
            if (m_still)
            {
                m_delta_s = Vector3.Zero;
                m_v = Vector3.Zero;
                m_vn = Vector3.Zero;
                m_vt = Vector3.Zero;
                m_w = Matrix.CreateRotationX(0f);
                collision_type = COLLISION_TYPE.NONE;
		        collision_hits.Clear();
                return has_collide;
            }
            m_aux_sphere = m_sphere; Vector3 aux_v = m_v; collision_type = COLLISION_TYPE.NONE;
            // Mass-dependent forces are divided by mass, and speed-dependent forces scale each
            // velocity axis. Both are applied over the frame's seconds, and ImpulsesSpeed is added
            // once. At 16 ms the factor is 0.016.
            aux_v = aux_v + (level.MassDependentForces * m_inv_mass +
                             Vector3.Transform(aux_v, Matrix.CreateScale(level.SpeedDependentForces))) * 
                            elapsedMillisec * 0.001f + level.ImpulsesSpeed;
            m_delta_s = aux_v * elapsedMillisec * 0.001f;
            float length = m_delta_s.Length();
            // Limits one step to one radius. Example: speed 100 over 16 ms moves 1.6, which a
            // radius of 0.5 cuts to 0.5. Only the displacement is cut, not aux_v.
            if (length > m_aux_sphere.Radius)
            {
                m_delta_s *= m_aux_sphere.Radius / length;
            }
            Vector3 aux_position = m_aux_sphere.Center; m_aux_sphere.Center += m_delta_s;
            CollisionGrid.COLLISION_TYPE external_collision_type = CollisionGrid.COLLISION_TYPE.NONE;
            foreach (ModelEx model_ex in level.CollidableModels)
            {
			    // The hit list is shared by all models, so each OnCollided call receives every hit
			    // gathered so far.
			    if (model_ex.CheckCollisions(aux_position, m_aux_sphere, collision_hits, ref external_collision_type)) {
			        model_ex.OnCollided (collision_hits);
			    }
			    // Returns before anything is published, so the sphere keeps its old position and
			    // velocity.
			    if (external_collision_type == CollisionGrid.COLLISION_TYPE.EXTERNAL_LIMITS) {
			        collision_type = COLLISION_TYPE.EXTERNAL_LIMITS;
			        return true;
			    }            
            }
		    // Without hits the integrated velocity is kept unchanged, and m_vt from an earlier
		    // contact still drives the rotation below.
		    if (collision_hits.Count != 0) 
            {
                collision_type = COLLISION_TYPE.INTERNAL;
			    //soft point model attribute calculation
			    float dumping_factor = 0;
			    Vector3 aux_min_impulse = Vector3.Zero, aux_max_impulse = Vector3.Zero;
			    Vector3 correction_vector = Vector3.Zero;
			    foreach (CollisionHit ch in collision_hits) 
                {
			        // Sums normal times depth; after averaging, this is the push-out direction and
			        // distance.
			        correction_vector += ch.m_triangle.m_plane.Normal * ch.m_depth;
			        // Damping values are averaged and inverted below: an average of 0.2 keeps 0.8
			        // of the speed.
			        dumping_factor += ((ModelMeshEx)ch.m_triangle.m_model_mesh.Tag).m_dumping_factor;
			        // Per-axis max and min both start at zero and are summed later, so opposite
			        // pushes cancel. Impulses of +3 and -1 on X give 2.
			        aux_max_impulse = Vector3.Max (aux_max_impulse, 
                      ch.m_triangle.m_plane.Normal * ((ModelMeshEx)ch.m_triangle.m_model_mesh.Tag).m_impulse);
			        aux_min_impulse = Vector3.Min (aux_min_impulse, 
                      ch.m_triangle.m_plane.Normal * ((ModelMeshEx)ch.m_triangle.m_model_mesh.Tag).m_impulse);
				    // Any mesh with the TARGET bit makes the whole contact TARGET instead of
				    // INTERNAL.
				    if ((((ModelMeshEx)ch.m_triangle.m_model_mesh.Tag).m_type & 
				         ModelMeshEx.TYPE.TARGET) != 0) {
				        collision_type = COLLISION_TYPE.TARGET;
				    }
			    } 
                correction_vector /= collision_hits.Count; 
                float correction_length = correction_vector.Length();
                // The push-out never exceeds this frame's movement, and the FLOAT_MIN_VAL test
                // keeps the scale from dividing by a near-zero length.
                if ((correction_length > length) && (correction_length > MathHelper.FLOAT_MIN_VAL)) 
                {
                    correction_vector *= length / correction_length;
                }
                dumping_factor /= collision_hits.Count;
			    dumping_factor = 1 - dumping_factor;
			    Vector3 aux_impulse = aux_max_impulse + aux_min_impulse;
                //we correct our position
                m_aux_sphere.Center -= correction_vector;
                correction_vector.Normalize();
                //we divide our v to the lines of the gradient in two parts, the vertical v_n, and the line v_t
                m_vn = correction_vector * Vector3.Dot(aux_v, correction_vector);
                m_vt = (aux_v - m_vn) * GRIP;
                m_vt *= dumping_factor;
                // Loss grows linearly with the frame length in milliseconds.
                float energy_loss = 1f - level.ENERGY_LOSS * elapsedMillisec;
                m_vt *= energy_loss;
                //elastic factor
                m_vn *= ELASTIC_FACTOR * dumping_factor * energy_loss;
                aux_v = m_vt - m_vn;
                // Surface impulses push the ball back, scaled by inverse mass.
                aux_v -= aux_impulse * m_inv_mass;

                //we calculate the vector w
                if (IsHold)
                {
                    m_w_dir = Vector3.Zero;
                }
                else
                {
                    // The spin axis is perpendicular to both the slide and the bounce direction.
                    m_w_dir = Vector3.Cross(m_vt, m_vn);
                }
                m_w_dir.Normalize();
                has_collide = true;
            }
            // The rolled angle is arc length over radius. Example: slide speed 2, 16 ms and radius
            // 0.5 give 0.064 rad.
            if (m_vt.LengthSquared() > MathHelper.SPEED_MIN_VAL) {
                //we calculate the rotation matrix
                m_w *= Matrix.CreateFromAxisAngle (m_w_dir,
                                                   m_vt.Length() * elapsedMillisec * 0.001f / m_aux_sphere.Radius);
            }
            // All results change under one lock, so GetSpeedAndPosition never mixes two frames.
            lock (m_lock) {
                m_sphere = m_aux_sphere;
                DynamicTranslation = m_aux_sphere.Center;
                m_dynamicRotation = m_w;
                m_v = aux_v;
            }
            return has_collide;
        }

        /// <summary>
        /// Switches on the added events to particle systems, sound sources and vibration the semisphere has collided to a specific block
        /// </summary>
        protected override void AddCollisionEvents(List<CollisionHit> collision_hits, long totalElapsedMillisec, long elapsedMillisec)
        {
            // A held sphere emits no particle, audio or vibration events.
            if (!IsHold) 
            {
                //Particles
		        foreach (CollisionHit ch in collision_hits)
                {
			        ModelMeshEx aux_model_mesh_ex = (ModelMeshEx)ch.m_triangle.m_model_mesh.Tag;
			        if (aux_model_mesh_ex.m_particle_effect != null) {
                        int particle_per_loop = PARTICLE_PER_LOOP;
                        float v = m_v.Length();
                        // Below speed 5 the particle count shrinks with speed. With one per loop,
                        // speed 2.5 gives 1 and anything slower gives 0.
                        if (v < 5)
                        {
                            particle_per_loop = (int)(v * 0.4f * particle_per_loop);
                        }
				        // Particles leave the contact point against the slide direction at 30% of
				        // its speed.
				        aux_model_mesh_ex.m_particle_effect.AddEvent(ch.m_contact_point, -m_vt * 0.3f, particle_per_loop);
			        }
			        //Audio
			        if (aux_model_mesh_ex.m_audio_effect != null) {
				        aux_model_mesh_ex.m_audio_effect.AddEvent(ch.m_contact_point, m_vt, m_vn);
			        }
			        //Vibration
			        if (aux_model_mesh_ex.m_vibration_effect != null) {
				        aux_model_mesh_ex.m_vibration_effect.AddEvent();
			        }
		        }
            }
        }
        #endregion

        public void GetSpeedAndPosition(out Vector3 speed, out Vector3 position)
        {
            // Speed and position are read under one lock, so both come from the same update.
            lock(m_lock)
            {
                speed = m_v;
                position = m_sphere.Center;
            }
        }
    }
}
