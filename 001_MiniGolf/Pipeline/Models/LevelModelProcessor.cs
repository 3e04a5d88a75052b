// mgcb processor for the level models (terrains, ball, sky, background, indicators, bonuses,
// bumpers: OBTANOR.XNA.Level.ModelEx and its subclasses). It is MonoGame's ModelProcessor with one
// change: every material becomes an EffectMaterialContent of the project's GLSL model effect
// (Effects/model_effect.glfx, built once with GlslEffectProcessor.BuildEffect), whose parameters
// the material fills:
//   DiffuseColor (float4)   the material's colour and alpha;
//   TextureEnabled          true only when the material has a "Texture" (then built and set);
//   GlowEnabled             true on meshes named EFX_* (BumperModel's glow, faded by Radius);
//   SunDirection, SunColorAndEnergy, LampColorAndEnergy[3], LampPosAndRange[3]
//                           the model's lights: the values of its `sun`/`lamp` lines (MdlImporter
//                           stores them on the root node), else the defaults below. TerrainModel
//                           reads them from the terrain's first effect (GetLights) and writes them
//                           back (SetLights).
// Parameter EffectFile: the .glfx to use, relative to the model's source file.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using MiniGolf.Pipeline.GlslEffect;

namespace MiniGolf.Pipeline.Models
{
	[ContentProcessor(DisplayName = "Level Model - MiniGolf")]
	public class LevelModelProcessor : ModelProcessor
	{
		public const string GlowMeshPrefix = "EFX_";

		/// <summary>Default sun: from above, a little to the side (towards the sun), warm white.</summary>
		public static readonly Vector3 DefaultSunDirection = Vector3.Normalize(new Vector3(0.35f, 0.85f, 0.4f));
		public static readonly Vector4 DefaultSunColorAndEnergy = new Vector4(1.0f, 0.97f, 0.9f, 0.8f);

		private ExternalReference<CompiledEffectContent> m_effect;
		private Vector3 m_sunDirection;
		private Vector4 m_sunColorAndEnergy;
		private Vector4[] m_lampColorAndEnergy;
		private Vector4[] m_lampPosAndRange;

		public LevelModelProcessor()
		{
			EffectFile = "../Effects/model_effect.glfx";
		}

		/// <summary>The GLSL effect (.glfx) every material gets, relative to the model's source file.</summary>
		[DefaultValue("../Effects/model_effect.glfx")]
		public virtual string EffectFile { get; set; }

		public override ModelContent Process(NodeContent input, ContentProcessorContext context)
		{
			if (input == null) throw new ArgumentNullException("input");
			string source = input.Identity != null ? input.Identity.SourceFilename : null;
			if (string.IsNullOrEmpty(source))
			{
				throw new InvalidContentException("the model has no source file to find " + EffectFile + " from", input.Identity);
			}
			string effectPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), EffectFile));
			if (!File.Exists(effectPath))
			{
				throw new InvalidContentException("effect not found: " + effectPath, input.Identity);
			}
			m_effect = GlslEffectProcessor.BuildEffect(context, effectPath);
			ReadLights(input);
			MarkGlowMeshes(input);
			return base.Process(input, context);
		}

		private void ReadLights(NodeContent input)
		{
			m_sunDirection = input.OpaqueData.GetValue(MdlImporter.SunDirectionKey, DefaultSunDirection);
			m_sunColorAndEnergy = input.OpaqueData.GetValue(MdlImporter.SunColorAndEnergyKey, DefaultSunColorAndEnergy);
			// Lamps off by default (energy 0), range 1 so the shader never divides by zero.
			Vector4[] off = new Vector4[MdlImporter.LampCount];
			Vector4[] where = new Vector4[MdlImporter.LampCount];
			for (int i = 0; i < where.Length; i++)
			{
				off[i] = new Vector4(1, 1, 1, 0);
				where[i] = new Vector4(0, 0, 0, 1);
			}
			m_lampColorAndEnergy = input.OpaqueData.GetValue(MdlImporter.LampColorAndEnergyKey, off);
			m_lampPosAndRange = input.OpaqueData.GetValue(MdlImporter.LampPosAndRangeKey, where);
		}

		/// <summary>Meshes named EFX_* get their own copies of their materials, flagged GlowEnabled.</summary>
		private static void MarkGlowMeshes(NodeContent node)
		{
			Dictionary<MaterialContent, MaterialContent> glowCopies = new Dictionary<MaterialContent, MaterialContent>();
			Stack<NodeContent> work = new Stack<NodeContent>();
			work.Push(node);
			while (work.Count > 0)
			{
				NodeContent current = work.Pop();
				foreach (NodeContent child in current.Children) work.Push(child);
				MeshContent mesh = current as MeshContent;
				if (mesh == null || mesh.Name == null || !mesh.Name.ToUpperInvariant().StartsWith(GlowMeshPrefix, StringComparison.Ordinal))
				{
					continue;
				}
				foreach (GeometryContent geometry in mesh.Geometry)
				{
					MaterialContent original = geometry.Material ?? new BasicMaterialContent();
					MaterialContent copy;
					if (!glowCopies.TryGetValue(original, out copy))
					{
						copy = original.Clone();
						copy.Name = (original.Name ?? "material") + "_glow";
						copy.OpaqueData["GlowEnabled"] = true;
						glowCopies.Add(original, copy);
					}
					geometry.Material = copy;
				}
			}
		}

		protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
		{
			Vector4 color = Vector4.One;
			bool glow = false;
			ExternalReference<TextureContent> texture = null;
			if (material != null)
			{
				object value;
				if (material.OpaqueData.TryGetValue("DiffuseColor", out value) && value is Vector3)
				{
					Vector3 rgb = (Vector3)value;
					color = new Vector4(rgb, color.W);
				}
				if (material.OpaqueData.TryGetValue("Alpha", out value) && value is float)
				{
					color.W = (float)value;
				}
				if (material.OpaqueData.TryGetValue("GlowEnabled", out value) && value is bool)
				{
					glow = (bool)value;
				}
				material.Textures.TryGetValue("Texture", out texture);
			}

			EffectMaterialContent result = new EffectMaterialContent
			{
				Name = material != null ? material.Name : null,
				Identity = material != null ? material.Identity : null,
				CompiledEffect = m_effect,
			};
			if (texture != null)
			{
				result.Textures["Texture"] = context.BuildAsset<TextureContent, TextureContent>(texture, "TextureProcessor");
			}
			result.OpaqueData["DiffuseColor"] = color;
			result.OpaqueData["TextureEnabled"] = texture != null;
			result.OpaqueData["GlowEnabled"] = glow;
			result.OpaqueData["SunDirection"] = m_sunDirection;
			result.OpaqueData["SunColorAndEnergy"] = m_sunColorAndEnergy;
			result.OpaqueData["LampColorAndEnergy"] = (Vector4[])m_lampColorAndEnergy.Clone();
			result.OpaqueData["LampPosAndRange"] = (Vector4[])m_lampPosAndRange.Clone();
			return result;
		}
	}
}
