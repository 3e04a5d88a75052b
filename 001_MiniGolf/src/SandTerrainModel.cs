/*
 * A TerrainModel whose only difference is the data it loads: GetModelData returns
 * SandTerrainModelData from the same device and managers and passes is_collidable through.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Level;

namespace MiniGolf
{
    public class SandTerrainModel : TerrainModel
    {
        public SandTerrainModel(Level level,TerrainTagData tag)
            : base(level,tag) { }

        protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
        {
           return new SandTerrainModelData(content_manager, m_graphics.GraphicsDevice, m_particle_system,m_audio_manager,m_vibration_manager,content_name,is_collidable);
        }
    }
}
