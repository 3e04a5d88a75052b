using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Generic;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// One particle vertex. The byte layout must match VertexElements and SizeInBytes.
    /// </summary>
    internal struct ParticleVertex
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Position 12 + Velocity 12 + Color 4 + Time 4 = 32 bytes.
        /// </summary>
        public const int SizeInBytes = 32;

        /// <summary>
        /// Velocity is declared with Normal usage and Time with TextureCoordinate usage. The shader
        /// reads them under those semantics. Offsets 0, 12, 24 and 28 follow the field order.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3,
                              VertexElementMethod.Default, VertexElementUsage.Position, 0),

            new VertexElement(0, 12, VertexElementFormat.Vector3,
                              VertexElementMethod.Default, VertexElementUsage.Normal, 0),

            new VertexElement(0, 24, VertexElementFormat.Color,
                              VertexElementMethod.Default, VertexElementUsage.Color, 0),

            new VertexElement(0, 28, VertexElementFormat.Single,
                              VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
