using Microsoft.Xna.Framework;
using OBTANOR.XNA.Helper.Geometry;

namespace OBTANOR.XNA.Collisions
{
	public struct CollisionHit
	{
	    public Triangle m_triangle; // original triangle representation
        public Vector3 m_contact_point; // contact point between triangle and sphere
        public float m_depth; // penetration depth

        /// <summary>
        /// Depth starts at 0. Transform only scales it, so a nonzero depth must be set on the field
        /// directly.
        /// </summary>
        public CollisionHit(Triangle triangle, Vector3 contact_point)
        {
            m_triangle = triangle;
            m_contact_point = contact_point;
            m_depth = 0;
        }
        // Transform coordinates
        public void Transform(Matrix transform)
        {
            // decompose transform to see if we need to scale the depth
            Vector3 scale, translation; 
            Quaternion rotation;
            transform.Decompose(out scale, out rotation, out translation);
            // Sphere depth is moved by sphere radius_transformed into the plane normal direction, respectively
            // the opposite direction.
            // -> depth has to be scaled by the normal vector length in the current space to get the correct depth
            Vector3 normal = Vector3.Transform(m_triangle.m_plane.Normal, Matrix.CreateScale(scale));
            m_depth *= normal.Length();
            m_contact_point = Vector3.Transform(m_contact_point, transform);
            m_triangle.Transform(transform);
        }
    }
}
