/*
 * Checks GeometryHelper's copy of a model mesh part into shared vertex, index and triangle lists,
 * its bounding box over triangles, and its line-plane intersection. The two extraction tests build
 * real vertex and index buffers on the fixture's graphics device and run their bodies inside
 * m_gpu.Run. The last two tests need no device.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Geometry;
using Xunit;

namespace MiniGolf.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never use the device
    /// alongside other graphics tests.
    /// </summary>
    [Collection("Graphics")]
    public class GeometryHelperTests
    {
        private readonly GraphicsFixture m_gpu;

        public GeometryHelperTests(GraphicsFixture gpu)
        {
            m_gpu = gpu;
        }

        /// <summary>
        /// The theory runs once for each index size. For sixteen bits the same indices are written
        /// as shorts.
        /// </summary>
        [Theory]
        [InlineData(IndexElementSize.SixteenBits)]
        [InlineData(IndexElementSize.ThirtyTwoBits)]
        public void ExtractModelMeshPartDataReadsOnlyThePartsRangeAndTransformsIt(IndexElementSize indexSize)
        {
            m_gpu.Run(() =>
            {
                GraphicsDevice device = m_gpu.Device;
                // The buffers are shared with another part: it owns the first two vertices and the
                // first three indices (7 would be out of range if read as this part's).
                Vector3[] positions =
                {
                    new Vector3(9, 9, 9), new Vector3(8, 8, 8),
                    new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1),
                };
                // The other part owns the first three indices. With StartIndex 3 this part reads
                // 0,1,2 and 0,2,3.
                int[] allIndices = { 7, 7, 7, 0, 1, 2, 0, 2, 3 };

                VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), positions.Length, BufferUsage.None);
                vb.SetData(positions.Select(p => new VertexPositionNormalTexture(p, Vector3.Up, Vector2.One)).ToArray());
                IndexBuffer ib = new IndexBuffer(device, indexSize, allIndices.Length, BufferUsage.None);
                if (indexSize == IndexElementSize.SixteenBits)
                    ib.SetData(allIndices.Select(i => (short)i).ToArray());
                else
                    ib.SetData(allIndices);
#pragma warning disable CS0618 // the only way to build a part without the content pipeline
                // VertexOffset 2 makes part-local index 0 mean positions[2]. PrimitiveCount 2
                // means six indices are read.
                ModelMeshPart part = new ModelMeshPart
#pragma warning restore CS0618
                {
                    VertexBuffer = vb, IndexBuffer = ib,
                    VertexOffset = 2, StartIndex = 3, NumVertices = 4, PrimitiveCount = 2,
                };
                ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });

                // The scale is applied before the translation, so (1,0,1) becomes (2,0,2) and then
                // (12,0,2).
                Matrix xform = Matrix.CreateScale(2) * Matrix.CreateTranslation(10, 0, 0);
                // An earlier part already put one vertex in the shared list.
                List<Vector3> vertices = new List<Vector3> { new Vector3(5, 5, 5) };
                List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>();
                List<Triangle> triangles = new List<Triangle>();

                GeometryHelper.ExtractModelMeshPartData(mesh, part, ref xform, vertices, indices, triangles);

                // The part's four vertices are appended after the existing one, each transformed,
                // for example (0,0,0) becomes (10,0,0).
                Assert.Equal(new[]
                {
                    new Vector3(5, 5, 5),
                    new Vector3(10, 0, 0), new Vector3(12, 0, 0), new Vector3(12, 0, 2), new Vector3(10, 0, 2),
                }, vertices);
                // Indices point into the shared list, past the earlier part's vertex.
                Assert.Equal(new[] { (1, 2, 3), (1, 3, 4) }, indices.Select(t => (t.m_I0, t.m_I1, t.m_I2)));
                // Local indices 0..3 are shifted by the one vertex already in the list, giving
                // (1,2,3) and (1,3,4).
                Assert.Equal(2, triangles.Count);
                // The second triangle comes from local indices 0,2,3, that is (0,0,0), (1,0,1) and
                // (0,0,1), which transform to (10,0,0), (12,0,2) and (10,0,2).
                Assert.Equal(new Vector3(10, 0, 0), triangles[1].m_v0);
                Assert.Equal(new Vector3(12, 0, 2), triangles[1].m_v1);
                Assert.Equal(new Vector3(10, 0, 2), triangles[1].m_v2);
                // Each triangle keeps a reference to the mesh it came from.
                Assert.All(triangles, t => Assert.Same(mesh, t.m_model_mesh));
            });
        }

        [Fact]
        public void SixteenBitIndicesAbove32767PointAtTheirVertices()
        {
            m_gpu.Run(() =>
            {
                GraphicsDevice device = m_gpu.Device;
                // 40000 vertices, so valid sixteen-bit indices go past 32767. Read as signed
                // shorts, 39999 would be -25537 and 32768 would be -32768.
                VertexPosition[] positions = Enumerable.Range(0, 40000).Select(i => new VertexPosition(new Vector3(i, 0, 0))).ToArray();
                VertexBuffer vb = new VertexBuffer(device, typeof(VertexPosition), positions.Length, BufferUsage.None);
                vb.SetData(positions);
                IndexBuffer ib = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
                ib.SetData(new ushort[] { 39999, 32768, 0 });
#pragma warning disable CS0618 // the only way to build a part without the content pipeline
                ModelMeshPart part = new ModelMeshPart { VertexBuffer = vb, IndexBuffer = ib, NumVertices = positions.Length, PrimitiveCount = 1 };
#pragma warning restore CS0618
                ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
                Matrix xform = Matrix.Identity;
                List<Triangle> triangles = new List<Triangle>();

                // No index list is passed, and only the triangles are checked.
                GeometryHelper.ExtractModelMeshPartData(mesh, part, ref xform, new List<Vector3>(), null, triangles);

                Assert.Equal(new Vector3(39999, 0, 0), triangles[0].m_v0);
                Assert.Equal(new Vector3(32768, 0, 0), triangles[0].m_v1);
            });
        }

        [Fact]
        public void BoundingBoxFromTrianglesCoversEveryVertexOfEveryTriangle()
        {
            List<Triangle> triangles = new List<Triangle>
            {
                new Triangle(new Vector3(0, 0, 0), new Vector3(4, -1, 0), new Vector3(0, 1, 0), null),
                new Triangle(new Vector3(1, 1, 1), new Vector3(2, 5, -2), new Vector3(-3, 0, 6), null),
            };

            // The box is the per-axis minimum and maximum over all six vertices.
            BoundingBox box = GeometryHelper.BoundingBoxFromTriangles(triangles);

            // x -3 comes from (-3,0,6), y -1 from (4,-1,0), and z -2 from (2,5,-2).
            Assert.Equal(new Vector3(-3, -1, -2), box.Min);
            // x 4 comes from (4,-1,0), y 5 from (2,5,-2), and z 6 from (-3,0,6).
            Assert.Equal(new Vector3(4, 5, 6), box.Max);
        }

        [Fact]
        public void IntersectLinePlaneFindsWhereALineMeetsATrianglesPlane()
        {
            // The plane y = 2, from a triangle as the collision grid stores it (normalized plane).
            Triangle t = new Triangle(new Vector3(-1, 2, -1), new Vector3(1, 2, -1), new Vector3(-1, 2, 1), null);
            // From (0,5,0) the line drops 3 in y to reach y = 2. Because x grows as fast as y
            // falls, it meets the plane at (3,2,0).
            Vector3 direction = Vector3.Normalize(new Vector3(1, -1, 0));

            bool meets = GeometryHelper.IntersectLinePlane(t.m_plane, direction, new Vector3(0, 5, 0), out Vector3 point);

            Assert.True(meets);
            // A small tolerance absorbs the float error of the normalized direction and plane.
            Assert.True(Vector3.Distance(new Vector3(3, 2, 0), point) < 1e-4f, $"got {point}");
        }
    }
}
