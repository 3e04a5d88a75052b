/*
 * Sets up the help screen, a ShowInfoScreen that keeps all of its base behaviour and changes only
 * the background texture.
 */
#region Using Statements



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Screen;
#endregion

namespace MiniGolf
{
    class HelpScreen : ShowInfoScreen
    {
        public HelpScreen( ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager )
            :base( content_manager, graphics, audio_manager, vibration_manager )
        { 
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // This is assigned after base.SetupDefValues, so this texture name replaces whatever
            // default the base set.
            BACKGROUND_TEXTURE_NAME = "help_background";
        }
    }
}
