/*
 * Information screen with a background picture and two buttons, Back and Quit, over an animated
 * background. InitObject builds the bitmap and buttons and adds them to the screen's object list.
 * Selecting a button during an allowed phase records which one and starts the exit transition, and
 * OnExited then raises the Back or Quit event for that button. SetupDefValues sets the music cue
 * and the spiral wipe transition, and subclasses supply the background texture name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Screen 
{
    public class ShowInfoScreen : AnimatedBackgroundScreen
    {
        public delegate void BackEventHandler(object sender, EventArgs e);
        public delegate void QuitEventHandler(object sender, EventArgs e);

        protected Vector2 BACK_BUTTON_POS = new Vector2(Screen.BACK_BUTTON_POS_X, Screen.BUTTON_POS_Y);
        protected Vector2 QUIT_BUTTON_POS = new Vector2(Screen.QUIT_BUTTON_POS_X, Screen.BUTTON_POS_Y);

        /// <summary>
        /// Write-only. It forwards the player index to the objects already in the list, so it must
        /// be set after InitObject for the buttons to receive it.
        /// </summary>
        public PlayerIndex PlayerIndex { set { foreach (IScreenObject so in m_screen_object_list) so.PlayerIndex = value; } }

        protected Color BUTTON_COLOR = Color.White;
        /// <summary>
        /// Loaded by InitObject, so a subclass must set it before then.
        /// </summary>
        protected string BACKGROUND_TEXTURE_NAME = "";

        protected int FONT_OFFSET_Y = 0;

        protected int PHASE_TRANSITION_TOUT_MSEC = 1100;

        protected enum BUTTONS 
        { 
            BACK, 
            QUIT, 
        }
        /// <summary>
        /// Holds BACK, the enum's zero value, until a button is selected.
        /// </summary>
        protected BUTTONS m_pressed_button;
        protected Bitmap m_background_bitmap;
        protected Button m_back_button;
        protected Button m_quit_button;

        public ShowInfoScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager, vibration_manager)
		{
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            m_music_cue_name = "Music_Title";
			m_transition_effect_type = TRANSITION_EFFECT.WIPE;
			m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_SPIRAL;
			m_wipe_background_texture_name = "wipe_effect_background";
        }

        protected override void InitObject()
        {
            base.InitObject();
            m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);
            // The bitmap is added first, so it comes before the buttons in the object list.
            m_screen_object_list.Add(m_background_bitmap);

            m_back_button = new Button(m_content_manager
                , BACK_BUTTON_TEXTURE
                , BACK_BUTTON_POS
                , BUTTON_COLOR
                , new AudioEffect(m_audio_manager, "Button_Back"));
            // Back answers the gamepad B button or the Escape key.
            m_back_button.SelectButton = Buttons.B;
            m_back_button.SelectKey = Keys.Escape;
            m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);
            m_screen_object_list.Add(m_back_button);

            m_quit_button = new Button(m_content_manager
                , QUIT_BUTTON_TEXTURE
                , QUIT_BUTTON_POS
                , BUTTON_COLOR
                , new AudioEffect(m_audio_manager, "Button_Quit"));
            // Quit answers the gamepad Back button or the Q key.
            m_quit_button.SelectButton = Buttons.Back;
            m_quit_button.SelectKey = Keys.Q;
            m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
            m_screen_object_list.Add(m_quit_button);
        }

        void m_quit_button_Selected(object sender, EventArgs e)
        {
            // Presses in any other phase are ignored. In an allowed phase the chosen button is
            // remembered and acted on only after the exit transition, in OnExited.
            if (m_phase == Screen.PHASE.RUNNING || m_phase == Screen.PHASE.ENTER_TRANSITION || m_phase == Screen.PHASE.START_ENTER_TRANSITION)
            {
                m_pressed_button = ShowInfoScreen.BUTTONS.QUIT;
                StartExitTransition();
            }
        }

        void m_back_button_Selected(object sender, EventArgs e)
        {
            if (m_phase == Screen.PHASE.RUNNING || m_phase == Screen.PHASE.ENTER_TRANSITION || m_phase == Screen.PHASE.START_ENTER_TRANSITION)
            {
                m_pressed_button = ShowInfoScreen.BUTTONS.BACK;
                StartExitTransition();
            }
        }

        protected override void OnExited()
        {
            base.OnExited();
            switch (m_pressed_button)
            {
                case BUTTONS.BACK:
                    OnBack();
                    break;

                case BUTTONS.QUIT:
                    OnQuit();
                    break;

                default:
                    // Any value other than the two buttons throws.
                    throw new Exception("Unhandled BUTTON :" + m_pressed_button);
            }
        }

        public event BackEventHandler Back;
        /// <summary>
        /// Raised only from OnExited after the Back button; nothing happens if no handler is
        /// attached.
        /// </summary>
        protected virtual void OnBack()
        {
            if (Back != null)
                Back(this, new EventArgs());
        }

        public event QuitEventHandler Quit;
        /// <summary>
        /// Raised only from OnExited after the Quit button, and likewise skipped when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnQuit()
        {
            if (Quit != null)
                Quit(this, new EventArgs());
        }
    }
}
