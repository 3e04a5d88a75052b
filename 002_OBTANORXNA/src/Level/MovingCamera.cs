/*
 * Drives a third-person camera that orbits a target around the vertical axis and rebuilds its view
 * matrix on each update. FollowTarget turns the camera behind the target's direction of travel and
 * glides its horizontal anchor after the target. UpdateStatic turns toward a set angle while
 * staying pinned to the target, and Tour3D flies the eye point in a straight line to a given
 * point. Turning and gliding ask for the speed that would close the gap at once and clamp it to a
 * cap, and all updates share the angles, anchor and look offset that Reset restores.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Helper.Geometry;

namespace OBTANOR.XNA.Level
{
    public class MovingCamera
        : PerspectiveCamera
    {
        #region Member Variables

        /// <summary>
        /// Caps set in SetupDefValues: ROT_SPEED in radians per second, LIN_SPEED and
        /// TARGET_LIN_SPEED in units per second, and POS_ANGLE as the camera's elevation above the
        /// target.
        /// </summary>
        protected float ROT_SPEED;
        protected float LIN_SPEED;
        protected float TARGET_LIN_SPEED;
        protected float POS_ANGLE;
        /// <summary>
        /// The desired yaw the camera turns toward, and the actual yaw it shows; both are wrapped
        /// into [-pi, pi] by the updates.
        /// </summary>
        protected float m_des_angle;
        protected float m_act_angle;
        protected float m_rot_speed;
        /// <summary>
        /// Look-point offsets along the facing direction; the actual one moves toward the desired
        /// one at no more than TARGET_LIN_SPEED per second.
        /// </summary>
        protected float m_target_act_offset;
        protected float m_target_des_offset;
        protected float m_pos_angle;
        protected float m_startAngle;
        public float StartAngle
        {
            get { return m_startAngle; }
            set { m_startAngle = value; }
        }
        #endregion

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }
        public Vector3 Target
        {
            get { return m_target; }
        }
        public Vector3 Forward
        {
            get { return m_forward; }
        }
        public Vector3 V
        {
            get { return m_velocity; }
        }
        /// <summary>
        /// Sets only the desired angle, so the camera turns toward it over later updates.
        /// </summary>
        public float Angle
        {
            get { return m_des_angle; }
            set { m_des_angle = value; }
        }
        /// <summary>
        /// Sets both angles, so the camera jumps to the heading without turning.
        /// </summary>
        public float ActAngle
        {
            get { return m_act_angle; }
            set { m_act_angle = value; m_des_angle = m_act_angle; }
        }
        public float TargetOffset
        {
            get { return m_target_des_offset; }
            set { m_target_des_offset = value; }
        }
        public Matrix FacingMatrix
        {
            get { return m_facing_matrix; }
        }
        public bool IsInPosition
        {
            get { return m_is_in_position; }
        }
        public float DEF_ROT_SPEED
        {
            get { return ROT_SPEED; }
        }
        public float RotSpeedFact
        {
            get { return m_rot_speed_fact; }
            set { m_rot_speed_fact = value; }
        }
        public float PositionAngle
        {
            get { return m_pos_angle; }
            set { m_pos_angle = value; }
        }
        public float Distance
        {
            get { return m_distance; }
            set { m_distance = value; }
        }
        protected bool m_is_in_position = true;
        protected Vector3 m_position = Vector3.Zero;
        protected Vector3 m_forward = Vector3.Zero;
        protected Vector3 m_velocity = Vector3.Zero;
        protected float m_rot_speed_fact = 1.0f;
        protected Matrix m_facing_matrix = Matrix.CreateRotationY(0.0f);
        protected Vector2 m_lin_speed = Vector2.Zero;
        /// <summary>
        /// Smoothed horizontal anchor stored as a Vector2 whose Y holds world Z.
        /// </summary>
        protected Vector2 m_act_position_offset = Vector2.Zero;
        protected float m_distance = 2.0f * Camera.OVERALL_SCALE;
        protected Vector3 m_target = Vector3.Zero;
        public MovingCamera(float field_of_view, float aspect_ratio, float near_clip, float far_clip)
            : base(field_of_view, aspect_ratio, near_clip, far_clip)
        {
            m_pos_angle = POS_ANGLE;
        }
        #region "Methods"

        protected override void SetupDefValues()
        {
            ROT_SPEED = (float)Math.PI * 0.5f;
            LIN_SPEED = 7.0f * Camera.OVERALL_SCALE;
            TARGET_LIN_SPEED = 1.0f * Camera.OVERALL_SCALE;
            POS_ANGLE = MathHelper.ToRadians(40.0f);
        }
        /// <summary>
        /// Returns before any division when no time has elapsed.
        /// </summary>
        public void FollowTarget(long totalMillisec, long elapsedMillisec, Vector3 target_speed, Vector3 target_pos)
        {
            if (elapsedMillisec <= 0L)
                return;

            var v2_target_speed = new Vector2(target_speed.X, target_speed.Z);
            float c,
                  alpha;
            // Below a speed of 0.01 the previous desired heading is kept, so a stopped target
            // leaves the camera facing as before.
            if (v2_target_speed.LengthSquared() > 0.0001f)
            {
                // Dividing the smaller component by the larger keeps the ratio at or below 1 and
                // the divisor nonzero; atan then gives an angle in [0, pi/2].
                if (Math.Abs(v2_target_speed.Y) > Math.Abs(v2_target_speed.X))
                {
                    c = Math.Abs(v2_target_speed.X / v2_target_speed.Y);
                    m_des_angle = ((float)Math.PI * 0.5f) - (float)Math.Atan(c);
                }
                else
                {
                    alpha = Math.Abs(v2_target_speed.Y / v2_target_speed.X);
                    m_des_angle = (float)Math.Atan(alpha);
                }
                // The quadrant cases make the heading atan2(Z, -X) in [0, 2pi): speed (1, 0, 0)
                // gives pi and (0, 0, 1) gives pi/2. Rotating +X by that yaw points away from the
                // motion, so the eye ends up behind the target.
                if (Math.Sign(-v2_target_speed.X) >= 0)
                {
                    if (Math.Sign(v2_target_speed.Y) < 0)
                        m_des_angle = (2.0f * (float)Math.PI) - m_des_angle;
                }
                else
                {
                    if (Math.Sign(v2_target_speed.Y) >= 0)
                        m_des_angle = (1.0f * (float)Math.PI) - m_des_angle;
                    else
                        m_des_angle = (1.0f * (float)Math.PI) + m_des_angle;
                }
            }
            m_des_angle = MathHelper.WrapAngle(m_des_angle);
            // Picks the shorter way round. Act -3 and des 3 differ by 6, which is more than pi, so
            // dir is -1 and the angle falls past -pi and wraps, covering about 0.28 rad in all.
            float dir = 1.0f;
            if (m_des_angle > m_act_angle)
            {
                if (m_des_angle - m_act_angle > (float)Math.PI)
                    dir = -1;
                m_rot_speed = m_rot_speed_fact * dir * (m_des_angle - m_act_angle) * 1000.0f / (float)elapsedMillisec;
            }
            else
            {
                if (m_act_angle - m_des_angle > (float)Math.PI)
                    dir = 1;
                else
                    dir = -1;
                m_rot_speed = m_rot_speed_fact * dir * (m_act_angle - m_des_angle) * 1000.0f / (float)elapsedMillisec;
            }
            // The clamp comes after m_rot_speed_fact: a 3 rad gap over 16 ms asks for about 187
            // rad/s and is cut to pi/2, so the turn advances 0.025 rad that frame.
            if (Math.Abs(m_rot_speed) > ROT_SPEED)
                m_rot_speed = ROT_SPEED * Math.Sign(m_rot_speed);

            m_act_angle += m_rot_speed * (float)elapsedMillisec * 0.001f;
            m_act_angle = MathHelper.WrapAngle(m_act_angle);

            m_facing_matrix = Matrix.CreateRotationY(m_act_angle);
            // With a LIN_SPEED of 7, a gap of 1 over 16 ms asks for 62.5 per second and the anchor
            // moves 0.112.
            m_lin_speed = (new Vector2(target_pos.X, target_pos.Z) - m_act_position_offset) / (float)elapsedMillisec * 1000.0f;
            if (m_lin_speed.Length() > LIN_SPEED)
                m_lin_speed = m_lin_speed * LIN_SPEED / m_lin_speed.Length();
            m_act_position_offset += m_lin_speed * (float)elapsedMillisec * 0.001f;

            // At distance 2 and 40 degrees, the eye is about 1.53 out along the facing and 1.29 up
            // from the anchor; height follows target Y with no smoothing.
            m_position = Vector3.Transform(new Vector3(m_distance * (float)Math.Cos(m_pos_angle), m_distance * (float)Math.Sin(m_pos_angle), 0), m_facing_matrix);
            m_position.X += m_act_position_offset.X;
            m_position.Z += m_act_position_offset.Y;
            m_position.Y += target_pos.Y;

            float target_lin_speed = (m_target_des_offset - m_target_act_offset) / (float)elapsedMillisec * 1000.0f;
            if (Math.Abs(target_lin_speed) > TARGET_LIN_SPEED)
                target_lin_speed = TARGET_LIN_SPEED * Math.Sign(target_lin_speed);

            m_target_act_offset += target_lin_speed * (float)elapsedMillisec * 0.001f;

            var target_offset_vector3 = Vector3.UnitX * m_target_act_offset;
            // The offset uses the same rotated +X as the eye, so a positive offset moves the look
            // point toward the camera's side and a negative one ahead of the target.
            var target_rotated = Vector3.Transform(target_offset_vector3, m_facing_matrix);
            target_rotated.X += target_pos.X;
            target_rotated.Z += target_pos.Z;
            target_rotated.Y += target_pos.Y;
            m_target = target_rotated;

            Vector3 next_position = m_position;
            m_forward = target_rotated - next_position;
            // This is taken before normalizing, so V is the eye-to-look-point vector divided by
            // the frame time in seconds.
            m_velocity = m_forward / (float)elapsedMillisec * 1000.0f;
            m_forward.Normalize();

            View = Matrix.CreateLookAt(next_position, target_rotated, Vector3.Up);
            m_is_in_position = (m_lin_speed.LengthSquared() < 0.0001f && Math.Abs(m_rot_speed) < 0.0001f);
        }
        /// <summary>
        /// m_position is the moving point, and the view looks at targetPos from m_distance behind
        /// it along the travel direction; m_is_in_position is written only on arrival.
        /// </summary>
        public void Tour3D(long totalMillisec, long elapsedMillisec, float speed, Vector3 targetPos)
        {
            if (elapsedMillisec <= 0L)
                return;
            Vector3 dir = targetPos - m_position;

            // Once the camera reaches the point the direction cannot be normalized, so it stops
            // there; a step as long as the way left also ends there.
            if (dir.LengthSquared() < 1e-8f || dir.Length() <= speed * elapsedMillisec * 0.001f)
            {
                m_position = targetPos;
                m_velocity = Vector3.Zero;
                m_is_in_position = true;
                return;
            }

            dir.Normalize();
            m_forward = dir;

            // With speed 5 and 20 ms each step is 0.1; a remaining distance of 0.08 has already
            // snapped above.
            m_velocity = dir * speed;
            m_position = m_position + (m_velocity * (float)elapsedMillisec * 0.001f);

            m_target = targetPos;
            View = Matrix.CreateLookAt(m_position - (m_distance * dir), targetPos, Vector3.Up);
        }
        /// <summary>
        /// Uses the same turn and look-offset scheme as FollowTarget with the desired angle left as
        /// set, but places the eye at the target with no gliding. m_lin_speed is not updated here,
        /// so IsInPosition still reflects its last value from FollowTarget or Reset.
        /// </summary>
        public void UpdateStatic(long totalMillisec, long elapsedMillisec, Vector3 target_pos)
        {
            if (elapsedMillisec <= 0L)
                return;

            m_des_angle = MathHelper.WrapAngle(m_des_angle);
            float dir = 1.0f ;

            if (m_des_angle > m_act_angle)
            {
                if (m_des_angle - m_act_angle > (float)Math.PI)
                    dir = -1;
                m_rot_speed = m_rot_speed_fact * dir * (m_des_angle - m_act_angle) * 1000.0f / (float)elapsedMillisec;
            }
            else
            {
                if (m_act_angle - m_des_angle > (float)Math.PI)
                    dir = 1;
                else
                    dir = -1;
                m_rot_speed = m_rot_speed_fact * dir * (m_act_angle - m_des_angle) * 1000.0f / (float)elapsedMillisec;
            }
            if (Math.Abs(m_rot_speed) > ROT_SPEED)
                m_rot_speed = ROT_SPEED * Math.Sign(m_rot_speed);

            // Wrapped into [-pi, pi] as in FollowTarget, so the shorter way is still taken once
            // the angle passes the wrap.
            m_act_angle += m_rot_speed * (float)elapsedMillisec * 0.001f;
            m_act_angle = MathHelper.WrapAngle(m_act_angle);
         
            m_facing_matrix = Matrix.CreateRotationY(m_act_angle);
            // Syncing the anchor to the target lets a later FollowTarget start from here without a
            // glide.
            m_act_position_offset.X = target_pos.X;
            m_act_position_offset.Y = target_pos.Z;

            m_position = Vector3.Transform(new Vector3(m_distance * (float)Math.Cos(m_pos_angle), m_distance * (float)Math.Sin(m_pos_angle), 0), m_facing_matrix);
            m_position.X += target_pos.X;
            m_position.Z += target_pos.Z;
            m_position.Y += target_pos.Y;

            float target_lin_speed = (m_target_des_offset - m_target_act_offset) / (float)elapsedMillisec * 1000.0f;
            if (Math.Abs(target_lin_speed) > TARGET_LIN_SPEED)
                target_lin_speed = TARGET_LIN_SPEED * Math.Sign(target_lin_speed);

            m_target_act_offset += target_lin_speed * (float)elapsedMillisec * 0.001f;

            var target_offset_vector3 = Vector3.UnitX * m_target_act_offset;
            var target_rotated = Vector3.Transform(target_offset_vector3, m_facing_matrix);
            target_rotated.X += target_pos.X;
            target_rotated.Z += target_pos.Z;
            target_rotated.Y += target_pos.Y;
            m_target = target_rotated;

            Vector3 next_position = m_position;
            m_forward = target_rotated - next_position;
            m_velocity = m_forward / (float)elapsedMillisec * 1000.0f;
            m_forward.Normalize();

            View = Matrix.CreateLookAt(next_position, target_rotated, Vector3.Up);
            m_is_in_position = (m_lin_speed.LengthSquared() < 0.0001f && Math.Abs(m_rot_speed) < 0.0001f);
        }
        /// <summary>
        /// m_position, m_target, m_forward and m_velocity are not set here and keep their values
        /// until the next update.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_des_angle = m_startAngle;
            m_act_angle = m_startAngle;
            m_rot_speed = 0.0f;
            m_rot_speed_fact = 1.0f;
            m_lin_speed = Vector2.Zero;
            m_act_position_offset = Vector2.Zero;
            m_target_act_offset = 0.0f;
            m_target_des_offset = 0.0f;
            m_pos_angle = POS_ANGLE;
            m_distance = 2.0f * Camera.OVERALL_SCALE;
        }

        #endregion
    }
}
