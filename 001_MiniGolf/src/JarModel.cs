/*
 * Marks the whole jar model as transparent. For every mesh whose name starts with LEAF, in any
 * letter case, it turns off back-face culling so both sides are drawn, and writes the changed tag
 * back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Level;

namespace MiniGolf
{
	public class JarModel : DynamicModel
	{
		public JarModel(Level level) : base (level)
		{
			this.IsTransparent = true;
		}

		// impelementation

		protected override void ProcessMeshes()
		{
			base.ProcessMeshes();

			// process each mesh
			foreach (ModelMesh mesh in m_model_data.Model.Meshes)
			{
				if (mesh.Name.ToUpper().StartsWith("LEAF"))
				{
                    ModelMeshEx meshEx = (ModelMeshEx)mesh.Tag;

					meshEx.m_cull_mode = CullMode.None;
					mesh.Tag = meshEx;
				}
			}
		}
	}
}
