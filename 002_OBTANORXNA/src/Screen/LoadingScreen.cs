/*
 * A waiting screen that uses its own background texture name and pauses the drawing thread for 25
 * ms after each draw.
 */
namespace OBTANOR.XNA.Screen
{
	#region Using Statements


	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;

	using OBTANOR.XNA.Audio;
	using OBTANOR.XNA.Vibration;
	using System.Threading;

	#endregion
	public class LoadingScreen : WaitingScreen
	{
		#region Initialization

		public LoadingScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager)
			: base(content_manager, graphics, audio_manager, vibration_manager)
		{
		}

		protected override void SetupDefValues()
		{
			base.SetupDefValues();

			// This is set after the base defaults so that it replaces the background name they
			// set.
			DEF_BACKGROUND_TEXTURE_NAME = "loading_background";
		}

		public override void Draw(long totalMillisec, long elapsedMillisec)
		{
			base.Draw(totalMillisec, elapsedMillisec);

			// Blocks the thread that calls Draw, so drawing runs at most about 40 times a second.
			Thread.Sleep(25);
		}
		#endregion
	}
}
