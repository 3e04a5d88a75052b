/*
 * Builds a screen that, after the base screen's own objects, adds a centered background image and
 * a rotating arrow to the shared object list, and selects a spiral wipe as its transition. The
 * texture name fields are read in InitObject, and a subclass such as SavingScreen changes the
 * background by setting the name field in SetupDefValues.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Screen
{
    public class WaitingScreen : AnimatedBackgroundScreen
    {
		/// <summary>
		/// Fixed pixel position of the arrow, passed as a Vector2 to RotatingBitmap.
		/// </summary>
		protected const Int32 ARROW_POS_Y = 375;
		protected const Int32 ARROW_POS_X = 1035;

        protected RotatingBitmap m_arrowBitmap;
        protected VoidScreenObject m_void_screen_object;

        protected string DEF_BACKGROUND_TEXTURE_NAME = "waiting_background";
        protected string DEF_ARROW_TEXTURE_NAME = "wait_arrow";
        public WaitingScreen(ContentManager content_manager, GraphicsDeviceManager graphics,
			                 AudioManager audio_manager, VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager, vibration_manager)
        {
        }

        protected VoidScreenObject VoidObject
        {
            get { return m_void_screen_object; }
        }
        #region initialization
        protected override void InitObject()
        {
            base.InitObject();

            // The names are read at this point, so any change to them must be made before
            // InitObject runs; the assignment inside Add keeps a reference for VoidObject.
            m_screen_object_list.Add(m_void_screen_object = new VoidScreenObject(m_content_manager, m_graphics,
                                                                                 DEF_BACKGROUND_TEXTURE_NAME));
            m_screen_object_list.Add(m_arrowBitmap = new RotatingBitmap(m_content_manager, DEF_ARROW_TEXTURE_NAME,
                                     new Vector2(ARROW_POS_X, ARROW_POS_Y), Color.White));
        }
        protected override void SetupDefValues()
        {
	        base.SetupDefValues();
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;
            m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_SPIRAL;
            m_wipe_background_texture_name = "wipe_effect_background";
            m_wipe_speed = 0.01f;
        }
		#endregion
    }
}
