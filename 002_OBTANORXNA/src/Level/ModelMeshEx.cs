using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
    /// <summary>
    /// This is just a wrapper class.  I needed more info per mesh so I wrapped the mesh here
    /// </summary>
	public class ModelMeshEx
	{
        /// <summary>
        /// Bit flags for types of meshes
        /// </summary>
        [Flags]
		public enum TYPE
		{
			/// <summary>
			/// VISIBLE through CUSTOM_FLAG_3 use the low byte, while HAS_UV_OFFSET and the flags
			/// after it start at bit 16.
			/// </summary>
			VISIBLE = 1,
			TARGET = 2,
			PLACE_HOLDER = 4,
			COLLIDABLE = 8,
			OUT_OF_BOUNDS = 0x10,
			CUSTOM_FLAG_1 = 0x20,
			CUSTOM_FLAG_2 = 0x40,
			CUSTOM_FLAG_3 = 0x80,
			HAS_UV_OFFSET = 0x10000,
			HAS_SHADOW = 0x20000,
			HAS_SUN_DIRECTION = 0x40000,
		}
		
		public ModelMesh m_model_mesh;
		/// <summary>
        /// Used for objects intersecting the mesh, it is similar to floor friction
        /// </summary>
        public float m_dumping_factor;
        /// <summary>
        /// How fast an object impacting the mesh slides
        /// </summary>
		public float m_sliding_factor;
        /// <summary>
        /// Not used now.  In the past we used for a bounce simulator
        /// </summary>
        public float m_impulse;
		public TYPE m_type;
		/// <summary>
		/// Null, as set in the constructor, means the mesh has no particle, audio or vibration
		/// effect.
		/// </summary>
		public ParticleEffect m_particle_effect;
		public AudioEffect m_audio_effect;
		public VibrationEffect m_vibration_effect;
        public CullMode m_cull_mode;

        /// <summary>
        /// The device state that draws with m_cull_mode; XNA 4 keeps cull modes in state objects.
        /// </summary>
        public RasterizerState CullState
        {
            get
            {
                switch (m_cull_mode)
                {
                    case CullMode.None: return RasterizerState.CullNone;
                    case CullMode.CullClockwiseFace: return RasterizerState.CullClockwise;
                    default: return RasterizerState.CullCounterClockwise;
                }
            }
        }

		public ModelMeshEx()
		{
            m_dumping_factor = 0;
			m_sliding_factor = 0;
            m_impulse = 0;
			m_audio_effect = null;
			m_particle_effect = null;
			m_vibration_effect = null;
            // CullCounterClockwiseFace matches XNA's default render state.
            m_cull_mode = CullMode.CullCounterClockwiseFace;

            // New meshes are visible and collidable and use UV offset, shadow and sun direction.
            // TARGET, PLACE_HOLDER, OUT_OF_BOUNDS and the custom flags start off.
            m_type = TYPE.VISIBLE | TYPE.COLLIDABLE | TYPE.HAS_UV_OFFSET | TYPE.HAS_SHADOW | TYPE.HAS_SUN_DIRECTION;
		}
	}
}
