/*
 * Loads a plant model that is drawn as transparent. After the base mesh processing, it makes every
 * mesh whose name starts with LEAF, in any letter case, double-sided and non-collidable.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace MiniGolf
{
    public class PlantModel : OBTANOR.XNA.Level.DynamicModel
    {
        public PlantModel(OBTANOR.XNA.Level.Level level)
            : base(level)
        {
            IsTransparent = true;
        }

        /// <summary>
        /// メッシュ処理
        /// </summary>
        protected override void ProcessMeshes()
        {
            // Base processing runs first; the cast below depends on each mesh's Tag already
            // holding a ModelMeshEx.
            base.ProcessMeshes();

            // Names such as leaf_01 or LeafTop match because each name is upper-cased before the
            // LEAF prefix test.
            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // 葉のテクスチャメッシュ
                if (mesh.Name.ToUpper().StartsWith("LEAF"))
                {
                    OBTANOR.XNA.Level.ModelMeshEx model_mesh_ex = (OBTANOR.XNA.Level.ModelMeshEx)mesh.Tag;

                    // ポリゴンは両面に
                    model_mesh_ex.m_cull_mode = CullMode.None;

                    // Leaves are ignored by collisions: only the collidable flag is cleared, every
                    // other flag in m_type stays.
                    model_mesh_ex.m_type &= ~OBTANOR.XNA.Level.ModelMeshEx.TYPE.COLLIDABLE;

                    mesh.Tag = model_mesh_ex;
                }
            }
        }

    }
}
