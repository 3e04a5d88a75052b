// Packs a GlslEffectDescription into MonoGame's MGFX v10 effect format, OpenGL profile: the bytes
// that `new Effect(device, bytes)`, and Content.Load<Effect> through CompiledEffectContent, read.
// This is the one place that knows the binary layout; the .glfx processor and any model processor
// that builds effects in code both end here.
//
// Layout (strings are BinaryWriter strings, 7-bit length prefix):
//   "MGFX", byte version 10, byte profile 0 (OpenGL), int32 effect key (effects are cached by it)
//   constant buffers: name, int16 size in bytes, parameter count, (int32 parameter, uint16 offset)*
//   shaders: bool vertex, int32 length + GLSL, samplers, cbuffer indexes, attributes
//   parameters: class, type, name, semantic, annotations, rows, columns, elements, struct members,
//               then (not for arrays and textures) rows×columns floats
//   techniques: name, annotations, passes: name, annotations, vertex/pixel shader index (-1 none),
//               optional blend / depth-stencil / rasterizer states
//   "MGFX"

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace MiniGolf.Pipeline.GlslEffect
{
	public static class MgfxPacker
	{
		private const int Signature = 0x5846474D; // "MGFX"
		private const byte Version = 10;
		private const byte OpenGLProfile = 0;

		/// <summary>Checks <paramref name="effect"/> and returns its MGFX bytes. Throws InvalidOperationException on a mistake.</summary>
		public static byte[] Pack(GlslEffectDescription effect)
		{
			// The checks run in this order because each one uses the previous result: the layouts
			// need the parameter indexes, the shader check needs the layouts, and the technique
			// check needs the shader indexes. Any failure throws before a byte is written.
			Dictionary<string, int> parameterIndex = IndexParameters(effect);
			List<int[]> bufferLayouts = LayOutConstantBuffers(effect, parameterIndex);
			Dictionary<string, int> shaderIndex = CheckShaders(effect, parameterIndex, bufferLayouts);
			CheckTechniques(effect, shaderIndex);

			MemoryStream body = new MemoryStream();
			// The body is written to its own stream so that its finished bytes can be hashed into
			// the effect key, which the header must carry before the body; leaveOpen keeps body
			// usable once this writer is disposed.
			using (BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8, true))
			{
				// Constant buffers.
				writer.Write(effect.ConstantBuffers.Count);
				for (int b = 0; b < effect.ConstantBuffers.Count; b++)
				{
					GlslConstantBuffer buffer = effect.ConstantBuffers[b];
					int[] registers = bufferLayouts[b];
					writer.Write(buffer.Name);
					// Size in bytes is the buffer's highest register end times 16 (one vec4 is 16
					// bytes). For example, members ending at register 7 give 112;
					// LayOutConstantBuffers has already rejected sizes over short.MaxValue.
					writer.Write((short)(BufferRegisterCount(effect, buffer, registers) * 16));
					writer.Write(buffer.Members.Count);
					for (int m = 0; m < buffer.Members.Count; m++)
					{
						// Members are written in declaration order, as the parameter's position in
						// effect.Parameters and its byte offset, so a member at register 4 is
						// written as offset 64.
						writer.Write(parameterIndex[buffer.Members[m].Key]);
						writer.Write((ushort)(registers[m] * 16));
					}
				}

				// Shaders.
				writer.Write(effect.Shaders.Count);
				foreach (GlslShader shader in effect.Shaders)
				{
					writer.Write(shader.IsVertexShader);
					byte[] source = Encoding.ASCII.GetBytes(shader.Source);
					writer.Write(source.Length);
					writer.Write(source);

					writer.Write((byte)shader.Samplers.Count);
					foreach (GlslSampler sampler in shader.Samplers)
					{
						writer.Write((byte)0); // 2D
						writer.Write((byte)sampler.TextureSlot);
						// Each sampler reuses its texture unit as its sampler unit, so a shader
						// needs one slot per sampler; CheckShaders enforces slots 0..15 without
						// repeats.
						writer.Write((byte)sampler.TextureSlot); // sampler slot = texture slot
						writer.Write(sampler.State != null);
						if (sampler.State != null)
						{
							SamplerState state = sampler.State;
							writer.Write((byte)state.AddressU);
							writer.Write((byte)state.AddressV);
							writer.Write((byte)state.AddressW);
							writer.Write(state.BorderColor.R);
							writer.Write(state.BorderColor.G);
							writer.Write(state.BorderColor.B);
							writer.Write(state.BorderColor.A);
							writer.Write((byte)state.Filter);
							writer.Write(state.MaxAnisotropy);
							writer.Write(state.MaxMipLevel);
							writer.Write(state.MipMapLevelOfDetailBias);
						}
						writer.Write(sampler.GlslName);
						// Fits a byte because IndexParameters rejects more than 255 parameters,
						// which keeps the highest index at 254.
						writer.Write((byte)parameterIndex[sampler.TextureParameter]);
					}

					// A cbuffer counts as used only if this shader's GLSL declares its uniform
					// array. Buffers the shader never declares are left out, and the same buffer
					// can serve several shaders.
					List<int> used = UsedConstantBuffers(effect, shader);
					writer.Write((byte)used.Count);
					foreach (int b in used)
					{
						writer.Write((byte)b);
					}

					writer.Write((byte)shader.Attributes.Count);
					foreach (GlslAttribute attribute in shader.Attributes)
					{
						writer.Write(attribute.GlslName);
						writer.Write((byte)attribute.Usage);
						writer.Write((byte)attribute.UsageIndex);
						writer.Write((short)0);
					}
				}

				// Parameters.
				writer.Write(effect.Parameters.Count);
				foreach (GlslParameter parameter in effect.Parameters)
				{
					// The top-level call passes element 0; array parameters produce one nested
					// record per element inside this call.
					WriteParameter(writer, parameter, parameter.Name, parameter.ArrayCount, 0);
				}

				// Techniques.
				writer.Write(effect.Techniques.Count);
				foreach (GlslTechnique technique in effect.Techniques)
				{
					writer.Write(technique.Name);
					writer.Write(0); // annotations
					writer.Write(technique.Passes.Count);
					foreach (GlslPass pass in technique.Passes)
					{
						writer.Write(pass.Name);
						writer.Write(0); // annotations
						writer.Write(pass.VertexShader == null ? -1 : shaderIndex[pass.VertexShader]);
						writer.Write(pass.PixelShader == null ? -1 : shaderIndex[pass.PixelShader]);
						WriteBlendState(writer, pass.Blend);
						// The two false flags mean the pass carries no depth-stencil or rasterizer
						// state, so drawing keeps whatever the device already has.
						writer.Write(false); // depth-stencil state: the device's
						writer.Write(false); // rasterizer state: the device's (models set their cull mode)
					}
				}
			}

			byte[] bodyBytes = body.ToArray();
			MemoryStream output = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(output))
			{
				writer.Write(Signature);
				writer.Write(Version);
				writer.Write(OpenGLProfile);
				// The key covers the body only, so two effects whose body bytes match get the same
				// key.
				writer.Write(EffectKey(bodyBytes));
				writer.Write(bodyBytes);
				writer.Write(Signature);
			}
			return output.ToArray();
		}

		/// <summary>One parameter record; array elements are records of their own with an empty name.</summary>
		private static void WriteParameter(BinaryWriter writer, GlslParameter parameter, string name, int arrayCount, int element)
		{
			writer.Write((byte)parameter.Class);
			writer.Write((byte)parameter.Type);
			writer.Write(name);
			writer.Write(string.Empty); // semantic
			writer.Write(0); // annotations
			writer.Write((byte)parameter.Rows);
			writer.Write((byte)parameter.Columns);
			writer.Write(arrayCount);
			for (int e = 0; e < arrayCount; e++)
			{
				// Each element record has arrayCount 0 and its own element index, so it falls into
				// the default-value branch below and writes its slice of Defaults.
				WriteParameter(writer, parameter, string.Empty, 0, e);
			}
			writer.Write(0); // struct members
			// Only scalar records write values, meaning single parameters and the element records
			// of arrays. Example: a float3[2] with six defaults writes Defaults[0..2] in element
			// 0's record and Defaults[3..5] in element 1's, while the outer array record writes
			// none.
			if (arrayCount == 0 && !parameter.IsTexture)
			{
				int count = parameter.ValuesPerElement;
				for (int v = 0; v < count; v++)
				{
					writer.Write(parameter.Defaults == null ? 0f : parameter.Defaults[element * count + v]);
				}
			}
		}

		/// <summary>
		/// A leading bool tells the reader whether a blend state follows; null writes only false,
		/// so the pass leaves the device's blend state alone.
		/// </summary>
		private static void WriteBlendState(BinaryWriter writer, BlendState blend)
		{
			writer.Write(blend != null);
			if (blend == null)
			{
				return;
			}
			writer.Write((byte)blend.AlphaBlendFunction);
			writer.Write((byte)blend.AlphaDestinationBlend);
			writer.Write((byte)blend.AlphaSourceBlend);
			writer.Write(blend.BlendFactor.R);
			writer.Write(blend.BlendFactor.G);
			writer.Write(blend.BlendFactor.B);
			writer.Write(blend.BlendFactor.A);
			writer.Write((byte)blend.ColorBlendFunction);
			writer.Write((byte)blend.ColorDestinationBlend);
			writer.Write((byte)blend.ColorSourceBlend);
			writer.Write((byte)blend.ColorWriteChannels);
			writer.Write((byte)blend.ColorWriteChannels1);
			writer.Write((byte)blend.ColorWriteChannels2);
			writer.Write((byte)blend.ColorWriteChannels3);
			writer.Write(blend.MultiSampleMask);
		}

		/// <summary>A stable key from the effect's bytes (FNV-1a), so different effects never share MonoGame's effect cache entry.</summary>
		private static int EffectKey(byte[] bytes)
		{
			uint hash = 2166136261;
			foreach (byte b in bytes)
			{
				// Relies on the multiplication wrapping modulo 2^32, so every byte of the body
				// changes the key.
				hash = (hash ^ b) * 16777619;
			}
			return unchecked((int)hash);
		}

		private static Dictionary<string, int> IndexParameters(GlslEffectDescription effect)
		{
			Dictionary<string, int> index = new Dictionary<string, int>();
			for (int p = 0; p < effect.Parameters.Count; p++)
			{
				GlslParameter parameter = effect.Parameters[p];
				if (string.IsNullOrEmpty(parameter.Name))
				{
					Fail("a parameter has no name");
				}
				if (index.ContainsKey(parameter.Name))
				{
					Fail("parameter '{0}' is declared twice", parameter.Name);
				}
				// Arrays need ValuesPerElement × ArrayCount defaults and single values need
				// ValuesPerElement; a float4x3[2], for instance, needs 12 × 2 = 24. A null
				// Defaults passes and is written as zeros.
				int values = parameter.ValuesPerElement * Math.Max(1, parameter.ArrayCount);
				if (parameter.Defaults != null && parameter.Defaults.Length != values)
				{
					Fail("parameter '{0}' has {1} default values, needs {2}", parameter.Name, parameter.Defaults.Length, values);
				}
				index.Add(parameter.Name, p);
			}
			// Checked after the loop, so names and defaults are validated first and the count
			// error shows only when those pass.
			if (effect.Parameters.Count > 255)
			{
				Fail("too many parameters (samplers name them by a byte)");
			}
			return index;
		}

		/// <summary>Register (vec4 index) of every member of every buffer; checks for overlaps.</summary>
		private static List<int[]> LayOutConstantBuffers(GlslEffectDescription effect, Dictionary<string, int> parameterIndex)
		{
			List<int[]> layouts = new List<int[]>();
			foreach (GlslConstantBuffer buffer in effect.ConstantBuffers)
			{
				int[] registers = new int[buffer.Members.Count];
				int next = 0;
				for (int m = 0; m < buffer.Members.Count; m++)
				{
					string name = buffer.Members[m].Key;
					if (!parameterIndex.ContainsKey(name))
					{
						Fail("cbuffer '{0}' names unknown parameter '{1}'", buffer.Name, name);
					}
					GlslParameter parameter = effect.Parameters[parameterIndex[name]];
					if (parameter.IsTexture)
					{
						Fail("texture '{0}' cannot go in cbuffer '{1}' (bind it with a sampler)", name, buffer.Name);
					}
					// A member without @register (value -1) starts where the previous member
					// ended, not after the highest register so far. After Light@10 with one
					// register, the next automatic member goes to 11.
					registers[m] = buffer.Members[m].Value >= 0 ? buffer.Members[m].Value : next;
					next = registers[m] + parameter.RegisterCount;
					for (int o = 0; o < m; o++)
					{
						GlslParameter other = effect.Parameters[parameterIndex[buffer.Members[o].Key]];
						// Half-open ranges [start, start + RegisterCount) are compared against
						// every earlier member. Example: World float4x4 at 0 covers 0..3; then
						// Tint@2 covers 2..2, and since 2 < 0 + 4 and 0 < 3 it fails as an
						// overlap.
						if (registers[m] < registers[o] + other.RegisterCount && registers[o] < next)
						{
							Fail("cbuffer '{0}': '{1}' overlaps '{2}'", buffer.Name, name, other.Name);
						}
					}
				}
				layouts.Add(registers);
				if (BufferRegisterCount(effect, buffer, registers) * 16 > short.MaxValue)
				{
					Fail("cbuffer '{0}' is too big", buffer.Name);
				}
			}
			return layouts;
		}

		private static int BufferRegisterCount(GlslEffectDescription effect, GlslConstantBuffer buffer, int[] registers)
		{
			int end = 0;
			for (int m = 0; m < buffer.Members.Count; m++)
			{
				// Find by name is enough here because IndexParameters has already rejected
				// duplicate names and LayOutConstantBuffers has rejected unknown ones.
				GlslParameter parameter = effect.Parameters.Find(p => p.Name == buffer.Members[m].Key);
				end = Math.Max(end, registers[m] + parameter.RegisterCount);
			}
			return end;
		}

		/// <summary>Indexes of the cbuffers whose array the shader's GLSL declares.</summary>
		private static List<int> UsedConstantBuffers(GlslEffectDescription effect, GlslShader shader)
		{
			List<int> used = new List<int>();
			for (int b = 0; b < effect.ConstantBuffers.Count; b++)
			{
				if (DeclaredArraySize(shader.Source, effect.ConstantBuffers[b].Name) >= 0)
				{
					used.Add(b);
				}
			}
			return used;
		}

		/// <summary>N of `uniform vec4 name[N]` in the source, or -1 when not declared.</summary>
		private static int DeclaredArraySize(string source, string name)
		{
			// Only a declaration written as `uniform vec4 name[N]` with a literal N matches; the
			// first match in the source decides.
			Match match = Regex.Match(source, @"\buniform\s+vec4\s+" + Regex.Escape(name) + @"\s*\[\s*(\d+)\s*\]");
			return match.Success ? int.Parse(match.Groups[1].Value) : -1;
		}

		private static bool Declares(string source, string qualifier, string name)
		{
			// Matches `<qualifier> <one-word type> <name>;`, so a declaration that lists several
			// names on one line does not match a name other than the last.
			return Regex.IsMatch(source, @"\b" + qualifier + @"\s+\w+\s+" + Regex.Escape(name) + @"\s*;");
		}

		private static Dictionary<string, int> CheckShaders(GlslEffectDescription effect, Dictionary<string, int> parameterIndex, List<int[]> bufferLayouts)
		{
			Dictionary<string, int> index = new Dictionary<string, int>();
			for (int s = 0; s < effect.Shaders.Count; s++)
			{
				GlslShader shader = effect.Shaders[s];
				if (index.ContainsKey(shader.Name))
				{
					Fail("shader '{0}' is declared twice", shader.Name);
				}
				// The name is added before the source checks, so a later shader with the same name
				// is still caught as a duplicate.
				index.Add(shader.Name, s);
				// This comes before the #version and regex checks, which all read Source, so a
				// shader without GLSL fails here with its own message.
				if (string.IsNullOrWhiteSpace(shader.Source))
				{
					Fail("shader '{0}' has no GLSL", shader.Name);
				}
				if (shader.Source.Contains("#version"))
				{
					Fail("shader '{0}': no #version line (MonoGame makes a GL 2.1 context; write GLSL 1.10)", shader.Name);
				}
				if (shader.IsVertexShader && !Regex.IsMatch(shader.Source, @"\buniform\s+vec4\s+posFixup\s*;"))
				{
					Fail("vertex shader '{0}' must declare `uniform vec4 posFixup;` and apply it to gl_Position", shader.Name);
				}
				if (!shader.IsVertexShader && shader.Attributes.Count > 0)
				{
					Fail("pixel shader '{0}' cannot have attributes", shader.Name);
				}

				// A declared array must be exactly as large as the buffer's register count; a
				// buffer the shader does not declare is skipped and is also left out of its used
				// list.
				for (int b = 0; b < effect.ConstantBuffers.Count; b++)
				{
					int declared = DeclaredArraySize(shader.Source, effect.ConstantBuffers[b].Name);
					int needed = BufferRegisterCount(effect, effect.ConstantBuffers[b], bufferLayouts[b]);
					if (declared >= 0 && declared != needed)
					{
						Fail("shader '{0}' declares {1}[{2}], the cbuffer holds {3} registers", shader.Name, effect.ConstantBuffers[b].Name, declared, needed);
					}
				}

				HashSet<int> slots = new HashSet<int>();
				foreach (GlslSampler sampler in shader.Samplers)
				{
					int parameter;
					if (!parameterIndex.TryGetValue(sampler.TextureParameter, out parameter) || !effect.Parameters[parameter].IsTexture)
					{
						Fail("shader '{0}': sampler '{1}' names '{2}', which is not a texture parameter", shader.Name, sampler.GlslName, sampler.TextureParameter);
					}
					// HashSet.Add returns false for a slot already taken, so the check rejects a
					// range error and a repeat in the same test; slots are tracked per shader.
					if (sampler.TextureSlot < 0 || sampler.TextureSlot > 15 || !slots.Add(sampler.TextureSlot))
					{
						Fail("shader '{0}': sampler '{1}' has a bad or repeated slot {2}", shader.Name, sampler.GlslName, sampler.TextureSlot);
					}
					if (!Regex.IsMatch(shader.Source, @"\buniform\s+sampler2D\s+" + Regex.Escape(sampler.GlslName) + @"\s*;"))
					{
						Fail("shader '{0}' does not declare `uniform sampler2D {1};`", shader.Name, sampler.GlslName);
					}
				}
				foreach (GlslAttribute attribute in shader.Attributes)
				{
					if (!Declares(shader.Source, "attribute", attribute.GlslName))
					{
						Fail("shader '{0}' does not declare `attribute ... {1};`", shader.Name, attribute.GlslName);
					}
				}
			}
			return index;
		}

		private static void CheckTechniques(GlslEffectDescription effect, Dictionary<string, int> shaderIndex)
		{
			// MonoGame's Effect needs a current technique and every technique needs a pass, so an
			// empty effect or technique is rejected here rather than at load time.
			if (effect.Techniques.Count == 0)
			{
				Fail("the effect has no technique");
			}
			foreach (GlslTechnique technique in effect.Techniques)
			{
				if (technique.Passes.Count == 0)
				{
					Fail("technique '{0}' has no pass", technique.Name);
				}
				foreach (GlslPass pass in technique.Passes)
				{
					CheckPassShader(effect, shaderIndex, technique, pass, pass.VertexShader, true);
					CheckPassShader(effect, shaderIndex, technique, pass, pass.PixelShader, false);
				}
			}
		}

		private static void CheckPassShader(GlslEffectDescription effect, Dictionary<string, int> shaderIndex, GlslTechnique technique, GlslPass pass, string name, bool vertex)
		{
			// A null name is the parser's "-": the pass has no shader of that kind, which is
			// allowed for either kind.
			if (name == null)
			{
				return;
			}
			int s;
			if (!shaderIndex.TryGetValue(name, out s))
			{
				Fail("technique '{0}' pass '{1}': no shader '{2}'", technique.Name, pass.Name, name);
			}
			if (effect.Shaders[s].IsVertexShader != vertex)
			{
				Fail("technique '{0}' pass '{1}': '{2}' is not a {3} shader", technique.Name, pass.Name, name, vertex ? "vertex" : "pixel");
			}
		}

		/// <summary>
		/// Always throws, which is why callers go on after a Fail call as if the failing case could
		/// not reach the following lines, such as the dictionary lookups after an unknown-name
		/// check.
		/// </summary>
		private static void Fail(string format, params object[] args)
		{
			throw new InvalidOperationException(string.Format(format, args));
		}
	}
}
