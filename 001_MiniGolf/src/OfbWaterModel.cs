using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Level;

namespace MiniGolf
{
	public class OfbWaterModel : DynamicModel // OnlyForBumping Water Model
	{
		public OfbWaterModel(Level level) : base (level)
		{
		}

		// impelementation

		protected override void ProcessMeshes()
		{
			base.ProcessMeshes();

			// process each mesh
			foreach (ModelMesh mesh in m_model_data.Model.Meshes)
			{
                // Applies to every mesh in the model, with no name filter.
                ModelMeshEx meshEx = (ModelMeshEx)mesh.Tag;

				meshEx.m_dumping_factor = 0.4f;
				// The OR keeps the mesh's existing type flags and adds the bump-only tag (custom flag 2) on top.
				meshEx.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;

				mesh.Tag = meshEx;
			}
		}
	}
}
