using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
    class ArrowIndicatorModelData : ModelData
    {
        #region Fields
        #endregion

        #region Properties

        /// <summary>
        /// Read-only views of the default names; the names can carry a number suffix, so match them
        /// with StartsWith.
        /// </summary>
        public string STYLUS_MESH_NAME
        {
            get { return DEF_STYLUS_MESH_NAME; }
        }

        public string CONE_MESH_NAME
        {
            get { return DEF_CONE_MESH_NAME; }
        }

        #endregion

        #region Methods

        public ArrowIndicatorModelData(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager,
                                           string content_name)
            : base(content_manager, graphics_device, particle_system, audio_manager, vibration_manager, content_name, false)
        { }

        protected override ModelMeshEx GetModelMeshEx(ModelMesh mm)
        {
            ModelMeshEx mesh_ex = base.GetModelMeshEx(mm);
            // Every mesh of the arrow is marked rotating (custom flag 2), on top of its base flags.
            mesh_ex.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_2;

            return mesh_ex;
        }
        #endregion

        #region Defaults

        // element names may have one more number (ex : STYLUS.001)
        // You can use StartsWith function to compare the names.
        protected string DEF_STYLUS_MESH_NAME = "STYLUS";
        protected string DEF_CONE_MESH_NAME = "CONE";

        #endregion

    }
}
