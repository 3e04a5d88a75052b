/*
 * Holds one animation: a total duration and the keyframe list passed in, both stored as given and
 * returned unchanged; the list reference is kept, not copied, so callers share it.
 */
using System.Collections.Generic;
using System;

namespace OBTANOR.XNA.Level.Skinning
{
    public class AnimationClip
    {
        private TimeSpan durationValue;
        private IList<Keyframe> keyframesValue;

        public AnimationClip(TimeSpan duration, IList<Keyframe> keyframes)
        {
            durationValue = duration;
            keyframesValue = keyframes;
        }
        
        public TimeSpan Duration
        {
            get { return durationValue; }
        }

        public IList<Keyframe> Keyframes
        {
            get { return keyframesValue; }
        }
    }
}
