/*
 * Marks the straw model as transparent. Meshes whose names start with TRANSP_STRAW, in any case,
 * lose back-face culling and so are drawn from both sides.
 */
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Level;

namespace MiniGolf
{
	public class StrawModel : DynamicModel
	{
		public StrawModel(Level level) : base (level)
		{
			IsTransparent = true;
		}

		// impelementation

		protected override void ProcessMeshes()
		{
			base.ProcessMeshes();

			// process each mesh
			foreach (ModelMesh mesh in m_model_data.Model.Meshes)
			{
				if (mesh.Name.ToUpper().StartsWith("TRANSP_STRAW"))
				{
                    ModelMeshEx meshEx = (ModelMeshEx)mesh.Tag;

					meshEx.m_cull_mode = CullMode.None;
					mesh.Tag = meshEx;
				}
			}
		}
	}
}
