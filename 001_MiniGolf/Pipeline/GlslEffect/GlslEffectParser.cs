// Reads the text of a .glfx file into a GlslEffectDescription.
//
// The .glfx format: one directive a line; "//" starts a comment (outside GLSL blocks); words are
// separated by blanks.
//
//   #include "file"                     (anywhere, also inside GLSL) replaced by that file's text,
//                                       path relative to the including file
//   param <type> <Name>[N] [= values]   an effect parameter. Types: bool int float float2 float3
//                                       float4 float4x4 float4x3 texture (texture2d). [N] makes it
//                                       an array. Values: numbers, true/false or "identity"; one
//                                       element's worth is repeated over an array. Matrix values go
//                                       register by register (register i = column i of the XNA
//                                       matrix). Defaults are zero otherwise.
//   cbuffer <array> <Param>[@reg] ...   the GLSL uniform array `uniform vec4 <array>[N];` that holds
//                                       these parameters, each from vec4 register <reg> on (or right
//                                       after the previous one). May be repeated to continue a list.
//   shader <Name> vertex|pixel          starts a shader; the lines below belong to it:
//     sampler <uniform> <TextureParam> <slot> [<TextureFilter> [<TextureAddressMode>]]
//                                       binds `uniform sampler2D <uniform>;` to a texture parameter on
//                                       texture unit <slot>; with a filter (Linear, Point, ...) and
//                                       address mode (Wrap, Clamp, Mirror; default Wrap) the pass also
//                                       sets that sampler state on the slot.
//     attribute <name> <Usage><index>   vertex shader input, e.g. `attribute a_uv TextureCoordinate0`
//     glsl ... endglsl                  the GLSL source, taken as it is
//   technique <Name>                    starts a technique; then its passes:
//     pass <Name> <VertexShader|-> <PixelShader|-> [blend=keep|opaque|alphablend|nonpremultiplied|additive]
//                                       "-" = no shader of that kind (a pass without a vertex shader
//                                       keeps the device's, e.g. SpriteBatch's); blend = the blend
//                                       state the pass sets (keep: leave the device's, the default).
//
// A shader uses every cbuffer whose array it declares; MgfxPacker checks the declarations.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace MiniGolf.Pipeline.GlslEffect
{
	public static class GlslEffectParser
	{
		/// <summary>
		/// Replaces every `#include "file"` line by the file's text (recursively), reading files
		/// relative to the including one, and reports each file read to <paramref name="onDependency"/>.
		/// </summary>
		public static string ExpandIncludes(string text, string baseDirectory, Action<string> onDependency, int depth = 0)
		{
			if (depth > 16)
			{
				throw new FormatException("#include nested too deeply (an include cycle?)");
			}
			StringBuilder result = new StringBuilder();
			foreach (string line in SplitLines(text))
			{
				string trimmed = line.Trim();
				if (trimmed.StartsWith("#include", StringComparison.Ordinal))
				{
					int first = trimmed.IndexOf('"');
					int last = trimmed.LastIndexOf('"');
					if (first < 0 || last <= first)
					{
						throw new FormatException("Bad #include line: " + trimmed);
					}
					string path = Path.GetFullPath(Path.Combine(baseDirectory, trimmed.Substring(first + 1, last - first - 1)));
					if (onDependency != null)
					{
						onDependency(path);
					}
					string included = File.ReadAllText(path);
					result.Append(ExpandIncludes(included, Path.GetDirectoryName(path), onDependency, depth + 1));
					if (result.Length > 0 && result[result.Length - 1] != '\n')
					{
						result.Append('\n');
					}
				}
				else
				{
					result.Append(line).Append('\n');
				}
			}
			return result.ToString();
		}

		/// <summary>Parses .glfx text (includes already expanded). Throws FormatException with the line number.</summary>
		public static GlslEffectDescription Parse(string text)
		{
			GlslEffectDescription effect = new GlslEffectDescription();
			GlslShader shader = null;
			GlslTechnique technique = null;
			StringBuilder glsl = null;
			string[] lines = SplitLines(text);

			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				try
				{
					if (glsl != null)
					{
						if (line.Trim() == "endglsl")
						{
							shader.Source = glsl.ToString();
							glsl = null;
						}
						else
						{
							glsl.Append(line).Append('\n');
						}
						continue;
					}

					int comment = line.IndexOf("//", StringComparison.Ordinal);
					if (comment >= 0)
					{
						line = line.Substring(0, comment);
					}
					string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
					{
						continue;
					}

					switch (words[0])
					{
						case "param":
							effect.Parameters.Add(ParseParameter(words));
							break;

						case "cbuffer":
							ParseConstantBuffer(effect, words);
							break;

						case "shader":
							Expect(words, 3, "shader <Name> vertex|pixel");
							if (words[2] != "vertex" && words[2] != "pixel")
							{
								throw new FormatException("shader kind must be vertex or pixel");
							}
							shader = new GlslShader { Name = words[1], IsVertexShader = words[2] == "vertex" };
							effect.Shaders.Add(shader);
							technique = null;
							break;

						case "sampler":
							RequireShader(shader, "sampler");
							shader.Samplers.Add(ParseSampler(words));
							break;

						case "attribute":
							RequireShader(shader, "attribute");
							Expect(words, 3, "attribute <glslName> <Usage><index>");
							shader.Attributes.Add(ParseAttribute(words));
							break;

						case "glsl":
							RequireShader(shader, "glsl");
							if (shader.Source != null)
							{
								throw new FormatException("shader '" + shader.Name + "' already has its GLSL");
							}
							glsl = new StringBuilder();
							break;

						case "technique":
							Expect(words, 2, "technique <Name>");
							technique = new GlslTechnique { Name = words[1] };
							effect.Techniques.Add(technique);
							shader = null;
							break;

						case "pass":
							if (technique == null)
							{
								throw new FormatException("pass outside a technique");
							}
							technique.Passes.Add(ParsePass(words));
							break;

						default:
							throw new FormatException("unknown directive '" + words[0] + "'");
					}
				}
				catch (FormatException e)
				{
					throw new FormatException(string.Format("line {0}: {1}", i + 1, e.Message), e);
				}
			}

			if (glsl != null)
			{
				throw new FormatException("glsl block of shader '" + shader.Name + "' has no endglsl");
			}
			return effect;
		}

		private static GlslParameter ParseParameter(string[] words)
		{
			Expect(words, 3, "param <type> <Name>[N] [= values]");
			GlslParameter parameter = new GlslParameter();
			switch (words[1].ToLowerInvariant())
			{
				case "bool": parameter.Kind = GlslParameterKind.Bool; break;
				case "int": parameter.Kind = GlslParameterKind.Int; break;
				case "float": parameter.Kind = GlslParameterKind.Float; break;
				case "float2": parameter.Kind = GlslParameterKind.Float2; break;
				case "float3": parameter.Kind = GlslParameterKind.Float3; break;
				case "float4": parameter.Kind = GlslParameterKind.Float4; break;
				case "float4x4": parameter.Kind = GlslParameterKind.Float4x4; break;
				case "float4x3": parameter.Kind = GlslParameterKind.Float4x3; break;
				case "texture":
				case "texture2d": parameter.Kind = GlslParameterKind.Texture2D; break;
				default: throw new FormatException("unknown parameter type '" + words[1] + "'");
			}

			string name = words[2];
			int bracket = name.IndexOf('[');
			if (bracket >= 0)
			{
				if (!name.EndsWith("]", StringComparison.Ordinal))
				{
					throw new FormatException("bad array size in '" + name + "'");
				}
				parameter.ArrayCount = ParseInt(name.Substring(bracket + 1, name.Length - bracket - 2));
				if (parameter.ArrayCount < 1)
				{
					throw new FormatException("array size must be at least 1");
				}
				name = name.Substring(0, bracket);
			}
			parameter.Name = name;

			if (words.Length > 3)
			{
				if (words[3] != "=")
				{
					throw new FormatException("expected '=' before the default values");
				}
				if (parameter.IsTexture)
				{
					throw new FormatException("a texture has no default value");
				}
				List<float> values = new List<float>();
				for (int w = 4; w < words.Length; w++)
				{
					string word = words[w].ToLowerInvariant();
					if (word == "true") values.Add(1);
					else if (word == "false") values.Add(0);
					else if (word == "identity")
					{
						if (parameter.Kind != GlslParameterKind.Float4x4 && parameter.Kind != GlslParameterKind.Float4x3)
						{
							throw new FormatException("identity is for matrices");
						}
						for (int r = 0; r < parameter.RegistersPerElement; r++)
							for (int c = 0; c < 4; c++)
								values.Add(r == c ? 1 : 0);
					}
					else values.Add(ParseFloat(words[w]));
				}

				int elements = parameter.ArrayCount > 0 ? parameter.ArrayCount : 1;
				int perElement = parameter.ValuesPerElement;
				if (values.Count == perElement && elements > 1)
				{
					List<float> repeated = new List<float>();
					for (int e = 0; e < elements; e++) repeated.AddRange(values);
					values = repeated;
				}
				if (values.Count != perElement * elements)
				{
					throw new FormatException(string.Format("'{0}' needs {1} default values (or {2} for every element), got {3}",
						name, perElement * elements, perElement, values.Count));
				}
				parameter.Defaults = values.ToArray();
			}
			return parameter;
		}

		private static void ParseConstantBuffer(GlslEffectDescription effect, string[] words)
		{
			Expect(words, 2, "cbuffer <glslArray> <Param>[@register] ...");
			GlslConstantBuffer buffer = effect.ConstantBuffers.Find(b => b.Name == words[1]);
			if (buffer == null)
			{
				buffer = new GlslConstantBuffer { Name = words[1] };
				effect.ConstantBuffers.Add(buffer);
			}
			for (int w = 2; w < words.Length; w++)
			{
				string member = words[w];
				int register = -1; // after the previous member
				int at = member.IndexOf('@');
				if (at >= 0)
				{
					register = ParseInt(member.Substring(at + 1));
					member = member.Substring(0, at);
				}
				buffer.Members.Add(new KeyValuePair<string, int>(member, register));
			}
		}

		private static GlslSampler ParseSampler(string[] words)
		{
			Expect(words, 4, "sampler <glslUniform> <TextureParam> <slot> [<TextureFilter> [<TextureAddressMode>]]");
			GlslSampler sampler = new GlslSampler
			{
				GlslName = words[1],
				TextureParameter = words[2],
				TextureSlot = ParseInt(words[3]),
			};
			if (words.Length > 4)
			{
				TextureFilter filter = ParseEnum<TextureFilter>(words[4]);
				TextureAddressMode address = words.Length > 5 ? ParseEnum<TextureAddressMode>(words[5]) : TextureAddressMode.Wrap;
				sampler.State = new SamplerState
				{
					Filter = filter,
					AddressU = address,
					AddressV = address,
					AddressW = address,
				};
			}
			return sampler;
		}

		private static GlslAttribute ParseAttribute(string[] words)
		{
			string usage = words[2];
			int digits = usage.Length;
			while (digits > 0 && char.IsDigit(usage[digits - 1])) digits--;
			return new GlslAttribute
			{
				GlslName = words[1],
				Usage = ParseEnum<VertexElementUsage>(usage.Substring(0, digits)),
				UsageIndex = digits < usage.Length ? ParseInt(usage.Substring(digits)) : 0,
			};
		}

		private static GlslPass ParsePass(string[] words)
		{
			Expect(words, 4, "pass <Name> <VertexShader|-> <PixelShader|-> [blend=...]");
			GlslPass pass = new GlslPass
			{
				Name = words[1],
				VertexShader = words[2] == "-" ? null : words[2],
				PixelShader = words[3] == "-" ? null : words[3],
			};
			for (int w = 4; w < words.Length; w++)
			{
				if (!words[w].StartsWith("blend=", StringComparison.Ordinal))
				{
					throw new FormatException("unknown pass option '" + words[w] + "'");
				}
				switch (words[w].Substring(6).ToLowerInvariant())
				{
					case "keep": pass.Blend = null; break;
					case "opaque": pass.Blend = BlendState.Opaque; break;
					case "alphablend": pass.Blend = BlendState.AlphaBlend; break;
					case "nonpremultiplied": pass.Blend = BlendState.NonPremultiplied; break;
					case "additive": pass.Blend = BlendState.Additive; break;
					default: throw new FormatException("unknown blend '" + words[w].Substring(6) + "'");
				}
			}
			return pass;
		}

		private static void RequireShader(GlslShader shader, string what)
		{
			if (shader == null)
			{
				throw new FormatException(what + " outside a shader");
			}
		}

		private static void Expect(string[] words, int count, string usage)
		{
			if (words.Length < count)
			{
				throw new FormatException("expected: " + usage);
			}
		}

		private static T ParseEnum<T>(string text) where T : struct
		{
			T value;
			if (!Enum.TryParse(text, true, out value) || !Enum.IsDefined(typeof(T), value))
			{
				throw new FormatException(string.Format("'{0}' is not a {1} ({2})", text, typeof(T).Name, string.Join(", ", Enum.GetNames(typeof(T)))));
			}
			return value;
		}

		private static int ParseInt(string text)
		{
			int value;
			if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException("'" + text + "' is not an integer");
			}
			return value;
		}

		private static float ParseFloat(string text)
		{
			float value;
			if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException("'" + text + "' is not a number");
			}
			return value;
		}

		private static string[] SplitLines(string text)
		{
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}
	}
}
