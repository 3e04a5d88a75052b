/*
 * Runs the base background-terrain mesh setup, then turns culling off for every mesh whose name
 * starts with CULL in any letter case, so both faces of those meshes are drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Level;
using OBTANOR.XNA.Screen;

namespace MiniGolf
{
    class CityBackgroundModel : BackgroundTerrainModel
    {
        public CityBackgroundModel(Level level, BackgroundTerrainModel.BackgroundTagData tagData)
            : base(level, tagData)
        {
        }

        #region ProcessMeshes

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();
            
            ModelMeshEx mme;
            foreach (ModelMesh mm in this.m_model_data.Model.Meshes)
            {
                if (mm.Name.ToUpper().StartsWith("CULL"))
                {
                    // The edit is made on a local and stored back into Tag, so the change reaches
                    // the mesh whether ModelMeshEx is a value type or a reference type.
                    mme = (ModelMeshEx)mm.Tag;
                    mme.m_cull_mode = CullMode.None;
                    mm.Tag = mme;
                }
            }
        }

        #endregion
    }
}
