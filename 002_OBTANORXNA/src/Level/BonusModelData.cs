/*
 * Model data for bonus pickups. It names the two meshes BonusModel binds and turns off collision
 * for the whole model, both by passing is_collidable false and by flagging every mesh as a
 * placeholder that ExtractModelMeshData skips.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
	public class BonusModelData : ModelData
	{
		/// <summary>
		/// The protected backing fields let a subclass rename the meshes, and the public properties
		/// expose the names to BonusModel.
		/// </summary>
		protected string DEF_EXTERNAL_MESH_NAME = "EXTERNAL";
		public string EXTERNAL_MESH_NAME { get { return DEF_EXTERNAL_MESH_NAME; } }
		protected string DEF_INTERNAL_MESH_NAME = "INTERNAL";
		public string INTERNAL_MESH_NAME { get { return DEF_INTERNAL_MESH_NAME; } }
		public BonusModelData(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager
			, string content_name)
            : base(content_manager, graphics_device, particle_system, audio_manager, vibration_manager, content_name, false)
		{
		}

		protected override ModelMeshEx GetModelMeshEx(ModelMesh mm)
		{
			ModelMeshEx ret = base.GetModelMeshEx(mm);
			// Or-ing keeps whatever type flags the base already set.
			ret.m_type |= ModelMeshEx.TYPE.PLACE_HOLDER;
			return ret;
		}
	}
}
