using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Level.Skinning
{
	// The AnimationPlayer is the class which provides the interface between an AnimationClip 
    // and the SkinningData, which allows us to draw an animated model. It tracks the 
    // current playback time, and has methods to give us the current animated bone transforms.
	public class AnimationPlayer
	{
        public delegate void AnimationEndedEventHandler(object sender, AnimationEndedEventArgs e);
        public class AnimationEndedEventArgs : EventArgs
        {
            private AnimationClip m_clip;
            public AnimationClip Clip { get { return m_clip; } }
            public AnimationEndedEventArgs(AnimationClip clip)
            {
                m_clip = clip;
            }
        }

        /// <summary>
        /// Used to cleanly manage & access clip data
        /// </summary>
        protected class AnimationClipData
        {
            public SkinningData m_skinningData; // Animation data for the skinning data family used by this animation clip
            public AnimationClip m_clip;        // Current animation clip playing
            public int m_keyframe;              // Current animation clip frame which is next to be played
            public bool m_loopBack;             // if set then this clip should loop when it ends
            public long m_currentTime;          // Current time in the animation clip being played
            public Matrix[] m_boneTransforms;   // Current animation clip transforms

            /// <summary>
            /// Each slot owns a bone buffer sized to the bind pose, so the current and target clips
            /// are sampled independently.
            /// </summary>
            public void Init(SkinningData skinningData)
			{
                m_skinningData = skinningData;
                m_boneTransforms = new Matrix[skinningData.BindPose.Count];
				
				Reset();
			}

            // Initializes the given clip to be played by this animation player
            public void SetClip(AnimationClip clip, bool loopBack)
            {
                m_clip = clip;
                m_keyframe = 0;
                m_loopBack = loopBack;
                m_currentTime = 0;

                // Copy the bind pose to set the initial transform values.
				m_skinningData.BindPose.CopyTo(m_boneTransforms, 0);
            }

            // Clear the animation data
            public void Reset()
            {
                m_clip = null;
                m_keyframe = 0;
                m_loopBack = false;
                m_currentTime = 0;
            }

            // Updates the bone data
            public void Update(long time)
            {
                // time is the number of milliseconds elapsed since the last update, and it is
                // added to the clip's own time.
                if (m_clip == null)
                    return;

                IList<Keyframe> keyframes = m_clip.Keyframes;

                // Update the animation time
                long newtime = time;
                newtime += m_currentTime;
                if (newtime >= (long)m_clip.Duration.TotalMilliseconds && m_loopBack)
                // if loopback is enabled then we wrap the time around
                {
                    // A looped clip needs a duration of at least 1 ms for this wrap to end.
                    // Example: duration 1000, time 950 and step 100 give 1050, which wraps to 50.
                    while (newtime >= (long)m_clip.Duration.TotalMilliseconds)
                        newtime -= (long)m_clip.Duration.TotalMilliseconds;
                }
                if (newtime < m_currentTime)
                {
                    // We are doing this with a looped animation and it cycled
                    // around we need to reset the keyframe data to the beginning
                    // of the animation
                    m_keyframe = 0;
                }
                m_currentTime = newtime;

                // Keyframes must be sorted by time, because the scan stops at the first key later
                // than the current time. Each key replaces its bone's transform outright, with no
                // interpolation between keys.
                while (m_keyframe < keyframes.Count)
                {
                    Keyframe keyframe = keyframes[m_keyframe];
                    if ((long)keyframe.Time.TotalMilliseconds > m_currentTime)
                        break;

                    // Update the bone transform
                    m_boneTransforms[keyframe.Bone] = keyframe.Transform;

                    // Move down the keyframe list
                    ++m_keyframe;
                }

                if (m_keyframe >= keyframes.Count)
                {
                    // we have processed all the keyframe data for this time period
                    // set the clip to null, telling our aggregate player to change
                    // the clip if it wants
                    m_clip = null;
                }
            }
		}

		// The current animation clip data 
        protected AnimationClipData[] m_animations = new AnimationClipData[]{new AnimationClipData(), new AnimationClipData()}; // AnimationClipData
        /// <summary>
        /// m_currentAnimation is the clip playing, and m_targetAnimation holds the clip being
        /// blended in. They always point at the two different entries of m_animations.
        /// </summary>
        protected AnimationClipData m_currentAnimation;
        protected AnimationClipData m_targetAnimation;
        /// <summary>
        /// Blend length for the pending transition. StartClip resets it from BLEND_TOTAL_TIME and
        /// then shortens it as needed.
        /// </summary>
        private long m_blendTotalTime = BLEND_TOTAL_TIME;
        private long m_blendCurrentTime = 0;
        private const long BLEND_TOTAL_TIME = 300;

        protected int m_currentAnimationIdx = 0;
        protected int m_targetAnimationIdx = 1;

        protected Matrix[] m_boneTransforms;
		protected Matrix[] m_worldTransforms;
		protected Matrix[] m_skinTransforms;
        protected Matrix[] m_skinOverrideTransforms;

		protected SkinningData m_skinningData;
        public event AnimationEndedEventHandler AnimationEnded;

        protected object m_lock = new object();

		public AnimationPlayer(SkinningData skinningData)
		{
			if (skinningData == null)
				throw new ArgumentNullException("skinningData");

			m_skinningData = skinningData;
			m_boneTransforms = new Matrix[skinningData.BindPose.Count];
			m_worldTransforms = new Matrix[skinningData.BindPose.Count];
			m_skinTransforms = new Matrix[skinningData.BindPose.Count];
            m_skinOverrideTransforms = new Matrix[skinningData.BindPose.Count];

            for (int j = 0; j < m_skinOverrideTransforms.Length; j++)
            {
                m_skinOverrideTransforms[j] = Matrix.Identity;
            }

            m_currentAnimation = m_animations[m_currentAnimationIdx];
            m_targetAnimation = m_animations[m_targetAnimationIdx];
            m_targetAnimation.Init(skinningData);
            m_currentAnimation.Init(skinningData);

            m_skinningData.BindPose.CopyTo(m_boneTransforms, 0);
		}

        /// <summary>
        /// Returns false when a clip is playing and overwrite is false, or when a blend is already
        /// pending. A clip already in either slot returns true without restarting.
        /// </summary>
        public bool StartClip(AnimationClip clip, bool loopBack, bool overwrite)
		{
            lock (m_lock)
            {
                if (clip == null)
                    throw new ArgumentNullException("clip");

                if ((m_currentAnimation.m_clip != null) && !overwrite)
                {
                    return false;
                }

                if ((m_currentAnimation.m_clip == clip) || (m_targetAnimation.m_clip == clip))
                {
                    return true;
                }

                // We cannot play a clip back to back with the same clip (we don't support that)
                m_blendTotalTime = BLEND_TOTAL_TIME;
                // if our blend is bigger than clip duration then we chop
                // off some blend time
                if (m_blendTotalTime >= (long)clip.Duration.TotalMilliseconds)
                {
                    // For example, a 200 ms clip gets a 190 ms blend.
                    m_blendTotalTime = (long)clip.Duration.TotalMilliseconds - 10;
                }

                // With nothing playing, the clip starts at once with no blend.
                if (m_currentAnimation.m_clip == null)
                {
                    m_currentAnimation.SetClip(clip, loopBack);
                    m_targetAnimation.Reset();
                }
                else
                {
                    // Make sure our current animation still has time to play before
                    // the blend kicks in, if it doesn't then we use the last bit of
                    // it as our blending time
                    if (m_targetAnimation.m_clip != null)
                    {
                        return false;
                    }

                    if (m_blendTotalTime >= ((long)m_currentAnimation.m_clip.Duration.TotalMilliseconds - m_currentAnimation.m_currentTime))
                    {
                        // Example: a 1000 ms current clip at 900 ms leaves 100 ms, so the blend
                        // becomes 90 ms.
                        m_blendTotalTime = (long)m_currentAnimation.m_clip.Duration.TotalMilliseconds - m_currentAnimation.m_currentTime - 10;
                    }

                    m_targetAnimation.SetClip(clip, loopBack);
                }
                // Keeps the blend at 1 ms or more, because UpdateBoneTransforms divides by it.
                if (m_blendTotalTime < 1)
                    m_blendTotalTime = 1;
                m_blendCurrentTime = 0;
            }

			return true;
		}

        public void StopClips()
        {
            lock (m_lock)
            {
                m_currentAnimation.Reset();
                m_targetAnimation.Reset();
            }
        }

		// This method updates the state of the player and calculates the current 
        // world space matrices for each bone, which we can then use to draw the mesh.
		public void Update(long time, Matrix rootTransform)
		{
            // The order matters: world transforms read the new bone transforms, and skin
            // transforms read the new world transforms. time is elapsed milliseconds.
            lock (m_lock)
            {
                UpdateBoneTransforms(time);
                UpdateWorldTransforms(rootTransform);
                UpdateSkinTransforms();
            }
		}

        /// <summary>
        /// Used after an animation has completed playing to transition onto the next one
        /// </summary>
        protected void CycleAnimations()
        {
            // With two slots both indices advance modulo 2, so current and target simply swap.
            // Callers reset the new target afterwards.
            ++m_currentAnimationIdx;
            ++m_targetAnimationIdx;
            if (m_currentAnimationIdx >= m_animations.Length)
            {
                m_currentAnimationIdx = 0;
            }
            if (m_targetAnimationIdx >= m_animations.Length)
            {
                m_targetAnimationIdx = 0;
            }
            m_targetAnimation = m_animations[m_targetAnimationIdx];
            m_currentAnimation = m_animations[m_currentAnimationIdx];
        }

		// Helper used by the Update method to refresh the BoneTransforms data.
		protected void UpdateBoneTransforms(long time)
		{
            // When the current clip has finished and a target is queued, the target is promoted
            // straight to current.
            if (m_currentAnimation.m_clip == null)
            {
                if (m_targetAnimation.m_clip == null)
                {
                    m_skinningData.BindPose.CopyTo(m_boneTransforms, 0);
                    return;
                }
                else
                {
                    CycleAnimations();
                    m_targetAnimation.Reset();
                }
            }
            AnimationClip playing = m_currentAnimation.m_clip;
            m_currentAnimation.Update(time);
            // A clip that does not loop ends when its last keyframe has been played.
            if (m_currentAnimation.m_clip == null)
                OnAnimationEnded(playing);

            if (m_targetAnimation.m_clip == null)
            {
                m_currentAnimation.m_boneTransforms.CopyTo(m_boneTransforms, 0);
                return;
            }

            m_targetAnimation.Update(time);

            Matrix[] curBoneTransforms = m_currentAnimation.m_boneTransforms;
            Matrix[] nextBoneTransforms = m_targetAnimation.m_boneTransforms;

            // Example: 150 ms into a 300 ms blend gives blendPos 0.5.
            m_blendCurrentTime += time;

            float blendPos = (float)(m_blendCurrentTime) / (float)m_blendTotalTime;

            // At the end of the blend the target's pose is used unchanged, and that clip becomes
            // current.
            if (blendPos >= 1.0f)
            {
                m_targetAnimation.m_boneTransforms.CopyTo(m_boneTransforms, 0);
                CycleAnimations();
                m_targetAnimation.Reset();
                return;
            }

            for (int joint = 0; joint < m_boneTransforms.Length; joint++)
            {
                // Only rotation and translation are blended, so the rebuilt matrix has unit scale.
                Quaternion orig = Quaternion.CreateFromRotationMatrix(curBoneTransforms[joint]);
                Quaternion target = Quaternion.CreateFromRotationMatrix(nextBoneTransforms[joint]);

                Quaternion resultQ;
                Quaternion.Slerp(ref orig, ref target, blendPos, out resultQ);

                Vector3 origTrans = curBoneTransforms[joint].Translation;
				Vector3 targetTrans = nextBoneTransforms[joint].Translation;
                Vector3 resultTrans;
                Vector3.Lerp(ref origTrans, ref targetTrans, blendPos, out resultTrans);
                m_boneTransforms[joint] = Matrix.CreateFromQuaternion(resultQ) * Matrix.CreateTranslation(resultTrans);
            }
        }
	
		// Helper used by the Update method to refresh the WorldTransforms data.
		protected void UpdateWorldTransforms(Matrix rootTransform)
		{
			// Root bone.
			m_worldTransforms[0] = m_skinOverrideTransforms[0] * m_boneTransforms[0] * rootTransform;
			// Child bones.
			for (int bone = 1; bone < m_worldTransforms.Length; bone++)
			{
				// Each bone's parent index must be lower than its own, so the parent's world
				// transform is already computed.
				int parentBone = m_skinningData.SkeletonHierarchy[bone];
				// The override multiplies in first, so it acts in the bone's local space before
				// the animated transform.
				m_worldTransforms[bone] = m_skinOverrideTransforms[bone] * m_boneTransforms[bone] * m_worldTransforms[parentBone];
			}
		}
		
        // Helper used by the Update method to refresh the SkinTransforms data.
		protected void UpdateSkinTransforms()
		{
			// Inverse bind pose times world transform, so a bone resting at its bind pose yields
			// identity.
			for (int bone = 0; bone < m_skinTransforms.Length; bone++)
				m_skinTransforms[bone] = m_skinningData.InverseBindPose[bone] * m_worldTransforms[bone];
		}

		// Gets the current bone transform matrices, in world space.
		public Matrix[] GetWorldTransforms()
		{
            Matrix[] bones;
            lock (m_lock)
            {
                // Returns the live array, not a copy, so the next Update overwrites its contents.
                bones = m_worldTransforms;
            }
            return bones;
		}

		/// <summary>
		/// Gets the current skin transform matrices, ready for rendering.
		/// </summary>
		public Matrix[] GetSkinTransforms()
		{
            Matrix[] bones;
            lock (m_lock)
            {
                // This is also the live array, rewritten by every Update.
                bones = m_skinTransforms;
            }
			return bones;
		}

        /// <summary>
        /// Copies the current skin transform matrices into the given buffer.
        /// </summary>
        public void GetSkinTransforms(ref Matrix[] buffer)
        {
            lock (m_lock)
            {
                // buffer must hold at least one matrix per bone.
                m_skinTransforms.CopyTo(buffer, 0);
            }
        }

        /// <summary>
        /// Sets the override transform of a given bone
        /// </summary>
		public bool SetOverride(int boneIndex, Matrix transform)
		{
			// The check can sit outside the lock because the array length never changes. Identity,
			// set in the constructor, means no override.
			if (boneIndex < 0 || boneIndex >= m_skinOverrideTransforms.Length)
				return false;

			lock (m_lock)
			{
				m_skinOverrideTransforms[boneIndex] = transform;
			}

			return true;
		}

        protected virtual void OnAnimationEnded(AnimationClip clip)
        {
            if (AnimationEnded != null)
            {
                AnimationEnded(this, new AnimationEndedEventArgs(clip));
            }
        }
	}
}
