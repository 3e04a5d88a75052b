/*
 * Provides the base for game screens: a list of screen objects that are loaded, updated and drawn
 * as a group, plus enter and exit transitions done with a full-screen shader effect. The
 * constructor runs SetupDefValues and then InitObject, so subclasses set defaults before they
 * build objects. LoadContent may run on a worker thread through the Begin and End method pairs.
 * Each frame, Update advances the transition phase and the objects, and Draw renders the objects
 * into an off-screen target and then draws that target through the effect. The m_loadLock object
 * serialises loading, unloading and the per-frame calls, so a background load never interleaves
 * with a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Threading;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Helper.Math;
using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
    public abstract class Screen : IDisposable
    {
        #region Const

        public static int BUTTON_POS_Y = 610;
        public static int QUIT_BUTTON_POS_X = 165;
        public static int DELETE_BUTTON_POS_X = 550;
        public static int ACCEPT_BUTTON_POS_X = 695;
        public static int OPTIONS_BUTTON_POS_X = 850;
        public static int BACK_BUTTON_POS_X = 1015;

        public static string DELETE_BUTTON_TEXTURE = "delete_button";
        public static string SELECT_BUTTON_TEXTURE = "select_button";        
        public static string BACK_BUTTON_TEXTURE = "back_button";        
        public static string OPTIONS_BUTTON_TEXTURE = "options_button";
        public static string QUIT_BUTTON_TEXTURE = "quit_button";

        #endregion // Const

        #region Declarations

        /// <summary>
        /// Minimal IAsyncResult returned by the Begin methods. Only IsCompleted carries
        /// information; AsyncState and AsyncWaitHandle throw, so callers poll IsCompleted and then
        /// call the matching End method.
        /// </summary>
        protected class ScreenContentLoadResult : IAsyncResult
        {
            public ScreenContentLoadResult()
            {
            }
            private bool m_is_completed;
            /// <summary>
            /// Called from AsyncThreadProc on the worker thread once the load or unload delegate
            /// has returned.
            /// </summary>
            public void SetCompleted()
            {
                m_is_completed = true;
            }
            #region IAsyncResult Members

            public object AsyncState
            {
                get { throw new NotSupportedException(); }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { throw new NotSupportedException(); }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return m_is_completed; }
            }
            #endregion
        }

        /// <summary>
        /// Non-null from a Begin call until its matching End, which is how a second Begin is
        /// refused while one is pending.
        /// </summary>
        protected Thread m_async_thread;
        /// <summary>
        /// Created once in the constructor; each Begin call wraps it in a fresh Thread because a
        /// Thread object cannot be started twice.
        /// </summary>
        protected ThreadStart m_async_thread_start;

        protected delegate void AsyncVoidCaller();
        protected ScreenContentLoadResult m_async_result;

        /// <summary>
        /// Held by loading, unloading, Draw, Update, Start, Stop, Continue and Exit. Monitor locks
        /// are re-entrant, so handlers raised inside Update can call back into this screen on the
        /// same thread without deadlock.
        /// </summary>
        protected object m_loadLock = new object();

        /// <summary>
        /// Update advances this state machine. The START phases set up a transition in one frame,
        /// the transition phases run it, and RUNNING and EXITED have no per-frame work.
        /// START_ENTER_TRANSITION is the zero value, so a new screen begins there.
        /// </summary>
        protected enum PHASE
        {
            START_ENTER_TRANSITION,
            ENTER_TRANSITION,
            RUNNING,
            START_EXIT_TRANSITION,
            EXIT_TRANSITION,
            EXITED,
        };
        /// <summary>
        /// The numeric values of the two wipe kinds index m_wipe_textures, so they must match the
        /// load order in LoadContent; RANDOM picks one of the two when the transition starts.
        /// </summary>
        public enum WIPE_EFFECT_TYPE
        {
            WIPE_DISSOLVE = 0,
            WIPE_SPIRAL = 1,

            RANDOM = 2,
        };

        public enum TRANSITION_EFFECT
        {
            NONE,
            WIPE,
        };

        protected WIPE_EFFECT_TYPE m_wipe_effect_type = WIPE_EFFECT_TYPE.RANDOM;

        protected string m_screen_effect_name = "screen_effect";
        protected string m_wipe_dissolve_texture_name = "wipe_effect_dissolve";
        protected string m_wipe_spiral_texture_name = "wipe_effect_spiral";
        /// <summary>
        /// An empty name means no background texture, and LoadContent then leaves the effect's
        /// background switch untouched.
        /// </summary>
        protected string m_wipe_background_texture_name = "";

        /// <summary>
        /// Threshold change per millisecond: at 0.001 a full wipe between 0 and 1 takes about 1000
        /// ms, roughly 63 frames of 16 ms.
        /// </summary>
        protected float m_wipe_speed = 0.001f;


        protected string m_music_cue_name = "";

        /// <summary>
        /// Off-screen target that every object draws into before Draw applies the effect.
        /// </summary>
        private RenderTarget2D m_shader_render_target;
        private Texture2D m_shader_texture;

        protected PHASE m_phase;
        /// <summary>
        /// Stays at its zero value NONE unless a subclass sets it in SetupDefValues. It picks the
        /// effect technique in LoadContent and the branches taken in Update.
        /// </summary>
        protected TRANSITION_EFFECT m_transition_effect_type;
        protected Texture2D[] m_wipe_textures;
        protected Texture2D m_wipe_background_texture;
        /// <summary>
        /// Falls from 1 to 0 during the enter wipe and rises from 0 to 1 during the exit wipe;
        /// Update passes it to the effect's WipeThreshold parameter.
        /// </summary>
        protected float m_wipe_threshold;

        /// <summary>
        /// Objects are loaded, updated and drawn in list order, so later entries draw on top.
        /// </summary>
        protected List<IScreenObject> m_screen_object_list = new List<IScreenObject>();

        protected Color m_backColor = Color.White;

        /// <summary>
        /// Holds LoadContent or UnloadContent while a Begin call is pending; null otherwise.
        /// </summary>
        protected AsyncVoidCaller m_void_caller;

        protected ContentManager m_content_manager;
        protected GraphicsDeviceManager m_graphics;
        protected AudioManager m_audio_manager;
        protected VibrationManager m_vibration_manager;

        protected SpriteBatch m_sprite_batch;

        protected Effect m_screen_effect;
        protected EffectTechnique m_screen_effect_technique;

        protected float m_brightness;
        public delegate void ExitedEventHandler(object sender, EventArgs e);
        public event ExitedEventHandler Exited;
        #endregion // Declarations

        #region Properties
        /// <summary>
        /// Write-only; Draw clears the off-screen target with this colour before the objects draw.
        /// </summary>
        public Color BackColor
        {
            set { m_backColor = value; }
        }
        public string MusicCueName
        {
            get { return m_music_cue_name; }
            set { m_music_cue_name = value; }
        }
		public virtual float Brightness
		{
			get { return m_brightness; }
			set
			{
                // Skips redundant effect parameter writes; before LoadContent the value is only
                // stored, and LoadContent pushes it to the effect.
                if (m_brightness == value) return;
				m_brightness = value;
                if (m_screen_effect != null)
                    m_screen_effect.Parameters["Brightness"].SetValue(m_brightness);
			}
		}

        #endregion // Properties

        #region Implementation

        // Methods
        public Screen(
            ContentManager content_manager,
            GraphicsDeviceManager graphics,
            AudioManager audio_manager,
            VibrationManager vibration_manager)
        {
            m_async_thread_start = new ThreadStart(AsyncThreadProc);

            m_content_manager = content_manager;
            m_graphics = graphics;
            m_audio_manager = audio_manager;
            m_vibration_manager = vibration_manager;

            // The graphics device must already exist when a screen is built, since the SpriteBatch
            // is created from it here.
            m_sprite_batch = new SpriteBatch(m_graphics.GraphicsDevice);

            // Both virtual calls run before any subclass constructor body, so overrides can rely
            // only on field initializers, which C# runs first, and on the four managers stored
            // above.
            SetupDefValues();
            InitObject();
        }
        protected abstract void InitObject();
        protected virtual void SetupDefValues()
        {
        }
        protected void AsyncThreadProc()
        {
            // Reads the thread field, which the Begin call assigns before Start. If the delegate
            // throws, SetCompleted is skipped and the result never reports completion.
            m_async_thread.Priority = ThreadPriority.Highest;
            m_void_caller();
            m_async_result.SetCompleted();
        }

        public virtual void LoadContent()
        {
            lock (m_loadLock)
            {
                // get defaut render target and use it to load shader texture
                m_shader_render_target = OBTANOR.XNA.Helper.Misc.Rendering.CloneRenderTarget(m_graphics.GraphicsDevice, 1);
                m_shader_texture = new Texture2D(m_graphics.GraphicsDevice, m_shader_render_target.Width, m_shader_render_target.Height, false, m_shader_render_target.Format);

                m_screen_effect = m_content_manager.Load<Effect>(Defaults.EFFECTS_FOLDER + m_screen_effect_name);
                // The brightness set before, or kept across an unload, applies to the new effect.
                m_screen_effect.Parameters["Brightness"].SetValue(m_brightness);
                // The transition type set in SetupDefValues is read only here, so changing it
                // afterwards has no effect until the next LoadContent.
                switch (m_transition_effect_type)
                {
                    case TRANSITION_EFFECT.NONE:
                        m_screen_effect_technique = m_screen_effect.Techniques["Default"];
                        break;
                    case TRANSITION_EFFECT.WIPE:
                        m_screen_effect_technique = m_screen_effect.Techniques["Wipe"];
                        // Index 0 holds the dissolve texture and index 1 the spiral texture,
                        // matching the WIPE_EFFECT_TYPE values.
                        m_wipe_textures = new Texture2D[2];
                        m_wipe_textures[0] = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_wipe_dissolve_texture_name);
                        m_wipe_textures[1] = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_wipe_spiral_texture_name);
                        if (m_wipe_background_texture_name != "")
                        {
                            m_wipe_background_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_wipe_background_texture_name);
                            m_screen_effect.Parameters["UseBackgroudTexture"].SetValue(true);
                            m_screen_effect.Parameters["BackTexture"].SetValue(m_wipe_background_texture);
                        }
                        break;
                    default:
                        throw new Exception("Unhandled TRANSITION_EFFECT : " + m_transition_effect_type.ToString());

                }

                // Objects load last inside the same lock, so Draw and Update never see a
                // half-loaded list.
                for (int i = 0; i < m_screen_object_list.Count; i++)
                {
                    m_screen_object_list[i].LoadContent();
                }
            }
        }
        public virtual void UnloadContent()
        {
            lock (m_loadLock)
            {
                for (int i = 0; i < m_screen_object_list.Count; i++)
                {
                    m_screen_object_list[i].UnloadContent();
                }
                // Unloads every asset this ContentManager loaded, including the effect and the
                // wipe textures, so LoadContent must run again before the next Draw.
                m_content_manager.Unload();
            }
        }

        public virtual IAsyncResult BeginLoadContent()
        {
            // Either field still set means an earlier load or unload Begin has no matching End
            // yet.
            if (m_void_caller != null)
                throw new Exception("Content Load/Unload already running !");
            if (m_async_thread != null)
                throw new Exception("Content Load/Unload already running !");

            // Create result
            m_async_result = new ScreenContentLoadResult();

            // Create void caller
            m_void_caller = new AsyncVoidCaller(LoadContent);

            // Create and Start thread
            m_async_thread = new Thread(m_async_thread_start);
            // The result and the caller are assigned before Start, so the worker never sees them
            // unset.
            m_async_thread.Start();

            // Return result immediately
            return m_async_result;
        }
        /// <summary>
        /// Callers can poll IsCompleted first so that the Join below does not stall the frame.
        /// </summary>
        public void EndLoadContent(IAsyncResult result)
        {
            if (m_void_caller == null)
                throw new Exception("EndLoadContent call without any content load in progress ! Call BeginLoadContent before.");

            try
            {
                // Waits for the worker to end by itself, then the fields are reset so a new Begin
                // call is allowed.
                if (m_async_thread != null)
                    m_async_thread.Join();
            }
            finally
            {
                // Clean up after end of load
                m_void_caller = null;
                // Cleared in finally, so even an interrupted Join leaves the screen ready for
                // another Begin.
                m_async_thread = null;
            }
        }
        /// <summary>
        /// Same pattern as BeginLoadContent with UnloadContent as the delegate. Load and unload
        /// share one pair of fields, so only one of them can be pending at a time.
        /// </summary>
        public virtual IAsyncResult BeginUnloadContent()
        {
            if (m_void_caller != null)
                throw new Exception("Content Load/Unload already running !");
            if (m_async_thread != null)
                throw new Exception("Content Load/Unload already running !");

            m_void_caller = new AsyncVoidCaller(UnloadContent);

            m_async_result = new ScreenContentLoadResult();

            // Create and Start thread
            m_async_thread = new Thread(m_async_thread_start);
            m_async_thread.Start();

            return m_async_result;
        }
        public void EndUnloadContent(IAsyncResult result)
        {
            // Only checks that some Begin call is pending, so it joins whichever worker is
            // running, load or unload.
            if (m_void_caller == null)
                throw new Exception("EndUnloadContent call without any content unload in progress ! Call BeginUnloadContent before.");

            try
            {
                if (m_async_thread != null)
                    m_async_thread.Join();
            }
            finally
            {
                m_void_caller = null;
                m_async_thread = null;
            }
        }

        public virtual void Draw(long totalMillisec, long elapsedMillisec)
        {
            lock (m_loadLock)
            {
                // Render components to texture
                m_graphics.GraphicsDevice.SetRenderTarget(m_shader_render_target);
                m_graphics.GraphicsDevice.Clear(m_backColor);

                // Each object's direct Draw runs first, then all their sprites go into one shared
                // batch; since the batch draws at End, every sprite lands over the direct drawing.
                for (int i = 0; i < m_screen_object_list.Count; ++i)
                {
                    m_screen_object_list[i].Draw(totalMillisec, elapsedMillisec);
                }
                m_sprite_batch.Begin();
                for (int i = 0; i < m_screen_object_list.Count; ++i)
                {
                    m_screen_object_list[i].DrawSpriteBatch(totalMillisec, elapsedMillisec, m_sprite_batch);
                }
                m_sprite_batch.End();

                // Retreive texture back
                m_graphics.GraphicsDevice.SetRenderTarget(null);
                // The render target is the texture; it is read only after it is unset.
                m_shader_texture = m_shader_render_target;

                // The technique chosen in LoadContent is set again each frame before its pass is
                // applied.
                m_screen_effect.CurrentTechnique = m_screen_effect_technique;
                // Immediate mode draws with the pass applied after Begin, alpha blended.
                m_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                m_screen_effect_technique.Passes["P0"].Apply();
                // Draw render target to screen with effect
                m_sprite_batch.Draw(m_shader_texture, Vector2.Zero, Color.White);
                m_sprite_batch.End();


                // SpriteBatch leaves its own depth, blend and sampler states on the device, so
                // these restore states for the next frame's object Draw calls.
                m_graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;


                m_graphics.GraphicsDevice.BlendState = BlendState.Opaque;

                m_graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            }
        }

        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            lock (m_loadLock)
            {
                // Handle transitions
                switch (m_phase)
                {
                    // One-frame setup step. NONE goes straight to RUNNING; WIPE picks the wipe
                    // texture and starts the threshold at 1, which reaches the effect only from
                    // the next frame on.
                    case PHASE.START_ENTER_TRANSITION:
                        switch (m_transition_effect_type)
                        {
                            case TRANSITION_EFFECT.NONE:
                                m_phase = PHASE.RUNNING;
                                break;
                            case TRANSITION_EFFECT.WIPE:
                                switch (m_wipe_effect_type)
                                {
                                    case WIPE_EFFECT_TYPE.WIPE_DISSOLVE:
                                    case WIPE_EFFECT_TYPE.WIPE_SPIRAL:
                                        m_screen_effect.Parameters["WipeTexture"].SetValue(m_wipe_textures[(int)m_wipe_effect_type]);
                                        break;
                                    case WIPE_EFFECT_TYPE.RANDOM:
                                        // RandomBetween gets 0 and the last index of the wipe
                                        // texture array.
                                        m_screen_effect.Parameters["WipeTexture"].SetValue(m_wipe_textures[OBTANOR.XNA.Helper.Math.MathHelper.RandomBetween(0, m_wipe_textures.Length - 1)]);
                                        break;
                                    default:
                                        throw new Exception("Unhandled TRANSITION_EFFECT : " + m_wipe_effect_type.ToString());

                                }

                                m_wipe_threshold = 1.0f;
                                m_phase = PHASE.ENTER_TRANSITION;
                                break;
                            default:
                                throw new Exception("Unhandled TRANSITION_EFFECT : " + m_transition_effect_type.ToString());
                        }

                        break;
                    // Only WIPE reaches this phase, because NONE skips it in the setup step. Each
                    // frame lowers the threshold by speed times elapsed time, for example from 1.0
                    // to 0.984 on a 16 ms frame. Once it drops below 0, the effect gets exactly 0
                    // and the screen enters RUNNING.
                    case PHASE.ENTER_TRANSITION:

                        switch (m_transition_effect_type)
                        {
                            case TRANSITION_EFFECT.WIPE:
                                m_wipe_threshold -= m_wipe_speed * elapsedMillisec;
                                if (m_wipe_threshold < 0)
                                {
                                    m_screen_effect.Parameters["WipeThreshold"].SetValue(0f);
                                    m_phase = PHASE.RUNNING;
                                }
                                else
                                {
                                    m_screen_effect.Parameters["WipeThreshold"].SetValue(m_wipe_threshold);
                                }
                                break;
                            default:
                                throw new Exception("Unhandled TRANSITION_EFFECT : " + m_transition_effect_type.ToString());

                        }
                        break;
                    // NONE exits within this same frame. WIPE restarts the threshold at 0,
                    // whatever value the enter wipe had reached.
                    case PHASE.START_EXIT_TRANSITION:
                        switch (m_transition_effect_type)
                        {
                            case TRANSITION_EFFECT.NONE:
                                m_phase = PHASE.EXITED;
                                OnExited();
                                break;
                            case TRANSITION_EFFECT.WIPE:
                                m_wipe_threshold = 0;
                                m_phase = PHASE.EXIT_TRANSITION;
                                break;
                            default:
                                throw new Exception("Unhandled TRANSITION_EFFECT : " + m_transition_effect_type.ToString());
                        }
                        break;
                    case PHASE.EXIT_TRANSITION:

                        switch (m_transition_effect_type)
                        {
                            case TRANSITION_EFFECT.WIPE:
                                // Rises by the same step as the enter wipe. Passing 1 gives the
                                // effect exactly 1, marks EXITED and raises the exit event once,
                                // since EXITED has no case in this switch.
                                m_wipe_threshold += m_wipe_speed * elapsedMillisec;
                                if (m_wipe_threshold > 1.0f)
                                {
                                    m_screen_effect.Parameters["WipeThreshold"].SetValue(1.0f);
                                    m_phase = PHASE.EXITED;
                                    OnExited();
                                }
                                else
                                {
                                    m_screen_effect.Parameters["WipeThreshold"].SetValue(m_wipe_threshold);
                                }
                                break;
                            default:
                                throw new Exception("Unhandled TRANSITION_EFFECT : " + m_transition_effect_type.ToString());

                        }
                        break;
                }

                // Update/Handle commons
                m_audio_manager.Update(totalMillisec, elapsedMillisec);

                // Update components

                for (int i = 0; i < m_screen_object_list.Count; ++i)
                {
                    m_screen_object_list[i].HandleInput(totalMillisec, elapsedMillisec);
                }
                for (int i = 0; i < m_screen_object_list.Count; ++i)
                {
                    m_screen_object_list[i].Update(totalMillisec, elapsedMillisec);
                }

            }
        }
        public virtual void Start()
        {
            lock (m_loadLock)
            {
                // Each Start restarts the enter transition from its setup phase; an empty cue name
                // plays no music.
                m_phase = PHASE.START_ENTER_TRANSITION;

                if (m_music_cue_name.Length > 0)
                {
                    m_audio_manager.PlayMusic(m_music_cue_name);
                }

                // Update Components
                foreach (IScreenObject screen_object in m_screen_object_list)
                    screen_object.Start();
            }
        }
        public virtual void Stop()
        {
            lock (m_loadLock)
            {
                m_audio_manager.StopMusic();

                // Update Components
                foreach (IScreenObject screen_object in m_screen_object_list)
                    screen_object.Stop();
            }
        }
        /// <summary>
        /// Resumes music and objects without touching the phase, so unlike Start it runs no enter
        /// transition.
        /// </summary>
        public virtual void Continue()
        {
            lock (m_loadLock)
            {
                if (m_music_cue_name.Length > 0)
                {
                    m_audio_manager.PlayMusic(m_music_cue_name);
                }

                // Update Components
                foreach (IScreenObject screen_object in m_screen_object_list)
                    screen_object.Continue();
            }
        }
        /// <summary>
        /// Only forwards to the objects; the phase and the music are left as they are.
        /// </summary>
        public virtual void Exit()
        {
            lock (m_loadLock)
            {
                // Update Components
                foreach (IScreenObject screen_object in m_screen_object_list)
                    screen_object.Exit();
            }
        }
        /// <summary>
        /// Takes no lock; the request takes effect at the next Update, which sets up the exit
        /// transition.
        /// </summary>
        public virtual void StartExitTransition()
        {
            m_phase = PHASE.START_EXIT_TRANSITION;
        }
        /// <summary>
        /// Releases the objects, the sprite batch, every asset of the ContentManager and the
        /// effect. It takes no lock, so no load or unload may be pending when it runs.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (IScreenObject screen_object in m_screen_object_list)
                screen_object.Dispose();
            m_screen_object_list.Clear();

            m_sprite_batch.Dispose();

            m_content_manager.Unload();

            if (m_screen_effect != null)
            {
                m_screen_effect.Dispose();
                m_screen_effect = null;
            }
        }
        /// <summary>
        /// Raised from Update while m_loadLock is held, on the thread that called Update.
        /// </summary>
        protected virtual void OnExited()
        {
            if (Exited != null)
                Exited(this, new EventArgs());
        }
        #endregion // Implementation
    }
}
