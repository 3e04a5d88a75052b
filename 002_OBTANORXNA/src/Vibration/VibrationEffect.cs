/*
 * Schedules one game pad rumble from a Vibration description. AddEvent turns each motor's delay
 * and duration into absolute start and end times on the manager's clock and registers the effect
 * with the VibrationManager. MotorValues is then polled with a time and reports each motor's
 * strength while that motor's window is open, marking the effect inactive once both windows have
 * passed. Subclasses can hook SetupDefValues, which Init calls before storing the manager and
 * description.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace OBTANOR.XNA.Vibration
{
    /// <summary>
    /// A simple class to help mediate the vibration of the game pad
    /// </summary>
	public class VibrationEffect
	{
		protected VibrationManager m_vibration_manager;
		protected Vibration m_vibration;
		protected bool m_is_active;
		protected long m_left_start_time;
		protected long m_left_end_time;
		protected long m_right_start_time;
		protected long m_right_end_time;
		public bool IsActive { get { return m_is_active; } }
		protected float m_motor_override = 1f;
		
        protected object m_lock = new object();

        public VibrationEffect(VibrationManager vibration_manager, Vibration vibration)
		{
			Init(vibration_manager, vibration);
		}

        protected virtual void Init(VibrationManager vibration_manager, Vibration vibration)
        {
            SetupDefValues();
            m_is_active = false;

            m_vibration = vibration;
            m_vibration_manager = vibration_manager;
        }

        protected virtual void SetupDefValues()
        {
        }

        public virtual void AddEvent()
		{
            AddEvent(1f, 1f);
		}
        /// <summary>
        /// duration_override scales delays and durations, motor_override scales strength; with
        /// manager time 1000, left delay 200, duration 500 and duration_override 2, the left motor
        /// runs from 1400 to 2400.
        /// </summary>
        public virtual void AddEvent(float motor_override, float duration_override)
		{
            long time;

            lock (m_lock)
            {
                time = m_vibration_manager.TotalMillisec;
                m_left_start_time = time + (long)(m_vibration.m_left_delay_msec * duration_override);
                m_left_end_time = m_left_start_time + (long)(m_vibration.m_left_duration_msec * duration_override);
                m_right_start_time = time + (long)(m_vibration.m_right_delay_msec * duration_override);
                m_right_end_time = m_right_start_time + (long)(m_vibration.m_right_duration_msec * duration_override);
                m_motor_override = motor_override;

                m_is_active = true;
            }

            // Registered outside the lock; calling AddEvent again replaces the scheduled times.
            m_vibration_manager.AddVibrationEffect(this);
		}
		
		public void MotorValues(long time_msec, ref float left_motor, ref float right_motor)
		{
            lock (m_lock)
            {
                // Zeroed first so callers get 0 when the effect is inactive or outside a window.
                left_motor = 0f;
                right_motor = 0f;

                if (!m_is_active)
                {
                    return;
                }

                // The effect ends only after both motors' windows have passed; each window
                // includes its start and end times.
                if (time_msec > m_left_end_time && time_msec > m_right_end_time)
                {
                    m_is_active = false;
                    return;
                }

                if ((time_msec >= m_left_start_time) && (time_msec <= m_left_end_time))
                {
                    left_motor += m_vibration.m_left_motor * m_motor_override;
                }
                if ((time_msec >= m_right_start_time) && (time_msec <= m_right_end_time))
                {
                    right_motor += m_vibration.m_right_motor * m_motor_override;
                }
            }
		}

		/// <summary>
		/// Motor strengths plus per-motor delay and duration in milliseconds.
		/// </summary>
		public struct Vibration
		{
			public float m_left_motor;
			public float m_right_motor;
			public int m_left_delay_msec;
			public int m_right_delay_msec;
			public int m_left_duration_msec;
			public int m_right_duration_msec;
		}
	}
}
