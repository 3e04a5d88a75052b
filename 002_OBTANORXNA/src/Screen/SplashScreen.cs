/*
 * Shows a title screen over the drifting background and waits for a game pad press. A
 * VoidScreenObject added on top reports button changes. A fresh Back press raises Quit, and a
 * fresh Start or A press stores the pad's player index and begins the exit wipe. When that wipe
 * completes, the base Exited event fires first and then StartGame.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Screen
{
    public class SplashScreen : AnimatedBackgroundScreen
    {
        #region Declarations

        protected string DEF_BACKGROUND_TEXTURE_NAME = "splash_background";

        /// <summary>
        /// Instance fields, so a subclass can remap the buttons read by the press handler.
        /// </summary>
        protected Buttons START_BUTTON = Buttons.Start;
        protected Buttons ACCEPT_BUTTON = Buttons.A;
        protected Buttons QUIT_BUTTON = Buttons.Back;


        /// <summary>
        /// Stays PlayerIndex.One, the enum's zero value, until a Start or A press records the pad
        /// that made it.
        /// </summary>
        protected PlayerIndex m_player_index;
        public PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
        }
        #endregion // Declarations

        #region Implementation
        public SplashScreen(
            ContentManager content_manager,
            GraphicsDeviceManager graphics,
            AudioManager audio_manager,
            VibrationManager vibration_manager)
            : base(
                content_manager,
                graphics,
                audio_manager,
               vibration_manager)
        {
        }
        protected VoidScreenObject m_void_screen_object;
        protected VoidScreenObject VoidObject { get { return m_void_screen_object; } }

        protected override void InitObject()
        {
            // Base objects are added first, so the background layers draw beneath the object added
            // here.
            base.InitObject();
          
            m_screen_object_list.Add(
                m_void_screen_object = new VoidScreenObject(m_content_manager, m_graphics, DEF_BACKGROUND_TEXTURE_NAME)
                );
            VoidObject.GamePadButtonPressed += new VoidScreenObject.GamePadButtonPressedEventHandler(VoidObject_GamePadButtonPressed);
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // Runs before InitObject and LoadContent, so LoadContent picks the Wipe technique and
            // loads the background texture, and Update uses the spiral texture at index 1.
            m_music_cue_name = "Music_Title";
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;
            m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_SPIRAL;
            m_wipe_background_texture_name = "wipe_effect_background";
        }
        protected override void OnExited()
        {
            // Base first, so Exited handlers run before StartGame handlers.
            base.OnExited();

            OnStartGame();
        }
        void VoidObject_GamePadButtonPressed(object sender, VoidScreenObject.GamePadButtonPressedEventArgs e)
        {
            // Input counts only until the exit transition starts, so later presses cannot restart
            // the exit wipe at threshold 0.
            if (
                m_phase != PHASE.RUNNING
                && m_phase != PHASE.ENTER_TRANSITION
                && m_phase != PHASE.START_ENTER_TRANSITION)
                return;

            // A press counts only on the frame its button goes from up to down, so holding it adds
            // nothing. The two checks are independent: Back and A in one state raise Quit and also
            // start the exit.
            if (!e.m_prev_game_pad_state.IsButtonDown(QUIT_BUTTON)
                && e.m_game_pad_state.IsButtonDown(QUIT_BUTTON)
                )
            {
                OnQuit();
            }
            if (
                (!e.m_prev_game_pad_state.IsButtonDown(START_BUTTON) && e.m_game_pad_state.IsButtonDown(START_BUTTON))
                || (!e.m_prev_game_pad_state.IsButtonDown(ACCEPT_BUTTON) && e.m_game_pad_state.IsButtonDown(ACCEPT_BUTTON))
                )
            {
                m_player_index = e.m_player_index;
                StartExitTransition();
            }
        }
        public delegate void StartGameEventHandler(object sender, EventArgs e);
        public event StartGameEventHandler StartGame;
        protected virtual void OnStartGame()
        {
            if (StartGame != null)
                StartGame(this, new EventArgs());
        }

        public delegate void QuitEventHandler(object sender, EventArgs e);
        public event QuitEventHandler Quit;
        protected virtual void OnQuit()
        {
            if (Quit != null)
                Quit(this, new EventArgs());
        }

        #endregion // Implementation

    }
}
