using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Screen;
using Stubs;

namespace MiniGolf.Tests
{
    /// <summary>
    /// Runs the real MiniGolfGame as Program.Main joins it (the game, then the virtual pad), one
    /// frame at a time on the tests' game thread.
    /// Storage goes to a temporary folder. Input goes through the virtual pad, as a player's would.
    /// </summary>
    internal sealed class GameDriver : IDisposable
    {
        [DllImport("libSDL2-2.0.so.0")]
        private static extern void SDL_PumpEvents();

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(byte[] sdlEvent);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern uint SDL_GetWindowID(IntPtr window);

        private static readonly MethodInfo s_runQueuedGameThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        private MiniGolfGame m_game;
        private VirtualGamePad m_pad;

        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "minigolf_tests_" + Guid.NewGuid().ToString("N"));

        public GameDriver()
        {
            Directory.CreateDirectory(StorageFolder);
            Environment.SetEnvironmentVariable("MINIGOLF_STORAGE_DIR", StorageFolder);
            StartGame();
        }

        private void StartGame()
        {
            Exited = false;
            Run(() =>
            {
                m_game = new MiniGolfGame();
                m_pad = VirtualGamePad.Attach(m_game);
                m_pad.KeyboardEnabled = false;
                m_game.Exiting += (sender, e) => Exited = true;
            });
        }

        private void CloseGame()
        {
            Run(() => m_game.Dispose());
            // The game shut the sound system down with it; let the next game start it again.
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
        }

        /// <summary>Closes the game and starts the program again, on the same storage folder.</summary>
        public void Restart()
        {
            CloseGame();
            StartGame();
        }

        /// <summary>
        /// The game window gains or loses the input focus: an SDL window event, handled by MonoGame's
        /// own event loop (which Game.Run runs every frame, RunOneFrame does not), so Game.IsActive follows.
        /// </summary>
        public void WindowFocus(bool focused)
        {
            Run(() =>
            {
                byte[] sdlEvent = new byte[56];
                BitConverter.GetBytes(0x200u).CopyTo(sdlEvent, 0);      // SDL_WINDOWEVENT
                BitConverter.GetBytes(SDL_GetWindowID(m_game.Window.Handle)).CopyTo(sdlEvent, 8);
                sdlEvent[12] = focused ? (byte)12 : (byte)13;           // SDL_WINDOWEVENT_FOCUS_GAINED / _LOST
                if (SDL_PushEvent(sdlEvent) != 1)
                    throw new InvalidOperationException("SDL_PushEvent failed");
                object platform = Field(m_game, "Platform");
                platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(platform, null);
            });
        }

        public MiniGolfGame Game { get { return m_game; } }

        /// <summary>The pad, for buttons held across frames; Press covers a press and release.</summary>
        public VirtualGamePad Pad { get { return m_pad; } }

        /// <summary>The game exited (Game.Exit took effect); like Game.Run's loop, Frames runs no frame after that.</summary>
        public bool Exited { get; private set; }

        /// <summary>The game's phase, by name.</summary>
        public string Phase { get { return Field(m_game, "m_phase").ToString(); } }

        /// <summary>The screen the player sees.</summary>
        public Screen ActiveScreen { get { return (Screen)Field(m_game, "m_activeScreen"); } }

        public static object Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>Runs body on the game's thread and rethrows its failure.</summary>
        public void Run(Action body)
        {
            GameThread.Run(body);
        }

        public void Frames(int count)
        {
            Run(() =>
            {
                for (int i = 0; i < count && !Exited; ++i)
                {
                    SDL_PumpEvents();
                    m_game.RunOneFrame();
                    // As Game.Run's loop does after each frame: the graphics work that content
                    // loading on a worker thread queued for the game thread.
                    s_runQueuedGameThreadWork.Invoke(null, null);
                    Thread.Sleep(5);
                }
            });
        }

        /// <summary>Advances frames until the condition holds; fails after the given seconds.</summary>
        public void Until(Func<bool> condition, string what, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                bool reached = false;
                Run(() => reached = condition());
                if (reached)
                    return;
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Waited " + seconds + " s for " + what + "; phase " + Phase + ", screen " + ActiveScreen);
                Frames(1);
            }
        }

        /// <summary>Waits until the active screen is of type T, its phase is phase and the screen is running.</summary>
        public void UntilScreen<T>(string phase) where T : Screen
        {
            Until(() => ActiveScreen is T && Phase == phase && Field(ActiveScreen, "m_phase").ToString() == "RUNNING",
                  typeof(T).Name + " running in " + phase);
        }

        /// <summary>Presses a pad button for one frame, then releases it for a few.</summary>
        public void Press(Buttons button)
        {
            Run(() => m_pad.SetButton(button, true));
            Frames(1);
            Run(() => m_pad.SetButton(button, false));
            Frames(3);
        }

        /// <summary>From the start: the logo skipped, the title, the trial splash, the main menu.</summary>
        public void ToMainMenu()
        {
            UntilScreen<LogoSplashScreen>("SHOW_LOGO");
            Press(Buttons.A);
            UntilScreen<SplashScreen>("SPLASH");
            Press(Buttons.Start);
            UntilScreen<SplashTrialScreen>("SPLASH_TRIAL");
            Press(Buttons.B);
            UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
        }

        /// <summary>The volume of an audio category of the game's audio manager.</summary>
        public float Volume(Func<AudioManager, AudioCategory> category)
        {
            object boxed = category((AudioManager)Field(m_game, "m_audio_manager"));
            return ((float[])typeof(AudioCategory).GetField("_volume", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(boxed))[0];
        }

        /// <summary>The hole being played, and its status by name.</summary>
        public MiniGolfLevel Level { get { return ((MiniGolfGameScreen)Field(m_game, "m_playScreen")).Level; } }

        public string LevelStatus { get { return Level.Status.ToString(); } }

        public SphereModel Ball { get { return (SphereModel)Field(Level, "m_sphere"); } }

        private float Strength { get { return (float)Field(Level, "m_shooter_trasl"); } }

        public string ShootStatus { get { return Field(Level, "m_shoot_status").ToString(); } }

        /// <summary>Waits until a hole is being played (a load and its tour take a while).</summary>
        public void UntilHoleRunning(string what)
        {
            Until(() => Phase == "PLAY" && LevelStatus == "RUNNING", what, 180);
        }

        /// <summary>Waits until the golfer is ready for the next shot.</summary>
        public void UntilReadyToShoot(string what)
        {
            Until(() => LevelStatus == "RUNNING" && ShootStatus == "WAIT_FOR_SHOOT", what, 60);
        }

        /// <summary>Angle (about Y) from the club's shot direction to the point, from the ball.</summary>
        private float AimError(Vector3 point)
        {
            Vector3 aim = Vector3.Transform(-Vector3.UnitX, ((ModelEx)Field(Level, "m_shoot_model")).DynamicRotation);
            Vector3 to = point - Ball.Position;
            return MathHelper.WrapAngle((float)(Math.Atan2(to.Z, -to.X) - Math.Atan2(aim.Z, -aim.X)));
        }

        /// <summary>
        /// One shot as a player makes it: the left stick turns the club towards the point, the
        /// shoulder buttons set the strength for the distance (watching the strength bar), A
        /// shoots; then wait until the ball stops or the hole leaves play.
        /// </summary>
        public void Shoot(Vector3 point, float distance)
        {
            UntilReadyToShoot("ready to shoot");
            // The pad's dead zone takes 0.24 off the stick, the level's another 0.1.
            for (int frame = 0; frame < 200; ++frame)
            {
                float error = 0;
                Run(() => error = AimError(point));
                if (Math.Abs(error) < 0.015f)
                    break;
                Run(() => Pad.SetLeftStick(new Vector2(Math.Sign(error) * MathHelper.Clamp(Math.Abs(error) * 2, 0.35f, 1f), 0)));
                Frames(1);
                Run(() => Pad.SetLeftStick(Vector2.Zero));
            }
            // Strength 0.075 rolls about 2.2 m on the grass, 0.15 (the most) about 5.7 m.
            float strength = MathHelper.Clamp(0.028f + distance / 46.7f, 0.02f, 0.15f);
            Buttons shoulder = Strength < strength ? Buttons.RightShoulder : Buttons.LeftShoulder;
            Run(() => Pad.SetButton(shoulder, true));
            Until(() => shoulder == Buttons.RightShoulder ? Strength >= strength : Strength <= strength, "the strength");
            Run(() => Pad.SetButton(shoulder, false));
            Press(Buttons.A);
            Until(() => Phase != "PLAY" || LevelStatus != "RUNNING" ||
                        ShootStatus == "WAIT_FOR_SHOOT" && Ball.V.LengthSquared() == 0,
                  "the ball stopping", 60);
        }

        public float DistanceTo(Vector3 point)
        {
            return Vector2.Distance(new Vector2(Ball.Position.X, Ball.Position.Z), new Vector2(point.X, point.Z));
        }

        /// <summary>
        /// Plays the running hole to its score screen and waits for its count: each shot aims at
        /// the cup, a little past it. Returns the number of shots.
        /// </summary>
        public int HoleOut()
        {
            Vector3 cup = ((TerrainModel)Field(Level, "m_terrain")).TargetPos;
            int shots = 0;
            while (Phase == "PLAY" && LevelStatus == "RUNNING" && shots < 8)
            {
                Shoot(cup, DistanceTo(cup) + 0.3f);
                shots++;
            }
            Until(() => Phase == "WAIT_SCORE_RESUME", "the score screen after " + shots + " shots, level " + LevelStatus, 60);
            Until(() => Field(ActiveScreen, "m_score_phase").ToString() == "END", "the score count");
            return shots;
        }

        public void Dispose()
        {
            CloseGame();
            Directory.Delete(StorageFolder, true);
        }
    }
}
