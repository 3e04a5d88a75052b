/*
 * Shows the credits as an info screen, changing only the music cue and the background texture from
 * the ShowInfoScreen defaults.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
  class CreditsScreen : ShowInfoScreen
  {
    public CreditsScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager)
      : base(content_manager, graphics, audio_manager, vibration_manager)
    {
    }

    protected override void SetupDefValues()
    {
      // The base defaults run first, so the two values set here replace anything it assigns to
      // them.
      base.SetupDefValues();
      m_music_cue_name = "Music_Credits";
      this.BACKGROUND_TEXTURE_NAME = "credits_background";
    }
  }
}
