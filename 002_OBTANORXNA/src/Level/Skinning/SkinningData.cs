/*
 * SkinningData bundles a skinned model's clips, bind pose, inverse bind pose, hierarchy and bone
 * names. It keeps the collections it is given by reference and exposes them through getters. The
 * three content readers rebuild it from compiled content: SkinningDataReader reads five objects in
 * a fixed order. Clips inside the dictionary come through AnimationClipReader and their keyframes
 * through KeyframeReader. Each read order must match the order the content was written in.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
#endregion

namespace OBTANOR.XNA.Level.Skinning
{
    /// <summary>
    /// Holds the animation clips and skeleton of a skinned model; it is the model's Tag.
    /// </summary>
    public class SkinningData
    {
        /// <summary>
        /// Stored by reference, not copied, so later changes to the passed collections show through
        /// the properties.
        /// </summary>
        private IDictionary<string, AnimationClip> animationClipsValue;
        private IList<Matrix> bindPoseValue;
        private IList<Matrix> inverseBindPoseValue;
        private IList<int> skeletonHierarchyValue;
        /// <summary>
        /// Positions in this list are the bone indices BoneIndex returns.
        /// </summary>
        private IList<string> bonesNameValue;

        public SkinningData(IDictionary<string, AnimationClip> animationClips, IList<Matrix> bindPose,
                            IList<Matrix> inverseBindPose, IList<int> skeletonHierarchy, IList<string> bonesName)
        {
            animationClipsValue = animationClips;
            bindPoseValue = bindPose;
            inverseBindPoseValue = inverseBindPose;
            skeletonHierarchyValue = skeletonHierarchy;
            bonesNameValue = bonesName;
        }

        public IDictionary<string, AnimationClip> AnimationClips
        {
            get { return animationClipsValue; }
        }

        public IList<Matrix> BindPose
        {
            get { return bindPoseValue; }
        }

        public IList<Matrix> InverseBindPose
        {
            get { return inverseBindPoseValue; }
        }

        public IList<int> SkeletonHierarchy
        {
            get { return skeletonHierarchyValue; }
        }

        /// <summary>
        /// Index of the named bone, or -1 when the skeleton has no bone of that name.
        /// </summary>
        public int BoneIndex(string boneName)
        {
            // IndexOf returns the first match, so with duplicate names only the lower index is
            // found; matching uses string equality and is case-sensitive.
            return bonesNameValue.IndexOf(boneName);
        }
    }

    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            // bindPose and inverseBindPose share a type, so reading them in swapped order would
            // not fail but would silently exchange them.
            IDictionary<string, AnimationClip> animationClips = input.ReadObject<IDictionary<string, AnimationClip>>();
            IList<Matrix> bindPose = input.ReadObject<IList<Matrix>>();
            IList<Matrix> inverseBindPose = input.ReadObject<IList<Matrix>>();
            IList<int> skeletonHierarchy = input.ReadObject<IList<int>>();
            IList<string> bonesName = input.ReadObject<IList<string>>();

            return new SkinningData(animationClips, bindPose, inverseBindPose, skeletonHierarchy, bonesName);
        }
    }

    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        /// <summary>
        /// existingInstance is ignored; a new clip is always built.
        /// </summary>
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            TimeSpan Duration = input.ReadObject<TimeSpan>();
            IList<Keyframe> Keyframes = input.ReadObject<IList<Keyframe>>();

            return new AnimationClip(Duration, Keyframes);
        }
    }

    public class KeyframeReader : ContentTypeReader<Keyframe>
    {
        protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
        {
            // Bone, time and transform are read in this order, the same order the constructor
            // takes them.
            int bone = input.ReadObject<int>();
            TimeSpan time = input.ReadObject<TimeSpan>();
            Matrix transform = input.ReadObject<Matrix>();

            return new Keyframe(bone, time, transform);
        }
    }

}
