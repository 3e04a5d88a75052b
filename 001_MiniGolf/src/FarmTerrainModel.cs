/*
 * Supplies terrain for a farm-themed level. It loads its model data as EarthTerrainModelData and
 * registers the "OFB_DTEX_" prefix for dynamic-texture meshes. After the base mesh processing, it
 * gives each mesh with that prefix a fixed random range.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Level;

namespace MiniGolf
{
    public class FarmTerrainModel : TerrainModel
    {
        public FarmTerrainModel(Level level, TerrainModel.TerrainTagData tag)
            : base(level, tag)
        {
        }
        /// <summary>
        /// Hands the base class an EarthTerrainModelData built from the inherited graphics,
        /// particle, audio and vibration members, passing the content name and collidable flag
        /// through unchanged.
        /// </summary>
        protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
        {
            return new EarthTerrainModelData(content_manager, m_graphics.GraphicsDevice, m_particle_system, m_audio_manager, m_vibration_manager, content_name, is_collidable);
        }
        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // The prefix is added after the base defaults, so the base list is kept and extended,
            // not replaced.
            DYN_TEX_PREFIX_LIST.Add("OFB_DTEX_");
        }

        protected override void ProcessMeshes()
        {
            // The base pass runs first, and the loop below works on whatever m_dynTexMeshList
            // holds after it.
            base.ProcessMeshes();

            //meshを回して行く
            if (m_dynTexMeshList != null)
            {
                for (int meshCount = 0; meshCount < m_dynTexMeshList.Count; meshCount++)
                {
                    ModelEx.DynTexMesh mesh_data = m_dynTexMeshList[meshCount];
                    //メッシュを取得
                    ModelMesh nowModelMesh = mesh_data.m_mesh;
                    //メッシュの名前を取得
                    string meshName = nowModelMesh.Name;

                    //名前でどのメッシュか判別する(OFB_DTEX_はFUNNY_FARM_BOARDという意味)
                    if (meshName.StartsWith("OFB_DTEX_"))
                    {
                        // X is 1 in both bounds, so only Y spans a range, from -0.5 up to 0.5.
                        mesh_data.m_maxRnd = new Vector2(1f, 0.5f);
                        mesh_data.m_minRnd = new Vector2(1f, -0.5f);
                    }
                }
            }
        }
    }

}
