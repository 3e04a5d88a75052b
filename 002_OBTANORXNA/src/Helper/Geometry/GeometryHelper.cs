/*
 * Static geometry helpers: plane projection, distance and line intersection, point-in-triangle
 * testing, box building, and pulling triangles out of XNA model mesh parts. The plane routines
 * negate the XNA Plane's normal on their own copy, so the plane reads as n'·x = D rather than
 * Normal·x + D = 0. ExtractModelMeshPartData appends into lists the caller owns, so several parts
 * can be gathered into one vertex list with matching index offsets. BoundingBoxFromTriangles can
 * then bound the resulting triangle list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MathHelper = OBTANOR.XNA.Helper.Math.MathHelper;

namespace OBTANOR.XNA.Helper.Geometry
{
    public class GeometryHelper
    {
        /// <summary>
        /// Swaps values per axis so Min holds the smaller and Max the larger; e.g. Min (2,0,5), Max
        /// (1,3,4) becomes Min (1,0,4), Max (2,3,5).
        /// </summary>
        public static BoundingBox Normalize( BoundingBox bb ) 
        {
            return new BoundingBox(Vector3.Min(bb.Min, bb.Max), Vector3.Max(bb.Min, bb.Max));
        }

        // Returns the closest point within given plane given point
        public static Vector3 ClosestPtPointPlane(Vector3 q, Plane p)
        {
            // Plane is a struct passed by value, so negating the normal touches only this copy.
            // Nothing divides by the normal's length, so the result lies on the plane only for a
            // unit normal.
            p.Normal *= -1.0f;
            float t = Vector3.Dot(p.Normal, q) - p.D;
            return q - t * p.Normal;
        }

        // Returns true if given point p is in the triangle defined by a, b and c
        public static bool PointInTriangle(Vector3 p,  Vector3 a, Vector3 b, Vector3 c)
        {
            // With p moved to the origin, the three cross products all point the same way when p
            // is inside. A negative dot between two of them puts p outside an edge, and points on
            // an edge give zero and count as inside.
            a -= p;
            b -= p;
            c -= p;
            Vector3 u = Vector3.Cross(b, c);
            Vector3 v = Vector3.Cross(c, a);
            if (Vector3.Dot(u, v) < 0.0f)
                return false;
            Vector3 w = Vector3.Cross(a, b);
            if (Vector3.Dot(u, w) < 0.0f)
                return false;
            return true;
        }

        // Returns the signed distance between point q and plane p
        // p.Normal must be normalized!
        public static float DistPointPlane(Vector3 q, Plane p)
        {
            // Worked case: Normal (0,1,0), D = -2 (the plane y = 2), q = (0,5,0) gives (-5 + 2) /
            // 1 = -3, so points on the side the XNA Normal faces come out negative.
            p.Normal *= -1.0f;
            return (Vector3.Dot(p.Normal, q) - p.D) /
            Vector3.Dot(p.Normal, p.Normal);
        }

        public static bool IntersectLinePlane(Plane p, Vector3 lineDir, Vector3 linePoint, out Vector3 intersectPoint)
        {
            p.Normal *= -1.0f;
            p.Normal.Normalize();

            // dp1 is the line's rate along the normal. Near zero the line is parallel: it either
            // lies in the plane (dp2 equals D within tolerance, and linePoint is returned) or
            // misses it.
            float dp1 = Vector3.Dot(p.Normal, lineDir);
            float dp2 = Vector3.Dot(p.Normal, linePoint);

            if (System.Math.Abs(dp1) < MathHelper.FLOAT_MIN_VAL)
            {
                if (System.Math.Abs(dp2 - p.D) < MathHelper.FLOAT_MIN_VAL)
                {
                    intersectPoint = linePoint;
                    return true;
                }
                else
                {
                    intersectPoint = Vector3.Zero;
                    return false;
                }
            }
            else
            {
                // Solves n'·(linePoint + t·lineDir) = D; lineDir need not be unit length and t may
                // be negative. Example: plane y = 2, linePoint at the origin, lineDir (0,1,0)
                // gives dp1 = -1, dp2 = 0, t = 2, point (0,2,0).
                float dist = (p.D - dp2) / dp1;
                intersectPoint = linePoint + dist * lineDir;
                return true;
            }
        }
        public static BoundingBox BoundingBoxFromTriangles( List<Triangle> triangles )
        {
            BoundingBox bb;
            bb = new BoundingBox();
            // An empty list gives both corners at the zero vector. Seeding from a real vertex
            // keeps the origin out of the box otherwise.
            if (triangles.Count == 0) return bb;
            bb.Min = triangles[0].m_v0;
            bb.Max = triangles[0].m_v0;
            foreach (Triangle triangle in triangles)
            {
                for (Triangle.VERTEX vertex = Triangle.VERTEX.V0; vertex <= Triangle.VERTEX.V2; vertex++)
                {
                    bb.Min = Vector3.Min(triangle[vertex], bb.Min);
                    bb.Max = Vector3.Max(triangle[vertex], bb.Max);
                }
            }
            return bb;
        }
        public static Matrix GetAbsoluteTransform( ModelBone bone )
        {
            if (bone == null) return Matrix.Identity;
            // Recurses to the root, whose null parent adds Identity. The local transform comes
            // first because XNA matrices act on row vectors.
            return bone.Transform * GetAbsoluteTransform(bone.Parent);
        }
        public static void ExtractModelMeshPartData( ModelMesh mm, ModelMeshPart mmp, ref Matrix xform, 
            List<Vector3> vertices, List<TriangleVertexIndices> indices, List<Triangle> triangle_list )
        {
            // Read before appending, so this part's indices can be shifted into the caller's
            // combined vertex list.
            int preVerticesCount = vertices.Count;
            Vector3[] _vertices = new Vector3[mmp.NumVertices];
            int vertexStride = mmp.VertexBuffer.VertexDeclaration.VertexStride;
            // The byte offset is VertexOffset times the stride, and the first 12 bytes of each
            // vertex are taken as the position.
            mmp.VertexBuffer.GetData(mmp.VertexOffset * vertexStride, _vertices, 0, mmp.NumVertices, vertexStride);
            for (int i = 0; i != _vertices.Length; ++i)
            {
                Vector3.Transform(ref _vertices[i], ref xform, out _vertices[i]);
            }
            vertices.AddRange( _vertices );
            TriangleVertexIndices[] concatinatedIndices = new TriangleVertexIndices[mmp.PrimitiveCount];
            switch (mmp.IndexBuffer.IndexElementSize)
            {
                case IndexElementSize.SixteenBits:
                    ushort[] shortIndices = new ushort[mmp.PrimitiveCount * 3];
                    mmp.IndexBuffer.GetData(mmp.StartIndex * 2, shortIndices, 0, mmp.PrimitiveCount * 3);
                    for (int i = 0; i != concatinatedIndices.Length; ++i)
                    {
                        // The stored indices are shifted by preVerticesCount, while each Triangle
                        // uses the unshifted values on the local, already transformed array.
                        concatinatedIndices[i] = new TriangleVertexIndices(shortIndices[(i * 3) + 0] + preVerticesCount, 
                            shortIndices[(i * 3) + 1] + preVerticesCount, shortIndices[(i * 3) + 2] + preVerticesCount);

                        triangle_list.Add( new Triangle( _vertices[shortIndices[(i * 3) + 0]],
                            _vertices[shortIndices[(i * 3) + 1]], _vertices[shortIndices[(i * 3) + 2]], mm) );
                    }
                    break;
                case IndexElementSize.ThirtyTwoBits:
                    int[] intIndices = new int[mmp.PrimitiveCount * 3];
                    mmp.IndexBuffer.GetData(mmp.StartIndex * 4, intIndices, 0, mmp.PrimitiveCount * 3);
                    for (int i = 0; i != concatinatedIndices.Length; ++i)
                    {
                        concatinatedIndices[i] = new TriangleVertexIndices(intIndices[(i * 3) + 0] + preVerticesCount,
                            intIndices[(i * 3) + 1] + preVerticesCount, intIndices[(i * 3) + 2] + preVerticesCount);
                        triangle_list.Add(new Triangle(_vertices[intIndices[(i * 3) + 0]],
                            _vertices[intIndices[(i * 3) + 1]], _vertices[intIndices[(i * 3) + 2]], mm));
                    }
                    break;
                default:
                    throw new Exception(string.Format("Model uses '{0}' indices size, which are not supported.", 
                        mmp.IndexBuffer.IndexElementSize.ToString()));
            }
            // indices may be null; vertices and triangle_list must not be.
            if (indices != null)
                indices.AddRange( concatinatedIndices );
        }
    }
}
