/*
 * Reuses the whole waiting screen, with its arrow and wipe transition, and only swaps the
 * background texture name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Helper;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Screen
{
    public class SavingScreen : WaitingScreen
    {
        public SavingScreen(ContentManager content_manager, GraphicsDeviceManager graphics,
			                AudioManager audio_manager, VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager, vibration_manager)
        {
        }
        protected override void SetupDefValues()
        {
            // The base call runs first so its transition settings stay, and the name assigned
            // after it replaces the waiting background default.
            base.SetupDefValues();
            DEF_BACKGROUND_TEXTURE_NAME = "saving_background";
        }
    }
}
