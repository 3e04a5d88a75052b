/*
 * Arrow model whose STYLUS mesh gives its length. After either Init overload sets up the model
 * data, InitArrow measures that mesh and stores the result, which StylusLen exposes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level 
{
	public class PointArrowModel : ModelEx
	{
		protected string STYLUS_MESH_NAME;

		/// <summary>
		/// Stays 1.0 until Init measures the stylus.
		/// </summary>
		protected float m_stylus_len = 1.0f;
		public float StylusLen { get { return m_stylus_len; } }

		public PointArrowModel(Level level)
			: base(level)
		{
		}

		protected override void SetupDefValues()
		{
			base.SetupDefValues();
			// InitArrow looks up the stylus mesh under this name during Init.
			STYLUS_MESH_NAME = "STYLUS";
		}

		public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager, string content_name, bool is_collidable, Matrix transform)
		{
			base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager, content_name, is_collidable, transform);
			InitArrow();
		}

		public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
		{
			base.Init(graphics, model_data, transform);
			InitArrow();
		}

		protected void InitArrow()
		{
			// The model must contain a mesh with this name, since the lookup is by name.
			Matrix abs_transform = GeometryHelper.GetAbsoluteTransform(m_model_data.Model.Meshes[STYLUS_MESH_NAME].ParentBone);
			Vector3 scale, translation;
			Quaternion rotation;
			abs_transform.Decompose(out scale, out rotation, out translation);
			// Length is the bounding-sphere diameter scaled by the bone's Z scale. For example,
			// radius 0.5 with scale.Z 2 gives 0.5 × 2 × 2 = 2.0. Rotation and translation from
			// Decompose are not used.
			m_stylus_len = m_model_data.Model.Meshes[STYLUS_MESH_NAME].BoundingSphere.Radius * 2.0f * scale.Z;
		}
	}
}
