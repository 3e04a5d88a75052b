/*
 * Wraps an XACT AudioEngine with its wave bank and sound bank, plays one music cue at a time and
 * keeps a list of AudioEffect objects updated each frame. InitAudio, called directly or through
 * the three-argument constructor, must run first; until then the music and cue methods return
 * without doing anything, and category lookups need the engine as well. Update drives the active
 * effects, drops those that report inactive, then pumps the engine. One lock object serializes
 * music changes, effect list edits, Update, PlayCue and listener changes.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Audio
{
	public class AudioManager
	{
		public AudioCategory MusicCategory { get { return GetCategory(m_music_category_name); } }
		public AudioCategory EffectCategory { get { return GetCategory(m_effect_category_name); } }
		public AudioListener Listener { get { return m_listener; } }
		public SoundBank SoundBank { get { return m_sound_bank; } }

        /// <summary>
        /// Shared by the music, effect list, Update and listener code so calls from different
        /// threads do not interleave.
        /// </summary>
        protected object m_lock = new object();
		protected AudioEngine m_audio_engine;
        protected AudioListener m_listener = new AudioListener();
        protected SoundBank m_sound_bank;
        protected WaveBank m_wavebank;
        protected Cue m_music_cue;
		protected List<AudioEffect> m_active_audio_effect_list = new List<AudioEffect>();
		/// <summary>
		/// Holds effects found inactive during one Update pass; they are removed after the loop
		/// because removing from a List while a foreach walks it throws.
		/// </summary>
		protected List<AudioEffect> m_remove_audio_effect_list = new List<AudioEffect>();

		protected string m_music_category_name = "Music";
		protected string m_effect_category_name = "Effect";

        /// <summary>
        /// Leaves the engine and banks null, so InitAudio must be called before any audio plays.
        /// </summary>
        public AudioManager()
        {
        }
        public AudioManager(string settings_file, string wave_bank_file, string sound_bank_file)
        {
            InitAudio(settings_file, wave_bank_file, sound_bank_file);
        }

        public void InitAudio(string settings_file, string wave_bank_file, string sound_bank_file)
        {
            // The engine is created first because both banks are built against it.
            m_audio_engine = new AudioEngine(settings_file);
			m_wavebank = new WaveBank(m_audio_engine, wave_bank_file);
			m_sound_bank = new SoundBank(m_audio_engine, sound_bank_file);
        }

        public Cue GetCue(string cue_name)
        {
            // Returns null until InitAudio has created the engine and both banks.
            if (m_audio_engine == null || m_sound_bank == null || m_wavebank == null) return null;
            return m_sound_bank.GetCue(cue_name);
        }

		public void PlayMusic(string music_cue_name)
		{
			if(m_audio_engine == null || m_sound_bank == null || m_wavebank == null) return;
			
			lock(m_lock)
			{
				if(m_music_cue != null)
				{
					// Asking for the music that is already playing does nothing, so the track does
					// not restart; a track that has ended plays again.
					if(m_music_cue.Name == music_cue_name && !m_music_cue.IsStopped)
						return;
					
					// AsAuthored lets the cue's authored release play out instead of cutting it
					// off.
					m_music_cue.Stop(AudioStopOptions.AsAuthored);
				}
				
				m_music_cue = GetCue(music_cue_name);
				if(m_music_cue != null) m_music_cue.Play();
			}
		}
        public void PauseMusic()
		{
            if (m_audio_engine == null || m_sound_bank == null || m_wavebank == null) return;

            lock (m_lock)
            {
                if (m_music_cue != null) m_music_cue.Pause();
            }
		}
        public void ResumeMusic()
        {
            if (m_audio_engine == null || m_sound_bank == null || m_wavebank == null) return;

            lock (m_lock)
            {
                if (m_music_cue != null) m_music_cue.Resume();
            }
        }
        public void StopMusic()
		{
            if (m_audio_engine == null || m_sound_bank == null || m_wavebank == null) return;


            lock (m_lock)
            {
                if (m_music_cue != null)
                    m_music_cue.Stop(AudioStopOptions.AsAuthored);

                // Dropping the reference means a later PlayMusic with the same name starts a fresh
                // cue.
                m_music_cue = null;
            }
		}

        /// <summary>
        /// Unlike the music methods, this does not check that InitAudio has run, and the cue must
        /// not be null.
        /// </summary>
        public void PlayCue(Cue cue)
        {
            lock (m_lock)
            {
                cue.Play();
            }
        }
        public void AddAudioEffect(AudioEffect audio_effect)
        {
            lock (m_lock)
            {
                // An effect added twice stays in the list once, so it is updated only once per
                // frame.
                if (m_active_audio_effect_list.Contains(audio_effect)) return;
                m_active_audio_effect_list.Add(audio_effect);
            }
        }
        /// <summary>
        /// Inactive effects are skipped, not updated, on the pass where they are found and are
        /// removed at its end; the engine is updated once per call, after the effects.
        /// </summary>
        public virtual void Update(long totalMillisec, long elapsedMillisec)
		{
            if (m_audio_engine == null) return;

            lock (m_lock)
            {
                foreach (AudioEffect audio_effect in m_active_audio_effect_list)
                {
                    if (!audio_effect.IsActive)
                    {
                        m_remove_audio_effect_list.Add(audio_effect);
                        continue;
                    }

                    audio_effect.Update(totalMillisec, elapsedMillisec);
                }

                foreach (AudioEffect audio_effect in m_remove_audio_effect_list)
                {
                    m_active_audio_effect_list.Remove(audio_effect);
                }
                // Emptied so the next call starts with no pending removals.
                m_remove_audio_effect_list.Clear();

                m_audio_engine.Update();
            }
		}

		/// <summary>
		/// Only stores the values in the shared listener; applying it to 3D cues is left to callers
		/// through the Listener property.
		/// </summary>
		public void UpdateListener(Vector3 position, Vector3 velocity, Vector3 forward)
		{
            lock (m_lock)
            {
                m_listener.Position = position;
                m_listener.Velocity = velocity;
                m_listener.Forward = forward;
            }
		}
        
		/// <summary>
		/// The names must exist in the engine's settings file; the two category properties pass
		/// "Music" and "Effect".
		/// </summary>
		public AudioCategory GetCategory(string category)
		{
			return m_audio_engine.GetCategory(category);
		}
	}
}
