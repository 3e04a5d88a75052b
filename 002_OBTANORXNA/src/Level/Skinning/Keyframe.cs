/*
 * Immutable record of one keyframe: a bone number, a time and a transform, fixed in the
 * constructor and exposed only through getters; KeyframeReader creates these from content.
 */
using System;
using Microsoft.Xna.Framework;

namespace OBTANOR.XNA.Level.Skinning
{
    public class Keyframe
    {
        int boneValue;
        TimeSpan timeValue;
        Matrix transformValue;


        /// <summary>
        /// Nothing is checked; any bone number, time or matrix is stored exactly as given.
        /// </summary>
        public Keyframe(int bone, TimeSpan time,
                        Matrix transform)
        {
            boneValue = bone;
            timeValue = time;
            transformValue = transform;
        }


        public int Bone
        {
            get { return boneValue; }
        }


        public TimeSpan Time
        {
            get { return timeValue; }
        }


        public Matrix Transform
        {
            get { return transformValue; }
        }
    }
}
