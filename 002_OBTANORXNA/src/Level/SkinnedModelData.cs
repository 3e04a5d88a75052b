/*
 * Loads a model through the ModelData base, with the base constructor's last flag set to false. It
 * then requires the loaded model's Tag to hold the SkinningData used for animation, which is
 * exposed read-only afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level.Skinning;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
    public class SkinnedModelData : ModelData
    {
        protected SkinningData m_skinning_data;
        public SkinningData SkinningData
        {
            get { return m_skinning_data; }
        }
        public SkinnedModelData(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system,
                          AudioManager audio_manager, VibrationManager vibration_manager, string content_name)
            : base(content_manager, graphics_device, particle_system, audio_manager, vibration_manager, content_name, false)
        {
            m_skinning_data = m_model.Tag as SkinningData;

            // A model built without skinning information leaves Tag null or of another type, so
            // the as cast yields null and construction stops with an exception.
            if(m_skinning_data == null)
                throw new Exception("No Skinned data found into the model: Did you use the proper content processor ?");
        }
    }
}
