/*
 * Checks how the ball meets terrain. BallCollisionTests builds a level from in-memory meshes,
 * makes one 10 ms collision step and checks hits, collision type, position and speed.
 * CollisionGridTests calls CollisionGrid.CheckCollisions directly, with no level or ball.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Level;
using Xunit;

namespace MiniGolf.Tests
{
    /// <summary>
    /// The ball against a terrain, through the same calls the level's physics thread makes:
    /// SphereModel.UpdateCollisions on a level whose collidable model is a ModelEx built from an
    /// in-memory model (ModelData extracts the triangles, ModelEx builds the collision grid).
    /// </summary>
    [Collection("Graphics")]
    public class BallCollisionTests
    {
        /// <summary>
        /// Used both as the ball's bounding-sphere radius and in expected positions: a centre at y
        /// = 0.5 touches the floor at y = 0.
        /// </summary>
        private const float Radius = 0.5f;
        /// <summary>
        /// At this step length a speed of 20 units per second moves the ball 0.2 units.
        /// </summary>
        private const long StepMs = 10;
        /// <summary>
        /// Set as the level's mass-dependent force in the tests where the ball should fall onto the
        /// floor.
        /// </summary>
        private static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);

        /// <summary>
        /// The base level is built with nulls and loads no models. The setters write its protected
        /// fields, so a test can supply the collidable model, forces and impulse speed directly.
        /// </summary>
        private sealed class TestLevel : Level
        {
            public TestLevel(GraphicsDeviceManager graphics) : base(null, graphics, null, null) { }
            protected override void LoadAllModels() { }
            public void AddCollidable(ModelEx model) { m_collidableModels.Add(model); }
            public Vector3 Forces { set { m_mass_dependent_forces = value; } }
            public Vector3 Impulse { set { m_impulses_speed = value; } }
        }

        /// <summary>
        /// Each test body runs inside m_gpu.Run, using this fixture's device and graphics manager.
        /// </summary>
        private readonly GraphicsFixture m_gpu;

        public BallCollisionTests(GraphicsFixture gpu)
        {
            m_gpu = gpu;
        }

        // Floor at y = 0 over x, z in [-5, 5], visible side up.
        private ModelMesh Floor()
        {
            return TestModels.Quad(m_gpu.Device, "FLOOR",
                new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5));
        }

        // Wall in the plane x = 1, visible side facing -x (the play area is at x < 1).
        private ModelMesh Wall()
        {
            return TestModels.Quad(m_gpu.Device, "WALL",
                new Vector3(1, 4, -5), new Vector3(1, 4, 5), new Vector3(1, 0, 5), new Vector3(1, 0, -5));
        }

        /// <summary>
        /// The mesh's ModelMeshEx tag only exists once ModelData has been built, so the extra flags
        /// are ORed in after that. The placement matrix goes to Init, and the floor test shows it
        /// moves the collision geometry.
        /// </summary>
        private TestLevel LevelWith(ModelMesh mesh, ModelMeshEx.TYPE extraFlags, Matrix placement)
        {
            GraphicsDevice device = m_gpu.Device;
            TestLevel level = new TestLevel(m_gpu.Graphics);
            ModelData data = new ModelData(new TestModels.InMemoryContent(TestModels.Model(device, mesh)),
                device, null, null, null, "terrain", true);
            // ModelData tags each mesh with a ModelMeshEx; the flags are read at collision time.
            ((ModelMeshEx)mesh.Tag).m_type |= extraFlags;
            ModelEx terrain = new ModelEx(level);
            terrain.Init(m_gpu.Graphics, data, placement);
            level.AddCollidable(terrain);
            return level;
        }

        private SphereModel Ball(Level level, Vector3 position)
        {
            GraphicsDevice device = m_gpu.Device;
            // The ball mesh has no parts; it carries only a bounding sphere of Radius at the
            // origin.
            ModelMesh sphere = new ModelMesh(device, new List<ModelMeshPart>())
            {
                Name = "SPHERE",
                BoundingSphere = new BoundingSphere(Vector3.Zero, Radius),
            };
            ModelData data = new ModelData(new TestModels.InMemoryContent(TestModels.Model(device, sphere)),
                device, null, null, null, "ball", false);
            SphereModel ball = new SphereModel(level);
            ball.Init(m_gpu.Graphics, data, Matrix.Identity);
            // Set after Init, so the start position is the one given here and not the identity
            // placement.
            ball.Position = position;
            return ball;
        }

        /// <summary>
        /// The type is reset to NONE before each call because UpdateCollisions updates it by
        /// reference. The bool it returns is what the tests read as whether a collision happened.
        /// </summary>
        private static bool Step(Level level, SphereModel ball, List<CollisionHit> hits, out ModelEx.COLLISION_TYPE type)
        {
            type = ModelEx.COLLISION_TYPE.NONE;
            return ball.UpdateCollisions(level, hits, 0, StepMs, ref type);
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // A tolerance of 1e-4 absorbs float rounding in the pushback.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void BallRestingOnTheFloorTouchesItIsPushedBackOutAndBouncesUp()
        {
            m_gpu.Run(() =>
            {
                // A centre at y = Radius rests exactly on the floor, so gravity pushes it in
                // during the step.
                TestLevel level = LevelWith(Floor(), 0, Matrix.Identity);
                level.Forces = Gravity;
                SphereModel ball = Ball(level, new Vector3(1, Radius, -2));
                List<CollisionHit> hits = new List<CollisionHit>();

                Assert.True(Step(level, ball, hits, out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.INTERNAL, type);
                // One floor triangle under the ball, reported once whatever the cells it spans.
                CollisionHit hit = Assert.Single(hits);
                // The contact lies straight below the centre at (1, -2).
                AssertNear(new Vector3(1, 0, -2), hit.m_contact_point);
                // Gravity moved it into the floor; the pushback along the normal undoes that.
                AssertNear(new Vector3(1, Radius, -2), ball.Position);
                Assert.True(ball.V.Y > 0, $"vertical speed after the bounce: {ball.V.Y}");
            });
        }

        [Fact]
        public void ModelBoundingBoxCoversItsMeshesAwayFromTheOrigin()
        {
            m_gpu.Run(() =>
            {
                ModelMesh mesh = TestModels.Quad(m_gpu.Device, "FLOOR",
                    new Vector3(2, 1, 2), new Vector3(4, 1, 2), new Vector3(4, 1, 4), new Vector3(2, 1, 4));
                ModelData data = new ModelData(new TestModels.InMemoryContent(TestModels.Model(m_gpu.Device, mesh)),
                    m_gpu.Device, null, null, null, "terrain", true);

                // The quad is flat, so the box's minimum and maximum y are both 1.
                Assert.Equal(new BoundingBox(new Vector3(2, 1, 2), new Vector3(4, 1, 4)), data.BoundingBox);
            });
        }

        [Fact]
        public void FloorPlacedByATransformCollidesWhereItIsPlaced()
        {
            m_gpu.Run(() =>
            {
                // The translation lifts the floor to y = 1, so the contact is at (1, 1, -2) and
                // the resting centre at 1 + Radius.
                TestLevel level = LevelWith(Floor(), 0, Matrix.CreateTranslation(0, 1, 0));
                level.Forces = Gravity;
                SphereModel ball = Ball(level, new Vector3(1, 1 + Radius, -2));
                List<CollisionHit> hits = new List<CollisionHit>();

                Assert.True(Step(level, ball, hits, out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.INTERNAL, type);
                AssertNear(new Vector3(1, 1, -2), hits[0].m_contact_point);
                AssertNear(new Vector3(1, 1 + Radius, -2), ball.Position);
            });
        }

        [Fact]
        public void BallMovingIntoTheVisibleSideOfAWallIsStoppedAndBouncesBack()
        {
            m_gpu.Run(() =>
            {
                TestLevel level = LevelWith(Wall(), 0, Matrix.Identity);
                level.Impulse = new Vector3(20, 0, 0); // 0.2 units in one 10 ms step
                // The right side starts at 0.4 + 0.5 = 0.9. After a 0.2 move it would reach 1.1,
                // past the wall at x = 1, so the ball is pushed back to 1 - 0.5 = 0.5.
                SphereModel ball = Ball(level, new Vector3(0.4f, 2, 0));
                List<CollisionHit> hits = new List<CollisionHit>();

                Assert.True(Step(level, ball, hits, out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.INTERNAL, type);
                // It ends touching the wall, not inside it, and moving away.
                AssertNear(new Vector3(1 - Radius, 2, 0), ball.Position);
                Assert.True(ball.V.X < 0, $"speed along x after the bounce: {ball.V.X}");
            });
        }

        [Fact]
        public void AMeshImpulseKicksTheBallOutLikeABumper()
        {
            m_gpu.Run(() =>
            {
                float[] speeds = new float[2];
                float mass = 0;
                // The same wall hit runs twice with a fresh level and ball each time, first with a
                // mesh impulse of 0 and then 0.05. Only that impulse differs between the two
                // speeds.
                for (int i = 0; i < 2; ++i)
                {
                    ModelMesh wall = Wall();
                    TestLevel level = LevelWith(wall, 0, Matrix.Identity);
                    ((ModelMeshEx)wall.Tag).m_impulse = i == 0 ? 0 : 0.05f;
                    level.Impulse = new Vector3(20, 0, 0);
                    SphereModel ball = Ball(level, new Vector3(0.4f, 2, 0));
                    Step(level, ball, new List<CollisionHit>(), out ModelEx.COLLISION_TYPE type);
                    speeds[i] = ball.V.X;
                    // Mass comes from the ball itself and is needed to turn the 0.05 impulse into
                    // a change of speed.
                    mass = ball.Mass;
                }
                // The bounce gains the impulse over the ball's mass, along the wall's normal (-x).
                Assert.Equal(speeds[0] - 0.05f / mass, speeds[1], 3);
            });
        }

        [Fact]
        public void BallMovingIntoTheBackOfAWallPassesThrough()
        {
            m_gpu.Run(() =>
            {
                TestLevel level = LevelWith(Wall(), 0, Matrix.Identity);
                level.Impulse = new Vector3(-20, 0, 0);
                // Coming from x = 1.3 toward -x, the ball meets the wall's back side. It makes no
                // contact and moves the full 0.2, to 1.1.
                SphereModel ball = Ball(level, new Vector3(1.3f, 2, 0));
                List<CollisionHit> hits = new List<CollisionHit>();

                Assert.False(Step(level, ball, hits, out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.NONE, type);
                Assert.Empty(hits);
                AssertNear(new Vector3(1.1f, 2, 0), ball.Position);
            });
        }

        [Fact]
        public void BallOverlappingOnlyTheEdgeOfTheFloorIsNotAContact()
        {
            m_gpu.Run(() =>
            {
                TestLevel level = LevelWith(Floor(), 0, Matrix.Identity);
                level.Forces = Gravity;
                // The sphere reaches over the edge at x = 5, but the point below its centre is off
                // the floor.
                SphereModel ball = Ball(level, new Vector3(5.3f, 0.3f, 0));
                List<CollisionHit> hits = new List<CollisionHit>();

                // The sphere reaches x = 4.8, over the floor, yet no contact is reported. With
                // nothing holding it, the ball ends below its start height.
                Assert.False(Step(level, ball, hits, out ModelEx.COLLISION_TYPE type));

                Assert.Empty(hits);
                Assert.True(ball.Position.Y < 0.3f, $"height after the step: {ball.Position.Y}");
            });
        }

        [Fact]
        public void BallTouchingATargetMeshIsReportedAsTarget()
        {
            m_gpu.Run(() =>
            {
                // The TARGET flag on the floor mesh turns the contact type from INTERNAL into
                // TARGET.
                TestLevel level = LevelWith(Floor(), ModelMeshEx.TYPE.TARGET, Matrix.Identity);
                level.Forces = Gravity;
                SphereModel ball = Ball(level, new Vector3(1, Radius, -2));

                Assert.True(Step(level, ball, new List<CollisionHit>(), out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.TARGET, type);
            });
        }

        [Fact]
        public void BallTouchingAnOutOfBoundsMeshIsExternalLimitsAndTheStepIsNotApplied()
        {
            m_gpu.Run(() =>
            {
                TestLevel level = LevelWith(Floor(), ModelMeshEx.TYPE.OUT_OF_BOUNDS, Matrix.Identity);
                // A 0.2 drop from 0.55 would put the centre at 0.35, below Radius and inside the
                // floor. The OUT_OF_BOUNDS flag makes the type EXTERNAL_LIMITS, and the ball keeps
                // its start position with zero speed.
                level.Impulse = new Vector3(0, -20, 0);
                Vector3 start = new Vector3(1, 0.55f, -2);
                SphereModel ball = Ball(level, start);

                Assert.True(Step(level, ball, new List<CollisionHit>(), out ModelEx.COLLISION_TYPE type));

                Assert.Equal(ModelEx.COLLISION_TYPE.EXTERNAL_LIMITS, type);
                Assert.Equal(start, ball.Position);
                Assert.Equal(Vector3.Zero, ball.V);
            });
        }
    }

    /// <summary>
    /// These grids are built and queried without a graphics device; the test mesh is given a null
    /// device.
    /// </summary>
    public class CollisionGridTests
    {
        [Fact]
        public void SphereNotFullyInsideTheLimitsBoxIsExternalLimits()
        {
            BoundingBox box = new BoundingBox(new Vector3(-1), new Vector3(1));
            // Both boxes passed here are the cube from -1 to 1.
            CollisionGrid grid = new CollisionGrid(2, 2, 2, box, box);
            List<CollisionHit> hits = new List<CollisionHit>();
            CollisionGrid.COLLISION_TYPE type = CollisionGrid.COLLISION_TYPE.NONE;
            // The centre is inside the box, the top of the sphere is not.
            BoundingSphere sphere = new BoundingSphere(new Vector3(0, 0.8f, 0), 0.5f);

            // The sphere's top is at 0.8 + 0.5 = 1.3, above the box's 1. The call returns true
            // with EXTERNAL_LIMITS and adds no hits.
            bool hit = grid.CheckCollisions(new Vector3(0, 0.7f, 0), sphere, hits, ref type,
                Vector3.One, Vector3.Zero, Matrix.Identity);

            Assert.True(hit);
            Assert.Equal(CollisionGrid.COLLISION_TYPE.EXTERNAL_LIMITS, type);
            Assert.Empty(hits);
        }

        [Fact]
        public void GridBuiltByStepsCollidesWithATriangleInTheRemainderAtItsMaxSide()
        {
            // Steps of 1 over x 0..2.5; a floor triangle at y 0.5 in x 2.1..2.4, past the two whole
            // steps, visible side up.
            CollisionGrid grid = new CollisionGrid(1f, 1f, 1f, new BoundingBox(Vector3.Zero, new Vector3(2.5f, 1, 1)),
                new BoundingBox(new Vector3(-10), new Vector3(10)));
            // Collision reads flags from the mesh's ModelMeshEx tag, so even a bare mesh needs
            // one.
            ModelMesh mesh = new ModelMesh(null, new List<ModelMeshPart>()) { Tag = new ModelMeshEx() };
            grid.Add(new Triangle(new Vector3(2.1f, 0.5f, 0.1f), new Vector3(2.4f, 0.5f, 0.1f), new Vector3(2.1f, 0.5f, 0.4f), mesh));
            List<CollisionHit> hits = new List<CollisionHit>();
            CollisionGrid.COLLISION_TYPE type = CollisionGrid.COLLISION_TYPE.NONE;

            // Steps of 1 over 0 to 2.5 leave a last strip from 2 to 2.5. The point (2.2, 0.2) lies
            // inside the triangle, since 0.1 + 0.1 < 0.3. The sphere spans y 0.4 to 0.8, crossing
            // the triangle's plane at 0.5.
            grid.CheckCollisions(new Vector3(2.2f, 0.9f, 0.2f), new BoundingSphere(new Vector3(2.2f, 0.6f, 0.2f), 0.2f),
                hits, ref type, Vector3.One, Vector3.Zero, Matrix.Identity);

            // Exactly one hit means the triangle was stored in the strip past the last whole step
            // and found there.
            Assert.Single(hits);
        }
    }
}
