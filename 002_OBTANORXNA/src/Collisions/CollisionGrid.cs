/*
 * Indexes triangles for collision queries by splitting a box into a uniform 3D array of cells. Add
 * files each triangle into every cell its bounds touch, and the two CheckCollisions overloads test
 * either a moving sphere or a segment against the triangles in the cells their motion covers.
 * Query inputs are mapped into the grid's local space through the inverse of a scale, rotation and
 * translation, and recorded hits are mapped back with the forward transform. Each query first
 * checks the probe against a separate limits box and returns early when it is out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Helper;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Level;

namespace OBTANOR.XNA.Collisions
{
    public class CollisionGrid
    {
        /// <summary>
        /// One cell: its axis-aligned box in grid space and the triangles filed into it. Reading a
        /// cell from m_grid copies the struct, but the list is a shared reference, so changes made
        /// to the list through a copy reach the grid.
        /// </summary>
        protected struct CollisionBox
        {
            public BoundingBox m_bounding_box;
            public List<Triangle> m_triangle_list;
            public CollisionBox(BoundingBox bounding_box, List<Triangle> triangle_list)
            {
                m_bounding_box = bounding_box;
                m_triangle_list = triangle_list;
            }
        }
        /// <summary>
        /// Indexed [x, y, z]; Init makes each dimension at least one.
        /// </summary>
        protected CollisionBox[,,] m_grid;
        /// <summary>
        /// Gate checked before any cell is scanned. It is independent of m_bounding_box, which only
        /// lays out the cells.
        /// </summary>
        protected BoundingBox m_limits_bounding_box = new BoundingBox();
        public float MaxStepFactor
        {
            get { return m_max_step_factor; }
            set { m_max_step_factor = value; }
        }
        /// <summary>
        /// Largest cell edge times MaxStepFactor; steps 2, 4 and 1 with the default factor 0.5 give
        /// 2.
        /// </summary>
        public float MaxStep
        {
            get { return m_max_step * m_max_step_factor; }
        }
        public BoundingBox BoundingBox
        {
            get { return m_bounding_box; }
        }
        public BoundingBox LimitsBoundingBox
        {
            get { return m_limits_bounding_box; }
            set { m_limits_bounding_box = value; }
        }

        protected BoundingBox m_bounding_box = new BoundingBox();
        protected Vector3 m_step = new Vector3();
        protected Vector3 m_inv_step = new Vector3();
        protected float m_max_step;

        protected float m_max_step_factor = 0.5f;
        /// <summary>
        /// Query counter, raised at the start of each CheckCollisions so stamps left on triangles
        /// by earlier queries stop matching.
        /// </summary>
        protected long m_check_count;

        /// <summary>
        /// Queries reset this to NONE and set EXTERNAL_LIMITS when the probe is outside the limits
        /// box or hits an out-of-bounds mesh; only the segment query sets INTERNAL.
        /// </summary>
        public enum COLLISION_TYPE
        {
            NONE,
            EXTERNAL_LIMITS,
            INTERNAL,
            // Ground raised over or sunken under a probe; no query of this grid reports them
            RAISED,
            SUNKEN,
        }

        public CollisionGrid(int division_x, int division_y, int division_z, BoundingBox bounding_box, BoundingBox limits_bounding_box)
        {
            this.InitByDivision(division_x, division_y, division_z, bounding_box, limits_bounding_box);
        }
        public CollisionGrid(float step_x, float step_y, float step_z, BoundingBox bounding_box, BoundingBox limits_bounding_box)
        {
            this.InitByStep(step_x, step_y, step_z, bounding_box, limits_bounding_box);
        }
        /// <summary>
        /// A box 10 wide with 4 divisions gets an X step of 2.5; Abs keeps steps positive whatever
        /// the sign of the size.
        /// </summary>
        private void InitByDivision(int division_x, int division_y, int division_z, BoundingBox bounding_box, BoundingBox limits_bounding_box)
        {
            Vector3 size = bounding_box.Max - bounding_box.Min;
            float step_x = Math.Abs(size.X) / division_x;
            float step_y = Math.Abs(size.Y) / division_y;
            float step_z = Math.Abs(size.Z) / division_z;
            this.Init(bounding_box, division_x, division_y, division_z, step_x, step_y, step_z, limits_bounding_box);
        }
        private void InitByStep(float step_x, float step_y, float step_z, BoundingBox bounding_box, BoundingBox limits_bounding_box)
        {
            Vector3 size = bounding_box.Max - bounding_box.Min;
            // The count is rounded up, so the last cell also covers any remainder at the max side.
            int division_x = (int)Math.Ceiling(Math.Abs(size.X) / step_x);
            int division_y = (int)Math.Ceiling(Math.Abs(size.Y) / step_y);
            int division_z = (int)Math.Ceiling(Math.Abs(size.Z) / step_z);
            // A size of 10 with step 3 gives ceil(3.33) = 4 cells, spanning 0 to 12 from Min.
            this.Init(bounding_box, division_x, division_y, division_z, step_x, step_y, step_z, limits_bounding_box);
        }
        /// <summary>
        /// Stores the steps, their reciprocals and the largest step, then builds each cell's box
        /// from Min plus index times step, each with an empty list.
        /// </summary>
        private void Init(BoundingBox bounding_box, int divisions_x, int divisions_y, int divisions_z, float step_x, float step_y, float step_z, BoundingBox limits_bounding_box)
        {
            this.m_limits_bounding_box = limits_bounding_box;
            this.m_bounding_box = bounding_box;
            this.m_step.X = step_x;
            this.m_step.Y = step_y;
            this.m_step.Z = step_z;
            this.m_inv_step.X = 1.0f / step_x;
            this.m_inv_step.Y = 1.0f / step_y;
            this.m_inv_step.Z = 1.0f / step_z;
            m_max_step = Math.Max(Math.Max(m_step.X, m_step.Y), m_step.Z);

            // A zero count, as a flat box gives in InitByStep, becomes one so every axis has a
            // cell that GetDimensionFromPosition can clamp to.
            if (divisions_x == 0)
                divisions_x = 1;
            if (divisions_y == 0)
                divisions_y = 1;
            if (divisions_z == 0)
                divisions_z = 1;

            this.m_grid = new CollisionBox[divisions_x, divisions_y, divisions_z];
            for (int i = 0; i < divisions_x; ++i)
            {
                for (int j = 0; j < divisions_y; ++j)
                {
                    for (int k = 0; k < divisions_z; ++k)
                    {
                        BoundingBox local_box;
                        local_box.Min = m_bounding_box.Min + new Vector3(i * step_x, j * step_y, k * step_z);
                        local_box.Max = m_bounding_box.Min + new Vector3((i + 1) * step_x, (j + 1) * step_y, (k + 1) * step_z);
                        m_grid[i, j, k] = new CollisionBox(local_box, new List<Triangle>());
                    }
                }
            }
        }
        /// <summary>
        /// Scans only the clamped cell range between the corners of the triangle's bounds and adds
        /// the triangle to each cell whose box meets those bounds.
        /// </summary>
        public bool Add(Triangle tr)
        {
            int min_x = 0,
                min_y = 0,
                min_z = 0;
            GetDimensionFromPosition(tr.BoundingBox.Min, ref min_x, ref min_y, ref min_z);
            int max_x = 0,
                max_y = 0,
                max_z = 0;
            GetDimensionFromPosition(tr.BoundingBox.Max, ref max_x, ref max_y, ref max_z);

            for (int i = min_x; i <= max_x; ++i)
            {
                for (int j = min_y; j <= max_y; ++j)
                {
                    for (int k = min_z; k <= max_z; ++k)
                    {
                        // Clamping maps a triangle wholly outside the grid onto border cells,
                        // where this test fails, so it is not stored; Add returns true either way.
                        if (m_grid[i, j, k].m_bounding_box.Intersects(tr.BoundingBox))
                            m_grid[i, j, k].m_triangle_list.Add(tr);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each cell holds its own copy of a triangle that spans several cells, so a stamp in one
        /// cell is not seen in the others: a triangle already in the list is not reported again.
        /// </summary>
        private static bool IsReported(List<CollisionHit> collision_list, Triangle world_triangle)
        {
            // Vertices are compared by exact float equality and in order, so the same corners
            // listed in another order count as a different triangle.
            foreach (CollisionHit hit in collision_list)
                if (hit.m_triangle.m_v0 == world_triangle.m_v0 && hit.m_triangle.m_v1 == world_triangle.m_v1 &&
                    hit.m_triangle.m_v2 == world_triangle.m_v2)
                    return true;
            return false;
        }
        /// <summary>
        /// Tests one cell's triangles against a sphere moved from start_pos to its current center,
        /// all in grid space, and appends a world-space hit for each triangle not yet reported that
        /// the sphere penetrates or has crossed. Returns whether this cell added a hit.
        /// </summary>
        private bool CheckCollisionBox(CollisionBox cb, BoundingSphere sphere, Vector3 delta_space, Vector3 start_pos, List<CollisionHit> collision_list,
            ref COLLISION_TYPE collisionType, Matrix transform)
        {
            const float eps = 0.0f;
            bool collisionDetected = false;
            for (int j = 0; j < cb.m_triangle_list.Count; ++j)
            {
                Triangle t = cb.m_triangle_list[j];
                if (t.m_check_count == m_check_count)
                    continue;
                // Only faces whose normal has a positive component along the motion are tested.
                if (Vector3.Dot(t.m_plane.Normal, Vector3.Normalize(delta_space)) <= 0)
                    continue;

                Vector3 closest = GeometryHelper.ClosestPtPointPlane(sphere.Center, t.m_plane);
                Vector3 start_point = GeometryHelper.ClosestPtPointPlane(start_pos, t.m_plane);
                float depth = 0.0f;
                // A non-negative dot means the start and the center lie on the same side of the
                // plane; a negative one means the center has crossed it. With radius 1 and the
                // center 0.3 from the plane, depth is 0.7 on the same side and 1.3 after crossing.
                if(Vector3.Dot(start_pos - start_point, sphere.Center - closest) >= eps)
                {
                    //di chuyen tu ben ngoai vao
                    depth = sphere.Radius - Vector3.Distance(closest, sphere.Center);
                    if(depth <= eps)
                        continue;
                }
                else
                {
                    //di chuyen tu trong ra ngoai (khi di chuyen tu mat tien ra ngoai, mat sau co collision)
                    depth = sphere.Radius + Vector3.Distance(closest, sphere.Center);
                }
                if (GeometryHelper.PointInTriangle(closest, t.m_v0, t.m_v1, t.m_v2))
                {
                    if (IsReported(collision_list, Triangle.Transform(t, transform)))
                        continue;
                    CollisionHit ch;
                    // The contact point and triangle go back to world space through transform;
                    // depth stays in grid-space units.
                    ch.m_contact_point = Vector3.Transform(closest, transform);
                    ch.m_depth = depth;
                    ch.m_triangle = Triangle.Transform(t, transform);
                    collision_list.Add(ch);

                    t.m_check_count = m_check_count;
                    // Triangle is a value type, so the stamp must be written back into the list to
                    // stick; copies in other cells are caught by IsReported.
                    cb.m_triangle_list[j] = t;

                    collisionDetected = true;
                    // Ends only this cell's scan; the caller still visits the remaining cells and
                    // keeps EXTERNAL_LIMITS.
                    if ((((ModelMeshEx)t.m_model_mesh.Tag).m_type & ModelMeshEx.TYPE.OUT_OF_BOUNDS) != 0)
                    {
                        collisionType = COLLISION_TYPE.EXTERNAL_LIMITS;
                        break;
                    }
                }
            }
            return collisionDetected;
        }

        /// <summary>
        /// Tests one cell's triangles against the segment in grid space. Only planes the segment
        /// crosses count, with no facing check, and the hit is where the line from the start meets
        /// the plane inside the triangle.
        /// </summary>
        private bool CheckCollisionBox(CollisionBox cb, Vector3 start_point, Vector3 end_point, float length, List<CollisionHit> collision_list,
            ref COLLISION_TYPE collisionType, Matrix transform)
        {
            const float eps = 0.0f;
            bool collisionDetected = false;
            for (int j = 0; j < cb.m_triangle_list.Count; ++j)
            {
                Triangle t = cb.m_triangle_list[j];
                if (t.m_check_count == m_check_count)
                    continue;

                Vector3 closest_end_point = GeometryHelper.ClosestPtPointPlane(end_point, t.m_plane);
                Vector3 closest_start_point = GeometryHelper.ClosestPtPointPlane(start_point, t.m_plane);
                float depth = 0.0f;
                // Both ends on one side, or an end on the plane, give zero or more and skip the
                // triangle; a segment from 1 above to 1 below a plane gives -1 and goes on.
                if (Vector3.Dot(start_point - closest_start_point, end_point - closest_end_point) >= eps)
                {
                    continue;
                }
                else
                {
                    //di chuyen tu trong ra ngoai (khi di chuyen tu mat tien ra ngoai, mat sau co collision)
                    depth = Vector3.Distance(closest_start_point, start_point);
                }
                // Depth is the start's distance to the plane, so a segment starting 0.4 above a
                // face reports 0.4 however far past it the end lies.
                Vector3 intersect_point;
                Vector3 lineDir = end_point - start_point;
                lineDir.Normalize();
                if (GeometryHelper.IntersectLinePlane(t.m_plane, lineDir, start_point, out intersect_point) &&
                    GeometryHelper.PointInTriangle(intersect_point, t.m_v0, t.m_v1, t.m_v2) &&
                    !IsReported(collision_list, Triangle.Transform(t, transform))
                    )
                {
                    CollisionHit ch;
                    ch.m_contact_point = Vector3.Transform(intersect_point, transform);
                    ch.m_depth = depth;
                    ch.m_triangle = Triangle.Transform(t, transform);
                    collision_list.Add(ch);

                    t.m_check_count = m_check_count;
                    cb.m_triangle_list[j] = t;

                    collisionDetected = true;
                    // As in the sphere test, this stops only the current cell, and CheckCollisions
                    // afterwards sets INTERNAL whenever the list holds any hit.
                    if ((((ModelMeshEx)t.m_model_mesh.Tag).m_type & ModelMeshEx.TYPE.OUT_OF_BOUNDS) != 0)
                    {
                        collisionType = COLLISION_TYPE.EXTERNAL_LIMITS;
                        break;
                    }
                }
            }
            return collisionDetected;
        }
        /// <summary>
        /// Truncates the offset from Min times the inverse step, then clamps each index into the
        /// array. With Min 0 and step 2, X 5 gives 2.5 and index 2, X -3 gives -1 clamped to 0, and
        /// any X past the last cell gives the last index.
        /// </summary>
        private void GetDimensionFromPosition(Vector3 position, ref int dim_x, ref int dim_y, ref int dim_z)
        {
            position -= m_bounding_box.Min;

            dim_x = (int)(position.X * m_inv_step.X);
            dim_y = (int)(position.Y * m_inv_step.Y);
            dim_z = (int)(position.Z * m_inv_step.Z);

            if (dim_x < 0) dim_x = 0;
            else if (dim_x >= m_grid.GetLength(0)) dim_x = m_grid.GetLength(0) - 1;

            if (dim_y < 0) dim_y = 0;
            else if (dim_y >= m_grid.GetLength(1)) dim_y = m_grid.GetLength(1) - 1;

            if (dim_z < 0) dim_z = 0;
            else if (dim_z >= m_grid.GetLength(2)) dim_z = m_grid.GetLength(2) - 1;
        }
        /// <summary>
        /// Sweeps the sphere from startPoint to its center, both in world space. Returns true with
        /// EXTERNAL_LIMITS, scanning nothing, when the sphere is not wholly inside the limits box;
        /// otherwise returns true when any cell adds a hit, with collisionType left at NONE unless
        /// an out-of-bounds mesh was hit.
        /// </summary>
        public bool CheckCollisions(Vector3 startPoint, BoundingSphere sphere, List<CollisionHit> collisionList, ref COLLISION_TYPE collisionType,
            Vector3 scale, Vector3 translation, Matrix rotation)
        {
            Quaternion quat = Quaternion.CreateFromRotationMatrix(rotation);
            // XNA multiplies row vectors, so transform scales, then rotates, then translates;
            // inverseMatrix undoes these steps in reverse order, using the conjugated quaternion
            // as the inverse rotation. With scale 2, no rotation and translation (10, 0, 0), world
            // (14, 0, 0) maps to (2, 0, 0).
            Matrix transform = Matrix.CreateScale(scale) * rotation * Matrix.CreateTranslation(translation);
            quat.Conjugate();
            Matrix inverseMatrix = Matrix.CreateTranslation(-translation) * Matrix.CreateFromQuaternion(quat) * Matrix.CreateScale(1.0f / scale.X, 1.0f / scale.Y, 1.0f / scale.Z);
            // Only the center is mapped; the radius is used as given.
            sphere = new BoundingSphere(Vector3.Transform(sphere.Center, inverseMatrix), sphere.Radius);

            startPoint = Vector3.Transform(startPoint, inverseMatrix);
            Vector3 delta_space = sphere.Center - startPoint;

            collisionType = COLLISION_TYPE.NONE;
            if (m_limits_bounding_box.Contains(sphere) != ContainmentType.Contains)
            {
                collisionType = COLLISION_TYPE.EXTERNAL_LIMITS;
                return true;
            }

            int min_x = 0,
               min_y = 0,
               min_z = 0;
            int max_x = 0,
                max_y = 0,
                max_z = 0;

            Vector3 start_point = sphere.Center - delta_space;
            Vector3 new_min = Vector3.Min(start_point, sphere.Center);
            Vector3 new_max = Vector3.Max(start_point, sphere.Center);
            // The range is the box around both centers grown by the radius: start (1, 1, 1),
            // center (3, 1, 1), radius 0.5 and unit cells from the origin give cells 0 to 3 on X
            // and 0 to 1 on Y and Z.
            GetDimensionFromPosition(new_min - Vector3.One * sphere.Radius, ref min_x, ref min_y, ref min_z);
            GetDimensionFromPosition(new_max + Vector3.One * sphere.Radius, ref max_x, ref max_y, ref max_z);

            bool collisionDetected = false;
            m_check_count++;
            for (int i = min_x; i <= max_x; ++i)
            {
                for (int j = min_y; j <= max_y; ++j)
                {
                    for (int k = min_z; k <= max_z; ++k)
                    {
                        CollisionBox cb = m_grid[i, j, k];
                        if (CheckCollisionBox(cb, sphere, delta_space, start_point, collisionList, ref collisionType, transform))
                            collisionDetected = true;
                    }
                }
            }
            return collisionDetected;
        }
        /// <summary>
        /// Only the start must lie inside the limits box, and the cell range is the segment's own
        /// box with no padding.
        /// </summary>
        public bool CheckCollisions(Vector3 start_point, Vector3 end_point, List<CollisionHit> collision_list, ref COLLISION_TYPE collisionType,
            Vector3 scale, Vector3 translation, Matrix rotation)
        {
            // Same world-to-grid mapping as in the sphere query.
            Quaternion quat = Quaternion.CreateFromRotationMatrix(rotation);
            Matrix transform = Matrix.CreateScale(scale) * rotation * Matrix.CreateTranslation(translation);
            quat.Conjugate();
            Matrix inverseMatrix = Matrix.CreateTranslation(-translation) * Matrix.CreateFromQuaternion(quat) * Matrix.CreateScale(1.0f / scale.X, 1.0f / scale.Y, 1.0f / scale.Z);
            start_point = Vector3.Transform(start_point, inverseMatrix);
            end_point = Vector3.Transform(end_point, inverseMatrix);

            collisionType = COLLISION_TYPE.NONE;
            if (m_limits_bounding_box.Contains(start_point) != ContainmentType.Contains)
            {
                collisionType = COLLISION_TYPE.EXTERNAL_LIMITS;
                return true;
            }

            Vector3 direction = end_point - start_point;
            direction.Normalize();

            int min_x = 0,
               min_y = 0,
               min_z = 0;
            int max_x = 0,
                max_y = 0,
                max_z = 0;
            Vector3 min = Vector3.Min(start_point, end_point);
            Vector3 max = Vector3.Max(start_point, end_point);
            GetDimensionFromPosition(min, ref min_x, ref min_y, ref min_z);
            GetDimensionFromPosition(max, ref max_x, ref max_y, ref max_z);

            m_check_count++;
            float length = Vector3.Distance(end_point, start_point);
            for (int i = min_x; i <= max_x; ++i)
            {
                for (int j = min_y; j <= max_y; ++j)
                {
                    for (int k = min_z; k <= max_z; ++k)
                    {
                        CollisionBox cb = m_grid[i, j, k];
                        CheckCollisionBox(cb, start_point, end_point, length, collision_list, ref collisionType, transform);
                    }
                }
            }
            // The count includes any entries the list held on entry, so a list passed in non-empty
            // yields INTERNAL and true even with no new hit.
            if (collision_list.Count != 0)
            {
                collisionType = COLLISION_TYPE.INTERNAL;
                return true;
            }
            return false;
        }
    }
}
