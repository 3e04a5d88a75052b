/*
 * Extends the background terrain with course meshes and scene lighting. After the base pass,
 * ProcessMeshes sorts each mesh by its upper-cased name against the tag's names and prefixes.
 * Start, hidden-target, bonus and camera-tour meshes are hidden, and their positions are recorded
 * or handed on. The base start and the target get particle effects and flags, and out-of-bounds
 * meshes are flagged. Both Init overloads run the base init, then GetLights, which reads lamp and
 * sun values from the effects and fits them to the placement transform, then sort the camera tour.
 * SetLights writes the cached values back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Particles;

using OBTANOR.XNA.Level;

namespace MiniGolf
{
    public class TerrainModel : BackgroundTerrainModel
    {
        protected const int MAX_LAMP = 3;
        /// <summary>
        /// One entry per lamp as read from the effect: XYZ is colour and W is energy, with W
        /// already multiplied by the transform's average scale.
        /// </summary>
        protected Vector4[] m_lampColorAndEnergy = null;
        /// <summary>
        /// XYZ is the lamp position moved by the placement transform, and W is its range, scaled
        /// the same way as the energy.
        /// </summary>
        protected Vector4[] m_lampPosAndRange = null;
        protected Vector4 m_sunColorAndEnergy;
        protected Vector3 m_sunDirection;
        
        /// <summary>
        /// Found by GetParam during GetLights. Each stays null if no effect in the model declares
        /// that name, which makes SetLights throw.
        /// </summary>
        private EffectParameter m_lampColorAndEnergyParam = null;
        private EffectParameter m_lampPosAndrangeParam = null;
        private EffectParameter m_sunColorAndEnergyParam = null;
        private EffectParameter m_sunDirectionParam = null;
        
        /// <summary>
        /// Already rotated by the placement transform's rotation, without its scale or translation.
        /// </summary>
        public Vector3 SunDirection { get { return m_sunDirection; } }

        /// <summary>
        /// Names are compared against upper-cased mesh names, so they must be upper case to match.
        /// A prefix string must not be null once a mesh reaches its check, since StartsWith throws
        /// on null, and an empty prefix matches every mesh that gets that far.
        /// m_cameraPointTourList must exist before mesh processing adds to it.
        /// </summary>
        public class TerrainTagData : BackgroundTagData
        {
            public string m_targetName;
            public string m_hideTargetName;
            public string m_startName;
            public string m_baseStartName;
            public string m_scoreBonusPrefixName;
            public string m_timeBonusPrefixName;
            public string m_outOfBoundsPrefixName;
            public string m_cameraPointTourMeshNamePrefix;

            public List<OBTANOR.XNA.Level.Level.CameraPointTour> m_cameraPointTourList;
        }

        public TerrainTagData TerrainTag { get { return (TerrainTagData)m_tag; } }

        public string StartName { get { return TerrainTag.m_startName; } }
        public string BaseStartName { get { return TerrainTag.m_baseStartName; } }
        public string TargetName { get { return TerrainTag.m_targetName; } }
        public string HideTargetName { get { return TerrainTag.m_hideTargetName; } }

        protected Vector3 m_startPos = Vector3.Zero;
        public Vector3 StartPos { get { return m_startPos; } }
        protected Vector3 m_targetPos = Vector3.Zero;
        public Vector3 TargetPos { get { return m_targetPos; } }
        protected Vector3 m_hideTargetPos = Vector3.Zero;
        public Vector3 HideTargetPos { get { return m_hideTargetPos; } }

        public TerrainModel(Level level, TerrainTagData tag)
            : base(level, tag) { }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // Set after the base call so these grid sizes replace its defaults.
            COLLISION_GRID_X = 20; COLLISION_GRID_Y = 10; COLLISION_GRID_Z = 20;
            // Adds BASE_START_ to the dynamic-texture prefix list kept by the base class.
            DYN_TEX_PREFIX_LIST.Add("BASE_START_");
         }
       
        /// <summary>
        /// GetLights must follow the base init because GetParam walks the meshes of m_model_data.
        /// The camera tour list is sorted only after that, using CameraPointTour's own ordering.
        /// </summary>
        public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, ParticleSystem particle_system, AudioManager audio_manager, OBTANOR.XNA.Vibration.VibrationManager vibration_manager, string content_name, bool is_collidable, Matrix transform)
        {
            base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager, content_name, is_collidable, transform);
            GetLights(transform);

            TerrainTag.m_cameraPointTourList.Sort();
        }
    
        /// <summary>
        /// Same sequence as the content-loading overload, for model data supplied by the caller.
        /// </summary>
        public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
        {
            base.Init(graphics, model_data, transform);
            GetLights(transform);

            TerrainTag.m_cameraPointTourList.Sort();
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();
            // One instance of each effect is created per call and shared by every mesh of that
            // kind below.
            ParticleEffect explosion_particle_effect = new ExplosionParticleEffect();
            explosion_particle_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);
            ParticleEffect bonus_particle_effect = new BonusParticleEffect();
            bonus_particle_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);
            ParticleEffect rolling_particle_effect = new RollingSphereParticleEffect();
            rolling_particle_effect.Init(m_content_manager, m_graphics.GraphicsDevice, m_particle_system);

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // Exact names are checked before any prefix, and the chain stops at the first
                // match, so each mesh gets at most one role.
                if (mesh.Name.ToUpper() == TerrainTag.m_startName)
                {
                    ModelMeshEx mex  =(ModelMeshEx)mesh.Tag;
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;

                    // The start position is the bounding-sphere centre carried through the parent
                    // bone's entry in m_bones_transforms.
                    m_startPos = Vector3.Transform(mesh.BoundingSphere.Center,m_bones_transforms[mesh.ParentBone.Index]);
                }
                else if (mesh.Name.ToUpper() == TerrainTag.m_baseStartName)
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    mex.m_particle_effect = rolling_particle_effect;
                    mex.m_dumping_factor = 0.0f;
                    // Unlike the hidden roles, the base start is forced visible and collidable and
                    // also gets two custom flags.
                    mex.m_type |= ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE | ModelMeshEx.TYPE.CUSTOM_FLAG_2 | ModelMeshEx.TYPE.CUSTOM_FLAG_3;
                    mesh.Tag = mex;
                }
                else if (mesh.Name.ToUpper() == TerrainTag.m_targetName)
                {
                    ModelMeshEx mex  =(ModelMeshEx)mesh.Tag;
                    mex.m_particle_effect = bonus_particle_effect;
                    mex.m_dumping_factor = 0.2f;
                    mex.m_type |= ModelMeshEx.TYPE.TARGET;
                    mesh.Tag = mex;

                    // Raised by the sphere radius to the top of the sphere: a centre of (2, 0, 5)
                    // with radius 0.5 gives (2, 0.5, 5).
                    m_targetPos = Vector3.Transform(mesh.BoundingSphere.Center, m_bones_transforms[mesh.ParentBone.Index])+mesh.BoundingSphere.Radius*Vector3.Up;
                }
                else if (mesh.Name.ToUpper() == TerrainTag.m_hideTargetName)
                {
                    ModelMeshEx mex  =(ModelMeshEx)mesh.Tag;
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;

                    // The mesh is hidden, but its centre is kept as HideTargetPos.
                    m_hideTargetPos = Vector3.Transform(mesh.BoundingSphere.Center, m_bones_transforms[mesh.ParentBone.Index]);
                   
                }
                else if (mesh.Name.ToUpper().StartsWith(TerrainTag.m_scoreBonusPrefixName) || mesh.Name.ToUpper().StartsWith(TerrainTag.m_timeBonusPrefixName))
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;

                    // Bonuses use the parent bone's absolute translation rather than the sphere
                    // centre, and the level builds a separate bonus model there, named after the
                    // mesh.
                    Matrix transform = GeometryHelper.GetAbsoluteTransform(mesh.ParentBone);
                    m_level.CreateBonusModel(mesh.Name.ToUpper(), transform.Translation);
                }
                else if (mesh.Name.ToUpper().StartsWith(TerrainTag.m_outOfBoundsPrefixName))
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    mex.m_particle_effect = explosion_particle_effect;
                    mex.m_dumping_factor = 0.4f;
                    // Only OUT_OF_BOUNDS is added, so the mesh keeps whatever visible and
                    // collidable flags it already had.
                    mex.m_type |= ModelMeshEx.TYPE.OUT_OF_BOUNDS;
                    mesh.Tag = mex;
                }
                else if (mesh.Name.ToUpper().StartsWith(TerrainTag.m_cameraPointTourMeshNamePrefix))
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;

                    OBTANOR.XNA.Level.Level.CameraPointTour camera_point_tour = new OBTANOR.XNA.Level.Level.CameraPointTour();
                    camera_point_tour.m_name = mesh.Name.ToUpper();
                    camera_point_tour.m_position = Vector3.Transform(mesh.BoundingSphere.Center, m_bones_transforms[mesh.ParentBone.Index]);
                    
                    // Points are appended here and put in order by the sort in Init.
                    TerrainTag.m_cameraPointTourList.Add(camera_point_tour);
                }
            
            }
        }

        protected override void InitCollisionGrid()
        {
            base.InitCollisionGrid();

            // Skipped when the base created no grid.
            if (m_collisionGrid != null)
            {
                // The limits are the triangle bounds grown by 1 on every side and by 1000 upward.
                // Triangles spanning (0, 0, 0) to (10, 2, 10) give limits of (-1, -1, -1) to (11,
                // 1002, 11).
                BoundingBox limitsBoundingBox = GeometryHelper.BoundingBoxFromTriangles(CollisionTriangles);
                m_collisionGrid.LimitsBoundingBox = new BoundingBox(limitsBoundingBox.Min - new Vector3(1, 1, 1), limitsBoundingBox.Max + new Vector3(1, 1000, 1));
            }
        }

        /// <summary>
        /// Reads each lighting parameter's current effect value and adapts it to the placement
        /// transform. A missing parameter leaves its cached value unset rather than failing here.
        /// </summary>
        protected void GetLights(Matrix transform)
        {
            m_lampColorAndEnergyParam = GetParam("LampColorAndEnergy");
            m_lampPosAndrangeParam = GetParam("LampPosAndRange");
            m_sunColorAndEnergyParam = GetParam("SunColorAndEnergy");
            m_sunDirectionParam = GetParam("SunDirection");

            Vector3 scaling;
            Quaternion rotation;
            Vector3 translation;
            transform.Decompose(out scaling, out rotation, out translation);

            // Energy and range scale with the average of the three scale factors; a uniform scale
            // of 2 gives 2.
            float energy_scaling = (scaling.X + scaling.Y + scaling.Z) / 3.0f;

            if (m_lampColorAndEnergyParam != null)
            {
                // Every declared entry is read, so the effect must declare MAX_LAMP lamps.
                m_lampColorAndEnergy = m_lampColorAndEnergyParam.GetValueVector4Array();
                for (int i = 0; i < m_lampColorAndEnergy.Length; i++)
                {
                    m_lampColorAndEnergy[i].W *= energy_scaling;
                }
            }

            if (m_lampPosAndrangeParam != null)
            {
                m_lampPosAndRange = m_lampPosAndrangeParam.GetValueVector4Array();
                for (int i = 0; i < m_lampPosAndRange.Length; i++)
                {
                    // With scale 2, no rotation and translation (10, 0, 0), a lamp at (1, 0, 0)
                    // with range 5 ends at (12, 0, 0) with range 10.
                    Vector3 pos = new Vector3(m_lampPosAndRange[i].X, m_lampPosAndRange[i].Y, m_lampPosAndRange[i].Z);
                    float range = m_lampPosAndRange[i].W;
                    range *= energy_scaling;
                    pos = Vector3.Transform(pos, transform);
                    m_lampPosAndRange[i] = new Vector4(pos, range);
                }
            }

            if (m_sunColorAndEnergyParam != null)
            {
                m_sunColorAndEnergy = m_sunColorAndEnergyParam.GetValueVector4();
                m_sunColorAndEnergy.W *= energy_scaling;
            }

            if (m_sunDirectionParam != null)
            {
                m_sunDirection = m_sunDirectionParam.GetValueVector3();
                // Transforming by the quaternion only rotates, so the sun direction keeps its
                // length and ignores the placement's scale and translation.
                m_sunDirection = Vector3.Transform(m_sunDirection, rotation);
            }

        }

        /// <summary>
        /// Walks the meshes and their effects in order and returns the parameter of the first
        /// effect that declares the name, or null. SetLights writes through this one parameter.
        /// </summary>
        protected EffectParameter GetParam(string param_name)
        {
            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    if (effect.Parameters[param_name] != null)
                        return effect.Parameters[param_name];
                }
            }

            return null;
        }

        /// <summary>
        /// Relies on GetLights having run in Init; until then every cached parameter is null and
        /// the first check throws. Parameters are written in the order shown, so a missing later
        /// one throws after the earlier values were already set.
        /// </summary>
        public void SetLights()
        {
            if (m_lampColorAndEnergyParam != null)
            {
                m_lampColorAndEnergyParam.SetValue(m_lampColorAndEnergy);
            }
            else
            {
                throw new Exception("No LampColorAndEnergy param found into the model: Did you use the proper content processor ?");
            }

            if (m_lampPosAndrangeParam != null)
            {
                m_lampPosAndrangeParam.SetValue(m_lampPosAndRange);
            }
            else
            {
                throw new Exception("No LampPosAndRange param found into the model: Did you use the proper content processor ?");
            }

            if (m_sunColorAndEnergyParam != null)
            {
                m_sunColorAndEnergyParam.SetValue(m_sunColorAndEnergy);
            }
            else
            {
                throw new Exception("No SunColorAndEnergy param found into the model: Did you use the proper content processor ?");
            }

            if (m_sunDirectionParam != null)
            {
                m_sunDirectionParam.SetValue(m_sunDirection);
            }
            else
            {
                throw new Exception("No SunDirection param found into the model: Did you use the proper content processor ?");
            }
        }
    }
}
