/*
 * Picks the sound for a collision of a rolling sphere: the cue is fetched from the audio manager
 * only when the normal velocity is long enough, otherwise null is returned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Helper;

namespace OBTANOR.XNA.Audio
{
    public class BounceRollingSphere
        : AudioEffect
    {
        public BounceRollingSphere(AudioManager audio_manager, string cue_name)
            : base(audio_manager, cue_name)
        {
        }

        protected override Cue ChooseCue(Vector3 position, Vector3 vt, Vector3 vn)
        {
            float vnLength, vtLength;
            lock (m_lock)
            {
                vnLength = vn.Length();
                vtLength = vt.Length();
            }
            // Only the normal part decides, so a normal speed of 0.05 yields null while 0.2
            // fetches the cue.
            if (vnLength > 0.1f)
            {

                return m_audio_manager.GetCue(m_cue_name);
            }
            return null;
        }
    }
}
