// What a .glfx file describes, once parsed (GlslEffectParser) and before it is packed into
// MonoGame's MGFX effect format (MgfxPacker): parameters, the GLSL uniform arrays ("constant
// buffers") that carry them, shaders with their samplers and vertex attributes, and techniques
// with their passes. A model processor can also fill one of these in code and hand it to
// MgfxPacker directly.

using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace MiniGolf.Pipeline.GlslEffect
{
	/// <summary>The parameter types a .glfx file can declare.</summary>
	public enum GlslParameterKind
	{
		Bool,
		Int,
		Float,
		Float2,
		Float3,
		Float4,
		/// <summary>A full matrix: 4 registers, register i = column i of the XNA matrix.</summary>
		Float4x4,
		/// <summary>An affine matrix: 3 registers, columns 1..3 of the XNA matrix (column 4 taken as 0,0,0,1).</summary>
		Float4x3,
		Texture2D,
	}

	/// <summary>One effect parameter (what Effect.Parameters["Name"] returns).</summary>
	public sealed class GlslParameter
	{
		public string Name;
		public GlslParameterKind Kind;

		/// <summary>0 for a single value, else the number of array elements.</summary>
		public int ArrayCount;

		/// <summary>
		/// Default values, one element after the other, each element in the order the runtime keeps
		/// it (for matrices: register after register). Null means zeros.
		/// </summary>
		public float[] Defaults;

		public bool IsTexture { get { return Kind == GlslParameterKind.Texture2D; } }

		/// <summary>Floats per element (rows × columns); 0 for a texture.</summary>
		public int ValuesPerElement
		{
			get { return Rows * Columns; }
		}

		/// <summary>vec4 registers one element takes in a constant buffer.</summary>
		public int RegistersPerElement
		{
			get
			{
				switch (Kind)
				{
					case GlslParameterKind.Float4x4: return 4;
					case GlslParameterKind.Float4x3: return 3;
					case GlslParameterKind.Texture2D: return 0;
					default: return 1;
				}
			}
		}

		/// <summary>vec4 registers the whole parameter takes.</summary>
		public int RegisterCount
		{
			get { return RegistersPerElement * (ArrayCount > 0 ? ArrayCount : 1); }
		}

		public EffectParameterClass Class
		{
			get
			{
				switch (Kind)
				{
					case GlslParameterKind.Bool:
					case GlslParameterKind.Int:
					case GlslParameterKind.Float: return EffectParameterClass.Scalar;
					case GlslParameterKind.Float2:
					case GlslParameterKind.Float3:
					case GlslParameterKind.Float4: return EffectParameterClass.Vector;
					case GlslParameterKind.Float4x4:
					case GlslParameterKind.Float4x3: return EffectParameterClass.Matrix;
					default: return EffectParameterClass.Object;
				}
			}
		}

		public EffectParameterType Type
		{
			get
			{
				switch (Kind)
				{
					case GlslParameterKind.Bool: return EffectParameterType.Bool;
					case GlslParameterKind.Int: return EffectParameterType.Int32;
					case GlslParameterKind.Texture2D: return EffectParameterType.Texture2D;
					default: return EffectParameterType.Single;
				}
			}
		}

		public int Rows
		{
			get
			{
				switch (Kind)
				{
					case GlslParameterKind.Float4x4:
					case GlslParameterKind.Float4x3: return 4;
					case GlslParameterKind.Texture2D: return 0;
					default: return 1;
				}
			}
		}

		public int Columns
		{
			get
			{
				switch (Kind)
				{
					case GlslParameterKind.Float2: return 2;
					case GlslParameterKind.Float3:
					case GlslParameterKind.Float4x3: return 3;
					case GlslParameterKind.Float4:
					case GlslParameterKind.Float4x4: return 4;
					case GlslParameterKind.Texture2D: return 0;
					default: return 1;
				}
			}
		}
	}

	/// <summary>
	/// A GLSL uniform array `uniform vec4 Name[N];` that MonoGame uploads whole with glUniform4fv,
	/// and the parameters it holds, each at a register (vec4) index.
	/// </summary>
	public sealed class GlslConstantBuffer
	{
		public string Name;
		public readonly List<KeyValuePair<string, int>> Members = new List<KeyValuePair<string, int>>();
	}

	/// <summary>Binds a GLSL sampler uniform to a texture parameter and a texture unit.</summary>
	public sealed class GlslSampler
	{
		public string GlslName;
		public string TextureParameter;
		public int TextureSlot;

		/// <summary>Sampler state set by the pass on its slot; null leaves the device's state alone.</summary>
		public SamplerState State;
	}

	/// <summary>A vertex shader input: GLSL attribute name and the vertex element it reads.</summary>
	public sealed class GlslAttribute
	{
		public string GlslName;
		public VertexElementUsage Usage;
		public int UsageIndex;
	}

	public sealed class GlslShader
	{
		public string Name;
		public bool IsVertexShader;
		public string Source;
		public readonly List<GlslSampler> Samplers = new List<GlslSampler>();
		public readonly List<GlslAttribute> Attributes = new List<GlslAttribute>();
	}

	public sealed class GlslPass
	{
		public string Name;

		/// <summary>Shader names; null means none (a pass without a vertex shader keeps the one
		/// already on the device, e.g. SpriteBatch's).</summary>
		public string VertexShader;
		public string PixelShader;

		/// <summary>Blend state the pass sets; null leaves the device's state alone.</summary>
		public BlendState Blend;
	}

	public sealed class GlslTechnique
	{
		public string Name;
		public readonly List<GlslPass> Passes = new List<GlslPass>();
	}

	/// <summary>A whole effect.</summary>
	public sealed class GlslEffectDescription
	{
		public readonly List<GlslParameter> Parameters = new List<GlslParameter>();
		public readonly List<GlslConstantBuffer> ConstantBuffers = new List<GlslConstantBuffer>();
		public readonly List<GlslShader> Shaders = new List<GlslShader>();
		public readonly List<GlslTechnique> Techniques = new List<GlslTechnique>();
	}
}
