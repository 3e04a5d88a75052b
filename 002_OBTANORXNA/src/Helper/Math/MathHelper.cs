using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace OBTANOR.XNA.Helper.Math
{
    /// <summary>
    /// Implement a math utility which contains some auxiliary functions, etc.
    /// </summary>
    class MathHelper
    {
        /// <summary>
        /// Minimum speed constant value
        /// </summary>
        public const float SPEED_MIN_VAL = (0.0001f);

        /// <summary>
        /// Minimum float constant value
        /// </summary>
        public const float FLOAT_MIN_VAL = (1.4e-44f);

        /// <summary>
        /// Calculates the absolute max element value between two vectors.
        /// </summary>
        public static Vector3 AbsMax(Vector3 v0, Vector3 v1)
        {
            // Compares magnitudes per component, so signs are dropped. For example, (-3, 1, 0) and
            // (2, -5, 0) give (3, 5, 0).
            return new Vector3(System.Math.Max(System.Math.Abs(v0.X), System.Math.Abs(v1.X)),
                               System.Math.Max(System.Math.Abs(v0.Y), System.Math.Abs(v1.Y)),
                               System.Math.Max(System.Math.Abs(v0.Z), System.Math.Abs(v1.Z)));
        }

        /// <summary>
        /// Calculates the absolute min element value between two vectors
        /// </summary>
        public static Vector3 AbsMin(Vector3 v0, Vector3 v1)
        {
            return new Vector3(System.Math.Min(System.Math.Abs(v0.X), System.Math.Abs(v1.X)),
                               System.Math.Min(System.Math.Abs(v0.Y), System.Math.Abs(v1.Y)),
                               System.Math.Min(System.Math.Abs(v0.Z), System.Math.Abs(v1.Z)));
        }

        /// <summary>
        /// Calculates the absolute element value of a vector
        /// </summary>
        public static Vector3 Abs(Vector3 v0)
        {
            return new Vector3(System.Math.Abs(v0.X),
                               System.Math.Abs(v0.Y),
                               System.Math.Abs(v0.Z));
        }

        /// <summary>
        /// Clamps a vector between two bounds
        /// </summary>
        public static Vector3 Clamp(Vector3 v, Vector3 minV, Vector3 maxV)
        {
            return new Vector3(Microsoft.Xna.Framework.MathHelper.Clamp(v.X, minV.X, maxV.X),
                               Microsoft.Xna.Framework.MathHelper.Clamp(v.Y, minV.Y, maxV.Y),
                               Microsoft.Xna.Framework.MathHelper.Clamp(v.Z, minV.Z, maxV.Z));
        }

        /// <summary>
        /// One shared generator, so every helper call draws from the same sequence instead of
        /// creating and reseeding a new Random each time.
        /// </summary>
        private static Random m_random = new Random();

        public static Random Random
        {
            get { return m_random;}
        }

        /// <summary>
        /// Calculates a random value between a min an max value
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            // NextDouble is below 1, so the result lies in [min, max). For example, min 2, max 4
            // and a draw of 0.5 give 3.
            return min + (float)m_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Calculates a random value between a min an max value
        /// </summary>
        public static int RandomBetween(int min, int max)
        {
            // Next excludes its upper bound, so adding 1 makes max reachable: RandomBetween(1, 3)
            // yields 1, 2 or 3. With max equal to int.MaxValue, max + 1 wraps to int.MinValue and
            // Next throws because min exceeds it.
            return m_random.Next(min, max + 1);
        }
    }
}
