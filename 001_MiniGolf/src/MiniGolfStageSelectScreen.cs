/*
 * Runs the stage select screen. It builds a background, three buttons, a theme menu, a stage
 * slider, score and time labels and a thumbnail. It then fills the labels from saved progress for
 * the whole game, the current theme and the current stage. A theme change refreshes theme data and
 * then stage data, and a slider move refreshes stage data. Both paths share m_curr_stage_index,
 * which SetupThemeData and SetupStageData may pull back. Start reads the game data and saved data,
 * so both must be set before it; a button press records itself and starts the exit transition,
 * after which OnExited raises StartStage, Back or Quit.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
    class MiniGolfStageSelectScreen : AnimatedBackgroundScreen
    {
        #region Fields

        #region Positions

        protected readonly Vector2 ACCEPT_BUTTON_POS = new Vector2(ACCEPT_BUTTON_POS_X, BUTTON_POS_Y);
        protected readonly Vector2 BACK_BUTTON_POS = new Vector2(BACK_BUTTON_POS_X, BUTTON_POS_Y);
        protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(QUIT_BUTTON_POS_X, BUTTON_POS_Y);

        protected readonly Vector2 GAME_SCORE_POS = new Vector2(475.0f, 77.0f);
        protected readonly Vector2 GAME_TIME_POS = new Vector2(810.0f, 77.0f);
        protected readonly Vector2 THEME_NAME_POS = new Vector2(470.0f, 135.0f);
        protected readonly Vector2 THEME_SCORE_POS = new Vector2(650.0f, 190.0f);
        protected readonly Vector2 THEME_TIME_POS = new Vector2(650.0f, 255.0f);
        protected readonly Vector2 STAGE_SCORE_POS = new Vector2(570.0f, 415.0f);
        protected readonly Vector2 STAGE_TIME_POS = new Vector2(570.0f, 483.0f);
        protected readonly Vector2 STAGE_SHOOTS_POS = new Vector2(570.0f, 540.0f);
        protected readonly Vector2 STAGE_THUMB_POS = new Vector2(830.0f, 420.0f);

        #endregion

        #region Rectangles

        protected readonly Rectangle STAGE_SELECT_SLIDER_RECT = new Rectangle(680, 340, 420, 30);
        protected readonly Rectangle STAGE_SELECT_SLIDER_CURSOR_RECT = new Rectangle(680, 333, 420, 40);
        protected readonly Rectangle THEME_MENU_DRAW_RECT = new Rectangle(128, 160, 332, 395); 

        #endregion

        #region Font offsets

        protected const int FONT_OFFSET_Y = 0;

        #endregion

        #region Texture Names

        protected const string BACKGROUND_TEXTURE_NAME = "stage_select_background";
        protected const string SLIDER_CURSOR_TEXTURE_NAME = "focused_cursor_slider";
        protected const string STAGE_SELECT_SLIDER_TEXTURE_NAME = "stage_select_slider";
        protected const string EMPTY_STAGE_THUMB_NAME = "empty_stage_thumb";

        #endregion

        #region Colors

        protected readonly Color BUTTON_COLOR = Color.White;
        protected readonly Color LABEL_COLOR = Color.Red;

        #endregion

        /// <summary>
        /// Remembers which button began the exit transition, because the matching event is raised
        /// only later, in OnExited, once the transition has finished.
        /// </summary>
        protected BUTTONS m_pressed_button;

        protected MiniGolfGameData m_game_data;
        protected MiniGolfSavedGameData m_saved_game_data;

        /// <summary>
        /// Index into the current theme's stage_list. The slider sets it, SetupThemeData clamps it
        /// to the stage count, and SetupStageData may move it back to the last reachable stage.
        /// </summary>
        int m_curr_stage_index;

        #region Widgets

        protected SpriteFont m_sprite_font;
        protected Bitmap m_background_bitmap;
        protected Button m_accept_button;
        protected Button m_back_button;
        protected Button m_quit_button;

        protected ThemeSelectMenu m_theme_select_menu;
        protected Label m_game_score_label;
        protected Label m_game_time_label;
        protected Label m_theme_name_label;
        protected Label m_theme_score_label;
        protected Label m_theme_time_label;
        protected Label m_stage_score_label;
        protected Label m_stage_time_label;
        protected Label m_stage_shoots_label;
        protected Bitmap m_stageThumbBitmap;
        protected Slider m_stage_select_slider;

        #endregion

        #region Properties

        public int CurrThemeIndex
        {
            get { return m_theme_select_menu.CurrThemeIndex; }
            set { m_theme_select_menu.CurrThemeIndex = value; }
        }

        public int CurrStageIndex
        {
            get { return m_curr_stage_index; }
            set { m_curr_stage_index = value; }
        }

        protected MiniGolfThemeData CurrThemeData
        {
            get { return m_theme_select_menu.CurrThemeData; }
        }

        /// <summary>
        /// Indexes stage_list directly, so it relies on m_curr_stage_index having been clamped by
        /// SetupThemeData first.
        /// </summary>
        protected MiniGolfThemeStageData CurrThemeStageData
        {
            get { return CurrThemeData.stage_list[m_curr_stage_index]; }
        }

        /// <summary>
        /// Also forwards the value to the theme menu, so it can only be set once InitObject has
        /// created m_theme_select_menu.
        /// </summary>
        public MiniGolfGameData GameData
        {
            set
            {
                m_game_data = value;
                m_theme_select_menu.GameData = value;
            }
        }

        public MiniGolfSavedGameData SavedGameData
        {
            set { m_saved_game_data = value; }
        }

        /// <summary>
        /// Applies the player index to the objects that are in m_screen_object_list at the moment
        /// it is set; objects added afterwards keep their own value.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            set
            {
                foreach (IScreenObject obj in m_screen_object_list)
                {
                    obj.PlayerIndex = value;
                }
            }
        }

        #endregion

        #endregion

        #region Enums

        protected enum BUTTONS
        {
            START_STAGE,
            BACK,
            QUIT,
        }

        #endregion

        #region Initialize

        public MiniGolfStageSelectScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager) : base(content_manager, graphics, audio_manager, vibration_manager) { }

        /// <summary>
        /// Sets the title music and a dissolve wipe as the transition into and out of this screen.
        /// </summary>
        protected override void SetupDefValues()
        {
            base.SetupDefValues();

            m_music_cue_name = "Music_Title";
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;

            m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_DISSOLVE;
            m_wipe_background_texture_name = "wipe_effect_background";
        }

        /// <summary>
        /// Creates every widget, subscribes the handlers and adds each one to m_screen_object_list.
        /// The labels start with dash placeholders, which Start replaces with saved values.
        /// </summary>
        protected override void InitObject()
        {
            base.InitObject();

            m_sprite_font = m_content_manager.Load<SpriteFont>("Fonts\\label_normal");

            m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);
            m_screen_object_list.Add(m_background_bitmap);

            m_accept_button = new Button(m_content_manager, SELECT_BUTTON_TEXTURE, ACCEPT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager, "Button_Accept"));
            // The accept button answers to the A button on a gamepad or to Enter on a keyboard;
            // back uses B or Escape, and quit uses Back or Q.
            m_accept_button.SelectButton = Buttons.A;
            m_accept_button.SelectKey = Keys.Enter;
            m_accept_button.Selected += new Widget.SelectedEventHandler(m_accept_button_Selected);
            m_screen_object_list.Add(m_accept_button);

            m_back_button = new Button(m_content_manager, BACK_BUTTON_TEXTURE, BACK_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager, "Button_Back"));
            m_back_button.SelectButton = Buttons.B;
            m_back_button.SelectKey = Keys.Escape;
            m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);
            m_screen_object_list.Add(m_back_button);

            m_quit_button = new Button(m_content_manager, QUIT_BUTTON_TEXTURE, QUIT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager, "Button_Quit"));
            m_quit_button.SelectButton = Buttons.Back;
            m_quit_button.SelectKey = Keys.Q;
            m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
            m_screen_object_list.Add(m_quit_button);

            m_game_score_label = new Label(m_sprite_font, "------", GAME_SCORE_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_score_label);

            m_game_time_label = new Label(m_sprite_font, "------", GAME_TIME_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_time_label);

            m_theme_select_menu = new ThemeSelectMenu(m_content_manager, m_graphics, m_audio_manager, THEME_MENU_DRAW_RECT);
            m_theme_select_menu.ThemeIndexChanged += new ThemeSelectMenu.ThemeIndexChangedEventHandler(m_theme_select_menu_ThemeIndexChanged);
            m_screen_object_list.Add(m_theme_select_menu);


            m_theme_name_label = new Label(m_sprite_font, "----------", THEME_NAME_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_theme_name_label);

            m_theme_score_label = new Label(m_sprite_font, "------", THEME_SCORE_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_theme_score_label);

            m_theme_time_label = new Label(m_sprite_font, "--:--:--", THEME_TIME_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_theme_time_label);

            m_stage_score_label = new Label(m_sprite_font, "------", STAGE_SCORE_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_stage_score_label);

            m_stage_time_label = new Label(m_sprite_font, "--:--:--", STAGE_TIME_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_stage_time_label);

            m_stage_shoots_label = new Label(m_sprite_font, "--:--:--", STAGE_SHOOTS_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_stage_shoots_label);

            m_stage_select_slider = new Slider(m_content_manager,
                STAGE_SELECT_SLIDER_TEXTURE_NAME, STAGE_SELECT_SLIDER_TEXTURE_NAME, 
                SLIDER_CURSOR_TEXTURE_NAME, SLIDER_CURSOR_TEXTURE_NAME, 
                STAGE_SELECT_SLIDER_RECT, STAGE_SELECT_SLIDER_CURSOR_RECT, 
                null, new AudioEffect(m_audio_manager, "Slider_Select"));
            m_stage_select_slider.ValueChanged += new Slider.ValueChangedEventHandler(m_stage_select_slider_ValueChanged);
            m_screen_object_list.Add(m_stage_select_slider);

            m_stageThumbBitmap = new Bitmap(m_content_manager, EMPTY_STAGE_THUMB_NAME, STAGE_THUMB_POS, Color.White);
            m_screen_object_list.Add(m_stageThumbBitmap);

            // The slider starts with a zero range and no steps. SetupThemeData later sets its
            // maximum and step count to the number of stages in the theme.
            m_stage_select_slider.Value = 0.0f;
            m_stage_select_slider.MinValue = 0.0f;
            m_stage_select_slider.MaxValue = 0.0f;
            m_stage_select_slider.NumSteps = 0;
            m_stage_select_slider.ActStep = 0;
        }

        void m_quit_button_Selected(object sender, EventArgs e)
        {
            // Presses count only while the screen is running or entering. During the exit
            // transition a second press is ignored, so it cannot overwrite m_pressed_button or
            // start the exit again.
            if (m_phase == PHASE.RUNNING || m_phase == PHASE.START_ENTER_TRANSITION || m_phase == PHASE.ENTER_TRANSITION)
            {
                m_pressed_button = BUTTONS.QUIT;
                StartExitTransition();
            }
        }

        /// <summary>
        /// The order matters: SetupThemeData clamps the stage index to the new theme's stage count
        /// before SetupStageData uses that index.
        /// </summary>
        void m_theme_select_menu_ThemeIndexChanged(object sender, ThemeSelectMenu.ThemeIndexChangedEventArgs e)
        {
            SetupThemeData();
            SetupStageData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The theme menu is started before the Setup calls, because they read CurrThemeData from
        /// it.
        /// </summary>
        public override void Start()
        {
            base.Start();

            m_theme_select_menu.Start();

            SetupGameData();
            SetupThemeData();
            SetupStageData();
        }

        /// <summary>
        /// The slider's current step becomes the stage index. SetupStageData may then lower it and
        /// writes the result back to ActStep.
        /// </summary>
        void m_stage_select_slider_ValueChanged(object sender, EventArgs e)
        {
            m_curr_stage_index = m_stage_select_slider.ActStep;
            SetupStageData();
        }

        void SetupGameData()
        {
            // "N0" adds group separators and no decimals, for example 12345 becomes "12,345" under
            // an English culture. TimeSpan.FromSeconds(3725) prints as "01:02:05".
            m_game_score_label.Text = m_saved_game_data.TotalGameScore.ToString("N0");
            m_game_time_label.Text = System.TimeSpan.FromSeconds(m_saved_game_data.TotalGameTime).ToString();
        }

        void SetupThemeData()
        {
            // Keeps the stage index inside the new theme. For example, index 5 in a theme with 3
            // stages becomes 2; a theme with no stages would give -1.
            if (m_curr_stage_index >= CurrThemeData.stage_list.Count)
            {
                m_curr_stage_index = CurrThemeData.stage_list.Count - 1;
            }

            m_stage_select_slider.MaxValue = CurrThemeData.stage_list.Count;
            m_stage_select_slider.NumSteps = CurrThemeData.stage_list.Count;

            m_theme_name_label.Text = CurrThemeData.name;

            // A negative result is treated as "no saved data for this theme", which shows the
            // placeholders.
            int theme_index = m_saved_game_data.FindSavedThemeData(CurrThemeData.id);
            if (theme_index < 0)
            {
                m_theme_score_label.Text = "------";
                m_theme_time_label.Text = "--:--:--";
            }
            else
            {
                int theme_score = 0;
                int theme_time = 0;
                // The theme totals are the sums of score and played time over every saved stage of
                // the theme.
                for (int i=0; i < m_saved_game_data.theme_list[theme_index].stage_list.Count; i++)
                {
                    theme_score += m_saved_game_data.theme_list[theme_index].stage_list[i].score;
                    theme_time += m_saved_game_data.theme_list[theme_index].stage_list[i].played_time_sec;
                }
                m_theme_score_label.Text = theme_score.ToString("N0");
                m_theme_time_label.Text = System.TimeSpan.FromSeconds(theme_time).ToString();
            }
        }

        /// <summary>
        /// Shows the saved result of the current stage and keeps the selection on a reachable
        /// stage. A stage counts as reachable if it has saved data, if the stage before it has
        /// saved data, or if it is stage 0.
        /// </summary>
        void SetupStageData()
        {
            int theme_index = m_saved_game_data.FindSavedThemeData(CurrThemeData.id);
            int stage_index = -1;

            if (theme_index >= 0)
            {
                // The walk-back works like this. Suppose only stages 0 and 1 are saved and the
                // index is 4. Stage 4 and stage 3 are both unsaved, so the index drops to 3.
                // Stages 3 and 2 are unsaved, so it drops to 2. Stage 2 is unsaved but stage 1 is
                // saved, so it stops at 2.
                while (true)
                {
                    // stage_index is looked up again on every pass, so after the loop it belongs
                    // to the stage the index finally rests on.
                    stage_index = m_saved_game_data.FindSavedStageData(theme_index, CurrThemeStageData.id);

                    int prev_stage_index = m_curr_stage_index - 1;
                    if (prev_stage_index < 0) { break; }

                    int prev_stage_saved_index = m_saved_game_data.FindSavedStageData(theme_index, CurrThemeData.stage_list[prev_stage_index].id);
                    if ((stage_index >= 0) || (prev_stage_saved_index >= 0)) { break; }
                    m_curr_stage_index--;
                }
            }
            else
            {
                // With no saved data for the theme, only the first stage is offered, and
                // stage_index stays -1 so the stage labels show placeholders.
                m_curr_stage_index = 0;
            }

            if (stage_index < 0)
            {
                m_stage_score_label.Text = "------";
                m_stage_time_label.Text = "--:--:--";
                m_stage_shoots_label.Text = "--:--:--";
            }
            else
            {
                // theme_index and stage_index point into the saved-data lists, which are separate
                // from the theme definition lists in CurrThemeData.
                int stage_score = m_saved_game_data.theme_list[theme_index].stage_list[stage_index].score;
                m_stage_score_label.Text = stage_score.ToString("N0");

                int stage_time = m_saved_game_data.theme_list[theme_index].stage_list[stage_index].played_time_sec;
                m_stage_time_label.Text = System.TimeSpan.FromSeconds(stage_time).ToString();

                m_stage_shoots_label.Text = m_saved_game_data.theme_list[theme_index].stage_list[stage_index].shoots_num.ToString();
            }

            string thumb_name = GetStageThumbName(CurrThemeData.id, CurrThemeData.stage_list[m_curr_stage_index].id);
            // An empty name, whether because no stage was found or because the stage has no
            // thumbnail, falls back to the empty-stage image.
            m_stageThumbBitmap.TextureName = (thumb_name.Length != 0) ? thumb_name : EMPTY_STAGE_THUMB_NAME;

            // Writing the possibly lowered index back keeps the slider in step with the stage
            // actually shown.
            m_stage_select_slider.ActStep = m_curr_stage_index;
        }

        /// <summary>
        /// Searches the game data for the theme and stage ids and returns the first matching
        /// stage's thumb_name, or an empty string if there is none. If a theme with that id lacks
        /// the stage, the search goes on to any later theme with the same id.
        /// </summary>
        string GetStageThumbName(string themeId, string stageId)
        {
            foreach (MiniGolfThemeData theme in m_game_data.theme_list)
            {
                if (theme.id == themeId)
                {
                    foreach (MiniGolfThemeStageData stage in theme.stage_list)
                    {
                        if (stage.id == stageId)
                        {
                            return stage.thumb_name;
                        }
                    }
                }
            }

            return "";
        }

        void m_back_button_Selected(object sender, EventArgs e)
        {
            if (m_phase == PHASE.RUNNING || m_phase == PHASE.START_ENTER_TRANSITION || m_phase == PHASE.ENTER_TRANSITION)
            {
                m_pressed_button = BUTTONS.BACK;
                StartExitTransition();
            }
        }

        void m_accept_button_Selected(object sender, EventArgs e)
        {
            if (m_phase == PHASE.RUNNING || m_phase == PHASE.START_ENTER_TRANSITION || m_phase == PHASE.ENTER_TRANSITION)
            {
                m_pressed_button = BUTTONS.START_STAGE;
                StartExitTransition();
            }
        }

        /// <summary>
        /// Runs after the exit transition ends and turns the recorded button into its event. Any
        /// value outside the three enum members throws.
        /// </summary>
        protected override void OnExited()
        {
            base.OnExited();

            switch (m_pressed_button)
            {
                case BUTTONS.START_STAGE:
                    OnStartStage();
                    break;
                case BUTTONS.BACK:
                    OnBack();
                    break;
                case BUTTONS.QUIT:
                    OnQuit(); 
                    break;
                default: 
                    throw new System.Exception("Unhandled MiniGolfGame.BUTTONS :" + m_pressed_button);
            }
        }

        #endregion

        #region Event

        #region StartStage Event

        public delegate void StartStageEventHandler(object sender, EventArgs e);
        public event StartStageEventHandler StartStage;
        /// <summary>
        /// Raises StartStage with fresh EventArgs if anyone has subscribed; OnBack and OnQuit
        /// follow the same pattern for their events.
        /// </summary>
        protected virtual void OnStartStage()
        {
            if (StartStage != null) { StartStage(this, new EventArgs()); }
        }

        #endregion

        #region Back Event

        public delegate void BackEventHandler(object sender, EventArgs e);
        public event BackEventHandler Back;
        protected virtual void OnBack()
        {
            if (Back != null) { Back(this, new EventArgs()); }
        }

        #endregion

        #region Quit Event

        public delegate void QuitEventHandler(object sender, EventArgs e);
        public event QuitEventHandler Quit;
        protected virtual void OnQuit()
        {
            if (Quit != null) { Quit(this, new EventArgs()); }
        }

        #endregion
        #endregion
    }
}
