/*
 * Screen that lists saved-game slots in a GameSelectMenu and shows the selected slot's score, play
 * time, completion and last-save time in four labels. It offers select, back, quit and delete
 * buttons. Select, back and quit only record the pressed button and start the exit transition;
 * OnExited later turns that record into the GameSelected, Back or Quit event. Delete opens an
 * asynchronous Guide confirmation box, which Update polls through m_pagePhase, deleting the file
 * and rebuilding the menu when the player confirms. The menu's GameChanged event keeps the labels
 * in step with the highlighted slot.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;

namespace MiniGolf
{
    /// <summary>
    /// This screen is the initial screen when the game starts. Menu allows
    /// players of a Mini golf game to select a game to play or delete.
    /// </summary>
    class MiniGolfGameSelectScreen : AnimatedBackgroundScreen
    {
        #region Variables

        /// <summary>
        /// NORMAL accepts input. WAIT_GAME_DELETE_ASW waits on the delete confirmation box and
        /// SHOW_EXCEPTION waits on the deletion error box, both through m_result.
        /// </summary>
        protected enum PAGE_PHASE { NORMAL, WAIT_GAME_DELETE_ASW, SHOW_EXCEPTION };
        protected enum BUTTONS { DELETE_STAGE, SELECT, BACK, QUIT };

        // Fields

        protected const int FONT_OFFSET_Y = 0;
        protected const string BACKGROUND_TEXTURE_NAME = "game_select_background";

        /// <summary>
        /// Kept so that the message boxes and a rebuilt menu serve the same player that the
        /// PlayerIndex setter gave to every screen object.
        /// </summary>
        private PlayerIndex m_playerIndex;
        /// <summary>
        /// Async handle of whichever Guide message box is open. Update polls IsCompleted on it only
        /// in the two waiting phases.
        /// </summary>
        protected IAsyncResult m_result;

        protected PAGE_PHASE m_pagePhase;
        /// <summary>
        /// Written by the button handlers and read by OnExited once the exit transition ends.
        /// </summary>
        protected BUTTONS m_pressed_button;

        // Referenced Objects

        protected MiniGolfGameData m_game_data;

        protected SpriteFont m_sprite_font;

        protected Bitmap m_background_bitmap;
        protected Button m_delete_button;
        protected Button m_accept_button;
        protected Button m_back_button;
        protected Button m_quit_button;

        protected GameSelectMenu m_game_select_menu;

        protected Label m_game_score_label;
        protected Label m_game_time_label;
        protected Label m_game_completion_label;
        protected Label m_game_last_saved_label;

        // Constants

        protected readonly Vector2 DELETE_BUTTON_POS = new Vector2(Screen.DELETE_BUTTON_POS_X, Screen.BUTTON_POS_Y);
        protected readonly Vector2 ACCEPT_BUTTON_POS = new Vector2(Screen.ACCEPT_BUTTON_POS_X, Screen.BUTTON_POS_Y);
        protected readonly Vector2 BACK_BUTTON_POS = new Vector2(Screen.BACK_BUTTON_POS_X, Screen.BUTTON_POS_Y);
        protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(Screen.QUIT_BUTTON_POS_X, Screen.BUTTON_POS_Y);

        protected readonly Vector2 GAME_SCORE_POS = new Vector2(750, 210);
        protected readonly Vector2 GAME_TIME_POS = new Vector2(750, 270);
        protected readonly Vector2 GAME_LAST_SAVED_POS = new Vector2(750, 330);
        /// <summary>
        /// The labels sit at x = 750, to the right of the menu rectangle below, which spans x 128
        /// to 460 and y 90 to 580.
        /// </summary>
        protected readonly Vector2 GAME_COMPLETION_POS = new Vector2(750, 410);

        protected readonly Rectangle GAME_MENU_DRAW_RECT = new Rectangle(128, 90, 332, 490);

        protected readonly Color BUTTON_COLOR = Color.White;
        protected readonly Color LABEL_COLOR = Color.Red;

        /// <summary>
        /// Taken by Draw and by the menu replacement in Update, so a draw holding it never sees the
        /// old menu removed while the new one is not yet added.
        /// </summary>
        protected object m_drawLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// These members forward to m_game_select_menu, which exists only after InitObject, so they
        /// need InitObject to have run.
        /// </summary>
        public int CurrSavedGameIndex
        {
            get { return m_game_select_menu.CurrSavedGameIndex; }
            set { m_game_select_menu.CurrSavedGameIndex = value; }
        }

        public MiniGolfSavedGameData CurrSavedGameData
        {
            get { return m_game_select_menu.CurrSavedGameData; }
        }

        public string CurrSavedGameFilename
        {
            get { return m_game_select_menu.CurrSavedGameFilename; }
        }

        public MiniGolfGameData GameData { set { m_game_data = value; } }

        /// <summary>
        /// Copies the index to every object already in m_screen_object_list. A menu created later
        /// must be given the index by hand, as the rebuild in Update does.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            set
            {
                m_playerIndex = value;
                foreach (IScreenObject screenObject in m_screen_object_list)
                    screenObject.PlayerIndex = value;
            }
        }

        /// <summary>
        /// Handed straight to the menu. The rebuild in Update reads it back to carry it over to the
        /// new menu.
        /// </summary>
        public StorageContainer StorageContainer
        {
            set { m_game_select_menu.StorageContainer = value; }
        }

        #endregion

        #region Methods

        #region Constructor
        // Public Methods 

        public MiniGolfGameSelectScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, OBTANOR.XNA.Vibration.VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager, vibration_manager)
        {
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Base defaults are set first, so title music and a spiral wipe transition overwrite them.
        /// </summary>
        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            m_music_cue_name = "Music_Title";
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;
            m_wipe_effect_type = WIPE_EFFECT_TYPE.WIPE_SPIRAL;
            m_wipe_background_texture_name = "wipe_effect_background";
        }

        protected override void InitObject()
        {
            base.InitObject();

            // Objects are added to m_screen_object_list from the background first to the menu
            // last, which is the order the PlayerIndex setter walks.
            m_sprite_font = m_content_manager.Load<SpriteFont>("Fonts\\label_normal");

            m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);
            m_screen_object_list.Add(m_background_bitmap);

            // Each button maps one gamepad button and one key: X and X delete, A and Enter select,
            // B and Escape go back, Back and Q quit. All four handlers share the same input guard.
            m_delete_button = new Button(m_content_manager, DELETE_BUTTON_TEXTURE, DELETE_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager, "Button_Delete"));
            m_delete_button.SelectButton = Buttons.X;
            m_delete_button.SelectKey = Keys.X;
            m_delete_button.Selected += new Widget.SelectedEventHandler(m_delete_button_Selected);
            m_screen_object_list.Add(m_delete_button);

            m_accept_button = new Button(m_content_manager, SELECT_BUTTON_TEXTURE, ACCEPT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager, "Button_Accept"));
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

            // Labels start with the "------" placeholder that SetupSavedGameData also shows for an
            // unused slot.
            m_game_score_label = new Label(m_sprite_font, "------", GAME_SCORE_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_score_label);
            m_game_time_label = new Label(m_sprite_font, "------", GAME_TIME_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_time_label);
            m_game_completion_label = new Label(m_sprite_font, "------", GAME_COMPLETION_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_completion_label);
            m_game_last_saved_label = new Label(m_sprite_font, "------", GAME_LAST_SAVED_POS, LABEL_COLOR);
            m_screen_object_list.Add(m_game_last_saved_label);

            m_game_select_menu = new GameSelectMenu(m_content_manager, m_graphics, m_audio_manager, GAME_MENU_DRAW_RECT);
            // Subscribed before the menu joins the screen list, so every slot change updates the
            // labels.
            m_game_select_menu.GameChanged += new GameSelectMenu.GameChangedEventHandler(m_game_select_menu_GameChanged);
            m_screen_object_list.Add(m_game_select_menu);
        }

        public override void Draw(long totalMillisec, long elapsedMillisec)
        {
            // Draw runs under m_drawLock so it cannot overlap the menu rebuild in Update.
            lock (m_drawLock)
                base.Draw(totalMillisec, elapsedMillisec);
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            switch (m_pagePhase)
            {
                case PAGE_PHASE.WAIT_GAME_DELETE_ASW:
                    // The Guide box does not block, so Update checks it each frame and does
                    // nothing until the player answers.
                    if (m_result.IsCompleted)
                    {
                        // The phase returns to NORMAL and the menu, stopped when the box opened,
                        // resumes before the answer is read, so input comes back whichever button
                        // was chosen.
                        m_pagePhase = MiniGolfGameSelectScreen.PAGE_PHASE.NORMAL;
                        m_game_select_menu.Continue();

                        // Any failure while reading the answer is caught by the empty catch below.
                        // The phase is already NORMAL, so the screen carries on with nothing
                        // deleted.
                        try
                        {
                            // EndShowMessageBox gives the index of the chosen button, or null if
                            // the box was dismissed. Index 0 is "Ok" in the {"Ok", "Cancel"}
                            // array, so only Ok deletes.
                            int? asw = Guide.EndShowMessageBox(m_result);

                            if (asw != null && asw == 0)
                            {
                                // remove saved game data.

                                try
                                {
                                    lock (m_drawLock)
                                    {
                                        // Deletes the file of the slot that was highlighted when
                                        // the box opened, since the menu was stopped in the
                                        // meantime.
                                        File.Delete(CurrSavedGameFilename);

                                        // initialize game menu
                                        m_game_select_menu.Stop();
                                        // The menu is replaced, not refreshed. The old one is
                                        // stopped and disposed and its storage container kept; a
                                        // new menu gets the same container and player index, is
                                        // loaded and started, and is put back in the list.
                                        m_game_select_menu.Dispose();
                                        StorageContainer tmpContainer = m_game_select_menu.StorageContainer;

                                        m_screen_object_list.Remove(m_game_select_menu);
                                        m_game_select_menu = new GameSelectMenu(m_content_manager, m_graphics, m_audio_manager, GAME_MENU_DRAW_RECT);

                                        m_game_select_menu.StorageContainer = tmpContainer;
                                        m_game_select_menu.PlayerIndex = m_playerIndex;
                                        // The handler is attached before LoadContent, so the first
                                        // selection of the new menu refreshes the labels.
                                        m_game_select_menu.GameChanged += new GameSelectMenu.GameChangedEventHandler(m_game_select_menu_GameChanged);
                                        m_game_select_menu.LoadContent();
                                        m_game_select_menu.Start();

                                        m_screen_object_list.Add(m_game_select_menu);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    // The error box is polled in SHOW_EXCEPTION; input comes back
                                    // once it closes.
                                    m_result = Guide.BeginShowMessageBox(m_playerIndex, "File deletion error",
                                        String.Format("An exception occurred while deleting the saved game file.\n{0}", e.Message), new string[] { "Exit" }, 0, MessageBoxIcon.Error, null, null);
                                    // A deletion error moves to SHOW_EXCEPTION; the menu was
                                    // already continued above.
                                    m_pagePhase = MiniGolfGameSelectScreen.PAGE_PHASE.SHOW_EXCEPTION;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;

                case PAGE_PHASE.SHOW_EXCEPTION:
                    // Only waits for the error box to close; its answer is never read.
                    if (m_result.IsCompleted)
                    {
                        m_pagePhase = MiniGolfGameSelectScreen.PAGE_PHASE.NORMAL;
                    }
                    break;

                default:
                    break;
            }
        }

        public override void Start()
        {
            base.Start();

            // The menu is started before the labels are filled from its current slot.
            m_game_select_menu.Start();
            SetupSavedGameData(m_game_select_menu.CurrSavedGameData);
        }

        /// <summary>
        ///  Set up game data.
        /// </summary>
        /// <param name="saved_game_data"></param>
        private void SetupSavedGameData(MiniGolfSavedGameData saved_game_data)
        {
            // A TotalGameTime of zero marks an unused slot, so delete is disabled and every label
            // shows the placeholder.
            if (saved_game_data.TotalGameTime != 0)
            {
                // not new game!
                m_delete_button.Enabled = true;

                // set last played date
                m_game_last_saved_label.Text = String.Format("{0} {1}", saved_game_data.last_played_date.ToShortDateString(),
                    saved_game_data.last_played_date.ToShortTimeString());
                // N0 adds group separators and drops decimals, for example 12345 becomes "12,345"
                // in an English culture.
                m_game_score_label.Text = saved_game_data.TotalGameScore.ToString("N0");
                // Seconds are shown as a TimeSpan, for example 3725 becomes "01:02:05".
                m_game_time_label.Text = TimeSpan.FromSeconds(saved_game_data.TotalGameTime).ToString();
                // Integer percentage, truncated: the slot's TotalStages × 100 divided by the
                // game's TotalStages. For example, 9 and 18 give 900 / 18 = 50 %, and 5 and 18
                // give 500 / 18 = 27 %. This needs m_game_data set through GameData.
                m_game_completion_label.Text = String.Format("{0} %", saved_game_data.TotalStages * 100 / m_game_data.TotalStages);
            }
            else
            {
                m_delete_button.Enabled = false;
                m_game_score_label.Text = "------";
                m_game_time_label.Text = "------";
                m_game_completion_label.Text = "------";
                m_game_last_saved_label.Text = "------";
            }
        }

        private void m_game_select_menu_GameChanged(object sender, GameSelectMenu.GameChangedEventArgs e)
        {
            // Handles both slot changes made by the player and the first selection of a rebuilt
            // menu.
            SetupSavedGameData(e.m_saved_game_data);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The menu is disposed here after the base, although it also sits in
            // m_screen_object_list.
            m_game_select_menu.Dispose();
        }

        protected override void OnExited()
        {
            base.OnExited();

            // Only select, back and quit start the exit transition. Any other recorded value,
            // DELETE_STAGE included, throws.
            switch (m_pressed_button)
            {
                case BUTTONS.SELECT:
                    // Call event to select stage.
                    OnGameSelected();
                    break;

                case BUTTONS.BACK:
                    OnBack();
                    break;

                case BUTTONS.QUIT:
                    OnQuit();
                    break;

                default:
                    throw new Exception("Unhandled BUTTONS :" + m_pressed_button);
            }
        }

        #endregion

        #region Event handling

        #region GameSelectedEventHandler

        public event GameSelectedEventHandler GameSelected;

        protected virtual void OnGameSelected()
        {
            // Each On method raises its event with empty EventArgs, and only when something is
            // subscribed.
            if (GameSelected != null)
                GameSelected(this, new EventArgs());
        }

        public delegate void GameSelectedEventHandler(object sender, EventArgs e);

        #endregion

        #region BackEventHandler

        public event BackEventHandler Back;

        protected virtual void OnBack()
        {
            if (Back != null)
                Back(this, new EventArgs());
        }

        public delegate void BackEventHandler(object sender, EventArgs e);

        #endregion

        #region QuitEventHandler

        public event QuitEventHandler Quit;

        protected virtual void OnQuit()
        {
            if (Quit != null)
                Quit(this, new EventArgs());
        }

        public delegate void QuitEventHandler(object sender, EventArgs e);

        #endregion

        private void m_back_button_Selected(object sender, EventArgs e)
        {
            // Input is taken only while the screen is running or entering and no delete box waits
            // for its answer (the pad still reaches the screen while the Guide is open); the same
            // guard is on every button.
            if (m_pagePhase != PAGE_PHASE.NORMAL || (m_phase != PHASE.RUNNING && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION))
                return;

            m_pressed_button = BUTTONS.BACK;

            // The action is deferred: the event fires from OnExited once the transition finishes.
            StartExitTransition();
        }

        private void m_accept_button_Selected(object sender, EventArgs e)
        {
            if (m_pagePhase != PAGE_PHASE.NORMAL || (m_phase != PHASE.RUNNING && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION))
                return;

            m_pressed_button = BUTTONS.SELECT;

            StartExitTransition();
        }

        private void m_delete_button_Selected(object sender, EventArgs e)
        {
            if (m_pagePhase != PAGE_PHASE.NORMAL || (m_phase != PHASE.RUNNING && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION))
                return;

            m_pressed_button = BUTTONS.DELETE_STAGE;
            // The phase is set before the box opens, so input is blocked at once. If opening
            // throws, for example because the Guide is already visible, the catch restores NORMAL
            // and the menu is never stopped.
            m_pagePhase = MiniGolfGameSelectScreen.PAGE_PHASE.WAIT_GAME_DELETE_ASW;

            try
            {
                // Default button index 1 is Cancel.
                m_result = Guide.BeginShowMessageBox(m_playerIndex, "Data deletion confirm.",
                                                    "Pressing Ok the selected data will be deleted ! Press cancel to return with no change.",
                                                    new string[] { "Ok", "Cancel" }, 1, MessageBoxIcon.Warning, null, null);
                // The menu takes no input while the box is open, or up/down would also change the
                // slot to delete.
                m_game_select_menu.Stop();
            }
            catch
            {
                m_pagePhase = MiniGolfGameSelectScreen.PAGE_PHASE.NORMAL;
            }
        }

        private void m_quit_button_Selected(object sender, EventArgs e)
        {
            if (m_pagePhase != PAGE_PHASE.NORMAL || (m_phase != PHASE.RUNNING && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.START_ENTER_TRANSITION))
                return;

            // Like back and select, quit only records the button here; the Quit event fires later
            // from OnExited.
            m_pressed_button = BUTTONS.QUIT;

            StartExitTransition();
        }
        #endregion

        #endregion
    }
}
