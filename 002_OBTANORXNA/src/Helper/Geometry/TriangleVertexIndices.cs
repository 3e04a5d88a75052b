/*
 * Holds the three vertex indices of one triangle as public fields.
 */
using System;

namespace OBTANOR.XNA.Helper.Geometry
{
	public struct TriangleVertexIndices
	{
		public Int32 m_I0, m_I1, m_I2;
		public TriangleVertexIndices(Int32 i0, Int32 i1, Int32 i2)
		{
			m_I0 = i0;
			m_I1 = i1;
			m_I2 = i2;
		}
	}
}
