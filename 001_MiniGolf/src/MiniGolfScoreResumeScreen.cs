/*
 * Shows the end-of-stage score breakdown, revealing one line about every half second. Start resets
 * the breakdown, then Update moves through SCORE_PHASE: each scoring phase adds its points to both
 * the stage and the game score, fills its label, stores the following phase in
 * m_score_recovery_phase and enters WAIT_TIMEOUT, which plays the score sound after the delay and
 * resumes. NumShoots, PlayTime, ScoreBonus, ScorePenalty, GameScore and StageData are read during
 * those phases, so they must be set before the breakdown reaches them. The button that started the
 * exit is remembered, and the matching Back or Quit event is raised when the exit transition
 * finishes.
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
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
	class MiniGolfScoreResumeScreen : AnimatedBackgroundScreen
	{
		/// <summary>
		/// Records which button started the exit so OnExited can raise the matching event.
		/// </summary>
		protected enum BUTTONS
		{
			BACK,
			QUIT,
		}

		public delegate void BackEventHandler(object sender, EventArgs e);
        public delegate void QuitEventHandler(object sender, EventArgs e);
        
        
        /// <summary>
        /// Members from SCORE_BONUS to GAME_SCORE give the reveal order; WAIT_TIMEOUT is the pause
        /// between steps, not a step itself.
        /// </summary>
        protected enum SCORE_PHASE
		{
			INIT,
			SCORE_BONUS,
			SAVED_SHOOTS,
			SAVED_TIME,
			STAGE_COMPLETION,
			PENALTY,
			STAGE_SCORE,
            GAME_SCORE,
            END,
			WAIT_TIMEOUT,
		}

		protected readonly Vector2 BACK_BUTTON_POS = new Vector2(Screen.BACK_BUTTON_POS_X, Screen.BUTTON_POS_Y);
		protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(Screen.QUIT_BUTTON_POS_X, Screen.BUTTON_POS_Y);
		protected readonly Vector2 SCORE_PER_BONUS_POS = new Vector2(595.0f, 175.0f);
		protected readonly Vector2 SCORE_PER_SHOOT_POS = new Vector2(595.0f, 235.0f);
		protected readonly Vector2 SCORE_PER_TIME_POS = new Vector2(595.0f, 295.0f);
		protected readonly Vector2 SCORE_PER_STAGE_COMPLETION_POS = new Vector2(595.0f, 350f);
		protected readonly Vector2 SCORE_PER_PENALTY_POS = new Vector2(595.0f, 405.0f);
		protected readonly Vector2 STAGE_SCORE_POS = new Vector2(415f, 510f);
		protected readonly Vector2 GAME_SCORE_POS = new Vector2(890f, 510f );
		protected readonly Color BUTTON_COLOR = Color.White;
		protected readonly Color LABEL_COLOR = Color.Red;

		protected const int FONT_OFFSET_Y = 0;

		protected const string BACKGROUND_TEXTURE_NAME = "score_resume_background";
		/// <summary>
		/// Delay between reveals, compared against Update's totalMillisec.
		/// </summary>
		protected const int PHASE_TRANSITION_TOUT_MSEC  = 500;

		protected BUTTONS m_pressed_button;
		protected MiniGolfThemeStageData m_stage_data;
		protected SpriteFont				m_sprite_font;
		protected OBTANOR.XNA.Screen.Bitmap m_background_bitmap;
		protected OBTANOR.XNA.Screen.Button	m_back_button;
		protected OBTANOR.XNA.Screen.Button	m_quit_button;
		protected OBTANOR.XNA.Screen.Label m_stage_score_label;
		protected OBTANOR.XNA.Screen.Label m_game_score_label;
		protected OBTANOR.XNA.Screen.Label m_score_per_bonus_label;
		protected OBTANOR.XNA.Screen.Label m_score_per_saved_time_label;
		protected OBTANOR.XNA.Screen.Label m_score_per_saved_shoot_label;
		protected OBTANOR.XNA.Screen.Label m_score_per_stage_completion_label;
        protected OBTANOR.XNA.Screen.Label m_score_per_penalty_label;
		protected OBTANOR.XNA.Audio.AudioEffect m_score_audio_effect;
        /// <summary>
        /// Initialised at construction and stamped again by each Start.
        /// </summary>
        protected DateTime m_last_played_time = DateTime.Now;

		/// <summary>
		/// Start resets m_stage_score to zero, but nothing here resets m_game_score, so the phases
		/// add onto whatever value GameScore held.
		/// </summary>
		protected int m_stage_score;
		protected int m_game_score;
		protected int m_score_bonus;
		protected int m_score_penalty;
		protected int m_num_shoots;
		/// <summary>
		/// Milliseconds: SAVED_TIME divides it by 1000 before comparing it with max_time_sec.
		/// </summary>
		protected double m_play_time;
		protected double m_last_phase_time;
		protected SCORE_PHASE m_score_phase;
		/// <summary>
		/// The phase WAIT_TIMEOUT switches to when its delay expires.
		/// </summary>
		protected SCORE_PHASE m_score_recovery_phase;

		/// <summary>
		/// Reaches only the objects already in the list, so it must be set after InitObject has
		/// added the buttons and labels.
		/// </summary>
		public PlayerIndex PlayerIndex
		{
			set
			{
				foreach (IScreenObject o in this.m_screen_object_list)
				{
					o.PlayerIndex = value;
				}
			}
		}

        public DateTime LastPlayedTime
        {
            get { return m_last_played_time; }
        }

		public int NumShoots
		{
			get { return m_num_shoots; }
			set { m_num_shoots = value; }
		}

		public double PlayTime
		{
			get { return m_play_time; }
			set { m_play_time = value; }
		}

		public int ScoreBonus
		{
			get { return m_score_bonus; }
			set { m_score_bonus = value; }
		}

		public int ScorePenalty
		{
			get { return m_score_penalty; }
			set { m_score_penalty = value; }
		}

        public int GameScore
        {
            get { return m_game_score; }
            set { m_game_score = value; }
        }

		/// <summary>
		/// Read-only; it is built up by Update during the scoring phases.
		/// </summary>
		public int StageScore
		{
			get { return m_stage_score; }
		}

		public MiniGolfThemeStageData StageData
		{
			set { m_stage_data = value; }
		}


		public event BackEventHandler Back;
        public event QuitEventHandler Quit;


		public MiniGolfScoreResumeScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager) : base(content_manager, graphics, audio_manager, vibration_manager)
		{
		}


		protected override void SetupDefValues()
		{
			base.SetupDefValues();

			m_music_cue_name = "Music_Title";
			m_transition_effect_type = TRANSITION_EFFECT.WIPE;
			m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_DISSOLVE;
			m_wipe_background_texture_name = "wipe_effect_background";
		}


		/// <summary>
		/// Creates the background, the two buttons and seven labels; the labels start empty and are
		/// filled in one at a time by Update.
		/// </summary>
		protected override void InitObject()
		{
			base.InitObject();

			m_score_audio_effect = new AudioEffect(m_audio_manager, "Bumper");
			m_sprite_font	 = m_content_manager.Load<SpriteFont>("Fonts\\label_normal");
			m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);

			m_screen_object_list.Add(m_background_bitmap);

			
			m_back_button = new OBTANOR.XNA.Screen.Button(m_content_manager, OBTANOR.XNA.Screen.Screen.BACK_BUTTON_TEXTURE, BACK_BUTTON_POS, BUTTON_COLOR, 
				new AudioEffect(m_audio_manager, "Button_Back"));
			
			// Back responds to gamepad B or Escape; Quit, below, responds to the gamepad Back
			// button or Q.
			m_back_button.SelectButton = Buttons.B;
			m_back_button.SelectKey = Keys.Escape;
			m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);
			m_screen_object_list.Add(m_back_button);

			m_quit_button = new OBTANOR.XNA.Screen.Button(m_content_manager, OBTANOR.XNA.Screen.Screen.QUIT_BUTTON_TEXTURE, QUIT_BUTTON_POS, BUTTON_COLOR, 
				new AudioEffect(m_audio_manager, "Button_Quit"));
			m_quit_button.SelectButton = Buttons.Back;
			m_quit_button.SelectKey = Keys.Q;
			m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
			m_screen_object_list.Add(m_quit_button);

			m_stage_score_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", STAGE_SCORE_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_stage_score_label);

			m_game_score_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", GAME_SCORE_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_game_score_label);

			m_score_per_bonus_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", SCORE_PER_BONUS_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_score_per_bonus_label);

            m_score_per_saved_shoot_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", SCORE_PER_SHOOT_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_score_per_saved_shoot_label);

            m_score_per_saved_time_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", SCORE_PER_TIME_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_score_per_saved_time_label);

            m_score_per_stage_completion_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", SCORE_PER_STAGE_COMPLETION_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_score_per_stage_completion_label);

            m_score_per_penalty_label = new OBTANOR.XNA.Screen.Label(m_sprite_font, "", SCORE_PER_PENALTY_POS, LABEL_COLOR);
			m_screen_object_list.Add(m_score_per_penalty_label);
		}


        private void m_quit_button_Selected(object sender, EventArgs e)
        {
			// Quit is honoured only while the screen enters or runs, so a press during the exit
			// cannot replace the button that started it.
			if (m_phase != PHASE.START_ENTER_TRANSITION && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.RUNNING)
			{
				return;
			}
			
			// Stored before starting the exit so OnExited can read it when the transition
			// completes.
			m_pressed_button = BUTTONS.QUIT;
            this.StartExitTransition();
        }


		/// <summary>
		/// Back has no effect until the breakdown reaches END; unlike Quit, it ignores the screen's
		/// transition phase.
		/// </summary>
		private void m_back_button_Selected(object sender, EventArgs e)
		{
			if (m_score_phase != SCORE_PHASE.END)
			{
				return;
			}
			
			m_pressed_button = BUTTONS.BACK;
            this.StartExitTransition();
		}

		/// <summary>
		/// Runs at most one phase per call. With INIT handled at t=1000, WAIT_TIMEOUT holds until
		/// t&gt;=1500, then plays the sound and switches to SCORE_BONUS; the next call scores the
		/// bonus and waits again, so lines appear about 500 ms apart.
		/// </summary>
		public override void Update(long totalMillisec, long elapsedMillisec)
		{
			base.Update(totalMillisec, elapsedMillisec);

			
			switch (m_score_phase)
			{
				
				// The scoring phases do not touch m_last_phase_time, so the time reset here is the
				// base for the next wait.
				case SCORE_PHASE.WAIT_TIMEOUT:
					if (totalMillisec >= (m_last_phase_time + PHASE_TRANSITION_TOUT_MSEC))
					{
						m_score_audio_effect.AddEvent();
						m_score_phase = m_score_recovery_phase;
						m_last_phase_time = totalMillisec;
					}
					
					break;
				
				// The first line appears only after one full delay.
				case SCORE_PHASE.INIT:
					m_last_phase_time = totalMillisec;
					m_score_recovery_phase = SCORE_PHASE.SCORE_BONUS;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;

				// The bonus is added unchanged to both totals.
				case SCORE_PHASE.SCORE_BONUS:
					int bonus_score = 0;

					bonus_score = m_score_bonus;
					m_game_score += bonus_score;
					m_stage_score += bonus_score;
					m_score_per_bonus_label.Text = bonus_score.ToString("N0");
					m_score_recovery_phase = SCORE_PHASE.SAVED_SHOOTS;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;
					
				// Example: max_shoots 5 and 3 shots used give 2 saved; with score_per_shoot 100
				// that is 200, shown as "2 x 100 = 200". Using max_shoots or more gives 0, never a
				// negative count.
				case SCORE_PHASE.SAVED_SHOOTS:
					int num_saved_shoots = 0, saved_shoot_score = 0;

					// Calcolo i punti per eventuali shoot risparmiati
					if (m_num_shoots < m_stage_data.max_shoots)
					{
						num_saved_shoots = m_stage_data.max_shoots - m_num_shoots;
					}
					
					saved_shoot_score = num_saved_shoots * m_stage_data.score_per_shoot;
					m_game_score += saved_shoot_score;
					m_stage_score += saved_shoot_score;
					m_score_per_saved_shoot_label.Text = String.Format("{0} x {1} = {2}", 
						num_saved_shoots.ToString("N0"), m_stage_data.score_per_shoot.ToString("N0"), saved_shoot_score.ToString("N0"));
					m_score_recovery_phase = SCORE_PHASE.SAVED_TIME;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;
				
                // Example: PlayTime 45500 ms is 45.5 s; with max_time_sec 60 the cast truncates
                // 14.5 to 14, and with score_per_time 10 the label reads "14 s x 10 = 140". Play
                // time at or above the limit gives 0.
                case SCORE_PHASE.SAVED_TIME:
					int saved_time = 0, saved_time_score = 0;

					// Calcolo i punti per eventuali tempi risparmiati
					if (m_play_time/1000.0 < m_stage_data.max_time_sec)
					{
						saved_time = (int)(m_stage_data.max_time_sec - m_play_time/1000.0);
					}
					
					saved_time_score = saved_time * m_stage_data.score_per_time;

					m_game_score += saved_time_score;
					m_stage_score += saved_time_score;
					m_score_per_saved_time_label.Text = String.Format("{0} s x {1} = {2}", 
						saved_time.ToString("N0"), m_stage_data.score_per_time.ToString("N0"), saved_time_score.ToString("N0"));
					m_score_recovery_phase = SCORE_PHASE.STAGE_COMPLETION;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;

				// A fixed reward for finishing the stage, taken from the stage data.
				case SCORE_PHASE.STAGE_COMPLETION:
					int completion_stage_score = 0;
					
					// Calcolo il punteggio per il completamento
					completion_stage_score = m_stage_data.score_per_stage;

					m_game_score += completion_stage_score;
					m_stage_score += completion_stage_score;
					m_score_per_stage_completion_label.Text = completion_stage_score.ToString("N0");
					m_score_recovery_phase = SCORE_PHASE.PENALTY;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;

				// The penalty is added, not subtracted, so it lowers the totals only when
				// ScorePenalty holds a negative value.
				case SCORE_PHASE.PENALTY:
					int penalty_score = 0;
					
					// Calcolo il punteggio mancato per penalittà
					penalty_score = m_score_penalty;

					m_game_score += penalty_score;
					m_stage_score += penalty_score;
					m_score_per_penalty_label.Text = penalty_score.ToString("N0");
					m_score_recovery_phase = SCORE_PHASE.STAGE_SCORE;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;
				
				// The stage total is shown only after every component has been added to it.
				case SCORE_PHASE.STAGE_SCORE:
                    m_stage_score_label.Text = m_stage_score.ToString("N0");
					m_score_recovery_phase = SCORE_PHASE.GAME_SCORE;
					m_score_phase = SCORE_PHASE.WAIT_TIMEOUT;
					break;

                // Goes straight to END with no wait and no sound; END has no case, so later calls
                // leave the phase and the labels unchanged.
                case SCORE_PHASE.GAME_SCORE:
                    m_game_score_label.Text = m_game_score.ToString("N0");
                    m_score_phase = SCORE_PHASE.END;
                    break;
			}
		}


		/// <summary>
		/// Resets the phase, the stage score and every label so a reused screen starts a fresh
		/// breakdown; the game score is left as set.
		/// </summary>
		public override void Start()
		{
			base.Start();

            m_last_played_time = DateTime.Now;
			m_score_phase = SCORE_PHASE.INIT;
		   
			m_stage_score = 0;
			m_stage_score_label.Text = "";
			m_game_score_label.Text = "";
			m_score_per_bonus_label.Text = "";
			m_score_per_saved_shoot_label.Text = "";
			m_score_per_saved_time_label.Text = "";
			m_score_per_stage_completion_label.Text = "";
			m_score_per_penalty_label.Text = "";
		}


		/// <summary>
		/// Runs once the exit transition has finished and raises Back or Quit according to
		/// m_pressed_button; any value outside BUTTONS throws.
		/// </summary>
		protected override void OnExited()
		{
			base.OnExited();
			
			switch (m_pressed_button)
			{
				case BUTTONS.BACK:
					OnBack();
					break;
				
				case BUTTONS.QUIT:
					OnQuit();
					break;

				default:
					throw new Exception("Unhandled MiniGolfGame.BUTTONS :" + m_pressed_button);
			}
		}


		protected virtual void OnBack()
		{
			if (Back != null)
			{
				Back(this, new EventArgs());
			}
		}


        protected virtual void OnQuit()
        {
            if (Quit != null)
            {
                Quit(this, new EventArgs());
            }
        }

	}
}
