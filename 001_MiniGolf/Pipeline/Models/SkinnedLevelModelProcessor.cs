// mgcb processor for skinned models (OBTANOR.XNA.Level.SkinnedModel: the golfer), in the style of
// the XNA skinning sample: it finds the skeleton, bakes the mesh node transforms into the vertices
// (skinned vertices must be in bind-pose model space), flattens the skeleton (parents first) and
// stores bind pose, inverse bind pose, hierarchy, bone names and the clips' keyframes as
// SkinningDataContent in the model's Tag, read at run time as the library's SkinningData. The
// materials get Effects/skinned_effect.glfx (as LevelModelProcessor does with model_effect); the
// vertices carry BlendIndices0/BlendWeight0 (ModelProcessor converts the Weights0 channel).

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using System.ComponentModel;

namespace MiniGolf.Pipeline.Models
{
	[ContentProcessor(DisplayName = "Skinned Level Model - MiniGolf")]
	public class SkinnedLevelModelProcessor : LevelModelProcessor
	{
		/// <summary>Bone matrices the skinned effect holds (skinned_effect.glfx: Bones[72]).</summary>
		public const int MaxBones = 72;

		public SkinnedLevelModelProcessor()
		{
			EffectFile = "../Effects/skinned_effect.glfx";
		}

		[DefaultValue("../Effects/skinned_effect.glfx")]
		public override string EffectFile { get; set; }

		public override ModelContent Process(NodeContent input, ContentProcessorContext context)
		{
			if (input == null) throw new ArgumentNullException("input");
			BoneContent skeleton = MeshHelper.FindSkeleton(input);
			if (skeleton == null)
			{
				throw new InvalidContentException("a skinned model needs a skeleton", input.Identity);
			}
			FlattenTransforms(input, skeleton);
			CheckWeights(input, skeleton);

			IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
			if (bones.Count > MaxBones)
			{
				throw new InvalidContentException(string.Format("the skeleton has {0} bones, the skinned effect holds at most {1}", bones.Count, MaxBones), skeleton.Identity);
			}
			List<Matrix> bindPose = new List<Matrix>();
			List<Matrix> inverseBindPose = new List<Matrix>();
			List<int> hierarchy = new List<int>();
			List<string> names = new List<string>();
			Dictionary<string, int> boneIndex = new Dictionary<string, int>();
			foreach (BoneContent bone in bones)
			{
				if (boneIndex.ContainsKey(bone.Name))
				{
					throw new InvalidContentException("two bones are named " + bone.Name, bone.Identity);
				}
				boneIndex.Add(bone.Name, bindPose.Count);
				bindPose.Add(bone.Transform);
				inverseBindPose.Add(Matrix.Invert(bone.AbsoluteTransform));
				hierarchy.Add(bones.IndexOf(bone.Parent as BoneContent));
				names.Add(bone.Name);
			}

			Dictionary<string, AnimationClipContent> clips = new Dictionary<string, AnimationClipContent>();
			foreach (KeyValuePair<string, AnimationContent> animation in skeleton.Animations)
			{
				clips.Add(animation.Key, Clip(animation.Value, boneIndex));
			}

			ModelContent model = base.Process(input, context);
			model.Tag = new SkinningDataContent(clips, bindPose, inverseBindPose, hierarchy, names);
			return model;
		}

		/// <summary>Bakes every node transform outside the skeleton into the geometry below it.</summary>
		private static void FlattenTransforms(NodeContent node, BoneContent skeleton)
		{
			foreach (NodeContent child in node.Children)
			{
				if (child == skeleton) continue;
				MeshHelper.TransformScene(child, child.Transform);
				child.Transform = Matrix.Identity;
				FlattenTransforms(child, skeleton);
			}
		}

		/// <summary>Every mesh must be skinned (the skinned effect reads blend indices and weights).</summary>
		private static void CheckWeights(NodeContent node, BoneContent skeleton)
		{
			foreach (NodeContent child in node.Children)
			{
				if (child == skeleton) continue;
				MeshContent mesh = child as MeshContent;
				if (mesh != null)
				{
					foreach (GeometryContent geometry in mesh.Geometry)
					{
						if (!geometry.Vertices.Channels.Contains(VertexChannelNames.Weights(0)))
						{
							throw new InvalidContentException("mesh '" + mesh.Name + "' of a skinned model follows no bone", mesh.Identity);
						}
					}
				}
				CheckWeights(child, skeleton);
			}
		}

		private static AnimationClipContent Clip(AnimationContent animation, Dictionary<string, int> boneIndex)
		{
			List<KeyframeContent> keyframes = new List<KeyframeContent>();
			foreach (KeyValuePair<string, AnimationChannel> channel in animation.Channels)
			{
				int bone;
				if (!boneIndex.TryGetValue(channel.Key, out bone))
				{
					throw new InvalidContentException("clip '" + animation.Name + "' animates unknown bone " + channel.Key, animation.Identity);
				}
				foreach (AnimationKeyframe keyframe in channel.Value)
				{
					keyframes.Add(new KeyframeContent(bone, keyframe.Time, keyframe.Transform));
				}
			}
			if (keyframes.Count == 0)
			{
				throw new InvalidContentException("clip '" + animation.Name + "' has no keyframes", animation.Identity);
			}
			if (animation.Duration <= TimeSpan.Zero)
			{
				throw new InvalidContentException("clip '" + animation.Name + "' has no duration", animation.Identity);
			}
			// By time; equal times keep bone order (a stable sort).
			List<KeyframeContent> sorted = new List<KeyframeContent>(keyframes);
			sorted.Sort((a, b) =>
			{
				int byTime = a.Time.CompareTo(b.Time);
				return byTime != 0 ? byTime : keyframes.IndexOf(a).CompareTo(keyframes.IndexOf(b));
			});
			return new AnimationClipContent(animation.Duration, sorted);
		}
	}
}
