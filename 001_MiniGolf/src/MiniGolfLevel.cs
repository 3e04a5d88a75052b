/*
 * Runs one minigolf stage: it builds the world from per-stage theme data, steers the ball through
 * a stroke state machine, and draws a heads-up display over the 3D scene. SetupThemeStage has to
 * run before LoadContent, because every stage property and LoadContent read
 * m_theme_data.stage_list at m_stage_index. A stroke moves through m_shoot_status. A press in
 * HandleGamePad starts the club swing, Draw advances the swing, and UpdateShootStatus turns a
 * finished swing into m_shoot_speed. CollisionAndPhysics applies that speed once as an impulse,
 * then re-aims the club once the ball rests. Level statuses such as COMPLETED_START and
 * OUT_OF_WORLD_START run club animations with timed deadlines in DoUpdate, and UpdateCamera and
 * DrawSpriteBatch read the same two state fields to choose what the camera and the display do.
 */
using System;
using Microsoft.Xna.Framework;
using OBTANOR.XNA.Helper.Misc;

namespace MiniGolf
    {
	internal class MiniGolfLevel : OBTANOR.XNA.Level.Level
    {
        #region Constants
        /// <summary>
        /// Used twice: as the height lift that puts the shot indicator just above the club
        /// position, and as the uniform scale of the club model in LoadShootModel.
        /// </summary>
        private const float SHOOT_INDICATOR_UP_OFFSET = 0.07F;
        /// <summary>
        /// Asset name loaded for the aiming arrow in LoadShootIndicatorModel; the arrow is rotated
        /// with the club and shown only while a shot is awaited.
        /// </summary>
        private const string SHOOT_INDICATOR_MODEL_NAME = "arrow_shoot_01";
		
        /// <summary>
        /// Camera rotation speed factors: the static factor applies at start and whenever the ball
        /// comes to rest, and the follow factor applies from the moment the ball is struck.
        /// </summary>
        private const float STATIC_CAMERA_ROT_FACT = 1.0F;
        private const float FOLLOW_CAMERA_ROT_FACT = 0.2F;

        /// <summary>
        /// Camera travel speeds per second, scaled by elapsedMillisec * 0.001 in UpdateCamera; at
        /// 0.5 and a 16 ms frame the camera is moved by 0.008 units along its normalized direction.
        /// </summary>
        private const float RESTORE_TO_START_CAMERA_SPEED = 0.5F;
        private const float TARGET_COMPLETED_CAMERA_SPEED = 0.5F;

        /// <summary>
        /// Pixel size of the radar flag; GameLogic subtracts half of each size so the flag is
        /// centred on the computed radar point (20 px left, 35 px up).
        /// </summary>
        private const int RADAR_FLAG_WIDTH = 40;
        private const int RADAR_FLAG_HEIGHT = 70;

        /// <summary>
        /// Every left-column panel shares BAR_POS_X. The panels are chained vertically: time at 70,
        /// shoots at 70 + 90 = 160 and score at 160 + 91 = 251, so moving TIME_BACKGROUND_POS_Y
        /// shifts the whole column.
        /// </summary>
        private const int BAR_POS_X = 120;
        private const int TIME_BACKGROUND_POS_Y = 70;
        private const int TIME_TEXT_POS_X = BAR_POS_X + 60;
        private const int TIME_TEXT_POS_Y = 112;
        private const int MAX_TIME_TEXT_POS_X = BAR_POS_X + 60;
        private const int MAX_TIME_TEXT_POS_Y = TIME_BACKGROUND_POS_Y + 17;

        /// <summary>
        /// The shoot counter texts sit 140 px right of the bar edge (x = 260), unlike the time and
        /// score texts at 60 px (x = 180); their y values are absolute, not derived from the shoots
        /// panel position.
        /// </summary>
        private const int SHOOTS_TEXT_POS_X = BAR_POS_X + 140;
        private const int SHOOTS_TEXT_POS_Y = 202;
        private const int MAX_SHOOTS_TEXT_POS_X = BAR_POS_X + 140;
        private const int MAX_SHOOTS_TEXT_POS_Y = 177;
        private const int SHOOTS_BACKGROUND_POS_Y = TIME_BACKGROUND_POS_Y + 90;

        private const int SCORE_BACKGROUND_POS_Y = SHOOTS_BACKGROUND_POS_Y + 91;
        private const int SCORE_TEXT_POS_X = BAR_POS_X + 60;
        private const int SCORE_TEXT_POS_Y = SCORE_BACKGROUND_POS_Y + 11;

        /// <summary>
        /// Radar panel top; with the 150x150 rectangle at x = 120 its centre is (195, 625), which
        /// GameLogic uses as the radar origin.
        /// </summary>
        private const int RADAR_BACKGROUND_POS_Y = 550;

        /// <summary>
        /// Top-left corner of the 400x240 panel shown while the out-of-bounds animation plays.
        /// </summary>
        private const int OUT_OF_BOUNDS_BACKGROUND_POS_X = 440;
        private const int OUT_OF_BOUNDS_BACKGROUND_POS_Y = 240;

        private const int ANIMATION_SKIP_TEXT_POS_X = 570;
        private const int ANIMATION_SKIP_TEXT_POS_Y = 550;

        /// <summary>
        /// Milliseconds a moving ball must wait after a stroke before UpdateShootStatus may end
        /// RUNNING, even if it is already at rest.
        /// </summary>
        protected const double IN_POSITION_DELAY = 2000; // 2 seconds

        /// <summary>
        /// Clip names started on the club model; their ClipDuration plus the matching delay below
        /// sets the animation deadline in DoUpdate.
        /// </summary>
        private const string TARGET_CLIP = "TARGET.001";
        private const string OUT_OF_WORLD_CLIP = "OUT_OF_WORLD.001";
        private const string OUT_OF_WORLD_CUE_NAME = "OutOfWorld_Effect";
        private const string TARGET_CUE_NAME = "Target_Effect";

        /// <summary>
        /// Extra milliseconds added after each clip before the level leaves the matching wait-end
        /// status.
        /// </summary>
        private const int OUT_OF_WORLD_ANIMATION_DELAY = 1000; // 1 seconds
        private const int TARGET_ANIMATION_DELAY = 1000; // 1 seconds

        /// <summary>
        /// Number of rotation steps the club re-aiming tries; each step in SeekShooterRot is
        /// PiOver2 / 90, one degree, so 360 steps cover a full turn.
        /// </summary>
        private const int SEEK_SHOOTER_ROT_STEPS = 360;

        /// <summary>
        /// Screen position of the strength bar at full stroke; UpdateStrengthRect moves the visible
        /// part down as the stroke shortens.
        /// </summary>
        private const int STRENGTH_ARROW_POS_X = 1037;
        private const int STRENGTH_ARROW_POS_Y = 410;

        /// <summary>
        /// Zoom limits are compared against m_zoom, not against the camera distance, which
        /// HandleGamePad changes by a fixed 0.02 per frame.
        /// </summary>
        private const float MAX_ZOOM = 4.0F;
        private const float MIN_ZOOM = 2.0F;
        /// <summary>
        /// Deflection threshold passed with the left and right stick checks for club aiming and
        /// camera orbit; the camera tilt checks are made without it.
        /// </summary>
        private const float THUMBSTICK_DEAD_ZONE = 0.1F;
        #endregion

        #region Enumerations
        /// <summary>
        /// Stroke states. WAIT_FOR_SHOOT → SHOOTING on the shoot press, SHOOTING → SHOOTED when the
        /// swing in Draw covers the stroke, SHOOTED → RUNNING once the impulse is set, RUNNING →
        /// START_SEEK_SHOOTER_ROT when the ball rests, then SEEK_SHOOTER_ROT until a collision-free
        /// aim restores WAIT_FOR_SHOOT. TARGET and RESTORE_TO_START are set by the finish and
        /// out-of-bounds sequences.
        /// </summary>
        protected enum SHOOT_STATUS
        {
            START_SEEK_SHOOTER_ROT = 0,
            SEEK_SHOOTER_ROT,
            WAIT_FOR_SHOOT,
            SHOOTING,
            SHOOTED,
            RUNNING,
            TARGET,
            RESTORE_TO_START,
        };
        #endregion

        #region Buttons

        /// <summary>
        /// Checked on the press edge only, toggling between STOPPED and RUNNING; any other level
        /// status ignores it.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons PAUSE_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.Start;

        /// <summary>
        /// The triggers are checked as held buttons, so the zoom changes every frame while they are
        /// pressed.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons ZOOM_IN_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightTrigger;

        private const Microsoft.Xna.Framework.Input.Buttons ZOOM_OUT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.LeftTrigger;
        private const Microsoft.Xna.Framework.Input.Buttons RESTORE_TO_START_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.Back;
        /// <summary>
        /// The four directions of the right stick tilt and orbit the camera; the speed is scaled by
        /// how far the stick is pushed.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons CAMERA_TILT_UP_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightThumbstickUp;
        private const Microsoft.Xna.Framework.Input.Buttons CAMERA_TILT_DW_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightThumbstickDown;
        private const Microsoft.Xna.Framework.Input.Buttons CAMERA_ROT_LEFT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightThumbstickLeft;
        private const Microsoft.Xna.Framework.Input.Buttons CAMERA_ROT_RIGHT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightThumbstickRight;

        /// <summary>
        /// The shoulder buttons lengthen or shorten the stroke (m_shooter_trasl) while a shot is
        /// awaited, which sets the shot strength.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons SHOOTER_UP_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.RightShoulder;
        private const Microsoft.Xna.Framework.Input.Buttons SHOOTER_DW_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.LeftShoulder;

        /// <summary>
        /// The left stick turns the club aim around the ball while a shot is awaited.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons SHOOTER_ROT_LEFT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft;
        private const Microsoft.Xna.Framework.Input.Buttons SHOOTER_ROT_RIGHT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight;

        /// <summary>
        /// Starts a swing on the press edge, so holding the button fires only once.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons SHOOT_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.A;

        /// <summary>
        /// The arrow is visible only while this button is held and the stroke state is
        /// WAIT_FOR_SHOOT.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons SHOW_SHOOT_INDICATOR_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.Y;
        
        /// <summary>
        /// Skips the out-of-bounds or finish animation; it is read only while the level is not
        /// RUNNING.
        /// </summary>
        private const Microsoft.Xna.Framework.Input.Buttons ANIMATION_SKIP_BUTTON =
            Microsoft.Xna.Framework.Input.Buttons.X;
        #endregion

        #region Parameters

        /// <summary>
        /// The fields in this region are assigned in SetupDefValues, which the constructor calls
        /// before it reads them; an override of SetupDefValues can change them before they are
        /// used.
        /// </summary>
        protected string TIME_BONUS_MODEL_NAME;
        protected string SCORE_BONUS_MODEL_NAME;

        protected string TIME_BACKGROUND_TEXTURE_NAME;
        protected string SHOOTS_BACKGROUND_TEXTURE_NAME;
        protected string STRENGTH_ARROW_TEXTURE_NAME;
        protected string TRASL_BACKGROUND_TEXTURE_NAME;
        protected string SCORE_BACKGROUND_TEXTURE_NAME;
        protected string RADAR_BACKGROUND_TEXTURE_NAME;
        protected string OUT_OF_WORLD_BACKGROUND_TEXTURE_NAME;
        protected string ANIMATION_SKIP_TEXTURE_NAME;
        protected string RADAR_FLAG_TEXTURE_NAME;

        /// <summary>
        /// Cue name for the stroke sound; the constructor turns it into m_shooter_audio_effect, so
        /// changing it after construction has no effect.
        /// </summary>
        protected string SHOOTER_AUDIO_EFFECT;

        /// <summary>
        /// Finish and out-of-bounds sounds, created in the constructor and started and stopped by
        /// the animation branches of DoUpdate and HandleGamePad.
        /// </summary>
        protected OBTANOR.XNA.Audio.AudioEffect m_targetAudioEffect;
        protected OBTANOR.XNA.Audio.AudioEffect m_outOfWorldAudioEffect;

        /// <summary>
        /// Shared bonus resources created in LoadContent; CreateBonusModel hands them to each bonus
        /// it creates, so they must exist before any bonus is created.
        /// </summary>
        protected OBTANOR.XNA.Level.BonusModelData m_time_bonus_data;
        protected OBTANOR.XNA.Level.BonusModelData m_score_bonus_data;

        /// <summary>
        /// Zoom step unit: 0.01 * OVERALL_SCALE, so each frame of a held trigger moves m_zoom by
        /// this amount.
        /// </summary>
        protected float ZOOM_SCALE;

        /// <summary>
        /// Initial camera distance, 290 * ZOOM_SCALE; with OVERALL_SCALE 1 that is 2.9, between
        /// MIN_ZOOM 2 and MAX_ZOOM 4.
        /// </summary>
        protected float START_ZOOM;

        /// <summary>
        /// Club aiming speed in radians per second: 90 degrees (π/2) times OVERALL_SCALE at full
        /// stick deflection.
        /// </summary>
        protected float SHOOTER_ROT_SPEED;

        /// <summary>
        /// Stroke range and speed: the stroke runs from 0 to SHOOTER_MAX_TRASL, and
        /// SHOOTER_TRASL_SPEED is max / 1.5, so a held shoulder button crosses the full range in
        /// 1.5 seconds; SHOOTER_MIN_TRASL is added in the launch speed formula.
        /// </summary>
        protected float SHOOTER_TRASL_SPEED;
        protected float SHOOTER_MAX_TRASL;
        protected float SHOOTER_MIN_TRASL;

        /// <summary>
        /// Multiplied by the sphere mass in LoadAllModels to give m_shoot_impulse_strength; with
        /// scale 1 and mass 0.07 that is 0.42.
        /// </summary>
        protected float SHOOT_IMPULSE_SPEED_MASS;

        /// <summary>
        /// Masses feed the physics: SPHERE_MASS goes to the sphere model and the launch speed,
        /// CLUB_MASS sets the club acceleration during the swing in Draw.
        /// </summary>
        protected float SPHERE_MASS;
        protected float CLUB_MASS;
        protected float SPHERE_ELASTIC_FACTOR;

        /// <summary>
        /// Both vectors are handed to the level physics in the constructor: the first as the
        /// mass-dependent force, the second as the speed-dependent force.
        /// </summary>
        protected Microsoft.Xna.Framework.Vector3 SPHERE_MASS_DEP_FORCE;
        protected Microsoft.Xna.Framework.Vector3 AIR_FRICTION;

        protected float MAX_SHOOT_IMPULSE;
        protected float MIN_SHOOT_IMPULSE;

        protected float SHOOT_IMPULSE_SPEED;
        #endregion

        /// <summary>
        /// Guards m_shoot_speed between UpdateShootStatus, which writes it in SHOOTED, and
        /// CollisionAndPhysics, which consumes and clears it.
        /// </summary>
        protected object m_sphere_collision_lock = new object();

        /// <summary>
        /// Total-millisecond time after which the next idle club clip may be tried while waiting
        /// for a shot.
        /// </summary>
        protected double m_next_anim_tout;

        /// <summary>
        /// Deadline in total milliseconds for the current finish or out-of-bounds animation; the
        /// wait-end branches of DoUpdate compare against it.
        /// </summary>
        protected long m_currentAnimationTout;

        /// <summary>
        /// Time of the next display text refresh; GameLogic sets it 300 ms ahead, so the display
        /// text and radar change at most about three times a second.
        /// </summary>
        private double m_next_text_update_msec;

        /// <summary>
        /// Ball position saved on every WAIT_FOR_SHOOT update, so it holds where the last stroke
        /// was taken from; Restart and the out-of-bounds animation return to it.
        /// </summary>
        protected Microsoft.Xna.Framework.Vector3 m_lastShootPosition = Microsoft.Xna.Framework.Vector3.Zero;

        protected Microsoft.Xna.Framework.Rectangle m_timeBackgroundRect =
            new Microsoft.Xna.Framework.Rectangle(BAR_POS_X, TIME_BACKGROUND_POS_Y, 220, 88);
        protected Microsoft.Xna.Framework.Vector2 m_timeTextPos =
            new Microsoft.Xna.Framework.Vector2(TIME_TEXT_POS_X, TIME_TEXT_POS_Y);
        protected Microsoft.Xna.Framework.Rectangle m_shootsBackgroundRect =
            new Microsoft.Xna.Framework.Rectangle(BAR_POS_X, SHOOTS_BACKGROUND_POS_Y, 220, 88);
        protected Microsoft.Xna.Framework.Vector2 m_shootsTextPos =
            new Microsoft.Xna.Framework.Vector2(SHOOTS_TEXT_POS_X, SHOOTS_TEXT_POS_Y);
        protected Microsoft.Xna.Framework.Vector2 m_maxTimeTextPos =
            new Microsoft.Xna.Framework.Vector2(MAX_TIME_TEXT_POS_X, MAX_TIME_TEXT_POS_Y);
        protected Microsoft.Xna.Framework.Vector2 m_maxShootsTextPos =
            new Microsoft.Xna.Framework.Vector2(MAX_SHOOTS_TEXT_POS_X, MAX_SHOOTS_TEXT_POS_Y);
        protected Microsoft.Xna.Framework.Rectangle m_scoreBackgroundRect =
            new Microsoft.Xna.Framework.Rectangle(BAR_POS_X, SCORE_BACKGROUND_POS_Y, 220, 55);
        protected Microsoft.Xna.Framework.Vector2 m_scoreTextPos =
            new Microsoft.Xna.Framework.Vector2(SCORE_TEXT_POS_X, SCORE_TEXT_POS_Y);

        protected Microsoft.Xna.Framework.Rectangle m_radarBackgroundRect =
            new Microsoft.Xna.Framework.Rectangle(BAR_POS_X, RADAR_BACKGROUND_POS_Y, 150, 150);
        /// <summary>
        /// Recomputed in GameLogic from the target direction relative to the camera; it is empty
        /// until the first refresh.
        /// </summary>
        protected Microsoft.Xna.Framework.Rectangle m_radarFlagRect;

        protected Microsoft.Xna.Framework.Rectangle m_outOfBoundsBackgroundRect =
            new Microsoft.Xna.Framework.Rectangle(OUT_OF_BOUNDS_BACKGROUND_POS_X, OUT_OF_BOUNDS_BACKGROUND_POS_Y, 400, 240);
        protected Microsoft.Xna.Framework.Rectangle m_animationSkipRect =
            new Microsoft.Xna.Framework.Rectangle(ANIMATION_SKIP_TEXT_POS_X, ANIMATION_SKIP_TEXT_POS_Y, 140, 35);

        /// <summary>
        /// Display strings: the first three are refreshed in GameLogic, the two max strings only in
        /// SetupThemeStage.
        /// </summary>
        protected string m_timeText = "";
        protected string m_shootsText = "";
        protected string m_scoreText = "";
        protected string m_maxTimeText = "";
        protected string m_maxShootsText = "";

        /// <summary>
        /// Seeded from the clock's tick count cast to int, so it varies per run; it only times the
        /// idle club clips.
        /// </summary>
        protected System.Random m_rnd =
            new System.Random((int)System.DateTime.Now.Ticks);

        protected SHOOT_STATUS m_shoot_status = SHOOT_STATUS.WAIT_FOR_SHOOT;
        protected SHOOT_STATUS m_prev_shoot_status = SHOOT_STATUS.WAIT_FOR_SHOOT;

        /// <summary>
        /// Tracked zoom value; the 1.0 start is overwritten with START_ZOOM in the constructor.
        /// </summary>
        protected float m_zoom = 1.0F;
        /// <summary>
        /// Current trial angle and step counter of the club re-aiming; both are reset in
        /// START_SEEK_SHOOTER_ROT.
        /// </summary>
        private float m_seek_shooter_rot_angle;
        private float m_seek_shooter_count;
        /// <summary>
        /// Launch velocity for exactly one physics step: set in SHOOTED, handed over as
        /// m_impulses_speed and zeroed by CollisionAndPhysics.
        /// </summary>
        protected Microsoft.Xna.Framework.Vector3 m_shoot_speed =
            Microsoft.Xna.Framework.Vector3.Zero;
        /// <summary>
        /// Club swing simulation: speed and covered distance, reset on the shoot press and advanced
        /// in Draw until the distance reaches m_shooter_trasl.
        /// </summary>
        protected float m_shooting_speed;
        protected float m_shooting_trasl;
        protected float m_shoot_impulse_scale = 0.5F;
        /// <summary>
        /// Previous frame's hold state of the sphere, used to detect the moment the ball comes to
        /// rest.
        /// </summary>
        protected bool m_prec_sphere_hold;
        /// <summary>
        /// Total-millisecond time of the last launch, compared with IN_POSITION_DELAY in RUNNING.
        /// </summary>
        protected double m_last_in_position_time;
        /// <summary>
        /// Shot counter, read and changed only under m_lock through NumShoots and IncNumShoots.
        /// </summary>
        protected int m_num_shoots;

        /// <summary>
        /// Source and destination rectangles of the strength bar; UpdateStrengthRect fills them,
        /// and they stay empty until LoadAllModels calls it.
        /// </summary>
        protected Microsoft.Xna.Framework.Rectangle m_strength_arrow_dest_rect =
            Microsoft.Xna.Framework.Rectangle.Empty;
        protected Microsoft.Xna.Framework.Rectangle m_strength_arrow_src_rect =
            Microsoft.Xna.Framework.Rectangle.Empty;
        /// <summary>
        /// Panel behind the strength bar; the bar at (1037, 410) lies inside this 130x261 rectangle
        /// starting at (1025, 390).
        /// </summary>
        protected Microsoft.Xna.Framework.Rectangle m_trasl_backgroud_rect =
            new Microsoft.Xna.Framework.Rectangle(1025, 390, 130, 261);

        /// <summary>
        /// Theme and stage chosen by SetupThemeStage; every stage property below indexes stage_list
        /// with m_stage_index.
        /// </summary>
        protected MiniGolfThemeData m_theme_data;
        protected int m_stage_index;
        protected Microsoft.Xna.Framework.Graphics.SpriteFont m_barSpriteFont;
        protected Microsoft.Xna.Framework.Graphics.SpriteFont m_barSmallSpriteFont;
        #region Models
        protected OBTANOR.XNA.Level.SphereModel m_sphere;
        protected TerrainModel m_terrain;
        protected BackgroundTerrainModel m_background;
        protected OBTANOR.XNA.Level.SkyDomeModel m_skydome;
        protected OBTANOR.XNA.Level.ModelEx m_target_indicator;
        protected ArrowShootIndicatorModel m_shootIndicator;
        #endregion

        #region SpriteEl
        /// <summary>
        /// Stroke length, 0 to SHOOTER_MAX_TRASL. It sets ShootForce, the launch speed, the
        /// strength bar and the club's drawn back rotation.
        /// </summary>
        protected float m_shooter_trasl;
        /// <summary>
        /// Set once in LoadAllModels from the sphere mass; ShootForce uses it as the exponent base
        /// slope.
        /// </summary>
        protected float m_shoot_impulse_strength;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_strength_arrow_texture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_trasl_background_texture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_timeBackgroundTexture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_shootsBackgroundTexture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_scoreBackgroundTexture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_radarBackgroundTexture;
		protected Microsoft.Xna.Framework.Graphics.Texture2D m_radarFlagTexture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_outOfWorldBackgroundTexture;
        protected Microsoft.Xna.Framework.Graphics.Texture2D m_animationSkipTexture;

        #endregion

        #region Audio 
        protected OBTANOR.XNA.Audio.AudioEffect m_shooter_audio_effect;
        #endregion

        #region Vibration
        protected OBTANOR.XNA.Vibration.VibrationEffect m_shooter_vibration_effect;
        #endregion

        #region properties
		public int NumShoots
		{
			// Reads under m_lock so a counter changed by IncNumShoots on another thread is read
			// whole.
			get
			{
				int rv;
				lock (m_lock)
				{
					rv = m_num_shoots;
				} // lock
				return rv;
			}
			set
			{
				lock (m_lock)
				{
					m_num_shoots = value;
				} // lock
			}
		}

		protected OBTANOR.XNA.Level.GolfClubModel m_shoot_model;

        /// <summary>
        /// The stage properties below all follow one pattern: read one field of the current stage
        /// entry under m_lock. They require SetupThemeStage to have run first.
        /// </summary>
        protected string SphereModelName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].sphereName;
                }//lock

                return return_value;
            } //get
        }//SphereModelName

        protected string ShooterModelName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].shooterName;
                }//lock

                return return_value;
            } //get
        }//ShooterModelName

        protected string BackgroundModelName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].backgroundName;
                }//lock

                return return_value;
            } //get
        }//BackgroundModelName

        /// <summary>
        /// An empty or whitespace-only class name makes LoadTerrainModel use TerrainModel itself;
        /// otherwise the name is resolved with GetTypeByName.
        /// </summary>
        protected string TerrainModelClassName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].terrainClassName;
                }//lock

                return return_value;
            } //get
        }//TerrainModelClassName

        protected string BackgroundModelClassName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].backgroundClassName;
                }//lock

                return return_value;
            } //get
        }//BackgroundModelClassName
        protected string SkydomeModelName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].skydomeName;
                }//lock

                return return_value;
            } //get
        }//SkydomeModelName

        protected string TerrainModelName
        {
            get
            {
                string return_value;
                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].terrainName;
                }//lock

                return return_value;

            } //get
        }//TerrainModelName

        /// <summary>
        /// LoadTargetIndicatorModel picks the indicator model type from the upper-cased prefix of
        /// this name.
        /// </summary>
        protected string TargetIndicatorModelName
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].targetIndicatorName;
                }//lock

                return return_value;
            } //get
        }//TargetIndicatorModelName

        protected System.Collections.Generic.List<MiniGolfThemeStageData.DynamicModelParam> DynamicModelParams
        {
            get
            {
                System.Collections.Generic.List<MiniGolfThemeStageData.DynamicModelParam> return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].dynamicModelParamList;
                }//lock

                return return_value;
            } //get
        }//DynamicModelParams

        protected System.Collections.Generic.List<MiniGolfThemeStageData.DynamicModelParam> BackgroundDynamicModelParams
        {
            get
            {
                System.Collections.Generic.List<MiniGolfThemeStageData.DynamicModelParam> return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].backgroundDynamicModelParamList;
                }//lock

                return return_value;
            } //get
        }//BackgroundDynamicModelParams

        /// <summary>
        /// Added both to the penalty score and to the score on each restart by PrepareForStart.
        /// </summary>
        protected int PenaltyScore
        {
            get
            {
                int return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].penaltyScore;
                }//lock

                return return_value;
            } //get
        }//PenaltyScore

        /// <summary>
        /// Matched with StartsWith in CreateBonusModel; an empty prefix would match every bonus
        /// name, because String.StartsWith("") is true.
        /// </summary>
        protected string ScoreBonusMeshNamePrefix
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].score_bonus_mesh_name_prefix;
                }//lock

                return return_value;
            } //get
        }//ScoreBonusMeshNamePrefix

        protected string TimeBonusMeshNamePrefix
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].time_bonus_mesh_name_prefix;
                }//lock

                return return_value;
            } //get
        }//TimeBonusMeshNamePrefix

        protected string OutOfBoundsMeshNamePrefix
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].out_of_bounds_mesh_name_prefix;
                }//lock

                return return_value;
            } //get
        }//OutOfBoundsMeshNamePrefix

        protected string CameraPointTourMeshNamePrefix
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].cameraPointTourMeshNamePrefix;
                }//lock

                return return_value;
            } //get
        }//CameraPointTourMeshNamePrefix

        protected string StartMeshName
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].start_mesh_name;
                }//lock

                return return_value;
            } //get
        }//StartMeshName

        protected string BaseStartMeshName
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].base_start_mesh_name;
                }//lock

                return return_value;
            } //get
        }//BaseStartMeshName

        /// <summary>
        /// Radians: it is used as the camera start angle, the club's rotation and the indicator's
        /// CreateRotationY at each start.
        /// </summary>
        protected float CameraStartRotation
        {
            get
            {
                float return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].cameraStartRotation;
                }//lock

                return return_value;
            } //get
        }//CameraStartRotation

        protected string TargetMeshName
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].target_mesh_name;
                }//lock

                return return_value;
            } //get
        }//TargetMeshName

        protected string HideTargetMeshName
        {
            get
            {
                string return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[this.m_stage_index].hide_target_mesh_name;
                }//lock

                return return_value;
            } //get
        }//HideTargetMeshName

        /// <summary>
        /// Split on single spaces: "pole tree" gives {"pole", "tree"}; two spaces in a row or an
        /// empty string yield empty entries.
        /// </summary>
        protected string[] PlaceHolderMeshNamePrefixes
        {
            get
            {
                string[] return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[
                        this.m_stage_index].placeHolderMeshNamePrefixes.Split(' ');
                }//lock

                return return_value;
            } //get
        }//PlaceHolderMeshNamePrefixes

        protected string[] BackgroundPlaceHolderMeshNamePrefixes
        {
            get
            {
                string[] return_value;

                lock (this.m_lock)
                {
                    return_value = this.m_theme_data.stage_list[
                        this.m_stage_index].backgroundPlaceHolderMeshNamePrefixes.Split(' ');
                }//lock

                return return_value;
            } //get
        }//BackgroundPlaceHolderMeshNamePrefixes

        /// <summary>
        /// Grows exponentially with the stroke: (1 + strength * trasl / max)^10. With strength
        /// 0.42, a half stroke gives 1.21^10 ≈ 6.73 and a full stroke 1.42^10 ≈ 33.3, while a zero
        /// stroke gives 1.
        /// </summary>
        protected float ShootForce
        {
            get
            {
                return System.Convert.ToSingle(System.Math.Pow(
                    1 + m_shoot_impulse_strength * m_shooter_trasl / SHOOTER_MAX_TRASL,
                    10));
            }//get
        }//ShootForce

        public OBTANOR.XNA.Level.Camera Camera
        {
            get
            {
                return m_camera;
            } //get
        }//Camera

        #endregion
        /// <summary>
        /// SetupDefValues must run first, because the lines below read AIR_FRICTION,
        /// SPHERE_MASS_DEP_FORCE, START_ZOOM and SHOOTER_AUDIO_EFFECT. The stroke vibration starts
        /// the left motor at 0.5 for 600 ms at once and the right motor at 0.7 for 300 ms after 200
        /// ms.
        /// </summary>
        public MiniGolfLevel(Microsoft.Xna.Framework.Content.ContentManager content_manager,
                     Microsoft.Xna.Framework.GraphicsDeviceManager graphics, OBTANOR.XNA.Audio.AudioManager audio_manager,
                     OBTANOR.XNA.Vibration.VibrationManager vibration_manager) :
            base(content_manager, graphics, audio_manager, vibration_manager)
        {
            SetupDefValues();

            this.m_speed_dependent_forces = AIR_FRICTION;
            this.m_mass_dependent_forces = SPHERE_MASS_DEP_FORCE;

            this.m_zoom = START_ZOOM;

            m_shooter_audio_effect =
                new OBTANOR.XNA.Audio.AudioEffect(this.m_audio_manager, SHOOTER_AUDIO_EFFECT);

            OBTANOR.XNA.Vibration.VibrationEffect.Vibration vibration_param =
                new OBTANOR.XNA.Vibration.VibrationEffect.Vibration();

            vibration_param.m_left_delay_msec = 0;
            vibration_param.m_right_delay_msec = 200;
            vibration_param.m_left_motor = 0.5F;
            vibration_param.m_right_motor = 0.7F;
            vibration_param.m_left_duration_msec = 600; 
            vibration_param.m_right_duration_msec = 300; 

            m_shooter_vibration_effect =
                new OBTANOR.XNA.Vibration.VibrationEffect(this.m_vibration_manager, vibration_param);

            m_targetAudioEffect =
                new OBTANOR.XNA.Audio.AudioEffect(audio_manager, TARGET_CUE_NAME);

            m_outOfWorldAudioEffect =
                new OBTANOR.XNA.Audio.AudioEffect(audio_manager, OUT_OF_WORLD_CUE_NAME);
        } //MiniGolfLevel

        /// <summary>
        /// Must be called before LoadContent. It stores the stage choice and preformats the limits:
        /// max_time_sec 150 becomes "00:02:30" via TimeSpan.ToString.
        /// </summary>
        public virtual void SetupThemeStage(MiniGolfThemeData theme_data, int stage_index)
        {
            lock (this.m_lock)
            {
                this.m_theme_data = theme_data;
                this.m_stage_index = stage_index;
                this.m_maxTimeText =
                    System.TimeSpan.FromSeconds(m_theme_data.stage_list[m_stage_index].max_time_sec).ToString();
                this.m_maxShootsText = m_theme_data.stage_list[m_stage_index].max_shoots.ToString();
            }//lock
        }//SetupThemeStage

        /// <summary>
        /// Runs base defaults first, then derives most physics and zoom values from OVERALL_SCALE,
        /// so scale-dependent values are computed after the base values are in place.
        /// </summary>
        override protected void SetupDefValues()
        {
            base.SetupDefValues();

            MUSIC_CUE_NAME = "Music_Default";
            MUSIC_CAMERA_TOUR_NAME = "Music_Camera_Tour";

            TIME_BONUS_MODEL_NAME = "time_bonus";
            SCORE_BONUS_MODEL_NAME = "score_bonus";

            SHOOTER_AUDIO_EFFECT = "shoot";

            CLUB_MASS = 0.1f;

            ZOOM_SCALE = 0.01F * OVERALL_SCALE;
            
            START_ZOOM = 290F * ZOOM_SCALE;

            // 90 degrees in radians, π/2 ≈ 1.571, times the scale.
            SHOOTER_ROT_SPEED = 90F * (float)Math.PI / 180F * OVERALL_SCALE;
            SHOOTER_MAX_TRASL = 0.15F * OVERALL_SCALE;
            SHOOTER_MIN_TRASL = 0.01F * OVERALL_SCALE;
            SHOOTER_TRASL_SPEED = SHOOTER_MAX_TRASL / 1.5f;

            SPHERE_MASS = 0.07f;
            SPHERE_ELASTIC_FACTOR = 0.6F;

            MAX_SHOOT_IMPULSE = 1.0F * OVERALL_SCALE;
            MIN_SHOOT_IMPULSE = 0.01F * OVERALL_SCALE;

            SHOOT_IMPULSE_SPEED = 0.5F * OVERALL_SCALE;

            STRENGTH_ARROW_TEXTURE_NAME = "Textures\\strength_arrow";
            TRASL_BACKGROUND_TEXTURE_NAME = "Textures\\trasl_background";
            TIME_BACKGROUND_TEXTURE_NAME = "Textures\\time_background";
            SHOOTS_BACKGROUND_TEXTURE_NAME = "Textures\\shoots_background";
            SCORE_BACKGROUND_TEXTURE_NAME = "Textures\\score_background";
            RADAR_BACKGROUND_TEXTURE_NAME = "Textures\\radar_background";
            RADAR_FLAG_TEXTURE_NAME = "Textures\\radar_flag";
            OUT_OF_WORLD_BACKGROUND_TEXTURE_NAME = "Textures\\out_of_bounds_background";

            ANIMATION_SKIP_TEXTURE_NAME = "Textures\\skip_button";

            DEF_FAR_CLIP = 250.0F;
            DEF_NEAR_CLIP = 0.1F;
            DEF_SHADOW_FAR_CLIP = 50f;
            DEF_SHADOW_NEAR_CLIP = 2.0F;

            SHOOT_IMPULSE_SPEED_MASS = 6.0F * OVERALL_SCALE;
            // Gravity along -Y times the sphere mass: with mass 0.07 and scale 1 the force is (0,
            // -0.687, 0).
            SPHERE_MASS_DEP_FORCE =
                new Microsoft.Xna.Framework.Vector3(0, -9.81F, 0)
                * SPHERE_MASS * OVERALL_SCALE;

            AIR_FRICTION = new Microsoft.Xna.Framework.Vector3(-0.1F, -0.1F, -0.1F) * OVERALL_SCALE;
        }//SetupDefValues

        /// <summary>
        /// A restart puts the ball back at the last shot position and charges the stage penalty
        /// through PrepareForStart(true).
        /// </summary>
        public override void Restart()
        {
            base.Restart();

            PrepareForStart(true);
        } //Restart

        /// <summary>
        /// A fresh start places the ball on the start mesh and begins the camera tour via
        /// PrepareForStart(false).
        /// </summary>
        public override void Start()
        {
            base.Start();

            PrepareForStart(false);
        } //Start

        public override void Exit()
        {
            base.Exit();

            m_audio_manager.StopMusic();
        } //Exit

        #region LoadContent
        /// <summary>
        /// Mass and elasticity are set after Init, so they hold the stage defaults rather than
        /// anything read from the model.
        /// </summary>
        protected virtual void LoadSphereModel()
        {
            m_sphere = new OBTANOR.XNA.Level.SphereModel(this);

            m_sphere.Init(m_content_manager, m_graphics, m_particle_system,
                         m_audio_manager, m_vibration_manager, SphereModelName,
                         false, Microsoft.Xna.Framework.Matrix.Identity);

            m_sphere.Mass = SPHERE_MASS;
            m_sphere.ElasticFactor = SPHERE_ELASTIC_FACTOR;

            this.AddModel(m_sphere, false, true);
        }//LoadSphereModel

        protected virtual void LoadSkydomeModel()
        {
            m_skydome = new OBTANOR.XNA.Level.SkyDomeModel(this);

            // The skydome gets no particle, audio or vibration manager and is scaled up tenfold.
            m_skydome.Init(m_content_manager, m_graphics, null, null, null, SkydomeModelName, 
                           false, Microsoft.Xna.Framework.Matrix.CreateScale(10));
            this.AddModel(m_skydome, false, false);
        }//LoadSkydomeModel

        /// <summary>
        /// The background class comes from the stage: empty means the base class, otherwise
        /// GetTypeByName and a constructor taking this level's runtime type and the tag data. An
        /// unresolved name or a missing constructor leaves null, and the chained call then throws.
        /// </summary>
        protected virtual void LoadBackgroundModel()
        {
            BackgroundTerrainModel.BackgroundTagData background_tag_data =
            new BackgroundTerrainModel.BackgroundTagData();

            background_tag_data.m_dynamicModelParams = BackgroundDynamicModelParams;
            background_tag_data.m_placeholderMeshNamePrefixes = BackgroundPlaceHolderMeshNamePrefixes;

            if (BackgroundModelClassName.Trim().Length == 0)
            {
                m_background =
                    new BackgroundTerrainModel(this, background_tag_data);
            }//if
            else
            {
                m_background =
                    (BackgroundTerrainModel)GetTypeByName(BackgroundModelClassName.Trim())
                        .GetConstructor(new Type[] { this.GetType(), background_tag_data.GetType() })
                            .Invoke(new object[] { this, background_tag_data });
            }//if

            m_background.Init(m_content_manager, m_graphics, m_particle_system,
                    m_audio_manager, m_vibration_manager, BackgroundModelName,
                    false, Microsoft.Xna.Framework.Matrix.CreateScale(10));

            this.AddModel(m_background, false, false);
        }//LoadBackgroundModel

        /// <summary>
        /// The club is scaled by SHOOT_INDICATOR_UP_OFFSET and turned 90 degrees about X, then
        /// hidden until UpdateShootStatus shows it in WAIT_FOR_SHOOT.
        /// </summary>
        protected virtual void LoadShootModel()
        {
            m_shoot_model = new OBTANOR.XNA.Level.GolfClubModel(this);

            m_shoot_model.Init(m_content_manager, m_graphics,
                            m_particle_system, m_audio_manager, m_vibration_manager,
                            ShooterModelName, false,
                            Microsoft.Xna.Framework.Matrix.CreateScale(SHOOT_INDICATOR_UP_OFFSET) *
                            Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(90F)));

            m_shoot_model.Visible = false;
            this.AddModel(m_shoot_model, false, false);
        }//LoadShootModel

        /// <summary>
        /// Collects the stage's mesh names for the terrain (start, target, bonus, out-of-bounds and
        /// camera tour prefixes) and chooses the terrain class the same way as the background. The
        /// opaque dynamic models are loaded before the terrain is added, and the terrain then
        /// becomes m_master_model.
        /// </summary>
        protected virtual void LoadTerrainModel()
        {
            TerrainModel.TerrainTagData terrain_tag_data =
                new TerrainModel.TerrainTagData();

            terrain_tag_data.m_startName = StartMeshName;
            terrain_tag_data.m_baseStartName = BaseStartMeshName;
            terrain_tag_data.m_targetName = TargetMeshName;
            terrain_tag_data.m_hideTargetName = HideTargetMeshName;
            terrain_tag_data.m_scoreBonusPrefixName = ScoreBonusMeshNamePrefix;
            terrain_tag_data.m_timeBonusPrefixName = TimeBonusMeshNamePrefix;
            terrain_tag_data.m_outOfBoundsPrefixName = OutOfBoundsMeshNamePrefix;
            terrain_tag_data.m_cameraPointTourMeshNamePrefix = CameraPointTourMeshNamePrefix;
            terrain_tag_data.m_cameraPointTourList = m_cameraPointTourList;
            terrain_tag_data.m_dynamicModelParams = DynamicModelParams;
            terrain_tag_data.m_placeholderMeshNamePrefixes = PlaceHolderMeshNamePrefixes;

            if (TerrainModelClassName.Trim().Length == 0)
            {            
                m_terrain = new TerrainModel(this, terrain_tag_data);
            }//if
            else
            {
                m_terrain =
                    (TerrainModel)GetTypeByName(TerrainModelClassName.Trim()).GetConstructor(
                        new Type[] { this.GetType(), terrain_tag_data.GetType() }).Invoke(
                        new object[] { this, terrain_tag_data });
            }//if

            m_terrain.Init(m_content_manager, m_graphics, m_particle_system,
                    m_audio_manager, m_vibration_manager, TerrainModelName,
                    true, Microsoft.Xna.Framework.Matrix.Identity);

            LoadOpaqueDynamicModels();

            this.AddModel(m_terrain, true, false);
            m_master_model = m_terrain;                  
        }//LoadTerrain

        protected void LoadShootIndicatorModel()
        {
            m_shootIndicator = new ArrowShootIndicatorModel(this);

            m_shootIndicator.Init(m_content_manager, m_graphics, m_particle_system,
                                  m_audio_manager, null, SHOOT_INDICATOR_MODEL_NAME,
                                  false, Microsoft.Xna.Framework.Matrix.Identity);

            m_shootIndicator.Visible = false;
            this.AddModel(m_shootIndicator, false, false);
        }//LoadShootIndicatorModel

        /// <summary>
        /// Needs m_terrain loaded, because the indicator is placed at TargetPos. An ARROW_ prefix
        /// selects the arrow model and any other non-empty name a plain model, while an empty name
        /// adds no indicator.
        /// </summary>
        protected void LoadTargetIndicatorModel()
        {
            Microsoft.Xna.Framework.Matrix target_transform =
                Microsoft.Xna.Framework.Matrix.CreateTranslation(m_terrain.TargetPos);

            if (TargetIndicatorModelName.Length != 0)
            {
                if (TargetIndicatorModelName.ToUpper().StartsWith("ARROW_"))
                {
                    m_target_indicator = new ArrowTargetIndicatorModel(this);

                    m_target_indicator.Init(m_content_manager, m_graphics, m_particle_system,
                                            m_audio_manager, null, TargetIndicatorModelName,
                                            false, target_transform);
                }//if
                else if (TargetIndicatorModelName.ToUpper().StartsWith("FLAG_"))
                {
                    throw new NotImplementedException();
                }//if
                else
                {
                    m_target_indicator = new OBTANOR.XNA.Level.ModelEx(this);

                    m_target_indicator.Init(m_content_manager, m_graphics, null, null, null,
                                            TargetIndicatorModelName,
                                            false, target_transform);
                }//if

            }//if

            if (m_target_indicator != null)
            {
                this.AddModel(m_target_indicator, false, false);
            }//if

        }//LoadTargetIndicatorModel

        /// <summary>
        /// Order matters here. The terrain must exist before the target indicator and the lights
        /// read it, the transparent dynamic models are added after all other models, and the
        /// textures must be loaded before UpdateStrengthRect reads the arrow texture size.
        /// </summary>
        override protected void LoadAllModels()
        {
            LoadSphereModel();//LoadSphere
            LoadSkydomeModel();//LoadSkydome
            LoadBackgroundModel();//LoadBackground
            LoadTerrainModel();//LoadTerrainModel
            LoadTargetIndicatorModel();//LoadTargetIndicatorModel            
            LoadShootIndicatorModel();//LoadShootIndicatorModel
            LoadShootModel();//LoadShootModel
            LoadBonus();

            LoadTransparentDynamicModels();

            m_terrain.SetLights();
            m_sun_light.Direction = m_terrain.SunDirection;

            // Derived from the loaded sphere's mass, so it follows any mass change made in
            // LoadSphereModel.
            m_shoot_impulse_strength = SHOOT_IMPULSE_SPEED_MASS * m_sphere.Mass;

            m_strength_arrow_texture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(STRENGTH_ARROW_TEXTURE_NAME);
            m_trasl_background_texture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(TRASL_BACKGROUND_TEXTURE_NAME);
            m_timeBackgroundTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(TIME_BACKGROUND_TEXTURE_NAME);
            m_shootsBackgroundTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(SHOOTS_BACKGROUND_TEXTURE_NAME);
            m_scoreBackgroundTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(SCORE_BACKGROUND_TEXTURE_NAME);
            m_radarBackgroundTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(RADAR_BACKGROUND_TEXTURE_NAME);
            m_radarFlagTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(RADAR_FLAG_TEXTURE_NAME);
            m_outOfWorldBackgroundTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(OUT_OF_WORLD_BACKGROUND_TEXTURE_NAME);
            m_animationSkipTexture =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(ANIMATION_SKIP_TEXTURE_NAME);

            UpdateStrengthRect();

            m_barSpriteFont =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts\\header_normal");
            m_barSmallSpriteFont =
                m_content_manager.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts\\header_small");
        }//LoadAllModels

        /// <summary>
        /// Loads models whose isTransparent is 0, background entries first and then the
        /// playing-field entries; LoadTransparentDynamicModels takes the rest.
        /// </summary>
        private void LoadOpaqueDynamicModels()
        {
            foreach (MiniGolfThemeStageData.DynamicModelParam model_param in
                BackgroundDynamicModelParams)
            {
                if (model_param.isTransparent == 0)
                {
                    LoadDynamicModel(model_param);
                }//if
            }//foreach

            foreach (MiniGolfThemeStageData.DynamicModelParam model_param in
                DynamicModelParams)
                {
                    if (model_param.isTransparent == 0)
                    {
                        LoadDynamicModel(model_param);
                    }//if
                }//foreach
        }//LoadOpaqueDynamicModels

        private void LoadTransparentDynamicModels()
        {
            foreach (MiniGolfThemeStageData.DynamicModelParam model_param in
                BackgroundDynamicModelParams)
            {
                if (model_param.isTransparent != 0)
                {
                    LoadDynamicModel(model_param);
                }//if
            }//foreach

            foreach (MiniGolfThemeStageData.DynamicModelParam model_param in
                DynamicModelParams)
                {
                    if (model_param.isTransparent != 0)
                    {
                        LoadDynamicModel(model_param);
                    }//if
                }//foreach
        }//LoadTransparentDynamicModels

        /// <summary>
        /// Tries the trimmed name as given, case-sensitive and without throwing, then again with a
        /// fixed library assembly name appended as an assembly-qualified name; returns null if
        /// neither resolves.
        /// </summary>
        private System.Type GetTypeByName(string className)
        {
            Type type = null;

            if (type == null)
            {
                type = Type.GetType(className.Trim(), false, false);
            }//If

            if (type == null)
            {
                type = Type.GetType(string.Format("{0}, NDA_XnaLib", className.Trim()));
            }//If

            return type;
        }//GetTypeByName

        /// <summary>
        /// Builds one configured dynamic model from a stage entry. The static transform is applied
        /// as scale, then rotation, then translation, and staticRotation's Y, X and Z serve as yaw,
        /// pitch and roll. A named class must offer a constructor taking the level's runtime type.
        /// </summary>
        private void LoadDynamicModel(MiniGolfThemeStageData.DynamicModelParam modelParam)
        {
            Microsoft.Xna.Framework.Matrix staticTransform =
                Microsoft.Xna.Framework.Matrix.CreateScale(modelParam.staticScale) *
                Microsoft.Xna.Framework.Matrix.CreateFromYawPitchRoll(
                    modelParam.staticRotation.Y, modelParam.staticRotation.X,
                    modelParam.staticRotation.Z) *
                Microsoft.Xna.Framework.Matrix.CreateTranslation(
                    modelParam.staticTranslation);

            OBTANOR.XNA.Level.DynamicModel model = null;

            if (modelParam.modelClassName.Trim().Length == 0)
            {
                model = new OBTANOR.XNA.Level.DynamicModel(this);
            }//if
            else
            {
                Type modelClass = GetTypeByName(modelParam.modelClassName.Trim());

                System.Reflection.ConstructorInfo constructor =
                    modelClass.GetConstructor(new Type[] { this.GetType() });

                model =
                    (OBTANOR.XNA.Level.DynamicModel)constructor.Invoke(new object[] { this });
            }//if

            // The stage stores this flag as a number; any non-zero value enables relative
            // rotation.
            model.RelativeDynRotation = (modelParam.relativeDynRotation == 0) ? false : true;
            model.MaxRotation = modelParam.maxRotation;
            model.MinRotation = modelParam.minRotation;
            model.MaxTranslation = modelParam.maxTranslation;
            model.MinTranslation = modelParam.minTranslation;
            model.RotationSpeed = modelParam.rotationSpeed;
            model.TranslationSpeed = modelParam.translationSpeed;

            // A cyclic sound is attached only when a parameter block exists and its cue name is
            // non-empty.
            if (modelParam.cyclicAudioEffectParam != null)
            {
                if (modelParam.cyclicAudioEffectParam.cueName.Length != 0)
                {
                    OBTANOR.XNA.Audio.AudioEffect cyclicAudioEffect =
                        new OBTANOR.XNA.Audio.AudioEffect(m_audio_manager, modelParam.cyclicAudioEffectParam.cueName);

                    model.CyclicAudioEffectRuntimeVal =
                        new OBTANOR.XNA.Level.DynamicModel.CyclicAudioEffectRuntime(
                            cyclicAudioEffect, modelParam.cyclicAudioEffectParam.delay,
                                                modelParam.cyclicAudioEffectParam.offset);
                }//if
            }//if

            // Only entries with a class name become runtime particle effects; each class needs a
            // parameterless constructor, and the list is assigned only when the stage list is
            // non-empty.
            if (modelParam.cyclicParticleEffectList != null)
            {
                if (modelParam.cyclicParticleEffectList.Count != 0)
                {
                    System.Collections.Generic.List<OBTANOR.XNA.Level.DynamicModel.CyclicParticleEffectRuntime> runtimeList =
                        new System.Collections.Generic.List<OBTANOR.XNA.Level.DynamicModel.CyclicParticleEffectRuntime>();

                    foreach (MiniGolfThemeStageData.CyclicParticleEffectParam cyclicParticleEffectParam in
                        modelParam.cyclicParticleEffectList)
                    {
                        if (cyclicParticleEffectParam.className.Length != 0)
                        {
                            Type particleEffectClass =
                                GetTypeByName(cyclicParticleEffectParam.className);

                            System.Reflection.ConstructorInfo particleEffectClassConstructor =
                                particleEffectClass.GetConstructor(new Type[] { });

                            OBTANOR.XNA.Particles.ParticleEffect particleEffect =
                                (OBTANOR.XNA.Particles.ParticleEffect)particleEffectClassConstructor.Invoke(new object[] { });

                            particleEffect.Init(m_content_manager, m_graphics.GraphicsDevice,
                                                m_particle_system);

                            OBTANOR.XNA.Level.DynamicModel.CyclicParticleEffectRuntime
                                particle_effect_runtime =
                                    new OBTANOR.XNA.Level.DynamicModel.CyclicParticleEffectRuntime(
                                        particleEffect, cyclicParticleEffectParam.delay,
                                        cyclicParticleEffectParam.offset);

                            runtimeList.Add(particle_effect_runtime);
                        }//if
                    }//foreach

                    model.CyclicParticleEffectRuntimeList = runtimeList;
                }//if
            }//if

            model.DumpingFactor = modelParam.dumpingFactor;
            model.Impulse = modelParam.impulse;

            // Empty cue or class names mean no collision sound or particle effect for this model.
            if (modelParam.collisionAudioEffectCueName.Length != 0)
            {
                model.CollisionAudioEffect =
                    new OBTANOR.XNA.Audio.AudioEffect(m_audio_manager, modelParam.collisionAudioEffectCueName);
            }//if

            if (modelParam.collisionParticleEffectClassName.Length != 0)
            {
                Type particleEffectClass =
                      GetTypeByName(modelParam.collisionParticleEffectClassName);

                System.Reflection.ConstructorInfo particleEffectClassConstructor =
                    particleEffectClass.GetConstructor(new Type[] { });

                OBTANOR.XNA.Particles.ParticleEffect particleEffect =
                    (OBTANOR.XNA.Particles.ParticleEffect)particleEffectClassConstructor.Invoke(new object[] { });

                particleEffect.Init(m_content_manager, m_graphics.GraphicsDevice,
                                    m_particle_system);

                model.CollisionParticleEffect = particleEffect;
            }//if

            model.Init(m_content_manager, m_graphics, m_particle_system, m_audio_manager,
                      m_vibration_manager, modelParam.assetName, true, staticTransform);

            this.AddModel(model, true, false);
        }//LoadDynamicModel
        #endregion
        /// <summary>
        /// Sets the camera up for play on START_RUNNING and when play resumes from COMPLETED: zoom
        /// distance, 43.5 degree elevation and a target offset of -2 * scale. On COMPLETED it hides
        /// the club, switches to the win music and blocks the calling thread for 2 seconds before
        /// the base handler runs.
        /// </summary>
        override protected void OnLevelStatusChanged(STATUS prevStatus)
        {
            switch (m_status)
            {
                case STATUS.RUNNING:
                    if (prevStatus == STATUS.COMPLETED)
                    {
                        m_camera.Reset();
                        m_camera.Distance = m_zoom;
                        m_camera.PositionAngle = MathHelper.ToRadians(43.5f);
                        m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    }//if
                    break;

                case STATUS.START_RUNNING:
                    m_camera.Reset();
                    m_camera.Distance = m_zoom;
                    m_camera.PositionAngle = MathHelper.ToRadians(43.5f);
                    m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    break;

                case STATUS.COMPLETED:
                    m_shoot_model.Visible = false;
                    m_targetAudioEffect.Stop();
                    m_audio_manager.PlayMusic("Music_Win");
                    System.Threading.Thread.Sleep(2000);
                    break;
            }
            base.OnLevelStatusChanged(prevStatus);
        }//OnStatusChanged
        /// <summary>
        /// Refreshes display text and the radar flag every 300 ms. The radar takes the
        /// ball-to-target vector on the XZ plane and projects it onto the camera's flat forward
        /// axis and its perpendicular, so the flag shows the target relative to the view direction.
        /// </summary>
        override protected void GameLogic(long totalMillisec, long elapsedMillisec)
        {
            base.GameLogic(totalMillisec, elapsedMillisec);

            if (totalMillisec >= m_next_text_update_msec)
            {
                m_next_text_update_msec = totalMillisec + 300;

                // PlayTime is in milliseconds; 125 400 ms becomes 125 s and prints as "00:02:05".
                m_timeText = System.TimeSpan.FromSeconds((long)(base.PlayTime * 0.001)).ToString();
                m_shootsText = NumShoots.ToString();
                m_scoreText = base.Score.ToString("N0");

                Microsoft.Xna.Framework.Vector2 distance =
                    new Microsoft.Xna.Framework.Vector2(
                        m_terrain.TargetPos.X - m_sphere.Position.X,
                        m_terrain.TargetPos.Z - m_sphere.Position.Z);

                Microsoft.Xna.Framework.Vector2 direction =
                    new Microsoft.Xna.Framework.Vector2(m_camera.Forward.X, m_camera.Forward.Z);

                direction.Normalize();

                float distanceLength = distance.Length();

                distance.Normalize();

                float prodForward = Microsoft.Xna.Framework.Vector2.Dot(distance, direction);

                // Rotates the forward vector by 90 degrees, (x, y) → (-y, x), giving the sideways
                // axis for the second projection.
                direction = new Microsoft.Xna.Framework.Vector2(-direction.Y, direction.X);

                float prodRight = Microsoft.Xna.Framework.Vector2.Dot(distance, direction);

                // Maps world distance to pixels so that the terrain's bounding radius reaches the
                // radar edge (75 px). With radius 50, a target 20 units away lands 30 px from the
                // centre, and anything farther than the radius is clamped to the rim.
                distanceLength *= m_radarBackgroundRect.Width * 0.5F / m_terrain.BoundingSphere.Radius;

                if (distanceLength > m_radarBackgroundRect.Width * 0.5F)
                {
                    distanceLength = m_radarBackgroundRect.Width * 0.5F;
                }//if

                float xPosRect =
                    prodRight * distanceLength + m_radarBackgroundRect.Center.X - RADAR_FLAG_WIDTH / 2;

                // Screen y grows downward, so prodForward is negated to put targets ahead of the
                // camera above the centre. A target straight ahead at 30 px gives the flag
                // rectangle (175, 560, 40, 70).
                float yPosRect =
                    -prodForward * distanceLength + m_radarBackgroundRect.Center.Y - RADAR_FLAG_HEIGHT / 2;

                m_radarFlagRect =
                    new Microsoft.Xna.Framework.Rectangle((int)xPosRect, (int)yPosRect, RADAR_FLAG_WIDTH, RADAR_FLAG_HEIGHT);
            }//if
        }//GameLogic
       
        override public void DrawSpriteBatch(long totalMillisec, long elapsedMillisec,
            Microsoft.Xna.Framework.Graphics.SpriteBatch sprite_batch)
        {
            base.DrawSpriteBatch(totalMillisec, elapsedMillisec, sprite_batch);

            // The display is hidden during the camera tour, its end delay and COMPLETED; every
            // other status draws the panels, the radar and the state-dependent parts.
            switch (m_status)
            {
                case STATUS.CAMERA_TOUR_WAIT_END:
                    break;

                case STATUS.CAMERA_TOUR_WAIT_END_DELAY:
                    break;

                case STATUS.COMPLETED:
                    break;

                default:
                    sprite_batch.Draw(m_timeBackgroundTexture, m_timeBackgroundRect,
                                      Color.White);

                    sprite_batch.DrawString(this.m_barSpriteFont, m_timeText, m_timeTextPos,
                                          Color.Blue);

                    sprite_batch.DrawString(this.m_barSmallSpriteFont, m_maxTimeText, m_maxTimeTextPos,
                                      Color.Red);

                    sprite_batch.Draw(m_shootsBackgroundTexture, m_shootsBackgroundRect,
                                      Color.White);

                    sprite_batch.DrawString(this.m_barSpriteFont, m_shootsText, m_shootsTextPos,
                                          Color.Blue);

                    sprite_batch.DrawString(this.m_barSmallSpriteFont, m_maxShootsText, m_maxShootsTextPos,
                                      Color.Red);

                    sprite_batch.Draw(m_scoreBackgroundTexture, m_scoreBackgroundRect,
                                      Color.White);

                    sprite_batch.DrawString(this.m_barSpriteFont, m_scoreText, m_scoreTextPos,
                                          Color.Blue);

                    sprite_batch.Draw(m_radarBackgroundTexture, m_radarBackgroundRect,
                                                        Color.White);
                    
                    sprite_batch.Draw(m_radarFlagTexture, m_radarFlagRect,
                                                        Color.White);

                    switch (m_shoot_status)
                    {
                        // The strength bar is shown only while a shot is awaited, because that is
                        // the only time the stroke can change.
                        case SHOOT_STATUS.WAIT_FOR_SHOOT:

                            sprite_batch.Draw(m_trasl_background_texture, m_trasl_backgroud_rect,
                                              Color.White);

                            sprite_batch.Draw(m_strength_arrow_texture, m_strength_arrow_dest_rect,
                                              m_strength_arrow_src_rect,
                                              Color.White);
                            break;
                    }//switch

                    // This check sits inside the default branch, so the out-of-bounds panel and
                    // skip button appear only in statuses other than the tour, its end delay and
                    // COMPLETED.
                    if (m_status == STATUS.OUT_OF_WORLD_WAIT_END)
                    {
                        sprite_batch.Draw(m_outOfWorldBackgroundTexture, m_outOfBoundsBackgroundRect,
                                          Color.White);

                        sprite_batch.Draw(m_animationSkipTexture, m_animationSkipRect,
                                          Color.White);
                    }//if
                    else if (m_status == STATUS.COMPLETED_WAIT_END)
                    {
                        sprite_batch.Draw(m_animationSkipTexture, m_animationSkipRect,
                                          Color.White);
                    }//if
                    break;

            }//switch
        }//DrawSpriteBatch

        /// <summary>
        /// Advances the club swing once per drawn frame before the base draws the scene. With
        /// ShootForce 6.73 and CLUB_MASS 0.1 the club gains 67.3 units/s² of speed; at 16 ms frames
        /// a 0.075 stroke is covered after three frames and SHOOTED is set on the fourth.
        /// </summary>
        override public void Draw(long totalMillisec, long elapsedMillisec)
        {
            switch (m_shoot_status)
            {
                case SHOOT_STATUS.SHOOTING:

                    if (m_shooting_trasl >= m_shooter_trasl)
                    {
                        m_shoot_status = SHOOT_STATUS.SHOOTED;
                        m_shooter_audio_effect.AddEvent(
                            m_sphere.Position,
                            m_shoot_speed,
                            Microsoft.Xna.Framework.Vector3.Zero);

                        // Vibration strength equals the stroke fraction: half a stroke drives both
                        // motors at 0.5.
                        float value = m_shooter_trasl / SHOOTER_MAX_TRASL;
                        m_shooter_vibration_effect.AddEvent(value, value);
                        m_shoot_model.Visible = false;
                    }//if
                    else
                    {
                        m_shooting_speed += ShootForce /
                                            CLUB_MASS *
                                            elapsedMillisec * 0.001F;
                        m_shooting_trasl += m_shooting_speed * elapsedMillisec * 0.001F;

                        // Remaining swing distance as a fraction of the club head height; it is
                        // applied only while non-negative, so the club does not turn past its rest
                        // pose on the last frame.
                        float rotRatio =
                            (m_shooter_trasl - m_shooting_trasl) /
                            (m_shoot_model.StylusBox.Max.Y - m_shoot_model.StylusBox.Min.Y);

                        if (rotRatio >= 0)
                        {
                            m_shoot_model.ClubRotationDirect = rotRatio;
                        }//if
                    }//if

                    break;
            }//switch
            
            base.Draw(totalMillisec, elapsedMillisec);
        }//Draw

        override protected void DoUpdate(long totalMillisec, long elapsedMillisec)
        {
            base.DoUpdate(totalMillisec, elapsedMillisec);
            
            switch (m_status)
            {
                // Target reached: the animation deadline is set to the clip length plus one
                // second. The club is moved to the hole and plays the target clip, and the level
                // moves to COMPLETED_WAIT_END. The second DynamicTranslation assignment is the one
                // that stays in effect.
                case STATUS.COMPLETED_START:
                    m_currentAnimationTout = totalMillisec + m_shoot_model.ClipDuration(TARGET_CLIP) + TARGET_ANIMATION_DELAY;
                    m_zoom = START_ZOOM * 1.2F;
                    m_shooter_trasl = 0;
                    m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    m_camera.PositionAngle = MathHelper.ToRadians(43.5f);
                    m_camera.Distance = m_zoom;

                    m_shoot_model.DynamicTranslation = m_terrain.StartPos + Microsoft.Xna.Framework.Vector3.Up * m_sphere.Radius;
                    m_shoot_model.StartClip(TARGET_CLIP, false, true);
                    m_targetAudioEffect.AddEvent(m_sphere.BoundingSphere.Center, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero);

                    Status = STATUS.COMPLETED_WAIT_END;

                    m_shoot_model.DynamicTranslation = m_terrain.TargetPos;
                    m_shootIndicator.Offset = m_shoot_model.DynamicTranslation + Microsoft.Xna.Framework.Vector3.UnitY * SHOOT_INDICATOR_UP_OFFSET;

                    m_shoot_status = SHOOT_STATUS.TARGET;
                    break;

                // Waits for the deadline set in COMPLETED_START; the skip button in HandleGamePad
                // can jump straight to COMPLETED.
                case STATUS.COMPLETED_WAIT_END:
                    if (m_currentAnimationTout < totalMillisec)
                    {
                        Status = STATUS.COMPLETED;
                    }//if                                    
                    break;

                // Ball left the course: the sphere is frozen, the club is placed at the last shot
                // position and the out-of-bounds clip and sound start. The stroke state becomes
                // RESTORE_TO_START, which keeps the club visible and the ball still.
                case STATUS.OUT_OF_WORLD_START:
                    m_currentAnimationTout = totalMillisec + m_shoot_model.ClipDuration(OUT_OF_WORLD_CLIP) + OUT_OF_WORLD_ANIMATION_DELAY;
                    m_zoom = START_ZOOM;
                    m_shooter_trasl = 0;
                    m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    m_camera.PositionAngle = MathHelper.ToRadians(43.5f);
                    m_camera.Distance = m_zoom;
                    m_sphere.Still = true;


                    m_shoot_model.DynamicTranslation = m_lastShootPosition + Microsoft.Xna.Framework.Vector3.Up * m_sphere.Radius;
                    m_shootIndicator.Offset = m_shoot_model.DynamicTranslation + Microsoft.Xna.Framework.Vector3.UnitY * SHOOT_INDICATOR_UP_OFFSET;

                    m_shoot_model.StartClip(OUT_OF_WORLD_CLIP, false, true);
                    m_outOfWorldAudioEffect.AddEvent(m_sphere.BoundingSphere.Center, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero);
                    Status = STATUS.OUT_OF_WORLD_WAIT_END;
                    m_shoot_status = SHOOT_STATUS.RESTORE_TO_START;
                    break;


                case STATUS.OUT_OF_WORLD_WAIT_END:
                    // Re-placed on every update while the animation runs, so the ball sits on the
                    // start mesh when play continues.
                    m_sphere.Position = m_terrain.StartPos + Microsoft.Xna.Framework.Vector3.Up * m_sphere.Radius;
                    if (m_currentAnimationTout < totalMillisec)
                    {
                        Status = STATUS.OUT_OF_WORLD;
                    }//if                                    
                    break;

                // Stops the out-of-bounds sound and hides the club on each update spent in this
                // status.
                case STATUS.OUT_OF_WORLD:
                    m_outOfWorldAudioEffect.Stop();
                    m_shoot_model.Visible = false;
                    break;
            } //switch
                

            // Visibility follows the stroke state after the status handling: the club shows during
            // the finish and restore animations and hides while the ball flies.
            switch (m_shoot_status)
            {
                case SHOOT_STATUS.TARGET:
                case SHOOT_STATUS.RESTORE_TO_START:
                    m_sphere.Still = true;
                    m_shoot_model.Visible = true;
                    break;

                case SHOOT_STATUS.SHOOTED:
                case SHOOT_STATUS.RUNNING:
                    m_shoot_model.Visible = false;
                    break;
            }//switch                                    
        }//DoUpdate

        /// <summary>
        /// Reads the pad once per frame. Outside RUNNING only pause and animation skip act, and the
        /// skip is read as a held button. In RUNNING, zoom, camera and aiming act every frame,
        /// while the stroke length, shoot and indicator inputs act only in WAIT_FOR_SHOOT.
        /// </summary>
        override protected void HandleGamePad(long totalMillisec, long elapsedMillisec,
            Microsoft.Xna.Framework.Input.GamePadState game_pad_state,
            Microsoft.Xna.Framework.Input.GamePadState prev_game_pad_state)
        {
            base.HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state,
                               prev_game_pad_state);

            if (game_pad_state.IsButtonDown(PAUSE_BUTTON) &&
                prev_game_pad_state.IsButtonDown(PAUSE_BUTTON) == false)
            {
                switch (Status)
                {
                    case STATUS.STOPPED:
                        Continue();
                        break;

                    case STATUS.RUNNING:
                        Stop();
                        break;
                }//switch
            }//if

            if (Status !=STATUS.RUNNING)
            {
                if (game_pad_state.IsButtonDown(ANIMATION_SKIP_BUTTON))
                {
                    switch (m_status)
                    {
                        case STATUS.OUT_OF_WORLD_WAIT_END:
                            Status = STATUS.OUT_OF_WORLD;
                            m_shoot_model.StopClips();
                            m_outOfWorldAudioEffect.Stop();
                            break;

                        case STATUS.COMPLETED_WAIT_END:
                            Status = STATUS.COMPLETED;
                            m_shoot_model.StopClips();
                            m_outOfWorldAudioEffect.Stop();
                            break;
                    }//switch
                }//if
                return;
            }//if

            if (game_pad_state.IsButtonDown(ZOOM_IN_BUTTON))
            {
                // At the limit the handler returns at once, so while the trigger stays held the
                // later input checks are not reached in that frame.
                if (m_zoom >= MAX_ZOOM)
                {
                    return;
                }//if

                m_zoom += 1F * ZOOM_SCALE;

                m_camera.Distance = m_camera.Distance + 0.02f;
                m_camera.TargetOffset = m_camera.TargetOffset + 0.02f;
            } //if

            if (game_pad_state.IsButtonDown(ZOOM_OUT_BUTTON))
            {
                if (m_zoom <= MIN_ZOOM)
                {
                    return;
                }//if

                m_zoom -= 1F * ZOOM_SCALE;
                m_camera.Distance = m_camera.Distance - 0.02f;
                m_camera.TargetOffset = m_camera.TargetOffset - 0.02f;
            } //if

            if (game_pad_state.IsButtonDown(CAMERA_TILT_UP_BUTTON))
            {
                float phi;

                phi = m_camera.PositionAngle;

                Microsoft.Xna.Framework.Vector2 rightThumbstick =
                    game_pad_state.ThumbSticks.Right;
                rightThumbstick.Normalize();

                float rotSpeed =
                    m_camera.DEF_ROT_SPEED * Math.Abs(game_pad_state.ThumbSticks.Right.Y);
                // The new angle is wrapped into -π..π and then clamped to 75 degrees; full stick
                // deflection moves it by DEF_ROT_SPEED radians per second.
                phi =
                    MathHelper.WrapAngle(phi + rotSpeed * elapsedMillisec * 0.001F);

                m_camera.PositionAngle = phi;
                if (MathHelper.ToDegrees(m_camera.PositionAngle) > 75)
                {
                    m_camera.PositionAngle = MathHelper.ToRadians(75);
                }//if
            } //if

            if (game_pad_state.IsButtonDown(CAMERA_TILT_DW_BUTTON))
            {
                float phi;
                phi = m_camera.PositionAngle;

                    float rotSpeed =
                    m_camera.DEF_ROT_SPEED * Math.Abs(game_pad_state.ThumbSticks.Right.Y);
                    phi =
                    MathHelper.WrapAngle(phi - rotSpeed * elapsedMillisec * 0.001F);

                    m_camera.PositionAngle = phi;
                    // Lower tilt bound of 5 degrees; together with the 75 degree upper bound the
                    // camera stays between these elevations.
                    if (MathHelper.ToDegrees(m_camera.PositionAngle) < 5)
                    {
                        m_camera.PositionAngle = MathHelper.ToRadians(5);
                    }//if               
            } //if

            if (game_pad_state.IsButtonDown(CAMERA_ROT_RIGHT_BUTTON, THUMBSTICK_DEAD_ZONE))
            {
                float angle;
  
                angle = m_camera.Angle;

                float rotSpeed =
                    m_camera.DEF_ROT_SPEED * Math.Abs(game_pad_state.ThumbSticks.Right.X);
                angle +=rotSpeed * elapsedMillisec * 0.001F;

                m_camera.Angle = angle;
            } //if

            if (game_pad_state.IsButtonDown(CAMERA_ROT_LEFT_BUTTON, THUMBSTICK_DEAD_ZONE))
            {
                float angle;
                angle = m_camera.Angle;

                float rotSpeed =
                    m_camera.DEF_ROT_SPEED * Math.Abs(game_pad_state.ThumbSticks.Right.X);
                angle -= rotSpeed * elapsedMillisec * 0.001F;

                m_camera.Angle = angle;
            } //if

            if (game_pad_state.IsButtonDown(SHOOTER_ROT_RIGHT_BUTTON, THUMBSTICK_DEAD_ZONE) &&
                m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT)
            {
                float rot = m_shoot_model.COGRotation;

                
                // Full deflection with scale 1 turns the club π/2 rad/s, about 0.025 rad in a 16
                // ms frame. The arrow gets the same angle, so aim and arrow stay matched.
                float rotSpeed = 
                    SHOOTER_ROT_SPEED *  Math.Abs(game_pad_state.ThumbSticks.Left.X);
                rot = MathHelper.WrapAngle(rot + rotSpeed * elapsedMillisec * 0.001F);
                m_shoot_model.COGRotation = rot;
                m_shootIndicator.DynamicRotation =
                    Microsoft.Xna.Framework.Matrix.CreateRotationY(rot);

            } //if

            if (game_pad_state.IsButtonDown(SHOOTER_ROT_LEFT_BUTTON, THUMBSTICK_DEAD_ZONE) &&
                m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT)
            {
                float rot = m_shoot_model.COGRotation;

                float rotSpeed =
                SHOOTER_ROT_SPEED * Math.Abs(game_pad_state.ThumbSticks.Left.X);

                rot = MathHelper.WrapAngle(rot - rotSpeed * elapsedMillisec * 0.001F);
                m_shoot_model.COGRotation = rot;
                m_shootIndicator.DynamicRotation =
                    Microsoft.Xna.Framework.Matrix.CreateRotationY(rot);
            } //if

            if (game_pad_state.IsButtonDown(SHOOTER_UP_BUTTON) &&
                m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT)
            { 
                // Clamped to SHOOTER_MAX_TRASL; the strength bar is rebuilt on every change.
                m_shooter_trasl += SHOOTER_TRASL_SPEED * elapsedMillisec * 0.001F;

                if (m_shooter_trasl > SHOOTER_MAX_TRASL)
                {
                    m_shooter_trasl = SHOOTER_MAX_TRASL;
                }//if

                UpdateStrengthRect();
            } //if

            if (game_pad_state.IsButtonDown(SHOOTER_DW_BUTTON) &&
                m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT)
            {
                m_shooter_trasl -= SHOOTER_TRASL_SPEED * elapsedMillisec * 0.001F;

                if (m_shooter_trasl < 0)
                {
                    m_shooter_trasl = 0;
                }//if

                UpdateStrengthRect();
            } //if

            // Resets the swing simulation so Draw starts from rest, and releases the sphere so the
            // coming impulse can move it.
            if (game_pad_state.IsButtonDown(SHOOT_BUTTON) &&
                prev_game_pad_state.IsButtonDown(SHOOT_BUTTON) == false &&
                m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT)
            {
                m_shooting_speed = 0;
                m_shooting_trasl = 0;
                m_shoot_status = SHOOT_STATUS.SHOOTING;
                m_sphere.Still = false;
            } //if

            if (game_pad_state.IsButtonDown(SHOW_SHOOT_INDICATOR_BUTTON))
            {
                m_shootIndicator.Visible = (m_shoot_status == SHOOT_STATUS.WAIT_FOR_SHOOT);
            }//if
            else            
            {
                m_shootIndicator.Visible = false;
            }//if
        } //HandleGamePad

        #region Content
        /// <summary>
        /// Creates the shared bonus data, takes the stage's music cue when one is given, then hands
        /// over to the base loading. It needs SetupThemeStage to have run first.
        /// </summary>
        override public void LoadContent()
        {
            m_time_bonus_data =
                new OBTANOR.XNA.Level.BonusModelData(m_content_manager,
                                                  m_graphics.GraphicsDevice,
                                                  m_particle_system,
                                                  m_audio_manager,
                                                  m_vibration_manager,
                                                  TIME_BONUS_MODEL_NAME);

            m_score_bonus_data =
                new OBTANOR.XNA.Level.BonusModelData(m_content_manager,
                                                  m_graphics.GraphicsDevice,
                                                  m_particle_system,
                                                  m_audio_manager,
                                                  m_vibration_manager,
                                                  SCORE_BONUS_MODEL_NAME);

            if (m_theme_data.stage_list[m_stage_index].musicCueName.Length != 0)
            {
                MUSIC_CUE_NAME = m_theme_data.stage_list[m_stage_index].musicCueName;
            }//if

            base.LoadContent();
        }//LoadContent
        #endregion LoadContent

        /// <summary>
        /// Outside the animation and tour statuses the camera behaviour depends on the stroke
        /// state: it stays fixed on the ball while aiming or during the finish and restore
        /// animations, and follows the moving ball during the swing and the ball's roll.
        /// </summary>
        override protected void UpdateCamera(long totalMillisec, long elapsedMillisec)
        {
            base.UpdateCamera(totalMillisec, elapsedMillisec);
            Microsoft.Xna.Framework.Vector3 newSpeed, newPosition;

            switch (m_status)
            {
                // Moves the camera toward the target at TARGET_COMPLETED_CAMERA_SPEED per second
                // along the normalized direction to it.
                case STATUS.COMPLETED_WAIT_END:
                    newPosition = m_terrain.TargetPos;
                    newSpeed = newPosition - m_camera.Position;

                    newSpeed.Normalize();

                    newSpeed *= TARGET_COMPLETED_CAMERA_SPEED * elapsedMillisec * 0.001F;

                    m_camera.FollowTarget(totalMillisec, elapsedMillisec,
                                          newSpeed, newPosition);
                    break;

                case STATUS.OUT_OF_WORLD_WAIT_END:
                    // During the out-of-bounds animation the camera heads to the last shot
                    // position raised by the sphere radius, where the club is placed.
                    newPosition = m_lastShootPosition + Microsoft.Xna.Framework.Vector3.Up * m_sphere.Radius;
                    newSpeed = newPosition - m_camera.Position;

                    newSpeed.Normalize();

                    newSpeed *= RESTORE_TO_START_CAMERA_SPEED * elapsedMillisec * 0.001F;

                    m_camera.FollowTarget(totalMillisec, elapsedMillisec,
                                          newSpeed, newPosition);
                    break;

                case STATUS.CAMERA_TOUR_WAIT_END:
                case STATUS.CAMERA_TOUR_WAIT_END_DELAY:
                    // The tour moves the camera (Level.UpdateCamera).
                    break;

                default:

                    switch (m_shoot_status)
                    {
                        case SHOOT_STATUS.TARGET:
                        case SHOOT_STATUS.RESTORE_TO_START:
                        case SHOOT_STATUS.WAIT_FOR_SHOOT:
                            m_sphere.GetSpeedAndPosition(out newSpeed, out newPosition);
                            m_camera.UpdateStatic(totalMillisec, elapsedMillisec,
                                                  newPosition);
                            break;

                        case SHOOT_STATUS.SHOOTED:
                        case SHOOT_STATUS.RUNNING:
                        case SHOOT_STATUS.SHOOTING:
                            m_sphere.GetSpeedAndPosition(out newSpeed, out newPosition);
                            m_camera.FollowTarget(totalMillisec, elapsedMillisec,
                                                  newSpeed, newPosition);
                            break;
                    }//switch
                    break;
            }//switch
        }//UpdateCamera

        // prepare for the start
        private void PrepareForStart(bool restarted)
        {
            // Prepares a start or restart under m_lock: freezes and resets the sphere, places it,
            // resets the camera and the club aim to the stage start rotation, and sets the level
            // status. The stroke then starts at half the maximum, so the strength bar opens half
            // full.
            lock (this.m_lock)
            {
                m_sphere.Still = true;
                // The calling thread pauses 100 ms after the sphere is frozen and before it is
                // reset.
                System.Threading.Thread.Sleep(100);

                m_sphere.Reset();

                if (restarted)
                {
                    m_sphere.Position = m_lastShootPosition;
                }//if
                else
                {
                    m_sphere.Position = m_terrain.StartPos + Microsoft.Xna.Framework.Vector3.Up * m_sphere.Radius;
                }//if

				m_zoom = START_ZOOM;
                m_camera.StartAngle =  CameraStartRotation;
                m_camera.RotSpeedFact = STATIC_CAMERA_ROT_FACT;

                m_camera.Reset();
                m_camera.PositionAngle = MathHelper.ToRadians(43.5f);
                m_camera.Distance = m_zoom;
                
				m_shoot_model.COGRotationDirect = CameraStartRotation;
                m_shootIndicator.DynamicRotation = 
                    Microsoft.Xna.Framework.Matrix.CreateRotationY(CameraStartRotation);

                m_shoot_status = SHOOT_STATUS.WAIT_FOR_SHOOT;

                if (restarted)
                {
                    // A restart skips the camera tour and adds the stage penalty to both the
                    // penalty total and the score.
                    Status = STATUS.RESTARTED;
                    IncPenaltyScore(PenaltyScore);
                    IncScore(PenaltyScore);
                }//if
                else
                {
                    Status = STATUS.CAMERA_TOUR_START;
                }//if

                m_shooter_trasl = SHOOTER_MAX_TRASL * 0.5F;

                UpdateStrengthRect();
            }//lock
        }//PrepareForStart

        /// <summary>
        /// Draws the bar bottom-anchored: the visible part is the lower strengthRatio of the
        /// texture. With a 200 px texture and ratio 0.5 the destination is (1037, 510, w, 100) and
        /// the source (0, 100, w, 100).
        /// </summary>
        protected void UpdateStrengthRect()
        {
            lock (this.m_lock)
            {
                float strengthRatio = m_shooter_trasl / SHOOTER_MAX_TRASL;

                m_strength_arrow_dest_rect =
                    new Microsoft.Xna.Framework.Rectangle(
                        STRENGTH_ARROW_POS_X,
                        STRENGTH_ARROW_POS_Y +
                        (int)(m_strength_arrow_texture.Height * (1 - strengthRatio)),
                        m_strength_arrow_texture.Width,
                        (int)(m_strength_arrow_texture.Height * strengthRatio));

                m_strength_arrow_src_rect = new Microsoft.Xna.Framework.Rectangle(
                        0, (int)(m_strength_arrow_texture.Height * (1 - strengthRatio)),
                        m_strength_arrow_texture.Width,
                        (int)(m_strength_arrow_texture.Height * strengthRatio));
            }//lock
        }//UpdateStrengthRect

        /// <summary>
        /// Runs once per physics step, after the base physics. It moves m_shoot_status forward
        /// through re-aiming, waiting, launch and rolling, and positions the club and arrow to
        /// match.
        /// </summary>
        protected void UpdateShootStatus(long totalElapsedMillisec,
                                         long elapsedMillisec)
        {
            switch (m_shoot_status)
            {
                // Starts re-aiming from the club's current angle and takes the first one-degree
                // step at once; the club is hidden and placed under the ball while
                // CollisionAndPhysics tests each angle.
                case SHOOT_STATUS.START_SEEK_SHOOTER_ROT:
                    m_seek_shooter_count = 0;
                    m_seek_shooter_rot_angle = m_shoot_model.COGRotation;
                    SeekShooterRot();
                    m_shoot_status = SHOOT_STATUS.SEEK_SHOOTER_ROT;

                    m_camera.TargetOffset = -2 * OVERALL_SCALE;

                    m_shoot_model.Visible = false;
                    
                    m_shoot_model.DynamicTranslation =
                        m_sphere.Position -
                        Microsoft.Xna.Framework.Vector3.UnitY * m_sphere.Radius;

                    m_shoot_model.ClubRotation =
                        m_shooter_trasl / (m_shoot_model.StylusBox.Max.Y -
                                           m_shoot_model.StylusBox.Min.Y);

                    m_shootIndicator.Offset =
                        m_shoot_model.DynamicTranslation +
                                          Microsoft.Xna.Framework.Vector3.UnitY * SHOOT_INDICATOR_UP_OFFSET;
                    break;

                case SHOOT_STATUS.WAIT_FOR_SHOOT:
                    m_lastShootPosition = m_sphere.Position;

                    m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    m_shoot_model.Visible = true;

                    // Idle clips on the waiting club: after a started clip the next try comes 2 to
                    // 5 s later, after a failed start 1 to 2 s later. Random.Next excludes the
                    // upper bound.
                    if (totalElapsedMillisec > m_next_anim_tout)
                    {
                        bool result =
                            m_shoot_model.StartRandomClip(false);

                        if (result)
                        {
                            m_next_anim_tout =
                                totalElapsedMillisec + m_rnd.Next(2000, 5000);
                        }//if
                        else
                        {
                            m_next_anim_tout =
                                totalElapsedMillisec + m_rnd.Next(1000, 2000);
                        }//if
                    }//if

                    // The club sits at the ball's bottom, and its drawn back rotation is the
                    // stroke over the club head height; the arrow is raised by
                    // SHOOT_INDICATOR_UP_OFFSET above it.
                    m_shoot_model.DynamicTranslation =
                        m_sphere.Position -
                        Microsoft.Xna.Framework.Vector3.UnitY * m_sphere.Radius;

                    m_shoot_model.ClubRotation =
                        m_shooter_trasl / (m_shoot_model.StylusBox.Max.Y -
                                           m_shoot_model.StylusBox.Min.Y);

                    m_shootIndicator.Offset =
                        m_shoot_model.DynamicTranslation +
                                          Microsoft.Xna.Framework.Vector3.UnitY * SHOOT_INDICATOR_UP_OFFSET;
                    break;

                case SHOOT_STATUS.SHOOTED:

                    lock (m_sphere_collision_lock)
                    {
                        // Launch speed from work equals kinetic energy, v = sqrt(2 * d * F / m),
                        // with d = stroke + SHOOTER_MIN_TRASL. A 0.075 stroke, F 6.73 and mass
                        // 0.07 give sqrt(16.3) ≈ 4.04 along -X, which is then turned by the club's
                        // rotation.
                        m_shoot_speed = -Microsoft.Xna.Framework.Vector3.UnitX *
                                        (float)Math.Sqrt(2 * (m_shooter_trasl +
                                                            SHOOTER_MIN_TRASL) *
                                                            ShootForce /
                                                            m_sphere.Mass);

                        m_shoot_speed =
                            Microsoft.Xna.Framework.Vector3.Transform(
                                m_shoot_speed,
                                m_shoot_model.DynamicRotation);

                        // Switches to RUNNING inside the lock, so the next CollisionAndPhysics
                        // sees the speed and the new state together; the shot counter is raised
                        // after the lock is released.
                        m_shoot_status = SHOOT_STATUS.RUNNING;

                        m_camera.TargetOffset = -0.2F * OVERALL_SCALE;
                       m_shoot_model.Visible = false;

                        m_last_in_position_time = totalElapsedMillisec;

                        m_camera.RotSpeedFact = FOLLOW_CAMERA_ROT_FACT;

                        m_prec_sphere_hold = false;
                    } // lock
					IncNumShoots(1);

                    break;

                case SHOOT_STATUS.RUNNING:
                    bool sphereHold = m_sphere.IsHold;

                    m_shoot_model.Visible = false;
                    
                    // On the frame the ball comes to rest the camera goes back to static rotation
                    // and the far target offset.
                    if (sphereHold && m_prec_sphere_hold == false)
                    {
                        m_camera.RotSpeedFact = STATIC_CAMERA_ROT_FACT;
                        m_camera.TargetOffset = -2 * OVERALL_SCALE;
                    }//if

                    m_prec_sphere_hold = sphereHold;

                    // Re-aiming starts only once IN_POSITION_DELAY (2 s) has passed since the
                    // launch, the camera has settled and the ball is resting. The club first takes
                    // the camera's current angle.
                    if ((totalElapsedMillisec - m_last_in_position_time) >= IN_POSITION_DELAY &&
                        m_camera.IsInPosition && m_sphere.IsHold)
                    {
                        m_shoot_model.COGRotationDirect = m_camera.ActAngle;

                        m_shoot_status = SHOOT_STATUS.START_SEEK_SHOOTER_ROT;
                        m_shootIndicator.DynamicRotation = m_shoot_model.DynamicRotation;
                    }//if
                    break;
            }//switch
            
            m_prev_shoot_status = m_shoot_status;
        }//UpdateShootStatus

        /// <summary>
        /// Hands the pending launch velocity to the base physics and zeroes it in the same lock, so
        /// each stroke applies exactly one impulse; the state update that follows can set a new one
        /// for the next step. The collision checks then decide the re-aim result or keep the
        /// waiting club in contact with the course.
        /// </summary>
        override protected void CollisionAndPhysics(long totalElapsedMillisec,
                                                    long elapsedMillisec)
        {
            lock (m_sphere_collision_lock)
            {
                m_impulses_speed = m_shoot_speed;
                base.CollisionAndPhysics(totalElapsedMillisec, elapsedMillisec);

                m_shoot_speed = Microsoft.Xna.Framework.Vector3.Zero;
            }//lock
            
            UpdateShootStatus(totalElapsedMillisec, elapsedMillisec);

            switch (m_shoot_status)
            {
                case SHOOT_STATUS.SEEK_SHOOTER_ROT:

                    OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE ct =
                            OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE.NONE;
                    // Each trial angle is tested with a fresh hit list; a hit means another
                    // one-degree step, and a free angle ends the search, freezes the ball and
                    // awaits the shot.
                    m_collision_hits.Clear();
                    if (m_shoot_model.DoCheckShoeCollisions(this,
                                        m_collision_hits, elapsedMillisec, ref ct, true))
                    {                       
                        SeekShooterRot();                        
                    }//if
                    else                    
                    {                     
                        m_shoot_status = SHOOT_STATUS.WAIT_FOR_SHOOT;
                        m_sphere.Still = true;
                    }//if
                    break;

                case SHOOT_STATUS.WAIT_FOR_SHOOT:
                    OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE collision_type =
                            OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE.NONE;

                    // The hit list is cleared before each of the two checks, so they do not share
                    // hits.
                    m_collision_hits.Clear();
                    m_shoot_model.DoCheckShoeCollisions(this,
                                        m_collision_hits, elapsedMillisec, ref collision_type, false);

                    m_collision_hits.Clear();
                    m_shoot_model.DoCheckClubCollisions(this,
                                        m_collision_hits, elapsedMillisec, ref collision_type);
                    break;
            }//switch
        }//CollisionAndPhysics

        override protected void OnCollisionsHits(OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE collision_type)
        {            
            base.OnCollisionsHits(collision_type);
            // Leaving the limits during play takes the same OUT_OF_WORLD_START route as the seek giving
            // up, which starts the out-of-bounds animation.
            if (collision_type == OBTANOR.XNA.Level.ModelEx.COLLISION_TYPE.EXTERNAL_LIMITS &&
                Status == STATUS.RUNNING)
            {
                Status = STATUS.OUT_OF_WORLD_START;
            }//if
        }//OnCollisionsHits

        /// <summary>
        /// Creates a bonus model at a mesh position found in the course. Names are tested against
        /// the score prefix first, so a name matching both prefixes becomes a score bonus; names
        /// matching neither are ignored. The constructors receive 200 and -30.
        /// </summary>
        public override void CreateBonusModel(string bonus_name,
                                              Microsoft.Xna.Framework.Vector3 position)
        {
            OBTANOR.XNA.Level.BonusModel bonus;

            if (bonus_name.StartsWith(ScoreBonusMeshNamePrefix))
            {
                bonus = new OBTANOR.XNA.Level.ScoreBonusModel(200, this);

                bonus.Init(m_graphics, m_score_bonus_data, Microsoft.Xna.Framework.Matrix.Identity);
                bonus.DynamicTranslation = position;

                m_bonus_list.Add(bonus);
            }//if
            else if (bonus_name.StartsWith(TimeBonusMeshNamePrefix))
            {
                bonus = new OBTANOR.XNA.Level.TimeBonusModel(-30, this);

                bonus.Init(m_graphics, m_time_bonus_data, Microsoft.Xna.Framework.Matrix.Identity);
                bonus.DynamicTranslation = position;

                m_bonus_list.Add(bonus);
            }//if
        }//CreateBonusModel

        public void IncNumShoots(int delta_shoots)
        {
            // Same lock as NumShoots, so concurrent increments are not lost.
            lock (m_lock)
            {
                m_num_shoots += delta_shoots;
            }//lock
        } //IncNumShoots

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);
        }//Update

        private void SeekShooterRot()
        {
            // Advances by PiOver2 / 90, which is one degree, and wraps into -π..π; the club and
            // the arrow turn to the new trial angle together.
            m_seek_shooter_rot_angle =
                MathHelper.WrapAngle(m_seek_shooter_rot_angle + MathHelper.PiOver2 / 90);

            m_shoot_model.COGRotation = m_seek_shooter_rot_angle;
            m_shootIndicator.DynamicRotation =
                    Microsoft.Xna.Framework.Matrix.CreateRotationY(m_seek_shooter_rot_angle);
            // The counter is compared before it is incremented, so the give-up branch fires on the
            // 362nd step, after slightly more than a full turn without a free angle. Setting
            // OUT_OF_WORLD_START sends the level into the out-of-bounds sequence handled in DoUpdate.
            if (m_seek_shooter_count++ > SEEK_SHOOTER_ROT_STEPS)
            {
                Status = STATUS.OUT_OF_WORLD_START;
            }
        }
    } //MiniGolfLevel
}
