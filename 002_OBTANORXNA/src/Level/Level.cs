/*
 * Abstract base for a playable 3D level. It owns the models, a moving main camera, a shadow
 * camera, a sun light with a shadow map, a particle system, and the audio and vibration managers,
 * and drives them all through a status state machine. Update, Draw and HandleInput run on the
 * caller's thread. Reaching CAMERA_TOUR_WAIT_END starts a worker for models, logic, light, audio,
 * vibration and particles, spaced at least 15 ms apart. Reaching RUNNING also starts a collision
 * and physics worker, spaced at least 2 ms apart. The usual order is constructor, LoadContent,
 * Start, repeated Update/Draw, then Exit or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Rendering;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
    //
    public abstract class Level : Screen.IScreenObject, IDisposable
    {
        //
        public static float OVERALL_SCALE = 1.0f;
        //
        private const int COLLISION_THREAD_MIN_CYCLE = 2;
        /// <summary>
        /// Minimum milliseconds between passes of the particle and logic worker. SLEEP_TIME is how
        /// long each worker sleeps between polls of its own stopwatch.
        /// </summary>
        private const int PARTICLE_THREAD_MIN_CYCLE = 15;
        private const int SLEEP_TIME = 1; //msec

        //
        public enum STATUS : int
        {
            IDLE = 0,
            EXITED,            
            STOPPED,
            /// <summary>
            /// CONTINUE, START_RUNNING and RESTARTED last one frame: the next Update turns each of
            /// them into RUNNING.
            /// </summary>
            CONTINUE,
            START_RUNNING,
            /// <summary>
            /// CAMERA_TOUR_START moves on at once inside the Status setter, to CAMERA_TOUR_WAIT_END
            /// or, with no tour points, to START_RUNNING. UpdateCamera then walks the points and
            /// passes through CAMERA_TOUR_WAIT_END_DELAY.
            /// </summary>
            CAMERA_TOUR_START,
            CAMERA_TOUR_WAIT_END,
            CAMERA_TOUR_WAIT_END_DELAY,
            RESTARTED,
            RUNNING,
            /// <summary>
            /// CollisionAndPhysics enters COMPLETED_START when the target is reached while RUNNING.
            /// </summary>
            COMPLETED_START,
            COMPLETED_WAIT_END,
            COMPLETED,
            OUT_OF_WORLD_START,
            OUT_OF_WORLD_WAIT_END,
            OUT_OF_WORLD,
            /// <summary>
            /// EXITED and DISPOSED make both worker loops return, and make Update and Draw do
            /// nothing.
            /// </summary>
            DISPOSED,
        }

        //
        public delegate void LevelStatusChangedEventHandler(object sender, LevelStatusChangedEventArgs e);
        //
        public class LevelStatusChangedEventArgs : EventArgs
        {
            //
            private STATUS m_status;
            public STATUS Status
            {
                get { return m_status; }
            }
            //
            private STATUS m_prevStatus;
            public STATUS PrevStatus
            {
                get { return m_prevStatus; }
            }
            //
            public LevelStatusChangedEventArgs(STATUS prevStatus, STATUS status)
			{
                m_status = status;
                m_prevStatus = prevStatus;
			}
        }
        //
        public event LevelStatusChangedEventHandler LevelStatusChanged;
        //
        private const float CAMERA_TOUR_TARGET_DELTA = 0.1f;
        /// <summary>
        /// A tour point counts as reached when the camera is within CAMERA_TOUR_TARGET_DELTA of it.
        /// The check uses squared distance, so 0.1 becomes 0.01. CAMERA_TOUR_SPEED is handed to
        /// MovingCamera.Tour3D.
        /// </summary>
        private const float CAMERA_TOUR_SPEED = 2f;
        //
        private const long CAMERA_TOUR_END_DELAY = 1500; //msec
        /// <summary>
        /// Deadline in the caller's totalMillisec clock; when it passes, CAMERA_TOUR_WAIT_END_DELAY
        /// gives way to START_RUNNING.
        /// </summary>
        protected long m_cameraTourEndTOut;
        //
        public struct CameraPointTour : IComparable<CameraPointTour>
        {
            public string m_name;
            public Vector3 m_position;
            /// <summary>
            /// Orders points by name, so sorting the list visits them alphabetically: "p10" comes
            /// before "p2".
            /// </summary>
            public int CompareTo(CameraPointTour other)
            {
                return m_name.CompareTo(other.m_name);
            }
        }
        /// <summary>
        /// Visited in list order from index 0. An empty list skips the tour entirely.
        /// </summary>
        protected List<CameraPointTour> m_cameraPointTourList = new List<CameraPointTour>();
        //
        protected int m_cameraTourIndex;
        //
        protected object m_load_lock = new object();
        //
        protected List<ModelEx> m_collidableModels = new List<ModelEx>();
        /// <summary>
        /// Returns the live list itself, so callers also see models added later by AddModel.
        /// </summary>
        public List<ModelEx> CollidableModels
        {
            get { return m_collidableModels; }
        }
        //
        protected ModelEx m_master_model;
        //
        protected DirectionalLight m_sun_light;        
        //
        public Shadow m_shadow;
        //
        protected object m_lock = new object();
        //
        protected int m_score;
        /// <summary>
        /// Each score and play-time accessor takes m_lock, so a read never overlaps an Inc call
        /// running on another thread.
        /// </summary>
        public int Score
        {
            get
            {
                int result;
                lock (m_lock)
                {
                    result = m_score;
                }
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_score = value;
                }
            }
        }
        //
        protected int m_score_bonus;
        public int ScoreBonus
        {
            get
            {
                int result;
                lock (m_lock)
                {
                    result = m_score_bonus;                    
                }
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_score_bonus = value;
                }
            }
        }
        //
        protected int m_score_penalty;
        public int ScorePenalty
        {
            get
            {
                int result;
                lock (m_lock)
                {
                    result = m_score_penalty;
                }
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_score_penalty = value;
                }
            }
        }
        //
        protected double m_last_play_time = -1;
        /// <summary>
        /// m_last_play_time holds the totalMillisec of the previous RUNNING Update, or -1 when
        /// timing must restart. Update adds each gap between RUNNING frames, in milliseconds, to
        /// m_play_time.
        /// </summary>
        protected double m_play_time;
        public double PlayTime
        {
            get
            {
                double result;
                lock (m_lock)
                {
                    result = m_play_time;
                }
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_play_time = value;
                }
            }
        }
        //
        public void IncPlayTime(double delta_time)
        {
            lock (m_lock)
            {
                m_play_time += delta_time;
                // Negative deltas can lower play time, but never below zero: 300 plus -500 gives
                // 0.
                if (m_play_time < 0)
                    m_play_time = 0;
            }
        }
        //
        public void IncScore(int delta_score)
        {
            lock (m_lock)
            {
                // Neither the score nor the bonus and penalty counters are clamped; a negative
                // delta subtracts.
                m_score += delta_score;
            }
        }
        //
        public void IncBonusScore(int delta_score)
        {
            lock (m_lock)
            {
                m_score_bonus += delta_score;
            }
        }
        //
        public void IncPenaltyScore(int delta_score)
        {
            lock (m_lock)
            {
                m_score_penalty += delta_score;
            }
        }
        //
        protected Thread m_update_particle_thread;
        /// <summary>
        /// The Status setter creates these threads lazily and sets them back to null after joining
        /// on EXITED/DISPOSED, so a later RUNNING creates fresh ones.
        /// </summary>
        protected Thread m_update_collision_and_physics_thread;
        //
        protected ThreadStart m_update_particle_thread_start;
        /// <summary>
        /// Built once in the constructor; every new Thread reuses them.
        /// </summary>
        protected ThreadStart m_update_collision_and_physics_thread_start;
        //
        protected ParticleSystem m_particle_system = new ParticleSystem();
        //
        protected VibrationManager m_vibration_manager;
        protected AudioManager m_audio_manager;
        //
        protected ContentManager m_content_manager;
        //
        protected GraphicsDeviceManager m_graphics;
        //        
        protected List<ModelEx> m_models = new List<ModelEx>();
        /// <summary>
        /// The model whose collisions drive CollisionAndPhysics. The last AddModel call with
        /// is_moving_model true wins, and UnloadContent clears it.
        /// </summary>
        protected ModelEx m_moving_model;
        //
        protected KeyboardState m_prev_key_state = Keyboard.GetState();
        //
        protected PlayerIndex m_player_index = PlayerIndex.One;
        public PlayerIndex PlayerIndex
        {            
            get { return m_player_index; }
            set 
            { 
                // Re-reading the pad here makes the next HandleInput compare against the new
                // controller's state, so a button already held there is not seen as a fresh press.
                m_player_index = value;
                m_prev_game_pad_state = GamePad.GetState(
                    m_player_index,
                    GamePadDeadZone.IndependentAxes);
            }
        }        
        //
        protected GamePadState m_prev_game_pad_state = GamePad.GetState(
                    PlayerIndex.One, GamePadDeadZone.IndependentAxes);
        //
        protected STATUS m_status = STATUS.STOPPED;
        public STATUS Status
        {
            get
            {
                return m_status;
            }
            protected set
            {
                // Monitor locks are re-entrant, so the nested Status assignments below re-enter
                // this setter on the same thread without blocking.
                lock (m_lock)
                {
                    // Assigning the current value raises no event and has no side effects.
                    if (m_status == value)
                        return;

                    STATUS prevStatus = m_status;

                    m_status = value;

                    switch (m_status)
                    {
                        // Resuming play resets m_last_play_time, so the time spent outside RUNNING
                        // is not counted as play time.
                        case STATUS.CONTINUE:
                        case STATUS.START_RUNNING:
                        case STATUS.RESTARTED:
                            m_audio_manager.PlayMusic(MUSIC_CUE_NAME);
                            m_last_play_time = -1;
                            break;
                        case STATUS.CAMERA_TOUR_START:
                            m_audio_manager.PlayMusic(MUSIC_CUE_NAME);
                            // With no tour points the level goes straight to START_RUNNING, and
                            // the break skips the tour setup.
                            if (m_cameraPointTourList.Count == 0)
                            {
                                Status = STATUS.START_RUNNING;
                                break;
                            }
                            //
                            m_cameraTourIndex = 0;                            
                            // The camera starts on point 0. If it reports back the position set
                            // here, the first UpdateCamera finds point 0 reached and moves on to
                            // index 1. With a single point, the tour ends at once and the hold
                            // begins.
                            m_camera.Distance = 1f;
                            m_camera.Position = m_cameraPointTourList[0].m_position;
                            //                            
                            Status = STATUS.CAMERA_TOUR_WAIT_END;
                            //
                            m_audio_manager.PlayMusic(MUSIC_CAMERA_TOUR_NAME);

                            break;
                        // The worker threads stay alive while STOPPED. The particle loop idles,
                        // and each update method returns early.
                        case STATUS.STOPPED:
                            m_audio_manager.StopMusic();                            
                            m_vibration_manager.StopVibration();
                            break;
                        // The tour needs only the particle and logic worker; the collision worker
                        // waits for RUNNING.
                        case STATUS.CAMERA_TOUR_WAIT_END:
                            if (m_update_particle_thread == null)
                            {
                                m_update_particle_thread = new Thread(m_update_particle_thread_start);
                                m_update_particle_thread.Start();
                            }
                            break;
                        case STATUS.RUNNING:
                            if (m_update_particle_thread == null)
                            {
                                m_update_particle_thread = new Thread(m_update_particle_thread_start);
                                m_update_particle_thread.Start();
                            }
                            //
                            if (m_update_collision_and_physics_thread == null)
                            {
                                m_update_collision_and_physics_thread = new Thread(m_update_collision_and_physics_thread_start);
                                m_update_collision_and_physics_thread.Start();
                            }
                            //
                            m_audio_manager.PlayMusic(MUSIC_CUE_NAME);
                            break;
                        case STATUS.EXITED:
                        case STATUS.DISPOSED:
                            //
                            if (m_update_particle_thread != null)
                            {
                                // Give each worker up to 3 seconds to see EXITED/DISPOSED and
                                // return; one still busy then returns by itself once it sees it.
                                m_update_particle_thread.Join(3000);
                                m_update_particle_thread = null;
                            }
                            //
                            if (m_update_collision_and_physics_thread != null)
                            {
                                m_update_collision_and_physics_thread.Join(3000);
                                m_update_collision_and_physics_thread = null;
                            }

                            break;
                    }

                    // After a nested change, the inner event fires first. This outer event then
                    // pairs the original previous status with the current m_status. So IDLE to
                    // CAMERA_TOUR_START with tour points yields two events: CAMERA_TOUR_START to
                    // CAMERA_TOUR_WAIT_END, then IDLE to CAMERA_TOUR_WAIT_END.
                    OnLevelStatusChanged(prevStatus);
                }
            }
        }
        //
        protected void UpdateParticleThreadProc()
        {
            //
            Stopwatch timer = new Stopwatch();
            // Each worker has its own stopwatch, so totalMillisec here counts from thread start,
            // not from the game loop's clock.
            timer.Start();
            //
            long updateTime = 0;
            while (true)
            {
                switch (m_status)
                {
                    case STATUS.EXITED:
                    case STATUS.DISPOSED:
                        timer.Stop();
                        return;
                    // While STOPPED the loop sleeps without advancing updateTime. The first pass
                    // after resuming therefore gets the whole paused span as elapsedMillisec: a
                    // 2000 ms pause gives about 2000.
                    case STATUS.STOPPED:
                        Thread.Sleep(SLEEP_TIME);
                        continue;
                    default:
                        break;
                }

                //
                long totalMillisec = timer.ElapsedMilliseconds;
                long elapsedMillisec = totalMillisec - updateTime;
                // Example: last pass at 100 ms, now 110, gives 10 < 15, so the thread sleeps. At
                // 116 a pass runs with elapsed 16.
                if (elapsedMillisec < PARTICLE_THREAD_MIN_CYCLE)
                {
                    Thread.Sleep(SLEEP_TIME);
                    continue;
                }
                //
                updateTime = totalMillisec;
                //
                lock (m_load_lock)
                {
                    // This block holds m_load_lock, so UnloadContent, DoUpdate and the collision
                    // worker cannot touch models mid-pass. UpdateParticle, below, takes the same
                    // lock by itself.
                    UpdateModels(totalMillisec, elapsedMillisec);
                    GameLogic(totalMillisec, elapsedMillisec);
                    //
                    m_sun_light.Update(
                        totalMillisec,
                        elapsedMillisec,
                        m_shadow_camera.BoundingFrustum);
                    //
                    UpdateAudio(totalMillisec, elapsedMillisec);
                    UpdateVibration(totalMillisec, elapsedMillisec);
                }
                UpdateParticle(totalMillisec, elapsedMillisec);
                //
                Thread.Sleep(SLEEP_TIME);   
            }                
        }
        //
        protected void UpdateCollisionAndPhysicsThreadProc()
        {
            //
            Stopwatch timer = new Stopwatch();
            timer.Start();
            //
            long updateTime = 0;
            while (true)
            {
                // Unlike the particle loop, this loop does not idle on STOPPED.
                // CollisionAndPhysics returns early instead, and updateTime keeps advancing, so no
                // paused span piles up.
                if (m_status == STATUS.EXITED ||
                    m_status == STATUS.DISPOSED)
                {
                    timer.Stop();
                    return;
                }
                //
                long totalMillisec = timer.ElapsedMilliseconds;
                long elapsedMillisec = totalMillisec - updateTime;
                // Example: passes run at most every 2 ms, so at 10 and 12 but not at 11.
                if (elapsedMillisec < COLLISION_THREAD_MIN_CYCLE)
                {
                    Thread.Sleep(SLEEP_TIME);
                    continue;
                }
                //
                updateTime = totalMillisec;                
                //
                CollisionAndPhysics(totalMillisec, elapsedMillisec);
                //
                Thread.Sleep(SLEEP_TIME);
            }
        }
        
        //
        protected List<CollisionHit> m_collision_hits = new List<CollisionHit>();

        //
        protected Vector3 m_mass_dependent_forces = Vector3.Zero;
        public Vector3 MassDependentForces
        {
            get { return m_mass_dependent_forces; }
        }
        //
        protected Vector3 m_speed_dependent_forces = Vector3.Zero;
        public Vector3 SpeedDependentForces
        {
            get { return m_speed_dependent_forces; }
        }
        //
        protected Vector3 m_impulses_speed = Vector3.Zero;
        /// <summary>
        /// Zeroed after each collision check in CollisionAndPhysics.
        /// </summary>
        public Vector3 ImpulsesSpeed
        {
            get { return m_impulses_speed; }
        }

        //
        public enum DIFFICULTY : int
        {
            EASY = 0,
            NORMAL = 1,
            HARD = 2,
        }
        //
        protected DIFFICULTY m_difficulty = DIFFICULTY.NORMAL;
        public DIFFICULTY Difficulty
        {
            get
            {
                return m_difficulty;
            }
            set
            {
                // Setting the same value does nothing. A change calls SetupDifficulty, which the
                // constructor also calls once.
                if (m_difficulty == value)
                    return;

                m_difficulty = value;
                SetupDifficulty();
            }
        }

        //
        protected float DEF_FIELD_OF_VIEW = MathHelper.ToRadians(45.0f);
        protected float DEF_NEAR_CLIP = 0.1f;
        protected float DEF_FAR_CLIP = 500.0f;   
        //
        protected float DEF_SHADOW_NEAR_CLIP = 0.1f;
        /// <summary>
        /// The shadow camera clips at 0.1 to 100. DoUpdate places it half its far clip, 50 units by
        /// default, behind the main camera.
        /// </summary>
        protected float DEF_SHADOW_FAR_CLIP = 100.0f;
        //
        protected float DEF_ENERGY_LOSS;
        /// <summary>
        /// Exposes the value set by SetupDefValues.
        /// </summary>
        public float ENERGY_LOSS { get { return DEF_ENERGY_LOSS; } }
        //
        protected double DEF_TARGET_FOUND_TIMEOUT_MSEC;       
        //
        protected MovingCamera m_camera;        
        //
        protected PerspectiveCamera m_shadow_camera;
        //
        protected double m_target_found_time;
        //
        protected float m_max_delta_msec = 10f;
        //
        protected List<BonusModel> m_bonus_list = new List<BonusModel>();
        /// <summary>
        /// Cleared and refilled by every CheckBonusCollisions call with just the bonuses hit in
        /// that call.
        /// </summary>
        protected List<BonusModel> m_collision_bonus_list = new List<BonusModel>();
        public List<BonusModel> CollisionBonusList
        {
            get { return m_collision_bonus_list; }
        }
        //
        protected string MUSIC_CUE_NAME = "";
        /// <summary>
        /// Both cue names start empty until assigned elsewhere. The Status setter passes them to
        /// AudioManager.PlayMusic.
        /// </summary>
        protected string MUSIC_CAMERA_TOUR_NAME = "";
        //
        public Level(
            ContentManager content_manager,
            GraphicsDeviceManager graphics,
            AudioManager audio_manager,
            VibrationManager vibration_manager)
		{
            //
            SetupDefValues();

            //
            m_content_manager = content_manager;            
            // SetupDefValues ran above, before these assignments, so an override cannot use the
            // managers. As a virtual call from a constructor, it also runs before the derived
            // constructor's body.
            m_graphics = graphics;            
            m_audio_manager = audio_manager;
            m_vibration_manager = vibration_manager;
            //
            m_camera = new MovingCamera(DEF_FIELD_OF_VIEW,
                m_graphics.GraphicsDevice.Viewport.AspectRatio,
                DEF_NEAR_CLIP,
                DEF_FAR_CLIP);
            //
            m_shadow_camera = new PerspectiveCamera(DEF_FIELD_OF_VIEW,
                m_graphics.GraphicsDevice.Viewport.AspectRatio,
                DEF_SHADOW_NEAR_CLIP,
                DEF_SHADOW_FAR_CLIP);
            //
            SetupDifficulty();
            //
            Status = STATUS.IDLE;
            //
            m_update_particle_thread_start = new ThreadStart(UpdateParticleThreadProc);
            // Only stored here. Threads start later, when Status reaches CAMERA_TOUR_WAIT_END or
            // RUNNING.
            m_update_collision_and_physics_thread_start = new ThreadStart(UpdateCollisionAndPhysicsThreadProc);
            //
            m_sun_light = new DirectionalLight(
                    Vector3.Up + Vector3.Left + Vector3.Right);
		}

        protected virtual void SetupDefValues()
        {
            // Defaults read by ENERGY_LOSS and by the target timeout in CollisionAndPhysics; an
            // override replaces both.
            DEF_ENERGY_LOSS = 0.00069999695f;
            DEF_TARGET_FOUND_TIMEOUT_MSEC = 4000; //4 secs
        }

        public virtual void LoadContent()
        {
            //
            m_shadow = new Shadow();
            // Draw uses m_shadow, so Draw needs LoadContent to have run first. The shadow exists
            // before LoadAllModels runs.
            m_shadow.Initialize(
                m_graphics.GraphicsDevice,
                m_content_manager,
                m_sun_light);
            //
            LoadAllModels();
        }
        
        /// <summary>
        /// Waits on m_load_lock for any running worker pass. Clearing m_moving_model makes
        /// CollisionAndPhysics skip its work. m_models keeps its entries.
        /// </summary>
        public virtual void UnloadContent()
        {
            //
            lock (m_load_lock)
            {
                //
                m_moving_model = null;
                //
                m_content_manager.Unload();
            }
        }

        /// <summary>
        /// Subclass hook, called from LoadContent after the shadow is set up.
        /// </summary>
        protected abstract void LoadAllModels();

        protected virtual void AddModel(ModelEx model, bool is_collidable, bool is_moving_model, bool update_collision_grid)
        {            
            //
            if (m_master_model == null)
            {
                // The first model ever added becomes the master model. Later calls leave it
                // unchanged, and nothing checks for duplicates.
                m_master_model = model;
            }
            //
            if (is_moving_model)
            {
                m_moving_model = model;
            }
            //        
            m_models.Add(model);
            //
            if (is_collidable)
            {
                m_collidableModels.Add(model);
            }
        }

        /// <summary>
        /// Same as the four-argument overload with update_collision_grid false.
        /// </summary>
        protected virtual void AddModel(ModelEx model, bool is_collidable, bool is_moving_model)
        {
            AddModel(model, is_collidable, is_moving_model, false);
        }

        /// <summary>
        /// This and UpdateAudio run on the particle worker under m_load_lock and do nothing while
        /// STOPPED.
        /// </summary>
        protected virtual void UpdateVibration(long totalMillisec, long elapsedMillisec)
        {
            //
            if (Status == STATUS.STOPPED)
                return;
            //
            m_vibration_manager.Update(totalMillisec, elapsedMillisec);
        }
        //        
        protected virtual void UpdateAudio(long totalMillisec, long elapsedMillisec)
        {
            //
            if (Status == STATUS.STOPPED)
                return;
            //
            m_audio_manager.UpdateListener(m_camera.Position, m_camera.V, m_camera.Forward);
            //
            m_audio_manager.Update(totalMillisec, elapsedMillisec);
        }

        /// <summary>
        /// Takes m_load_lock itself, because the worker calls it outside its locked block. Camera
        /// matrices are passed in first so that particles use the current view.
        /// </summary>
        protected virtual void UpdateParticle(long totalMillisec, long elapsedMillisec)
        {
            //
            if (Status == STATUS.STOPPED)
                return;
            //
            lock (m_load_lock)
            {
                m_particle_system.SetCamera(
                    m_camera.View,
                    m_camera.Projection);
                m_particle_system.Update(
                    totalMillisec,
                    elapsedMillisec);
            }
        }
        
        protected virtual void DoUpdate(long totalMillisec, long elapsedMillisec)
        {

            //
            if (Status == STATUS.STOPPED)
                return;
            //
            lock (m_load_lock)
            {
                //
                UpdateCamera(totalMillisec, elapsedMillisec);

                // The shadow camera sits on the line from the target through the main camera,
                // moved half its far clip further back, and looks at the target. With the camera
                // at (0,0,10) and the target at the origin: dir is (0,0,-1), so the shadow camera
                // goes to (0,0,60).
                Vector3 dir = m_camera.Target - m_camera.Position;
                dir.Normalize();
                Vector3 shadow_camera_position =
                    m_camera.Position -
                    dir * m_shadow_camera.FarClip * 0.5f;
                m_shadow_camera.View =
                    Matrix.CreateLookAt(
                        shadow_camera_position,
                        m_camera.Target,
                        Vector3.Up);
            }            
        }

        /// <summary>
        /// Empty hook that receives the current and previous pad states, so overrides can detect
        /// presses and releases.
        /// </summary>
        protected virtual void HandleGamePad(
            long totalMillisec,
            long elapsedMillisec,
            GamePadState game_pad_state,
            GamePadState prev_game_pad_state)
        {
        }

        //
        protected virtual void UpdateModels(long totalMillisec, long elapsedMillisec)
        {
            //
            foreach (ModelEx model in m_models)
            {
                // Runs on the particle worker under m_load_lock, in AddModel order.
                model.Update(totalMillisec, elapsedMillisec);
            }
        }
        //
        public void HandleInput(long totalMillisec, long elapsedMillisec)
        {
            //
            GamePadState game_pad_state = GamePad.GetState(
                PlayerIndex, GamePadDeadZone.IndependentAxes);
            //
            HandleGamePad(totalMillisec, elapsedMillisec,
                game_pad_state, m_prev_game_pad_state);
            //
            m_prev_game_pad_state = game_pad_state;
        }        

        protected virtual void CollisionAndPhysics(
            long totalMillisec, long elapsedMillisec)
        {
            //
            if (Status == STATUS.STOPPED)
                return;
            //
            lock (m_load_lock)
            {
                //
                if (m_moving_model != null)
                {
                    //
                    ModelEx.COLLISION_TYPE model_collision_type = ModelEx.COLLISION_TYPE.NONE;
                    //
                    int check_times = 1;
                    // check_times starts at 1, so the body runs once per call.
                    while (check_times > 0)
                    {
                        //
                        check_times--;
                        //
                        m_collision_hits.Clear();
                        //
                        if (m_moving_model.UpdateCollisions(
                            this,
                            m_collision_hits,
                            totalMillisec, elapsedMillisec,
                            ref model_collision_type))
                        {
                            // Chech for target collision
                            if (model_collision_type == ModelEx.COLLISION_TYPE.TARGET)
                            {
                                // Precedence groups this as (camera in position and model held) or
                                // (more than DEF_TARGET_FOUND_TIMEOUT_MSEC since the last
                                // non-target hit). Example: target hit at 10000 ms, last other hit
                                // at 5000, and the 4000 ms default gives 5000 > 4000, so the level
                                // completes. Both times come from the collision worker's
                                // stopwatch.
                                if (m_camera.IsInPosition && m_moving_model.IsHold
                                    || (totalMillisec - m_target_found_time) > DEF_TARGET_FOUND_TIMEOUT_MSEC)
                                {
                                    // set the status as completed
                                    if (m_status == STATUS.RUNNING)
                                    {
                                        // Only a RUNNING level can complete; this sets Status
                                        // while still holding m_load_lock.
                                        Status = STATUS.COMPLETED_START;
                                    }
                                }
                            }
                            else
                                m_target_found_time = totalMillisec;
                            //
                            OnCollisionsHits(model_collision_type);
                        }
                        //
                        m_impulses_speed = Vector3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook, called after every check in which UpdateCollisions returned true, with
        /// m_collision_hits filled and m_load_lock held.
        /// </summary>
        protected virtual void OnCollisionsHits(ModelEx.COLLISION_TYPE collision_type)
        {
        }

        /// <summary>
        /// Empty hook run on the particle worker under m_load_lock, right after the models update.
        /// </summary>
        protected virtual void GameLogic(long totalMillisec, long elapsedMillisec)
        {
        }

        //
        protected virtual void UpdateCamera(long totalMillisec, long elapsedMillisec)      
        {
            // Called from DoUpdate on the caller's thread under m_load_lock. Only the two tour
            // states do anything here.
            switch (m_status)
            {
                // The index advances at most once per call. With three points: 0 is reached, then
                // the camera tours to 1, then to 2, and the index reaching 3 starts the hold.
                case STATUS.CAMERA_TOUR_WAIT_END:
                    //
                    if (Vector3.DistanceSquared(m_camera.Position, m_cameraPointTourList[m_cameraTourIndex].m_position) < CAMERA_TOUR_TARGET_DELTA * CAMERA_TOUR_TARGET_DELTA)
                    {
                        //
                        m_cameraTourIndex++;
                    }
                    //
                    if (m_cameraTourIndex >= m_cameraPointTourList.Count)
                    {
                        // Hold on the last point for 1.5 s before starting to run.
                        m_cameraTourEndTOut = totalMillisec + CAMERA_TOUR_END_DELAY;                        
                        Status = STATUS.CAMERA_TOUR_WAIT_END_DELAY;
                        break;
                    }
                    //
                    Vector3 target = m_cameraPointTourList[m_cameraTourIndex].m_position;                    
                    //
                    m_camera.Tour3D(
                        totalMillisec, elapsedMillisec,
                        CAMERA_TOUR_SPEED,
                        target);
                    // Tour3D moves the camera toward the current point; arrival is checked at the
                    // top of the next call.
                    break;
                case STATUS.CAMERA_TOUR_WAIT_END_DELAY:
                    //
                    if (totalMillisec >= m_cameraTourEndTOut)
                    {
                        // START_RUNNING, so the level sets its playing camera before RUNNING.
                        Status = STATUS.START_RUNNING;
                    }
                    break;
            }
        }

        /// <summary>
        /// Empty hook, called from the constructor and whenever Difficulty changes.
        /// </summary>
        protected virtual void SetupDifficulty()
        {
        }

        /// <summary>
        /// Sets the status first, so music restarts and play timing resets, then restarts each
        /// model. Scores and m_play_time are not reset here. The next Update moves to RUNNING.
        /// </summary>
        public virtual void Restart()
        {
            //
            Status = STATUS.RESTARTED;
            //
            foreach (ModelEx model in m_models)
            {
                model.Restart();
            }
        }

        /// <summary>
        /// Makes every bonus visible again, starts the camera tour (or START_RUNNING with no
        /// points), then starts each model.
        /// </summary>
        public virtual void Start()
        {
            //
            for (int i = 0; i < m_bonus_list.Count; i++)
            {
                m_bonus_list[i].Visible = true;
            }
            //
            Status = STATUS.CAMERA_TOUR_START;
            //
            foreach (ModelEx model in m_models)
            {
                model.Start();
            }
            //
        }

        /// <summary>
        /// Stops music and vibration through the status change, then stops each model. The worker
        /// threads stay alive.
        /// </summary>
        public virtual void Stop()
        {
            Status = STATUS.STOPPED;
            //
            foreach (ModelEx model in m_models)
            {
                model.Stop();
            }
        }

        public virtual void Continue()
        {
            //
            m_prev_key_state = Keyboard.GetState();            
            // Refreshing both previous input states makes the next HandleInput compare against
            // input as it is on resume.
            m_prev_game_pad_state = GamePad.GetState(
                    m_player_index, GamePadDeadZone.IndependentAxes);
            //
            Status = STATUS.CONTINUE;
            //
            foreach (ModelEx model in m_models)
            {
                model.Continue();
            }
            //
        }

        /// <summary>
        /// Sets DISPOSED, as Dispose does, so the worker threads are joined before each model's
        /// Exit runs.
        /// </summary>
        public virtual void Exit()
        {
            Status = STATUS.DISPOSED;
            //
            foreach (ModelEx model in m_models)
            {
                model.Exit();
            }
        }
        //
        public bool CheckBonusCollisions(
            BoundingSphere bounding_sphere,
            long totalElapsedMillisec,
            long elapsedMillisec)
        {
            //
            m_collision_bonus_list.Clear();
            //
            foreach (BonusModel bonus_model in m_bonus_list)
            {
                //
                if (bonus_model.Visible)
                {
                    //
                    if (bonus_model.BoundingSphere.Intersects(bounding_sphere))
                    {
                        // A hit bonus is hidden at once, so it is collected a single time until
                        // Start shows it again.
                        bonus_model.Visible = false;
                        //
                        m_collision_bonus_list.Add(bonus_model);
                    }
                }
            }
            // Always returns true; the hits themselves are in CollisionBonusList.
            return true;
        }
        //
        public virtual void CreateBonusModel(string bonus_name, Vector3 position)
        {
            //
        }
        //

        public virtual void LoadBonus()
        {
            //
            foreach (BonusModel bonus in m_bonus_list)
            {
                // Bonuses join m_models as non-collidable and non-moving. Calling LoadBonus twice
                // adds them twice.
                AddModel(bonus, false, false);
            }
        }

        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            //            
            switch (m_status)
            {
                // Turning a one-frame state into RUNNING starts the collision worker, and the
                // particle worker if it is not yet running.
                case STATUS.CONTINUE:
                case STATUS.START_RUNNING:
                case STATUS.RESTARTED:
                    Status = STATUS.RUNNING;
                    break;
                case STATUS.RUNNING:
                    //
                    if (m_last_play_time > 0)
                    {
                        IncPlayTime(totalMillisec - m_last_play_time);
                    }
                    m_last_play_time = totalMillisec;
                    //
                    break;
                case STATUS.EXITED:
                case STATUS.DISPOSED:
                    return;
                // Every other state, IDLE included, falls through to DoUpdate, which itself skips
                // work only while STOPPED.
                case STATUS.IDLE:
                default:
                    break;
            }
            //
            DoUpdate(totalMillisec, elapsedMillisec);
        }        

        public virtual void Draw(long totalMillisec, long elapsedMillisec)
        {
            switch (m_status)
            {
                case STATUS.EXITED:
                case STATUS.DISPOSED:
                    return;
            }
            //
            // XNA 4 has no effect pool sharing these values: every model's effects get them.
            foreach (ModelEx model in m_models)
            {
                model.View = m_camera.View;
                model.Proiection = m_camera.Projection;
                //
                model.LightViewProj = m_sun_light.ViewProject;
                model.UpdateEffectSharedParams();
            }
            //
            m_shadow.GetShadowMap(
                m_graphics.GraphicsDevice,
                m_models,
                m_camera);
            //
            foreach (ModelEx model in m_models)
            {
                // Set after GetShadowMap has rendered the map for this frame.
                model.ShadowMap = m_shadow.ShadowMap;
                model.UpdateEffectShadowMap();
            }
            //
            foreach (ModelEx model in m_models)
            {
                // Hidden models stay in m_models but are not drawn here.
                if (model.Visible)
                {
                    model.Draw(totalMillisec, elapsedMillisec);
                }
            }
            //
            m_particle_system.Draw(
                totalMillisec,
                elapsedMillisec,
                m_graphics.GraphicsDevice);
        }

        /// <summary>
        /// Empty hook for 2D overlays drawn with the caller's SpriteBatch.
        /// </summary>
        public virtual void DrawSpriteBatch(
            long totalMillisec, long elapsedMillisec,
            SpriteBatch sprite_batch)
        {
        }

        /// <summary>
        /// Only changes the status, which joins the worker threads; content is not unloaded.
        /// </summary>
        public virtual void Dispose()
        {
            Status = STATUS.DISPOSED;
        }

        /// <summary>
        /// Handlers run synchronously on whichever thread changed Status, while that thread holds
        /// m_lock.
        /// </summary>
        protected virtual void OnLevelStatusChanged(STATUS prevStatus)
        {
            if (LevelStatusChanged != null)
            {
                LevelStatusChanged(this,
                    new LevelStatusChangedEventArgs(prevStatus, m_status));
            }
        }
    }
}
