/*
 * Holds the content folder names, the default video resolution and the game pad dead zone shared
 * across the program.
 */
namespace OBTANOR.XNA.Helper.Misc
{
    /// <summary>
    /// Some constant stuff stored here
    /// </summary>
    public class Defaults
    {
        public const string AUDIO_FOLDER = @"Audio\";
        public const string TEXTURES_FOLDER = @"Textures\";
        public const string MODELS_FOLDER = @"Models\";
        public const string FONTS_FOLDER = @"Fonts\";
        public const string EFFECTS_FOLDER = @"Effects\";
        public const string VIDEO_FOLDER = @"Video\";

        /// <summary>
        /// Static rather than const, so the resolution can be changed at run time.
        /// </summary>
        public static int VIDEO_SIZE_X = 1280;
        public static int VIDEO_SIZE_Y = 720;

        public const float GAME_PAD_DEAD_ZONE = 0.8f;

        public Defaults()
        {
        }
    }
}
