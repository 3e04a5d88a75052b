/*
 * Shows a logo video centered on screen and starts the exit transition when the video exits or
 * when Start or A is newly pressed. InitObject adds an input object and the video to the screen's
 * object list and subscribes to their events. Both handlers act only in the start-enter,
 * enter-transition or running phases and return in any other phase. LoadContent runs the base
 * loading first and then uses the video's width and height to center it.
 */
namespace OBTANOR.XNA.Screen
{
	#region Using Statements

	using System;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Media;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;

	using OBTANOR.XNA.Audio;
	using OBTANOR.XNA.Vibration;

	#endregion
	public class LogoSplashScreen : Screen
	{
		#region Fields

		protected const String DEF_VIDEO_NAME = "dolphin_studio";

		protected VideoWidget m_video;
		protected VoidScreenObject m_void_screen_object;

		protected Buttons START_BUTTON = Buttons.Start;
		protected Buttons ACCEPT_BUTTON = Buttons.A;

		#endregion
		#region Initialization

		public LogoSplashScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager)
			: base(content_manager, graphics, audio_manager, vibration_manager)
		{
		}

		protected override void InitObject()
		{
			// Assigning inside Add keeps a field reference that is used to subscribe to the
			// object's button event.
			m_screen_object_list.Add(m_void_screen_object = new VoidScreenObject(m_content_manager, m_graphics, ""));
			m_void_screen_object.GamePadButtonPressed += new VoidScreenObject.GamePadButtonPressedEventHandler(m_void_screen_object_GamePadButtonPressed);

			m_screen_object_list.Add(m_video = new VideoWidget(m_content_manager, DEF_VIDEO_NAME, Vector2.Zero, Color.White));
			// let the video run another 1.5 seconds. because our video has a strange ending
			m_video.ExitDelay = 1500;
			m_video.Exited += new VideoWidget.ExitedEventHandler(m_video_Exited);
		}

		void m_video_Exited(object sender, EventArgs e)
		{
			// Same phase check as the button handler: exit is only started from the enter stages
			// or the running phase.
			if (m_phase != Screen.PHASE.RUNNING && m_phase != Screen.PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION)
				return;

			StartExitTransition();
		}

		void m_void_screen_object_GamePadButtonPressed(object sender, VoidScreenObject.GamePadButtonPressedEventArgs e)
		{
			if (m_phase != Screen.PHASE.RUNNING && m_phase != Screen.PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION)
				return;

			// Each button counts only on the frame it goes from up to down, so holding one over
			// from an earlier screen does not skip the video.
			if ((!e.m_prev_game_pad_state.IsButtonDown(START_BUTTON) && e.m_game_pad_state.IsButtonDown(START_BUTTON))
				|| (!e.m_prev_game_pad_state.IsButtonDown(ACCEPT_BUTTON) && e.m_game_pad_state.IsButtonDown(ACCEPT_BUTTON)))
			{
				StartExitTransition();
			}
		}

		public override void LoadContent()
		{
			base.LoadContent();

			// Centers by halving the leftover space, e.g. a 1280x720 viewport and a 640x360 video
			// give position (320, 180); a video larger than the viewport gets a negative offset.
			m_video.Position = new Vector2((m_graphics.GraphicsDevice.Viewport.Width - m_video.Width) / 2, (m_graphics.GraphicsDevice.Viewport.Height - m_video.Height) / 2);
		}
		#endregion
	}
}
