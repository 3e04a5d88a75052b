/*
 * Value type for one triangle, with its three corners, the plane through them, the mesh it came
 * from and a counter field. The indexer setter and both Transform methods rebuild m_plane from the
 * corners, so the plane follows the vertices whenever they change that way. Edge and the indexer
 * map enum values to fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Helper.Geometry
{
    public struct Triangle
    {
        public enum VERTEX
        {
            V0,
            V1,
            V2,
        };
        public enum EDGES
        {
            /// <summary>
            /// Each edge runs from the second named vertex to the first: v0→v1, v1→v2, v2→v0.
            /// Together the three close the loop and sum to zero.
            /// </summary>
            V10,
            V21,
            V02,
        };

        public Triangle( Vector3 v0, Vector3 v1, Vector3 v2, ModelMesh mm )
        {
            m_v0 = v0;
            m_v1 = v1;
            m_v2 = v2;
            // The plane passes through the three corners in order; swapping two corners flips its
            // normal.
            m_plane = new Plane(m_v0, m_v1, m_v2);
            m_plane.Normalize();
            // Every constructed triangle starts the counter at -1, including copies built by the
            // static Transform.
            m_check_count = -1;
            m_model_mesh = mm;
        }
        public Vector3 Edge( EDGES edge_type ) 
        {
            switch ( edge_type )
            {
                case Triangle.EDGES.V10 : return m_v1 - m_v0;
                case Triangle.EDGES.V21 : return m_v2 - m_v1;
                case Triangle.EDGES.V02 : return m_v0 - m_v2;
                default : throw new Exception(
                    string.Format( "Unhandled edge type : '{0}'", edge_type ));
            }
        }
        public BoundingBox BoundingBox 
        { 
            get 
            { 
                // A new array is allocated on each read, so callers in tight loops may want to
                // keep the box.
                Vector3[] vertices = new Vector3[3];
                vertices[0] = m_v0;
                vertices[1] = m_v1;
                vertices[2] = m_v2;
                return BoundingBox.CreateFromPoints(vertices);
            }
        }
        public Vector3 this[VERTEX vertex]
        {
            get
            {
                switch ( vertex )
                {
                    case Triangle.VERTEX.V0 : return m_v0;
                    case Triangle.VERTEX.V1 : return m_v1;
                    case Triangle.VERTEX.V2 : return m_v2;
                    default : throw new Exception(
                        string.Format( "Unhandled vertex type : '{0}'", vertex ));
                }
            }
            set
            {
                switch ( vertex )
                {
                    case Triangle.VERTEX.V0 : m_v0 = value;
                        break;
                    case Triangle.VERTEX.V1 : m_v1 = value;
                        break;
                    case Triangle.VERTEX.V2 : m_v2 = value;
                        break;
                    default : throw new Exception(
                        string.Format( "Unhandled vertex type : '{0}'", vertex ));
                }
                // Rebuilt after any single vertex write, keeping the plane matched to the corners.
                m_plane = new Plane(m_v0, m_v1, m_v2);
                m_plane.Normalize();
            }
        }
        public void Transform( Matrix transform )
        {
            m_v0 = Vector3.Transform(m_v0, transform);
            m_v1 = Vector3.Transform(m_v1, transform);
            m_v2 = Vector3.Transform(m_v2, transform);
            m_plane = new Plane(m_v0, m_v1, m_v2);
            m_plane.Normalize();
        }
        /// <summary>
        /// Returns a new triangle and leaves the argument unchanged. It keeps the mesh reference
        /// but resets m_check_count to -1, whereas the instance Transform keeps it.
        /// </summary>
        public static Triangle Transform( Triangle triangle, Matrix transform )
        {
            Vector3 v0 = Vector3.Transform(triangle.m_v0, transform);
            Vector3 v1 = Vector3.Transform(triangle.m_v1, transform);
            Vector3 v2 = Vector3.Transform(triangle.m_v2, transform);
            return new Triangle(v0, v1, v2, triangle.m_model_mesh);
        }
        /// <summary>
        /// Writing these fields directly does not update m_plane; only the indexer and Transform
        /// rebuild it.
        /// </summary>
        public Vector3 m_v0;
        public Vector3 m_v1;
        public Vector3 m_v2;
        public Plane m_plane;
        public long m_check_count;
        public ModelMesh m_model_mesh;
    }
}
