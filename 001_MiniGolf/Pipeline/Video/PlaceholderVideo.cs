// Builds a placeholder video for the Stubs.Media.Video stand-in (MonoGame DesktopGL cannot play
// videos). The source is a tiny text file (.video) with three numbers: width, height and duration
// in milliseconds, e.g. "1280 720 3000"; "//" starts a comment. The .xnb payload is int32 width,
// int32 height, int64 duration in ms, read by "Stubs.Media.VideoReader, Stubs".

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MiniGolf.Pipeline.Video
{
	/// <summary>A placeholder video: its size and duration.</summary>
	public class PlaceholderVideoContent : ContentItem
	{
		public int Width;
		public int Height;
		public long DurationMilliseconds;
	}

	/// <summary>Reads a .video text file: width height duration-ms.</summary>
	[ContentImporter(".video", DisplayName = "Placeholder Video Importer - MiniGolf", DefaultProcessor = "PlaceholderVideoProcessor")]
	public class PlaceholderVideoImporter : ContentImporter<PlaceholderVideoContent>
	{
		public override PlaceholderVideoContent Import(string filename, ContentImporterContext context)
		{
			ContentIdentity identity = new ContentIdentity(Path.GetFullPath(filename));
			List<string> words = new List<string>();
			foreach (string line in File.ReadAllLines(filename))
			{
				int comment = line.IndexOf("//", StringComparison.Ordinal);
				words.AddRange((comment >= 0 ? line.Substring(0, comment) : line)
					.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
			}
			int width, height;
			long duration;
			if (words.Count != 3
				|| !int.TryParse(words[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
				|| !int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
				|| !long.TryParse(words[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out duration))
			{
				throw new InvalidContentException("Expected three integers: width height duration-in-ms.", identity);
			}
			return new PlaceholderVideoContent
			{
				Width = width,
				Height = height,
				DurationMilliseconds = duration,
				Identity = identity,
			};
		}
	}

	/// <summary>Checks the values (the run-time reader refuses the same ones) and passes the video on.</summary>
	[ContentProcessor(DisplayName = "Placeholder Video Processor - MiniGolf")]
	public class PlaceholderVideoProcessor : ContentProcessor<PlaceholderVideoContent, PlaceholderVideoContent>
	{
		public override PlaceholderVideoContent Process(PlaceholderVideoContent input, ContentProcessorContext context)
		{
			if (input.Width <= 0 || input.Height <= 0)
			{
				throw new InvalidContentException(string.Format("Width and height must be positive, got {0}x{1}.", input.Width, input.Height), input.Identity);
			}
			if (input.DurationMilliseconds < 0)
			{
				throw new InvalidContentException("The duration must not be negative.", input.Identity);
			}
			return input;
		}
	}

	/// <summary>Writes the .xnb payload for Stubs.Media.VideoReader.</summary>
	[ContentTypeWriter]
	public class PlaceholderVideoWriter : ContentTypeWriter<PlaceholderVideoContent>
	{
		protected override void Write(ContentWriter output, PlaceholderVideoContent value)
		{
			output.Write(value.Width);
			output.Write(value.Height);
			output.Write(value.DurationMilliseconds);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return "Stubs.Media.VideoReader, Stubs";
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return "Stubs.Media.Video, Stubs";
		}
	}
}
