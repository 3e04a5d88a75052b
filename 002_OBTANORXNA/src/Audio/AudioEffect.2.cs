using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace OBTANOR.XNA.Audio
{
    /// <summary>
    /// A simple class to help moderate an audio effect
    /// </summary>
	public class AudioEffect
	{
		protected object m_lock = new object();
		protected Cue m_cue;
		protected AudioManager m_audio_manager;
		protected AudioListener m_listener;
		protected bool m_is_active = false;
        protected AudioEmitter m_emitter = new AudioEmitter();

		protected float m_distance;
		protected float m_min_distance;
		protected float m_max_distance;
		protected float m_volume;
		protected float m_pitch;
		protected float m_add_vol;
		protected float m_min_volume;
		protected float m_max_volume;
		protected float m_min_pitch;
		protected float m_max_pitch;
        protected bool m_is_looped;
		protected bool m_is_finished;
		protected bool m_algorithm_done;
		protected bool m_stopping;
		protected AudioStopOptions m_stop_options;
		protected int m_delay_before_play;
		protected long m_start_time;

		public bool IsActive { get { return m_is_active; } }

        public AudioEffect(AudioManager audio_manager, string cue_name, bool is_looped, AudioStopOptions stop_options, int delay_before_play, long start_time, float min_vol, float max_vol, float min_pitch, float max_pitch, float min_distance, float max_distance)
		{
			// Volume starts midway between min_vol and max_vol. For example, 0.2 and 1.0 give 0.6.
			m_volume = (max_vol - min_vol) * 0.5f + min_vol;
			m_min_volume = min_vol;
			m_max_volume = max_vol;
			m_min_pitch = min_pitch;
			m_max_pitch = max_pitch;
            m_is_looped = is_looped;
			m_delay_before_play = delay_before_play;
			m_min_distance = min_distance;
			m_max_distance = max_distance;
			m_start_time = start_time;
			
			Init(audio_manager, cue_name);
		}
        public AudioEffect(AudioManager audio_manager, Cue cue, bool is_looped, AudioStopOptions stop_options, int delay_before_play, long start_time, float min_vol, float max_vol, float min_pitch, float max_pitch, float min_distance, float max_distance)
		{
			m_volume = (max_vol - min_vol) * 0.5f + min_vol;
			m_min_volume = min_vol;
			m_max_volume = max_vol;
			m_min_pitch = min_pitch;
			m_max_pitch = max_pitch;
            m_is_looped = is_looped;
			m_delay_before_play = delay_before_play;
			m_min_distance = min_distance;
			m_max_distance = max_distance;
			m_start_time = start_time;
			
			Init(audio_manager, cue);
		}
		
		protected virtual void Init(AudioManager audio_manager, string cue_name)
		{
			m_audio_manager = audio_manager;
			m_listener = m_audio_manager.Listener;
			
            m_cue = m_audio_manager.GetCue(cue_name);
			
			SetupDefValues();
		}
		protected virtual void Init(AudioManager audio_manager, Cue cue)
		{
			m_audio_manager = audio_manager;
			m_listener = m_audio_manager.Listener;
			
			m_cue = cue;
			
			SetupDefValues();
		}
		
		protected virtual void SetupDefValues()
		{
            m_is_finished = false;
			m_algorithm_done = false;
		}
		
		public virtual void SetupPosition(Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up)
		{
            lock (m_lock)
            {
                m_emitter.DopplerScale = 1;
                m_emitter.Forward = forward;
                m_emitter.Up = up;
                m_emitter.Position = position;
                m_emitter.Velocity = velocity;
            }
		}
		
		/// <summary>
		/// Registers with the manager, which calls Update every frame until IsActive turns false.
		/// </summary>
		public virtual void AddEvent()
		{
            m_stopping = false;
			m_is_active = true;
			m_audio_manager.AddAudioEffect(this);
		}

        public virtual void Release()
		{
            lock (m_lock)
            {
                // Stop or Dispose failures are swallowed, and the cue reference is dropped either
                // way. After that, Update only marks the effect inactive.
                try
                {
                    if (m_cue != null)
                    {
                        m_cue.Stop(AudioStopOptions.Immediate);
                        m_cue.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Swallow
                }

                m_cue = null;
            }
		}

        /// <summary>
        /// With sync false the stop is only recorded. It happens on the next Update, inside the
        /// manager's lock.
        /// </summary>
        public virtual void Stop(AudioStopOptions stop_options, bool sync)
		{
            if (sync)
            {
                InternalStop(stop_options);
                return;
            }

            m_stop_options = stop_options;
            m_stopping = true;
        }

        public virtual void Pause()
		{
		}

        public virtual void Resume()
        {
		}
		
		public virtual void Update(long totalMillisec, long elapsedMillisec)
		{
            // After Release the cue is null, and the effect goes inactive once its run was marked
            // done.
            if (m_cue == null)
            {
                if (m_algorithm_done)
                {
                    m_is_active = false;
                }

                return;
            }
            // Nothing happens, not even the delay countdown, until the cue is prepared.
            if (!m_cue.IsPrepared)
                return;
        
			if(m_stopping)
			{
				InternalStop(m_stop_options);
				m_stopping = false;
				return;
			}
			
			// A start time of 0 selects the relative delay countdown instead of an absolute start
			// time.
			if(m_start_time == 0)
			{
				if(m_delay_before_play <= 0)
				{
                    if (m_cue.IsStopped)
					{
						InternalPlay();
						// Looped cues are never marked finished here, so they end only through
						// Stop.
						if(!m_is_looped)
							m_is_finished = true;
					}
					m_algorithm_done = true;
				}
				else
				{
					// Counts down by frame time. For example, a 500 ms delay at 16 ms per update
					// reaches -12 after 32 updates and plays on the 33rd.
					m_delay_before_play -= (int)elapsedMillisec;
				}
			}
			else
			{
                if (m_cue.IsStopped)
				{
					if(totalMillisec >= m_start_time)
					{
						InternalPlay();
						if(!m_is_looped)
							m_is_finished = true;
					}
					else if(m_is_finished)
					{
						m_algorithm_done = true;
					}
				}
			}
			
			UpdateEx(totalMillisec, elapsedMillisec);

            // A one-shot cue is released once it has played and reports stopped.
            if (m_is_finished && m_cue != null && m_cue.IsStopped)
				m_algorithm_done = true;

            if(m_algorithm_done)
            {
                Release();
                m_is_active = false;
            }
		}

        protected virtual void UpdateEx(long totalMillisec, long elapsedMillisec)
        {
            lock (m_lock)
            {

                if ((m_listener != null) && (m_cue != null))
                {
                    if (!m_cue.IsPaused)
                    {
                        // Replaces the velocity given to SetupPosition on every update, using 0.3
                        // times the negated listener velocity.
                        m_emitter.Velocity = (Vector3.Zero - m_listener.Velocity) * 0.3f;
                        m_cue.Apply3D(m_listener, m_emitter);
                        m_distance = Vector3.Distance(m_listener.Position, m_emitter.Position);
                        // Equal distances switch distance-based volume off. This also keeps the
                        // ramp below from dividing by zero.
                        if (m_min_distance != m_max_distance)
                        {
                            if (m_distance < m_min_distance)
                            {
                                if (m_volume != m_max_volume)
                                {
                                    m_volume = m_max_volume;
                                    m_cue.SetVariable("Volume", m_volume * 100f);
                                }
                            }
                            else if (m_distance > m_max_distance)
                            {
                                if (m_volume != m_min_volume)
                                {
                                    m_volume = m_min_volume;
                                    m_cue.SetVariable("Volume", m_volume * 100f);
                                }
                            }
                            else
                            {
                                // Example: distances 10 to 30 at distance 20 give t = 0.5, squared
                                // 0.25. With volumes 0.2 to 1.0, max(0.25, 0.2) = 0.25, so vol =
                                // 0.2 + 0.25 * 0.8 = 0.4.
                                float t = 1f - (m_distance - m_min_distance) / (m_max_distance - m_min_distance);
                                t = (float)Math.Max(Math.Pow(t, 2.0), m_min_volume);
                                float diff = m_max_volume - m_min_volume;
                                float vol = m_min_volume + t * diff;
                                // The cue variable is written only when the volume moves by more
                                // than 0.0001.
                                if (Math.Abs(vol - m_volume) > 0.0001f)
                                {
                                    m_volume = vol;
                                    m_cue.SetVariable("Volume", m_volume * 100f);
                                }
                            }
                        }
                    }
                }
            }
		}
		
		protected void InternalPlay()
		{
            if (m_cue != null)
            {
                // Volume goes to the cue scaled by 100, so 0.4 becomes 40.
                m_cue.SetVariable("Volume", m_volume * 100f);
                // Pitch 0.5 maps to 0, pitch 0 to -1200 and pitch 1 to 1200.
                m_cue.SetVariable("Pitch", (m_pitch - 0.5f) * 2400f);
                m_audio_manager.PlayCue(m_cue);
            }
		}
		protected void InternalStop(AudioStopOptions stop_options)
		{
            if (m_cue != null)
                m_cue.Stop(stop_options);

            // Marking the effect finished lets Update release it once the cue reports stopped.
            m_is_finished = true;
		}
	}
}
