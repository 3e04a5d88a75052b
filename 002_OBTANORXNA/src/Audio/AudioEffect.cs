/*
 * Plays a named sound cue, optionally placed in 3D space, and keeps track of every instance of it
 * that is still playing. Each AddEvent takes an entry from a free list (or makes one), starts its
 * cue through the AudioManager and puts it in the active list. Stop and Update queue finished
 * entries in the remove list, and Update then moves them to the free list so their emitters are
 * reused. A single lock guards the cue name and all three lists, because events may be added from
 * other callers while Update runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Audio
{
    public class AudioEffect : IDisposable
    {
        /// <summary>
        /// Pairs a playing cue with the emitter that places it, and m_use_3D decides whether Update
        /// reapplies 3D settings. List entries are struct copies, but they share the emitter
        /// object, and List.Remove finds an entry by comparing its field values.
        /// </summary>
        protected struct Cue3D
        {
            public bool m_use_3D;            
            public Cue m_cue;
            public AudioEmitter m_emitter;
        }

        protected string m_cue_name = "";
        public string CueName
        {
            get
            {
                string result;

                lock (m_lock)
                {
                    result = m_cue_name;
                }
                
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_cue_name = value;
                }
            }
        }
        
        /// <summary>
        /// Guards the cue name and the active, remove and free lists.
        /// </summary>
        protected object m_lock = new object();
        /// <summary>
        /// Stays true after a cue ends until Update has moved it out of the active list.
        /// </summary>
        public bool IsActive
        {
            get 
            {
                bool result;

                lock (m_lock)
                {
                    result = m_active_cue_list.Count > 0;
                }

                return result;
            }
        }

        protected AudioManager m_audio_manager;
        protected AudioListener m_listener;
        /// <summary>
        /// Entries move from active to remove (by Stop, or by Update once the cue stops) and then
        /// to free, where they wait for reuse by the next AddEvent.
        /// </summary>
        protected List<Cue3D> m_active_cue_list = new List<Cue3D>();
        protected List<Cue3D> m_remove_cue_list = new List<Cue3D>();
        protected List<Cue3D> m_free_cue_list = new List<Cue3D>();

        public AudioEffect(AudioManager audio_manager, string cue_name)
        {
            Init(audio_manager, cue_name);
        }

        protected virtual void Init(AudioManager audio_manager, string cue_name)
        {
            SetupDefValues();

            m_audio_manager = audio_manager;
            m_cue_name = cue_name;

            m_listener = audio_manager.Listener;
        }

        protected virtual void SetupDefValues()
        {

        }

        /// <summary>
        /// Overridable hook that picks the cue for a positioned event; a null return makes AddEvent
        /// return without doing anything.
        /// </summary>
        protected virtual Cue ChooseCue(Vector3 position, Vector3 vt, Vector3 vn)
        {
            return m_audio_manager.GetCue(m_cue_name);
        }

        /// <summary>
        /// Stops every active cue at once but only queues it. Entries leave the active list on the
        /// next Update, so IsActive stays true until then.
        /// </summary>
        public virtual void Stop()
        {
            lock (m_lock)
            {
                foreach (Cue3D cue_3d in m_active_cue_list)
                {
                    cue_3d.m_cue.Stop(AudioStopOptions.Immediate);
                    m_remove_cue_list.Add(cue_3d);
                }
            }
        }

        /// <summary>
        /// Reuses the oldest free entry and its emitter when there is one, otherwise creates an
        /// entry with Up and zero velocity. ChooseCue runs outside the lock. The emitter faces
        /// along the normalized vn, and Apply3D runs before PlayCue so the cue starts from its
        /// position.
        /// </summary>
        public virtual void AddEvent(Vector3 position, Vector3 vt, Vector3 vn)
        {
            Cue3D cue_3d;

            Cue cue = ChooseCue(position, vt, vn);
            if (cue == null) return;

            lock (m_lock)
            {
                if (m_free_cue_list.Count == 0)
                {
                    cue_3d = new Cue3D();
                    cue_3d.m_emitter = new AudioEmitter();
                    cue_3d.m_emitter.Up = Vector3.Up;
                    cue_3d.m_emitter.Velocity = Vector3.Zero;
                }
                else
                {
                    cue_3d = m_free_cue_list[0];
                    m_free_cue_list.RemoveAt(0);
                }

                cue_3d.m_use_3D = true;
                cue_3d.m_cue = cue;

                cue_3d.m_emitter.Position = position;
                cue_3d.m_emitter.Forward = Vector3.Normalize(vn);

                cue_3d.m_cue.Apply3D(m_listener, cue_3d.m_emitter);

                m_active_cue_list.Add(cue_3d);
            }

            // Registration with the manager and playback happen after the lock is released.
            m_audio_manager.AddAudioEffect(this);

            m_audio_manager.PlayCue(cue_3d.m_cue);
        }

        /// <summary>
        /// Non-positional variant: the entry is marked as not 3D, so Update never calls Apply3D on
        /// it, and its emitter is zeroed. The return inside the lock, taken when no cue exists,
        /// still releases the lock.
        /// </summary>
        public virtual void AddEvent()
        {
            Cue3D cue_3d;
            Cue cue;

            lock (m_lock)
            {
                cue = m_audio_manager.GetCue(m_cue_name);
                if (cue == null) return;
                
                if (m_free_cue_list.Count == 0)
                {
                    cue_3d = new Cue3D();
                    cue_3d.m_emitter = new AudioEmitter();
                    cue_3d.m_emitter.Up = Vector3.Up;
                    cue_3d.m_emitter.Velocity = Vector3.Zero;
                }
                else
                {
                    cue_3d = m_free_cue_list[0];
                    m_free_cue_list.RemoveAt(0);
                }

                cue_3d.m_use_3D = false;
                cue_3d.m_cue = cue;
                
                cue_3d.m_emitter.Position = Vector3.Zero;
                cue_3d.m_emitter.Forward = Vector3.Zero;

                m_active_cue_list.Add(cue_3d);
            }

            m_audio_manager.AddAudioEffect(this);

            m_audio_manager.PlayCue(cue_3d.m_cue);
        }

        /// <summary>
        /// Called every frame: it reapplies 3D settings to positional cues that are still playing,
        /// so that emitter or listener changes are heard, and it frees entries whose cues have
        /// stopped.
        /// </summary>
        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            lock (m_lock)
            {
                foreach (Cue3D cue_3d in m_active_cue_list)
                {
                    if (cue_3d.m_cue.IsStopped)
                    {
                        m_remove_cue_list.Add(cue_3d);
                    }
                    else if (cue_3d.m_use_3D)
                    {
                        cue_3d.m_cue.Apply3D(m_listener, cue_3d.m_emitter);
                    }
                }

                // Removal is done outside the first loop because a list cannot be changed while it
                // is being enumerated. An entry queued by Stop and again here is freed once.
                foreach (Cue3D cue_3d in m_remove_cue_list)
                {
                    if (m_active_cue_list.Remove(cue_3d))
                        m_free_cue_list.Add(cue_3d);
                }
                m_remove_cue_list.Clear();
            }
        }

        /// <summary>
        /// Disposes the cues held by free and active entries, then empties both lists. Free entries
        /// still hold the cue from their last use, which is why they are disposed as well.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                foreach (Cue3D cue_3d in m_free_cue_list)
                {
                    cue_3d.m_cue.Dispose();
                }
                m_free_cue_list.Clear();

                foreach (Cue3D cue_3d in m_active_cue_list)
                {
                    cue_3d.m_cue.Dispose();
                }
                m_active_cue_list.Clear();
            }
        }
    }
}
