/*
 * Hosts one MiniGolfLevel as a screen object and turns its status changes into screen events.
 * InitObject creates the level, adds it to the screen's object list and subscribes to
 * LevelStatusChanged. The handler then raises ExitLevel, PausedLevel or CompleteLevel for the
 * matching status. Each event keeps a private backing delegate behind public add and remove
 * accessors. Update asks the level to exit once whenever m_level_exit is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
    class MiniGolfGameScreen : Screen
    {
        public MiniGolfGameScreen(ContentManager content_manager, GraphicsDeviceManager graphics,AudioManager audio_manager,VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager,vibration_manager) { }

        /// <summary>
        /// Write-only and forwarded straight to the level, so it can only be set after InitObject
        /// has created the level; before that, Level is null and this throws.
        /// </summary>
        public PlayerIndex PlayerIndex { set { Level.PlayerIndex = value; } }

        /// <summary>
        /// Restart is handled inside the screen: the end of the out-of-bounds sequence restarts the
        /// hole; exit, pause and completion are passed on to subscribers, and other statuses are
        /// ignored.
        /// </summary>
        void m_level_LevelStatusChanged(object sender, Level.LevelStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case OBTANOR.XNA.Level.Level.STATUS.EXITED:
                    {
                        OnExitLevel();
                        break;
                    }
                case OBTANOR.XNA.Level.Level.STATUS.STOPPED:
                    {
                        OnPausedLevel();
                        break;
                    }
                case OBTANOR.XNA.Level.Level.STATUS.COMPLETED:
                    {
                        OnCompleteLevel();
                        break;
                    }
                case OBTANOR.XNA.Level.Level.STATUS.OUT_OF_WORLD:
                    {
                        // Restart is called directly on the level, so no screen event is raised
                        // for this status.
                        Level.Restart();
                        break;
                    }

                default: break;
            }
        }

        protected override void InitObject()
        {
            m_screen_object_list.Add(m_minigolf_level = new MiniGolfLevel(m_content_manager, m_graphics,m_audio_manager,m_vibration_manager));
            // Level reads m_minigolf_level, so this subscription must come after the assignment
            // above.
            Level.LevelStatusChanged += new OBTANOR.XNA.Level.Level.LevelStatusChangedEventHandler(m_level_LevelStatusChanged);

        }

        /// <summary>
        /// Deferred exit request, consumed by Update.
        /// </summary>
        protected bool m_level_exit = false;
        public MiniGolfLevel Level { get { return m_minigolf_level; } }
        private MiniGolfLevel m_minigolf_level;
        
        public delegate void ExitLevelEventHandler(object sender,EventArgs e);
        /// <summary>
        /// Only this class can invoke the backing event; outside code reaches it through ExitLevel.
        /// </summary>
        private event ExitLevelEventHandler ExitLevelEvent;
        public event ExitLevelEventHandler ExitLevel
        {
            add
            {
                ExitLevelEvent+= value;
            }

            remove
            {
                ExitLevelEvent -= value;
            }
        }

        protected virtual void OnExitLevel()
        {
            // With no subscribers the delegate is null, and this check keeps the raise from
            // throwing. The paused and completed raisers below follow the same pattern.
            if (ExitLevelEvent != null)
            {
                ExitLevelEvent(this, new System.EventArgs());
            }
        }

        public delegate void CompleteLevelEventHandler(object sender, EventArgs e);
        private event CompleteLevelEventHandler CompleteLevelEvent;
        public event CompleteLevelEventHandler CompleteLevel
        {
            add
            {
                CompleteLevelEvent += value;
            }

            remove
            {
                CompleteLevelEvent -= value;
            }
        }

        protected virtual void OnCompleteLevel()
        {
            if (CompleteLevelEvent != null)
            {
                CompleteLevelEvent(this, new EventArgs());
            }
        }

        public delegate void PausedLevelEventHandler(object sender, EventArgs e);
        private event PausedLevelEventHandler PausedLevelEvent;
        public event PausedLevelEventHandler PausedLevel
        {
            add
            {
                PausedLevelEvent += value;
            }

            remove
            {
                PausedLevelEvent -= value;
            }
        }

        protected virtual void OnPausedLevel()
        {
            if (PausedLevelEvent != null)
            {
                PausedLevelEvent(this, new EventArgs());
            }
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);
            // The flag is cleared before Level.Exit so that one request leads to one exit call,
            // made after the base update for this frame.
            if (m_level_exit)
            {
                m_level_exit = false;
                Level.Exit();
            }
        }

    }
}
