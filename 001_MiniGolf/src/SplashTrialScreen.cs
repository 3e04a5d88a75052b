/*
 * A ShowInfoScreen that keeps all of its base behaviour and only replaces the background texture
 * name. The name is set after the base defaults, so it overrides them.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Screen;

namespace MiniGolf
{
	internal class SplashTrialScreen : ShowInfoScreen
	{
		public SplashTrialScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager) : 
			base(content_manager, graphics, audio_manager, vibration_manager)
		{
		}

		protected override void SetupDefValues()
		{
			base.SetupDefValues();

			BACKGROUND_TEXTURE_NAME = "splash_trial_background"; 
		}
	}
}
