// mgcb importer and processor for hand-written GLSL effects (.glfx, format in GlslEffectParser.cs).
// The importer reads the text (expanding #include lines, which become build dependencies); the
// processor parses it and packs it with MgfxPacker into CompiledEffectContent, which MonoGame's own
// EffectWriter writes and Content.Load<Effect> reads.
//
// From another processor (e.g. a model processor giving materials this effect):
//   ExternalReference<CompiledEffectContent> effect = GlslEffectProcessor.BuildEffect(context, "path/to/model_effect.glfx");
// which is context.BuildAsset with this importer and processor.

using System;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace MiniGolf.Pipeline.GlslEffect
{
	/// <summary>The text of a .glfx file (EffectCode), includes expanded.</summary>
	public class GlslEffectContent : EffectContent
	{
	}

	/// <summary>Reads a .glfx file.</summary>
	[ContentImporter(".glfx", DisplayName = "GLSL Effect Importer - MiniGolf", DefaultProcessor = "GlslEffectProcessor")]
	public class GlslEffectImporter : ContentImporter<GlslEffectContent>
	{
		public override GlslEffectContent Import(string filename, ContentImporterContext context)
		{
			string fullPath = Path.GetFullPath(filename);
			string text;
			try
			{
				text = GlslEffectParser.ExpandIncludes(File.ReadAllText(fullPath), Path.GetDirectoryName(fullPath), context.AddDependency);
			}
			catch (Exception e) when (e is FormatException || e is IOException)
			{
				throw new InvalidContentException(e.Message, new ContentIdentity(fullPath), e);
			}
			return new GlslEffectContent
			{
				EffectCode = text,
				Identity = new ContentIdentity(fullPath),
			};
		}
	}

	/// <summary>Turns .glfx text into a MonoGame effect.</summary>
	[ContentProcessor(DisplayName = "GLSL Effect Processor - MiniGolf")]
	public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
	{
		public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
		{
			try
			{
				GlslEffectDescription effect = GlslEffectParser.Parse(input.EffectCode);
				return new CompiledEffectContent(MgfxPacker.Pack(effect)) { Identity = input.Identity };
			}
			catch (Exception e) when (e is FormatException || e is InvalidOperationException)
			{
				throw new InvalidContentException(e.Message, input.Identity, e);
			}
		}

		/// <summary>
		/// Builds the .glfx file at <paramref name="glfxPath"/> as a separate effect asset (built once
		/// however many materials use it) and returns the reference a material's CompiledEffect takes.
		/// </summary>
		public static ExternalReference<CompiledEffectContent> BuildEffect(ContentProcessorContext context, string glfxPath)
		{
			return context.BuildAsset<EffectContent, CompiledEffectContent>(
				new ExternalReference<EffectContent>(glfxPath), typeof(GlslEffectProcessor).Name, null, typeof(GlslEffectImporter).Name, null);
		}
	}
}
