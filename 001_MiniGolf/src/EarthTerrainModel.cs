/*
 * Terrain model whose only change to TerrainModel is to build its model data as an
 * EarthTerrainModelData, handing on the graphics device, particle system, audio and vibration
 * managers it holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Level;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.IO;

namespace MiniGolf
{
    public class EarthTerrainModel:TerrainModel
    {
        #region Constructors

        public EarthTerrainModel(OBTANOR.XNA.Level.Level level, TerrainModel.TerrainTagData tag)
            : base(level, tag)
        {
        }

        #endregion

        #region Overriden methods

        protected override ModelData GetModelData(ContentManager content_manager, 
            string content_name, bool is_collidable)
        {
            // content_name and is_collidable pass through unchanged from the caller.
            return new EarthTerrainModelData(content_manager, m_graphics.GraphicsDevice,
                m_particle_system, m_audio_manager, m_vibration_manager, content_name, is_collidable);
        }

        #endregion

    }
}
