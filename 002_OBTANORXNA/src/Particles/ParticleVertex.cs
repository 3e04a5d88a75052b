using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// One corner of a camera-facing particle quad. ParticleEffect builds four of these per
    /// particle on the CPU and draws them with BasicEffect. The byte layout must match
    /// VertexDeclaration and SizeInBytes.
    /// </summary>
    internal struct ParticleVertex : IVertexType
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Position 12 + Color 4 + TextureCoordinate 8 = 24 bytes.
        /// </summary>
        public const int SizeInBytes = 24;

        /// <summary>
        /// The usages are the ones BasicEffect reads with TextureEnabled and VertexColorEnabled.
        /// Offsets 0, 12 and 16 follow the field order.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            SizeInBytes,
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),

            new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),

            new VertexElement(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
