// Build-time form of the library's skinning data (OBTANOR.XNA.Level.Skinning.SkinningData,
// AnimationClip, Keyframe in NDA_XnaLib) and the writers that put it in a model's Tag. Each writer
// names the library's reader and writes the fields in exactly the order that reader reads them
// (002_OBTANORXNA/src/Level/Skinning/SkinningData.cs), every field through WriteObject because
// every reader uses ReadObject:
//   SkinningDataReader:   clips (IDictionary<string, AnimationClip>), bind pose (IList<Matrix>),
//                         inverse bind pose (IList<Matrix>), hierarchy (IList<int>), bone names (IList<string>)
//   AnimationClipReader:  duration (TimeSpan), keyframes (IList<Keyframe>)
//   KeyframeReader:       bone (int), time (TimeSpan), transform (Matrix)

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MiniGolf.Pipeline.Models
{
	public sealed class KeyframeContent
	{
		public KeyframeContent(int bone, TimeSpan time, Matrix transform)
		{
			Bone = bone;
			Time = time;
			Transform = transform;
		}

		/// <summary>Index into the bind pose lists.</summary>
		public int Bone { get; private set; }
		public TimeSpan Time { get; private set; }
		/// <summary>The bone's transform relative to its parent at that time.</summary>
		public Matrix Transform { get; private set; }
	}

	public sealed class AnimationClipContent
	{
		public AnimationClipContent(TimeSpan duration, List<KeyframeContent> keyframes)
		{
			Duration = duration;
			Keyframes = keyframes;
		}

		public TimeSpan Duration { get; private set; }
		/// <summary>Sorted by time (AnimationPlayer plays them in list order).</summary>
		public List<KeyframeContent> Keyframes { get; private set; }
	}

	public sealed class SkinningDataContent
	{
		public SkinningDataContent(Dictionary<string, AnimationClipContent> animationClips, List<Matrix> bindPose,
			List<Matrix> inverseBindPose, List<int> skeletonHierarchy, List<string> boneNames)
		{
			AnimationClips = animationClips;
			BindPose = bindPose;
			InverseBindPose = inverseBindPose;
			SkeletonHierarchy = skeletonHierarchy;
			BoneNames = boneNames;
		}

		public Dictionary<string, AnimationClipContent> AnimationClips { get; private set; }
		/// <summary>Each bone's transform relative to its parent bone.</summary>
		public List<Matrix> BindPose { get; private set; }
		/// <summary>Inverse of each bone's absolute transform.</summary>
		public List<Matrix> InverseBindPose { get; private set; }
		/// <summary>Parent index of each bone (-1 for the root); parents come before children.</summary>
		public List<int> SkeletonHierarchy { get; private set; }
		public List<string> BoneNames { get; private set; }
	}

	internal static class SkinningRuntime
	{
		public const string Assembly = "NDA_XnaLib";
		public const string Namespace = "OBTANOR.XNA.Level.Skinning.";

		public static string Name(string type)
		{
			return Namespace + type + ", " + Assembly;
		}
	}

	[ContentTypeWriter]
	public sealed class SkinningDataWriter : ContentTypeWriter<SkinningDataContent>
	{
		protected override void Write(ContentWriter output, SkinningDataContent value)
		{
			output.WriteObject(value.AnimationClips);
			output.WriteObject(value.BindPose);
			output.WriteObject(value.InverseBindPose);
			output.WriteObject(value.SkeletonHierarchy);
			output.WriteObject(value.BoneNames);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("SkinningDataReader");
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("SkinningData");
		}
	}

	[ContentTypeWriter]
	public sealed class AnimationClipWriter : ContentTypeWriter<AnimationClipContent>
	{
		protected override void Write(ContentWriter output, AnimationClipContent value)
		{
			output.WriteObject(value.Duration);
			output.WriteObject(value.Keyframes);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("AnimationClipReader");
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("AnimationClip");
		}
	}

	[ContentTypeWriter]
	public sealed class KeyframeWriter : ContentTypeWriter<KeyframeContent>
	{
		protected override void Write(ContentWriter output, KeyframeContent value)
		{
			output.WriteObject(value.Bone);
			output.WriteObject(value.Time);
			output.WriteObject(value.Transform);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("KeyframeReader");
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return SkinningRuntime.Name("Keyframe");
		}
	}
}
