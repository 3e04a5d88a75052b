/*
 * Shows a pause screen over a fixed background and leaves it by raising ExitFromPause once the
 * player's gamepad is connected and the game is active, or Quit on a fresh press of the gamepad
 * Back button. The background VoidScreenObject built in InitObject is the source of the gamepad
 * events handled here. ExitFromPause is raised both from Update, on every update while both
 * conditions hold, and when the screen's exit transition finishes. Game and PlayerIndex must be
 * set before Update runs, since it reads m_game.IsActive and the pad state for m_player_index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;


namespace MiniGolf
{
    public class MiniGolfForcedPauseScreen : AnimatedBackgroundScreen
    {
        public delegate void ExitFromPauseEventHandler(object sender, EventArgs e);
        public delegate void QuitEventHandler(object sender, EventArgs e);

        protected const string BACKGROUND_TEXTURE_NAME = "forced_pause_background";

        protected PlayerIndex m_player_index;
        protected Game m_game;
        protected VoidScreenObject m_void_screen_object;

        public Game Game
        {
            set { m_game = value; }
        }

        public PlayerIndex PlayerIndex
        {
            set { m_player_index = value; }
        }

        public event ExitFromPauseEventHandler ExitFromPause;
        public event QuitEventHandler Quit;

        /// <summary>
        /// Quit is bound to the gamepad Back button.
        /// </summary>
        protected Buttons QUIT_BUTTON = Buttons.Back;

        public MiniGolfForcedPauseScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager) : base(content_manager, graphics, audio_manager, vibration_manager)
        {
        }

        protected VoidScreenObject VoidObject
        {
            get { return m_void_screen_object; }
        }

        protected override void InitObject()
        {
            base.InitObject();

            // The field is assigned and added to the screen's object list in one expression, so
            // VoidObject returns the same instance that receives input.
            this.m_screen_object_list.Add(m_void_screen_object = new VoidScreenObject(m_content_manager, m_graphics, BACKGROUND_TEXTURE_NAME));
            VoidObject.GamePadButtonPressed += new VoidScreenObject.GamePadButtonPressedEventHandler(VoidObject_GamePadButtonPressed);
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
        }

        protected override void OnExited()
        {
            base.OnExited();

            OnExitFromPause();
        }

        /// <summary>
        /// Presses count only during the enter transition, while running, or during the exit
        /// transition. Quit fires on the up-to-down edge, so holding Back raises it once.
        /// </summary>
        private void VoidObject_GamePadButtonPressed(object sender, VoidScreenObject.GamePadButtonPressedEventArgs e)
        {
            if (m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.RUNNING && m_phase != PHASE.EXIT_TRANSITION)
            {
                return;
            }

            if ((e.m_prev_game_pad_state.IsButtonUp(QUIT_BUTTON)) && (e.m_game_pad_state.IsButtonDown(QUIT_BUTTON)))
            {
                OnQuit();
            }
        }

        /// <summary>
        /// Resumes as soon as the pad for m_player_index reports connected and the game has focus;
        /// Update throws if Game was never set.
        /// </summary>
        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);
            
            if (GamePad.GetState(m_player_index).IsConnected && m_game.IsActive)
            {
                OnExitFromPause();
            }
        }

        protected virtual void OnExitFromPause()
        {
            if (ExitFromPause != null)
            {
                ExitFromPause(this, new EventArgs());
            }
        }

        protected virtual void OnQuit()
        {
            if (Quit != null)
            {
                Quit(this, new EventArgs());
            }
        }
    }
}
