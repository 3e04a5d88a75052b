/*
 * Runs the mini golf game as a phase-driven state machine. Each Update first calls
 * UpdateGameLogic, which acts on m_phase, and then updates the single active screen; Draw draws
 * only that screen. Screen events land in the handlers below, which swap m_activeScreen and set
 * m_phase, while m_recovery_phase records where to continue after help, options, a message box or
 * an unload. Slow work (game definitions, the storage device prompt, saved options, saved games
 * and stage content) starts in one phase and is polled through the shared m_result in a matching
 * WAIT_ phase. Loaded definitions, the selected save, the options and the current theme and stage
 * indices are shared by every phase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using OBTANOR.XNA.Helper.Misc;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.IO;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Audio;

namespace MiniGolf
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class MiniGolfGame : Microsoft.Xna.Framework.Game
	{
		//------------------------------------------------------------------------------
		// Constant definitions
		//------------------------------------------------------------------------------

		private const string MINI_GOLF_CONTAINER = "NDA_MINI_GOLF";

		//------------------------------------------------------------------------------
		// Private member fields
		//------------------------------------------------------------------------------

		private float m_brightness;

		/// <summary>
		/// Each of these managers is created in LoadContent on the "Content" root and handed to one
		/// rebuilt screen: stage select, game select or play. Those screens' assets therefore stay
		/// out of the shared Content manager that the long-lived screens use.
		/// </summary>
		private ContentManager m_game_screen_cm = null;
		private ContentManager m_stage_select_screen_cm = null;
		private ContentManager m_game_select_screen_cm = null;

		/// <summary>
		/// Score of the selected save excluding the stage about to be played, set in
		/// WAIT_LOAD_GAME_DATA and handed to the score screen as GameScore. For example, a total of
		/// 500 with 120 already saved for this stage gives 380.
		/// </summary>
		private int m_start_game_score = 0;

		/// <summary>
		/// This serializer has no file name until m_game_select_screen_GameSelected copies one from
		/// the game select screen, and m_saved_game_data is replaced there by the chosen save.
		/// SAVE_PLAYER_DATA writes this object back to that file.
		/// </summary>
		private XmlFileSerializer<MiniGolfSavedGameData> m_saved_game_data_serializer = new XmlFileSerializer<MiniGolfSavedGameData>();
		private MiniGolfSavedGameData m_saved_game_data = new MiniGolfSavedGameData();

		/// <summary>
		/// Stage and theme definitions are read from Data/game_defs.xml under the application
		/// directory. m_game_data stays at its default until WAIT_LOAD_GAME_DEFS completes, so
		/// nothing may read CurrThemeData before then.
		/// </summary>
		private XmlFileSerializer<MiniGolfGameData> m_game_data_serializer = new XmlFileSerializer<MiniGolfGameData>(Path.Combine(AppContext.BaseDirectory, "Data", "game_defs.xml"));
		private MiniGolfGameData m_game_data = default(MiniGolfGameData);

		/// <summary>
		/// Reset to 0 in INIT, passed to the game select screen as its starting selection, and
		/// updated when a save is chosen.
		/// </summary>
		private int m_curr_saved_game_index = 0;

		/// <summary>
		/// Indexes into m_game_data.theme_list and that theme's stage_list. INIT resets both, stage
		/// select sets them, and the score screen and trial selection advance the stage index.
		/// </summary>
		private int m_curr_theme_index = 0;
		private int m_curr_stage_index = 0;

		/// <summary>
		/// This serializer's Filename is set in LOAD_SAVED_GAME_OPTIONS_DATA to
		/// saved_game_options.xml inside the storage container. Until that load finishes, the
		/// options object holds the defaults written in Initialize.
		/// </summary>
		private XmlFileSerializer<MiniGolfSavedGameOptionsData> m_saved_game_options_data_serializer = new XmlFileSerializer<MiniGolfSavedGameOptionsData>();
		private MiniGolfSavedGameOptionsData m_saved_game_options_data = new MiniGolfSavedGameOptionsData();

		//------------------------------------------------------------------------------
		// Public property accesses
		//------------------------------------------------------------------------------

		protected MiniGolfThemeData CurrThemeData
		{
			// No bounds check is made here. An index past the list throws, and UpdateGameLogic's
			// outer catch turns that into a return to INIT.
			get { return m_game_data.theme_list[ m_curr_theme_index ]; }
		}

		/// <summary>
		/// Depends on both m_curr_theme_index and m_curr_stage_index being valid for the loaded
		/// definitions.
		/// </summary>
		protected MiniGolfThemeStageData CurrThemeStageData
		{
			get { return CurrThemeData.stage_list[ m_curr_stage_index ]; }
		}

		//------------------------------------------------------------------------------
		// Internals
		//------------------------------------------------------------------------------

		private enum PHASE
		{
			/// <summary>
			/// The declaration order matters: SHOW_MESSAGE's default branch treats any recovery
			/// phase below INIT as INIT, so the two logo phases must stay first.
			/// </summary>
			INIT_SHOW_LOGO = 0,
			SHOW_LOGO,

			/// <summary>
			/// INIT is the restart point for quits, sign-outs, trial-mode changes and unhandled
			/// errors; it resets the indices and shows the splash screen again.
			/// </summary>
			INIT,
			SPLASH, SPLASH_TRIAL,
			/// <summary>
			/// Choosing a storage device takes two phases: the first opens the selector once the
			/// Guide is hidden, and the second polls it.
			/// </summary>
			GET_STORAGE_DEVICE, WAIT_GET_STORAGE_DEVICE,
			LOAD_GAME_DEFS,
			WAIT_LOAD_GAME_DEFS,
			START_MAIN_MENU, MAIN_MENU,

			/// <summary>
			/// Saved options are loaded once after storage selection, and saved each time the
			/// options screen is closed with a storage device present.
			/// </summary>
			LOAD_SAVED_GAME_OPTIONS_DATA,
			WAIT_LOAD_SAVED_GAME_OPTIONS_DATA,
			WAIT_SAVE_GAME_OPTIONS_DATA,

			/// <summary>
			/// Phases with a START_, LOAD_ or ENTER_ prefix do their work once and move on; the
			/// bare names that follow them are passive, waiting for screen events.
			/// </summary>
			START_STAGE_SELECT, STAGE_SELECT,
			LOAD_SAVED_GAMES_DATA, WAIT_LOAD_SAVED_GAMES_DATA,
			/// <summary>
			/// TRIAL_STAGE_SELECT replaces the save and stage menus in trial mode by picking the
			/// next stage flagged for trial.
			/// </summary>
			GAME_SELECT, TRIAL_STAGE_SELECT,

			/// <summary>
			/// Each of these pairs starts an asynchronous job in the first phase and waits for
			/// m_result to complete in the second.
			/// </summary>
			LOAD_GAME_DATA, WAIT_LOAD_GAME_DATA,
			UNLOAD_GAME_DATA, WAIT_UNLOAD_GAME_DATA,
			SAVE_PLAYER_DATA, WAIT_SAVE_PLAYER_DATA,
			PLAY,
			ENTER_PAUSED, PAUSED,

			/// <summary>
			/// The forced pause is entered from any interactive phase when the player's gamepad
			/// disconnects or the window loses focus.
			/// </summary>
			ENTER_FORCED_PAUSE, FORCED_PAUSE,

			SCORE_RESUME, WAIT_SCORE_RESUME,

			/// <summary>
			/// SHOW_MESSAGE polls a Guide message box and chooses the next phase from the pressed
			/// button and m_recovery_phase.
			/// </summary>
			SHOW_MESSAGE,

			/// <summary>
			/// These are passive phases; the Back handlers of these screens return to
			/// m_recovery_phase.
			/// </summary>
			OPTIONS,
			HELP,
			CREDITS
		}

		/// <summary>
		/// Created in the constructor and handed to every screen, so all screens share one set of
		/// audio categories.
		/// </summary>
		private OBTANOR.XNA.Audio.AudioManager m_audio_manager;

		/// <summary>
		/// Enabled follows the options, and PlayerIndex follows the gamepad chosen on the splash
		/// screen.
		/// </summary>
		private OBTANOR.XNA.Vibration.VibrationManager m_vibration_manager;

		/// <summary>
		/// Read by help, credits and options Back handlers, by WAIT_UNLOAD_GAME_DATA and
		/// WAIT_SAVE_GAME_OPTIONS_DATA, and by SHOW_MESSAGE to interpret buttons. It must be set
		/// before any of these transitions begins.
		/// </summary>
		private MiniGolfGame.PHASE m_recovery_phase = PHASE.INIT;

		GraphicsDeviceManager graphics;

		/// <summary>
		/// Set from the splash screen's chosen pad; the connection check and every screen's input
		/// use it.
		/// </summary>
		private PlayerIndex m_player_index = PlayerIndex.One;
		/// <summary>
		/// Kept so UpdateGameLogic can detect the gamer in this slot signing out or being replaced
		/// by a different gamer.
		/// </summary>
		private Gamer m_signedInGamer = null;

		/// <summary>
		/// These paths are relative to Content.RootDirectory; the constructor combines them with
		/// it.
		/// </summary>
		private string DEF_AUDIO_SETTING_FILE = "Audio\\MiniGolf.xgs";
		private string DEF_AUDIO_WAVE_BANK_FILE = "Audio\\MiniGolf.xwb";
		private string DEF_AUDIO_SOUND_BANK_FILE = "Audio\\MiniGolf.xsb";

		/// <summary>
		/// Only this screen receives Update and Draw calls. Handlers call Exit on it before
		/// replacing it and Start on the replacement.
		/// </summary>
		private Screen m_activeScreen = null;

		/// <summary>
		/// Recreated for each stage load and again after each unload, and kept while paused so
		/// GameContinue can resume it with its level state.
		/// </summary>
		private MiniGolfGameScreen m_playScreen = null;

		/// <summary>
		/// Rebuilt on every START_STAGE_SELECT and released again when a stage starts loading.
		/// </summary>
		private MiniGolfStageSelectScreen m_stageSelectScreen = null;

		private MiniGolfOptionsMenuScreen m_optionsScreen = null;

		/// <summary>
		/// Rebuilt on every LOAD_SAVED_GAMES_DATA.
		/// </summary>
		private MiniGolfGameSelectScreen m_gameSelectScreen = null;

		/// <summary>
		/// The screens from here down to the main menu are created once in LoadContent and reused
		/// for the whole session.
		/// </summary>
		private SplashScreen m_splashScreen = null;

		private LogoSplashScreen m_logoSplashScreen = null;

		private SplashTrialScreen m_splashTrialScreen = null;

		private CreditsScreen m_creditsScreen = null;

		private HelpScreen m_helpScreen = null;

		private LoadingScreen m_loadingScreen = null;

		private SavingScreen m_savingScreen = null;

		private MiniGolfScoreResumeScreen m_scoreResumeScreen = null;

		private MiniGolfGamePausedScreen m_gamePausedScreen = null;

		private MiniGolfForcedPauseScreen m_forcedPauseScreen = null;

		private MiniGolfMainMenuScreen m_mainMenuScreen = null;

		/// <summary>
		/// A single slot serves every pending operation, whether deserialize, serialize, content
		/// load, storage selector or message box. Only one may be outstanding, and starting a
		/// message box replaces the operation it reports on.
		/// </summary>
		private IAsyncResult m_result = null;

		/// <summary>
		/// A null device means progress and options are not written: the score screen skips
		/// SAVE_PLAYER_DATA, and closing options skips the save.
		/// </summary>
		private StorageDevice m_storage_device = null;
		private StorageContainer m_storage_container = null;

		private PHASE m_phase = PHASE.INIT_SHOW_LOGO;

		/// <summary>
		/// Captured when the forced pause starts, so m_forced_pause_screen_ExitFromPause can hand
		/// control back to the same screen and phase.
		/// </summary>
		private PHASE m_recovery_forced_pause_phase;
		private Screen m_recovery_forced_pause_screen;

		/// <summary>
		/// Compared each frame with Guide.IsTrialMode outside the logo, forced pause and message
		/// phases; any change restarts from the splash through DoQuit.
		/// </summary>
		protected bool m_is_trial_mode = false;


		//------------------------------------------------------------------------------
		// Event hook handlers
		//------------------------------------------------------------------------------

		private void m_gamePausedScreen_Help(object sender , EventArgs e)
		{
			// Exits the pause screen but not the play screen, so the level stays loaded. Setting
			// the recovery phase to ENTER_PAUSED makes Back from help reopen the pause menu.
			m_activeScreen.Exit();
			m_helpScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_helpScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.ENTER_PAUSED;
			m_phase = PHASE.HELP;
		}

		/// <summary>
		/// The main menu is started directly over the paused level. The phase is left at the
		/// passive HELP value with recovery MAIN_MENU, so the menu's own events decide what happens
		/// next.
		/// </summary>
		private void m_gamePausedScreen_MainMenu(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_mainMenuScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_mainMenuScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.MAIN_MENU;
			m_phase = PHASE.HELP;
		}

		/// <summary>
		/// The loading screen is only a placeholder here. The recovery phase (START_MAIN_MENU or
		/// ENTER_PAUSED) exits it on the next frame and starts its own screen.
		/// </summary>
		private void m_helpScreen_Back(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_activeScreen = m_loadingScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_phase = m_recovery_phase;
		}

		/// <summary>
		/// Works like help Back: the placeholder loading screen, then the recovery phase set when
		/// credits opened.
		/// </summary>
		private void m_creditsScreen_Back(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_activeScreen = m_loadingScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_phase = m_recovery_phase;
		}

		/// <summary>
		/// The options screen edits the current options object. m_options_screen_Back reads it
		/// back, saves it if possible and returns to START_MAIN_MENU.
		/// </summary>
		private void m_mainMenuScreen_Options(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_optionsScreen.SavedGameOptionsData = m_saved_game_options_data;
			m_optionsScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_optionsScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.START_MAIN_MENU;
			m_phase = PHASE.OPTIONS;

		}

		private void m_mainMenuScreen_Credits(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_creditsScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_creditsScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.START_MAIN_MENU;
			m_phase = PHASE.CREDITS;
		}

		private void m_mainMenuScreen_Help(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_helpScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_helpScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.START_MAIN_MENU;
			m_phase = PHASE.HELP;
		}

		/// <summary>
		/// Full mode goes through the save list. Trial mode skips saves and stage select, letting
		/// TRIAL_STAGE_SELECT pick the first trial stage from the current indices.
		/// </summary>
		private void m_mainMenuScreen_GamePlay(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_activeScreen = m_loadingScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			if ( !Guide.IsTrialMode )
			{
				m_phase = PHASE.LOAD_SAVED_GAMES_DATA;
			}
			else
			{
				m_phase = PHASE.TRIAL_STAGE_SELECT;
			}
		}

		/// <summary>
		/// Applied at once for feedback; it is written to storage only when the options screen is
		/// closed.
		/// </summary>
		private void m_options_screen_VibrationChanged(object sender , MiniGolfOptionsMenuScreen.VibrationChangedEventArgs e)
		{
			m_vibration_manager.Enabled = e.m_useVibration;
		}

		/// <summary>
		/// Brightness is applied to the active and play screens at once through SetBrightness.
		/// </summary>
		private void m_options_screen_BrightnessChanged(object sender , MiniGolfOptionsMenuScreen.BrightnessChangedEventArgs e)
		{
			SetBrightness( e.m_brightness );
		}

		/// <summary>
		/// Continues the start sequence the splash screen began. The player index comes from
		/// m_splashScreen, vibration from the trial screen is stopped, and loading goes on to the
		/// game definitions.
		/// </summary>
		private void m_splash_trial_screen_Back(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_activeScreen = m_loadingScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();

			m_player_index = m_splashScreen.PlayerIndex;
			m_signedInGamer = Gamer.SignedInGamers[ m_player_index ];
			m_vibration_manager.StopVibration();
			m_vibration_manager.PlayerIndex = m_player_index;
			m_phase = PHASE.LOAD_GAME_DEFS;
		}

		/// <summary>
		/// Continue rather than Start is called on the captured screen, so it resumes where Stop
		/// left it instead of restarting.
		/// </summary>
		private void m_forced_pause_screen_ExitFromPause(object sender , EventArgs e)
		{
			m_phase = m_recovery_forced_pause_phase;
			m_activeScreen.Exit();
			m_activeScreen = m_recovery_forced_pause_screen;
			m_activeScreen.Continue();
		}

		/// <summary>
		/// Used by the screens reached after the splash; quitting there returns to the splash
		/// rather than ending the program.
		/// </summary>
		private void OnQuit(object sender , EventArgs e)
		{
			DoQuit();
		}

		/// <summary>
		/// Exits the active screen and fully releases the play screen. INIT then resets the indices
		/// and restarts the splash on the next frame.
		/// </summary>
		private void DoQuit()
		{
			if ( m_activeScreen != null )
			{
				m_activeScreen.Exit();
			}
			if ( m_playScreen != null )
			{
				m_playScreen.UnloadContent();
				m_playScreen.Dispose();
				m_playScreen = null;
			}

			m_phase = PHASE.INIT;
		}

		/// <summary>
		/// The logo screen has finished; INIT disposes it and shows the splash.
		/// </summary>
		private void OnLogoExited(object sender , EventArgs e)
		{
			m_phase = PHASE.INIT;
		}

		/// <summary>
		/// The same teardown as DoQuit, but Game.Exit then ends the game loop; it is wired to the
		/// splash and trial splash screens.
		/// </summary>
		private void OnQuitGame(object sender , EventArgs e)
		{
			if ( m_activeScreen != null )
			{
				m_activeScreen.Exit();
			}
			if ( m_playScreen != null )
			{
				m_playScreen.UnloadContent();
				m_playScreen.Dispose();
				m_playScreen = null;
			}
			Exit();
		}

		/// <summary>
		/// The play screen is released synchronously here instead of through UNLOAD_GAME_DATA, and
		/// START_STAGE_SELECT then builds a fresh stage select screen.
		/// </summary>
		private void m_game_paused_screen_StageSelect(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			if ( m_playScreen != null )
			{
				m_playScreen.UnloadContent();
				m_playScreen.Dispose();
				m_playScreen = null;
			}
			m_phase = PHASE.START_STAGE_SELECT;
		}

		/// <summary>
		/// With recovery set to ENTER_PAUSED, closing options (after any save) brings back the
		/// pause menu over the still-loaded level.
		/// </summary>
		private void m_game_paused_screen_Options(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_optionsScreen.SavedGameOptionsData = m_saved_game_options_data;
			m_optionsScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_optionsScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			m_recovery_phase = PHASE.ENTER_PAUSED;
			m_phase = PHASE.OPTIONS;
		}

		/// <summary>
		/// Continue keeps the level's state (ball, shots, timer) instead of restarting it.
		/// </summary>
		private void m_game_paused_screen_GameContinue(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_activeScreen = m_playScreen;
			m_playScreen.Continue();

			m_phase = PHASE.PLAY;
		}

		/// <summary>
		/// Pause requests are honoured only during play, so a request raised while completing,
		/// exiting or already paused is ignored.
		/// </summary>
		private void m_play_screen_PausedLevel(object sender , EventArgs e)
		{
			if ( m_phase == PHASE.PLAY )
			{
				m_phase = PHASE.ENTER_PAUSED;
			}
		}

		/// <summary>
		/// In trial mode nothing is recorded. The stage index is advanced, and TRIAL_STAGE_SELECT
		/// searches forward from there for the next trial stage, wrapping to the start.
		/// </summary>
		private void m_score_resume_screen_Back(object sender , EventArgs e)
		{
			if ( Guide.IsTrialMode )
			{
				m_curr_stage_index++;
				m_phase = PHASE.TRIAL_STAGE_SELECT;
				return;
			}

			/////////////////////////////////////////////////
			
			MiniGolfSavedThemeData saved_theme_data;

			// Finds or creates this theme's record in the save and refreshes its last played date.
			// The changed entry is written back into theme_list, and a new record starts with an
			// empty stage list.
			int theme_data_index = m_saved_game_data.FindSavedThemeData( CurrThemeData.id );

			if ( theme_data_index >= 0 )
			{
				saved_theme_data = m_saved_game_data.theme_list[ theme_data_index ];
				saved_theme_data.last_played_date = m_scoreResumeScreen.LastPlayedTime;
				m_saved_game_data.theme_list[ theme_data_index ] = saved_theme_data;
			}
			else
			{
				saved_theme_data.id = CurrThemeData.id;
				saved_theme_data.last_played_date = m_scoreResumeScreen.LastPlayedTime;
				saved_theme_data.stage_list = new List<MiniGolfSavedThemeStageData>();

				if ( m_saved_game_data.theme_list == null )
				{
					m_saved_game_data.theme_list = new List<MiniGolfSavedThemeData>();
				}
				m_saved_game_data.theme_list.Add( saved_theme_data );
				theme_data_index = m_saved_game_data.theme_list.Count - 1;
			}

			MiniGolfSavedThemeStageData saved_stage_data;

			// The stage record is looked up inside the theme record found above; a negative index
			// means it is new and is appended.
			int stage_data_index = m_saved_game_data.FindSavedStageData( theme_data_index , CurrThemeStageData.id );

			if ( stage_data_index >= 0 )
			{
				saved_stage_data = saved_theme_data.stage_list[ stage_data_index ];
				saved_stage_data.last_played_date = saved_theme_data.last_played_date;
				// PlayTime is scaled by 0.001 and truncated to whole seconds; for example 95400
				// becomes 95.
				saved_stage_data.played_time_sec = ( int )( m_scoreResumeScreen.PlayTime * 0.001d );
				saved_stage_data.score = m_scoreResumeScreen.StageScore;
				saved_stage_data.shoots_num = m_scoreResumeScreen.NumShoots;
				saved_theme_data.stage_list[ stage_data_index ] = saved_stage_data;
			}
			else
			{
				saved_stage_data.id = CurrThemeStageData.id;
				saved_stage_data.last_played_date = saved_theme_data.last_played_date;
				saved_stage_data.played_time_sec = ( int )( m_scoreResumeScreen.PlayTime * 0.001d );
				saved_stage_data.score = m_scoreResumeScreen.StageScore;
				saved_stage_data.shoots_num = m_scoreResumeScreen.NumShoots;
				saved_theme_data.stage_list.Add( saved_stage_data );
			}

			// If the theme has a next stage with no saved record, play continues straight into it;
			// otherwise the player returns to stage select. With 3 stages and index 1 just
			// finished, index 2 is checked; finishing index 2 fails 3 < 3, which leads to stage
			// select.
			if ( m_curr_stage_index + 1 < CurrThemeData.stage_list.Count )
			{
				stage_data_index = m_saved_game_data.FindSavedStageData( theme_data_index , CurrThemeData.stage_list[ m_curr_stage_index + 1 ].id );
				if ( stage_data_index >= 0 )
				{
					m_recovery_phase = PHASE.START_STAGE_SELECT;
				}
				else
				{
					m_recovery_phase = PHASE.LOAD_GAME_DATA;
					m_curr_stage_index++;
				}
			}
			else
			{
				m_recovery_phase = PHASE.START_STAGE_SELECT;
			}

			// Both routes end in WAIT_UNLOAD_GAME_DATA, which moves to the m_recovery_phase chosen
			// above; SAVE_PLAYER_DATA only adds the file write first.
			if ( m_storage_device != null )
			{
				m_phase = PHASE.SAVE_PLAYER_DATA;
			}
			else
			{
				m_phase = PHASE.UNLOAD_GAME_DATA;
			}
		}

		private void m_options_screen_Back(object sender , EventArgs e)
		{
			// The edited options are taken back before deciding whether they can be saved.
			m_saved_game_options_data = m_optionsScreen.SavedGameOptionsData;

			if ( !Guide.IsTrialMode )
			{
				if ( m_storage_device != null )
				{
					m_activeScreen.Exit();
					m_activeScreen = m_savingScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();

					try
					{
						// A disconnected device or a failed start shows a box whose only button,
						// Exit, is index 0. SHOW_MESSAGE maps that to m_recovery_phase, so the
						// player carries on without the save.
						if ( m_storage_device.IsConnected )
						{
							m_result = m_saved_game_options_data_serializer.BeginSerialize( m_saved_game_options_data );
							m_phase = PHASE.WAIT_SAVE_GAME_OPTIONS_DATA;
						}
						else
						{
							m_phase = PHASE.SHOW_MESSAGE;
							try
							{
								m_result = Guide.BeginShowMessageBox(
									m_player_index ,
									"File save error" ,
									"Storage device is not connected !\n" +
									"Please , check the storage device and try again." ,
									new string[] { "Exit" } ,
									0 ,
									MessageBoxIcon.Error ,
									null , null );
							}
							catch
							{
								m_phase = PHASE.INIT;
							}
						}
					}
					catch ( Exception ex )
					{
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"File save error" ,
								string.Format( "An exception occurred while saving the game options file.\n{0}\n" +
								"Please , check the storage device and try again." , ex.Message ) ,
								new string[] { "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
				}
				else
				{
					// With no storage device, or in trial mode, options are only applied for this
					// session; the loading placeholder hands over to the recovery phase.
					m_activeScreen.Exit();
					m_activeScreen = m_loadingScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();
					m_phase = m_recovery_phase;
				}
			}
			else
			{
				m_activeScreen.Exit();
				m_activeScreen = m_loadingScreen;
				m_activeScreen.Brightness = m_brightness;
				m_activeScreen.Start();
				m_phase = m_recovery_phase;
			}
		}

		private void m_splash_screen_StartGame(object sender , EventArgs e)
		{
			// Without a signed-in gamer on the chosen pad, the sign-in Guide is shown with one
			// pane. INIT then restarts the splash on the next frame, so Start must be pressed
			// again after signing in.
			if ( Gamer.SignedInGamers[ m_splashScreen.PlayerIndex ] == null )
			{
				m_phase = PHASE.INIT;
				try
				{
					Guide.ShowSignIn( 1 , false );
				}
				catch
				{
					m_phase = PHASE.INIT;
				}
				return;
			}

			// The pause screen is told whether trial mode is on before any level can be paused.
			m_gamePausedScreen.IsTrialMode = Guide.IsTrialMode;

			m_player_index = m_splashScreen.PlayerIndex;
			m_signedInGamer = Gamer.SignedInGamers[ m_player_index ];
			m_vibration_manager.PlayerIndex = m_player_index;

			// Full mode loads the definitions at once; trial mode first shows the trial splash,
			// whose Back handler then goes on to LOAD_GAME_DEFS.
			if ( !Guide.IsTrialMode )
			{
				m_activeScreen.Exit();
				m_activeScreen = m_loadingScreen;
				m_activeScreen.Brightness = m_brightness;
				m_activeScreen.Start();
				m_phase = PHASE.LOAD_GAME_DEFS;
			}
			else
			{
				m_activeScreen.Exit();
				m_activeScreen = m_splashTrialScreen;
				m_splashTrialScreen.PlayerIndex = m_player_index;
				m_activeScreen.Brightness = m_brightness;
				m_activeScreen.Start();
				m_phase = PHASE.SPLASH_TRIAL;
			}
		}

		/// <summary>
		/// Leaving a level mid-play goes through the asynchronous unload and then back to stage
		/// select, without recording a result.
		/// </summary>
		private void m_game_screen_ExitLevel(object sender , EventArgs e)
		{
			m_recovery_phase = PHASE.START_STAGE_SELECT;
			m_phase = PHASE.UNLOAD_GAME_DATA;
		}

		/// <summary>
		/// SCORE_RESUME on the next frame reads the finished level's statistics from the
		/// still-loaded play screen.
		/// </summary>
		private void m_play_screen_CompleteLevel(object sender , EventArgs e)
		{
			m_phase = PHASE.SCORE_RESUME;
		}

		private void m_stage_select_screen_StartStage(object sender , EventArgs e)
		{
			// The selection is copied before loading, because LOAD_GAME_DATA disposes the stage
			// select screen.
			m_curr_theme_index = m_stageSelectScreen.CurrThemeIndex;
			m_curr_stage_index = m_stageSelectScreen.CurrStageIndex;
			m_phase = PHASE.LOAD_GAME_DATA;
		}

		//============================================================================
		public MiniGolfGame()
		{
			// These static layout values are shared by every screen, so they are set before
			// LoadContent creates any of them. The positions are in the 1280x720 coordinates set
			// below.
			Screen.BUTTON_POS_Y = 610;
			Screen.QUIT_BUTTON_POS_X = 165;
			Screen.DELETE_BUTTON_POS_X = 550;
			Screen.ACCEPT_BUTTON_POS_X = 695;
			Screen.OPTIONS_BUTTON_POS_X = 850;
			Screen.BACK_BUTTON_POS_X = 1015;

			Screen.DELETE_BUTTON_TEXTURE = "delete_button";
			Screen.SELECT_BUTTON_TEXTURE = "select_button";
			Screen.BACK_BUTTON_TEXTURE = "back_button";
			Screen.OPTIONS_BUTTON_TEXTURE = "options_button";
			Screen.QUIT_BUTTON_TEXTURE = "quit_button";

			// Both overall scales are set to 1, so levels and cameras are drawn at their defined
			// size.
			Level.OVERALL_SCALE = 1.0f;
			Camera.OVERALL_SCALE = 1.0f;

			graphics = new GraphicsDeviceManager( this );
			Content.RootDirectory = "Content";

			// Defaults carries the 1280x720 size for other code, and the back buffer is requested
			// at the same size.
			Defaults.VIDEO_SIZE_X = 1280;
			Defaults.VIDEO_SIZE_Y = 720;
			graphics.PreferredBackBufferWidth = Defaults.VIDEO_SIZE_X;
			graphics.PreferredBackBufferHeight = Defaults.VIDEO_SIZE_Y;
			graphics.PreferMultiSampling = true;
			// The handler is attached before ApplyChanges so it can override the
			// PreferMultiSampling request before the device is created.
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>( graphics_PreparingDeviceSettings );
			graphics.ApplyChanges();

			// The audio engine is built from the settings, wave bank and sound bank files under
			// the content root.
			m_audio_manager = new AudioManager( Path.Combine( Content.RootDirectory , DEF_AUDIO_SETTING_FILE ) ,
				Path.Combine( Content.RootDirectory , DEF_AUDIO_WAVE_BANK_FILE ) ,
				Path.Combine( Content.RootDirectory , DEF_AUDIO_SOUND_BANK_FILE ) );

			m_vibration_manager = new VibrationManager();

			// Both categories start at full volume until saved or default options are applied
			// through SetOptions.
			AudioCategory music_category = m_audio_manager.MusicCategory;
			music_category.SetVolume( 1.0f );
			m_audio_manager.EffectCategory.SetVolume( 1.0f );

			// Guide and Gamer calls throughout the phases depend on this gamer services component
			// being registered.
			Components.Add( new GamerServicesComponent( this ) );
		}

		private void graphics_PreparingDeviceSettings(object sender , PreparingDeviceSettingsEventArgs e)
		{
			// Every screen draws through a render target with the back buffer's sample count, and
			// MonoGame's DesktopGL multisampled render targets can stay black (and 32 samples are
			// refused outright), so no multisampling.
			e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 0;
		}

		/// <summary>
		/// base.Initialize runs LoadContent first, so all screens exist when the defaults are
		/// applied. The stored values are thousandths: 1000 becomes a volume of 1.0, and brightness
		/// 0 becomes 0.0.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			m_saved_game_options_data.effect_volume_001 = 1000;
			m_saved_game_options_data.music_volume_001 = 1000;
			m_saved_game_options_data.brightness_001 = 0;
			m_saved_game_options_data.use_vibration = 1;

			SetOptions();
		}

		protected override void LoadContent()
		{
			// The logo screen gets its own ContentManager instead of the shared Content, and INIT
			// disposes the screen once the logo is done.
			m_logoSplashScreen = new LogoSplashScreen( new ContentManager( Content.ServiceProvider , "Content" ) , graphics ,
				m_audio_manager , m_vibration_manager );
			m_logoSplashScreen.LoadContent();
			m_logoSplashScreen.Exited += new Screen.ExitedEventHandler( OnLogoExited );

			m_splashScreen = new SplashScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_splashScreen.LoadContent();
			m_splashScreen.StartGame += new OBTANOR.XNA.Screen.SplashScreen.StartGameEventHandler( this.m_splash_screen_StartGame );
			m_splashScreen.Quit += new OBTANOR.XNA.Screen.SplashScreen.QuitEventHandler( this.OnQuitGame );

			m_splashTrialScreen = new SplashTrialScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_splashTrialScreen.LoadContent();
			m_splashTrialScreen.Back += new OBTANOR.XNA.Screen.ShowInfoScreen.BackEventHandler( this.m_splash_trial_screen_Back );
			m_splashTrialScreen.Quit += new OBTANOR.XNA.Screen.ShowInfoScreen.QuitEventHandler( this.OnQuitGame );

			m_creditsScreen = new CreditsScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_creditsScreen.LoadContent();
			m_creditsScreen.Back += new ShowInfoScreen.BackEventHandler( this.m_creditsScreen_Back );
			m_creditsScreen.Quit += new ShowInfoScreen.QuitEventHandler( this.OnQuit );

			m_helpScreen = new HelpScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_helpScreen.LoadContent();
			m_helpScreen.Back += new ShowInfoScreen.BackEventHandler( this.m_helpScreen_Back );
			m_helpScreen.Quit += new ShowInfoScreen.QuitEventHandler( this.OnQuit );

			m_loadingScreen = new LoadingScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_loadingScreen.LoadContent();

			m_savingScreen = new SavingScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_savingScreen.LoadContent();

			// These three managers are reused by every rebuilt stage select, game select and play
			// screen.
			m_stage_select_screen_cm = new ContentManager( Content.ServiceProvider , "Content" );

			m_game_select_screen_cm = new ContentManager( Content.ServiceProvider , "Content" );

			m_game_screen_cm = new ContentManager( Content.ServiceProvider , "Content" );

			m_optionsScreen = new MiniGolfOptionsMenuScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_optionsScreen.LoadContent();
			m_optionsScreen.Back += new MiniGolfOptionsMenuScreen.BackEventHandler( this.m_options_screen_Back );
			m_optionsScreen.Quit += new MiniGolfOptionsMenuScreen.QuitEventHandler( this.OnQuit );
			m_optionsScreen.BrightnessChanged += new MiniGolfOptionsMenuScreen.BrightnessChangedEventHandler( this.m_options_screen_BrightnessChanged );
			m_optionsScreen.VibrationChanged += new MiniGolfOptionsMenuScreen.VibrationChangedEventHandler( this.m_options_screen_VibrationChanged );

			m_scoreResumeScreen = new MiniGolfScoreResumeScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_scoreResumeScreen.LoadContent();
			m_scoreResumeScreen.Back += new MiniGolfScoreResumeScreen.BackEventHandler( this.m_score_resume_screen_Back );
			m_scoreResumeScreen.Quit += new MiniGolfScoreResumeScreen.QuitEventHandler( this.OnQuit );

			m_gamePausedScreen = new MiniGolfGamePausedScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_gamePausedScreen.LoadContent();
			m_gamePausedScreen.GameContinue += new MiniGolfGamePausedScreen.GameContinueEventHandler( this.m_game_paused_screen_GameContinue );
			m_gamePausedScreen.Options += new MiniGolfGamePausedScreen.OptionEventHandler( this.m_game_paused_screen_Options );
			m_gamePausedScreen.MainMenu += new MiniGolfGamePausedScreen.MainMenuEventHandler( this.m_gamePausedScreen_MainMenu );
			m_gamePausedScreen.Help += new MiniGolfGamePausedScreen.HelpEventHandler( this.m_gamePausedScreen_Help );
			m_gamePausedScreen.StageSelect += new MiniGolfGamePausedScreen.StageSelectEventHandler( this.m_game_paused_screen_StageSelect );
			m_gamePausedScreen.Quit += new MiniGolfGamePausedScreen.QuitEventHandler( this.OnQuit );

			m_forcedPauseScreen = new MiniGolfForcedPauseScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			// The forced pause screen receives the Game before loading its content.
			m_forcedPauseScreen.Game = this;
			m_forcedPauseScreen.LoadContent();
			m_forcedPauseScreen.Quit += new MiniGolfForcedPauseScreen.QuitEventHandler( this.OnQuit );
			m_forcedPauseScreen.ExitFromPause += new MiniGolfForcedPauseScreen.ExitFromPauseEventHandler( this.m_forced_pause_screen_ExitFromPause );

			m_mainMenuScreen = new MiniGolfMainMenuScreen( Content , graphics ,
				m_audio_manager , m_vibration_manager );
			m_mainMenuScreen.LoadContent();
			m_mainMenuScreen.GamePlay += new MiniGolfMainMenuScreen.GamePlayEventHandler( this.m_mainMenuScreen_GamePlay );
			m_mainMenuScreen.Help += new MiniGolfMainMenuScreen.HelpEventHandler( this.m_mainMenuScreen_Help );
			m_mainMenuScreen.Credits += new MiniGolfMainMenuScreen.CreditsEventHandler( this.m_mainMenuScreen_Credits );
			m_mainMenuScreen.Options += new MiniGolfMainMenuScreen.OptionEventHandler( this.m_mainMenuScreen_Options );
			m_mainMenuScreen.Quit += new MiniGolfMainMenuScreen.QuitEventHandler( this.OnQuit );

			// With a variable time step, Update and Draw run once per frame and the elapsed time
			// varies.
			IsFixedTimeStep = false;
		}

		/// <summary>
		/// Screens that were never built or were already released are skipped; the logo screen is
		/// also disposed here, when INIT has not done so.
		/// </summary>
		protected override void UnloadContent()
		{
			if ( m_logoSplashScreen != null )
			{
				m_logoSplashScreen.UnloadContent();
				m_logoSplashScreen.Dispose();
				m_logoSplashScreen = null;
			}

			if ( m_loadingScreen != null )
			{
				m_loadingScreen.UnloadContent();
			}

			if ( m_splashScreen != null )
			{
				m_splashScreen.UnloadContent();
			}

			if ( m_splashTrialScreen != null )
			{
				m_splashTrialScreen.UnloadContent();
			}

			if ( m_optionsScreen != null )
			{
				m_optionsScreen.UnloadContent();
			}

			if ( m_stageSelectScreen != null )
			{
				m_stageSelectScreen.UnloadContent();
			}

			if ( m_gameSelectScreen != null )
			{
				m_gameSelectScreen.UnloadContent();
			}

			if ( m_playScreen != null )
			{
				m_playScreen.UnloadContent();
			}

			if ( m_mainMenuScreen != null )
			{
				m_mainMenuScreen.UnloadContent();
			}
		}

		/// <summary>
		/// The phase logic runs before the active screen's update, so a screen started this frame
		/// receives its first update in the same frame. Times are truncated to whole milliseconds.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			long totalMillisec = ( long )gameTime.TotalGameTime.TotalMilliseconds;
			long elapsedMillisec = ( long )gameTime.ElapsedGameTime.TotalMilliseconds;

			UpdateGameLogic( totalMillisec , elapsedMillisec );

			if ( m_activeScreen != null )
			{
				m_activeScreen.Update( totalMillisec , elapsedMillisec );
			}

			base.Update( gameTime );
		}

		/// <summary>
		/// Three passes run each frame: trial-mode change, then gamepad connection and sign-in,
		/// then the phase action. Any exception anywhere resets to INIT.
		/// </summary>
		private void UpdateGameLogic(long totalMillisec , long elapsedMillisec)
		{
			try
			{
				switch ( m_phase )
				{
				case PHASE.INIT_SHOW_LOGO:
				case PHASE.SHOW_LOGO:
				case PHASE.ENTER_FORCED_PAUSE:
				case PHASE.FORCED_PAUSE:
				case PHASE.SHOW_MESSAGE:
					break;

				default:
					// The logo, forced pause and message phases are excluded, so a mode change
					// during them is acted on only once they are left.
					if ( m_is_trial_mode != Guide.IsTrialMode )
					{
						m_is_trial_mode = Guide.IsTrialMode;
						DoQuit();
					}
					break;
				}

				switch ( m_phase )
				{
				case PHASE.INIT_SHOW_LOGO:
				case PHASE.SHOW_LOGO:
				case PHASE.INIT:
				case PHASE.SPLASH:
				case PHASE.ENTER_FORCED_PAUSE:
				case PHASE.FORCED_PAUSE:
				case PHASE.SHOW_MESSAGE:
					break;

				default:
					// No player exists yet in INIT and SPLASH, so those phases are excluded. The
					// current screen is stopped, not exited, and kept with its phase for resuming.
					if ( !GamePad.GetState( m_player_index ).IsConnected || !IsActive )
					{
						m_recovery_forced_pause_screen = m_activeScreen;
						m_recovery_forced_pause_phase = m_phase;
						if ( m_activeScreen != null )
						{
							m_activeScreen.Stop();
						}
						m_phase = PHASE.ENTER_FORCED_PAUSE;
					}

					// This check runs after the forced pause one, so a sign-out wins and sends the
					// game to INIT. While m_signedInGamer is null, only an empty slot triggers it.
					if ( Gamer.SignedInGamers[ m_player_index ] == null ||
						( m_signedInGamer != null && m_signedInGamer != Gamer.SignedInGamers[ m_player_index ] ) )
					{
						m_phase = PHASE.INIT;
						if ( m_activeScreen != null )
						{
							m_activeScreen.Stop();
						}
					}
					break;
				}

				switch ( m_phase )
				{
				case PHASE.INIT_SHOW_LOGO:

					m_phase = PHASE.SHOW_LOGO;
					m_activeScreen = m_logoSplashScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();
					break;

				case PHASE.INIT:
					// The previous screen is not exited here; DoQuit and the logo's exit already
					// did that where needed. The logo screen is disposed the first time through
					// and skipped later.
					m_curr_saved_game_index = 0;
					m_curr_theme_index = 0;
					m_curr_stage_index = 0;

					m_phase = PHASE.SPLASH;
					m_activeScreen = m_splashScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();

					if ( m_logoSplashScreen != null )
					{
						m_logoSplashScreen.Dispose();
						m_logoSplashScreen = null;
					}
					break;

				// The play screen is exited but stays loaded, because its Level statistics are
				// read here and it is released later through UNLOAD_GAME_DATA.
				case PHASE.SCORE_RESUME:
					m_scoreResumeScreen.PlayerIndex = m_player_index;
					m_scoreResumeScreen.StageData = CurrThemeStageData;
					m_scoreResumeScreen.GameScore = m_start_game_score;
					m_scoreResumeScreen.ScoreBonus = m_playScreen.Level.ScoreBonus;
					m_scoreResumeScreen.ScorePenalty = m_playScreen.Level.ScorePenalty;
					m_scoreResumeScreen.PlayTime = m_playScreen.Level.PlayTime;
					m_scoreResumeScreen.NumShoots = m_playScreen.Level.NumShoots;
					m_activeScreen.Exit();
					m_activeScreen = m_scoreResumeScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();
					m_phase = PHASE.WAIT_SCORE_RESUME;
					break;

				case PHASE.LOAD_GAME_DEFS:
					try
					{
						m_result = m_game_data_serializer.BeginDeserialize();
						m_phase = PHASE.WAIT_LOAD_GAME_DEFS;
					}
					catch ( Exception ex )
					{
						// Recovery LOAD_GAME_DEFS makes button 0, "Try again", restart the load in
						// SHOW_MESSAGE; button 1 returns to INIT.
						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"File load error" ,
								string.Format( "An exception occurred while loading the game definitions file.\n{0}" , ex.Message ) ,
								new string[] { "Try again" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_LOAD_GAME_DEFS:
					if ( m_result.IsCompleted )
					{
						// After the definitions are loaded, storage is chosen next.
						m_game_data = m_game_data_serializer.EndDeserialize( m_result );
						m_phase = PHASE.GET_STORAGE_DEVICE;
					}
					break;

				case PHASE.GET_STORAGE_DEVICE:
					// The selector is opened only while no other Guide UI is visible, so this
					// phase simply waits until the Guide is hidden.
					if ( !Guide.IsVisible )
					{
						// Any earlier container and device are dropped first, because this phase
						// is also reached from "Select another storage device".
						if ( m_storage_container != null )
						{
							m_storage_container.Dispose();
							m_storage_container = null;
						}
						if ( m_storage_device != null )
						{
							m_storage_device = null;
						}

						m_phase = PHASE.WAIT_GET_STORAGE_DEVICE;
						try
						{
							m_result = Guide.BeginShowStorageDeviceSelector( m_player_index , null , null );
							m_phase = PHASE.WAIT_GET_STORAGE_DEVICE;
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_GET_STORAGE_DEVICE:
					if ( m_result.IsCompleted )
					{
						try
						{
							m_storage_device = Guide.EndShowStorageDeviceSelector( m_result );
						}
						catch
						{
							m_phase = PHASE.INIT;
							break;
						}

						// There are three outcomes. A connected device opens the game's container.
						// A null device (no choice made) shows a warning. A device that is not
						// connected is cleared and an error is shown. Both messages share the
						// button meanings handled in SHOW_MESSAGE.
						if ( m_storage_device != null )
						{
							if ( m_storage_device.IsConnected )
							{
								m_storage_container = m_storage_device.OpenContainer( MINI_GOLF_CONTAINER );

								// Trial mode skips saved options and goes to the menu.
								if ( !Guide.IsTrialMode )
									m_phase = PHASE.LOAD_SAVED_GAME_OPTIONS_DATA;
								else
									m_phase = PHASE.START_MAIN_MENU;
								break;
							}
							else
							{
								m_storage_device = null;
							}
						}
						else
						{
							// Recovery WAIT_GET_STORAGE_DEVICE makes SHOW_MESSAGE map 0 to
							// selecting again, 1 to continuing with no device and 2 to INIT.
							m_recovery_phase = m_phase;
							m_phase = PHASE.SHOW_MESSAGE;
							try
							{
								m_result = Guide.BeginShowMessageBox(
									m_player_index ,
									"WARNING" ,
									"You didn't choose any storage device !\n" +
									"If you choose to continue, you couldn't load/save your progress." ,
									new string[] { "Select another storage device" , "Continue" , "Exit" } ,
									0 ,
									MessageBoxIcon.Error ,
									null , null );
							}
							catch
							{
								m_phase = PHASE.INIT;
							}
							break;
						}

						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"Storage device error" ,
								"The selected storage device seems not to be connected !\n" +
								"If you choose to continue, you couldn't load/save your progress." ,
								new string[] { "Select another storage device" , "Continue" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.START_MAIN_MENU:
					// The main menu is reached from the loading placeholder, the storage phases
					// and other menus; whatever screen is active is exited.
					m_activeScreen.Exit();
					m_mainMenuScreen.PlayerIndex = m_player_index;
					m_activeScreen = m_mainMenuScreen;
					m_activeScreen.Brightness = m_brightness;

					m_activeScreen.Start();

					m_phase = PHASE.MAIN_MENU;
					break;

				case PHASE.LOAD_SAVED_GAME_OPTIONS_DATA:
					try
					{
						// Without a container or an existing options file, the defaults are
						// applied instead; a first run therefore has no options file until options
						// are closed once.
						if ( m_storage_container != null )
						{
							m_saved_game_options_data_serializer.Filename = Path.Combine( m_storage_container.Path , "saved_game_options.xml" );
							if ( File.Exists( m_saved_game_options_data_serializer.Filename ) )
							{
								m_result = m_saved_game_options_data_serializer.BeginDeserialize();
								m_phase = PHASE.WAIT_LOAD_SAVED_GAME_OPTIONS_DATA;
								break;
							}
						}

						m_saved_game_options_data.effect_volume_001 = 1000;
						m_saved_game_options_data.music_volume_001 = 1000;
						m_saved_game_options_data.brightness_001 = 0;
						m_saved_game_options_data.use_vibration = 1;

						SetOptions();

						m_phase = PHASE.START_MAIN_MENU;
					}
					catch ( Exception ex )
					{
						// Recovery LOAD_SAVED_GAME_OPTIONS_DATA makes "Try again" repeat the load;
						// "Exit" returns to INIT.
						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"File load error" ,
								string.Format( "An exception occurred while loading the game options file.\n{0}" , ex.Message ) ,
								new string[] { "Try again" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_LOAD_SAVED_GAME_OPTIONS_DATA:
					if ( m_result.IsCompleted )
					{
						// The loaded object replaces the options in full and is applied to audio,
						// brightness and vibration before the menu opens.
						m_saved_game_options_data = m_saved_game_options_data_serializer.EndDeserialize( m_result );
						SetOptions();

						m_phase = PHASE.START_MAIN_MENU;
					}
					break;

				case PHASE.WAIT_SAVE_GAME_OPTIONS_DATA:
					if ( m_result.IsCompleted )
					{
						try
						{
							m_saved_game_options_data_serializer.EndSerialize( m_result );

							// The recovery phase was set by whichever handler opened the options
							// screen.
							m_phase = m_recovery_phase;
						}
						catch ( Exception ex )
						{
							// As when the save cannot start: Exit goes back to m_recovery_phase.
							m_phase = PHASE.SHOW_MESSAGE;
							m_result = Guide.BeginShowMessageBox( m_player_index , "File save error" ,
								string.Format( "An exception occurred while saving the game options file.\n{0}" , ex.Message ) ,
								new string[] { "Exit" } , 0 , MessageBoxIcon.Error , null , null );
						}
					}
					break;

				case PHASE.LOAD_SAVED_GAMES_DATA:
					// The previous game select screen is released and collected before a new one
					// is built, so its content does not stay loaded alongside the new one.
					if ( m_gameSelectScreen != null )
					{
						m_gameSelectScreen.UnloadContent();
						m_gameSelectScreen.Dispose();
						m_gameSelectScreen = null;
						GC.Collect();
					}

					m_gameSelectScreen = new MiniGolfGameSelectScreen( m_game_select_screen_cm , graphics ,
						m_audio_manager , m_vibration_manager );
					// The new screen receives the storage container, the definitions and the last
					// selected save index before its content load begins.
					m_gameSelectScreen.StorageContainer = m_storage_container;
					m_gameSelectScreen.GameSelected += new MiniGolfGameSelectScreen.GameSelectedEventHandler( this.m_game_select_screen_GameSelected );
					m_gameSelectScreen.Back += new MiniGolfGameSelectScreen.BackEventHandler( this.m_game_select_screen_Back );
					m_gameSelectScreen.Quit += new MiniGolfGameSelectScreen.QuitEventHandler( this.OnQuit );
					m_gameSelectScreen.GameData = m_game_data;
					m_gameSelectScreen.CurrSavedGameIndex = m_curr_saved_game_index;
					m_gameSelectScreen.PlayerIndex = m_player_index;
					try
					{
						m_result = m_gameSelectScreen.BeginLoadContent();
						m_phase = PHASE.WAIT_LOAD_SAVED_GAMES_DATA;
					}
					catch ( Exception ex )
					{
						// Recovery LOAD_SAVED_GAMES_DATA makes "Try Again" rebuild the screen and
						// retry the load; "Exit" returns to INIT.
						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"Content load error" ,
								string.Format( "An exception occurred while loading the game content.\n{0}" , ex.Message ) ,
								new string[] { "Try Again" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_LOAD_SAVED_GAMES_DATA:
					if ( m_result.IsCompleted )
					{
						// The screen is shown only after its asynchronous load has finished.
						m_gameSelectScreen.EndLoadContent( m_result );

						m_activeScreen.Exit();
						m_activeScreen = m_gameSelectScreen;
						m_activeScreen.Brightness = m_brightness;

						m_activeScreen.Start();

						m_phase = PHASE.GAME_SELECT;
					}
					break;

				case PHASE.START_STAGE_SELECT:
					// A new stage select screen is built each time, so it shows the save data as
					// updated by the last score. It starts on the current theme and stage and
					// loads synchronously.
					if ( m_stageSelectScreen != null )
					{
						m_stageSelectScreen.UnloadContent();
						m_stageSelectScreen.Dispose();
						m_stageSelectScreen = null;
						GC.Collect();
					}

					m_stageSelectScreen = new MiniGolfStageSelectScreen( m_stage_select_screen_cm , graphics ,
						m_audio_manager , m_vibration_manager );
					m_stageSelectScreen.StartStage += new MiniGolfStageSelectScreen.StartStageEventHandler( this.m_stage_select_screen_StartStage );
					m_stageSelectScreen.Back += new MiniGolfStageSelectScreen.BackEventHandler( this.m_stage_select_screen_Back );
					m_stageSelectScreen.Quit += new MiniGolfStageSelectScreen.QuitEventHandler( this.OnQuit );
					m_stageSelectScreen.GameData = m_game_data;
					m_stageSelectScreen.SavedGameData = m_saved_game_data;
					m_stageSelectScreen.PlayerIndex = m_player_index;
					m_stageSelectScreen.CurrThemeIndex = m_curr_theme_index;
					m_stageSelectScreen.CurrStageIndex = m_curr_stage_index;
					m_stageSelectScreen.LoadContent();

					m_activeScreen.Exit();
					m_activeScreen = m_stageSelectScreen;
					m_activeScreen.Brightness = m_brightness;

					m_activeScreen.Start();

					m_phase = PHASE.STAGE_SELECT;
					break;

				case PHASE.LOAD_GAME_DATA:
					// The stage select screen is released here because StartStage has already
					// copied its selection into the indices.
					if ( m_stageSelectScreen != null )
					{
						m_stageSelectScreen.UnloadContent();
						m_stageSelectScreen.Dispose();
						m_stageSelectScreen = null;
						GC.Collect();
					}

					m_activeScreen.Exit();
					m_activeScreen = m_loadingScreen;
					m_loadingScreen.Start();

					// Any previous play screen, including the empty one built after an unload, is
					// released before the new one.
					if ( m_playScreen != null )
					{
						m_playScreen.UnloadContent();
						m_playScreen.Dispose();
					}

					m_playScreen = new MiniGolfGameScreen( m_game_screen_cm , graphics ,
						m_audio_manager , m_vibration_manager );
					m_playScreen.ExitLevel += new MiniGolfGameScreen.ExitLevelEventHandler( this.m_game_screen_ExitLevel );
					m_playScreen.CompleteLevel += new MiniGolfGameScreen.CompleteLevelEventHandler( this.m_play_screen_CompleteLevel );
					m_playScreen.PausedLevel += new MiniGolfGameScreen.PausedLevelEventHandler( this.m_play_screen_PausedLevel );
					m_playScreen.PlayerIndex = m_player_index;
					// The theme and stage must be set on the level before BeginLoadContent, which
					// loads that stage's content.
					m_playScreen.Level.SetupThemeStage( CurrThemeData , m_curr_stage_index );
					try
					{
						m_result = m_playScreen.BeginLoadContent();
						// While the load runs, this thread only polls m_result, and it stays at
						// the lowest priority until WAIT_LOAD_GAME_DATA or the catch below
						// restores Normal.
						Thread.CurrentThread.Priority = ThreadPriority.Lowest;
						m_phase = PHASE.WAIT_LOAD_GAME_DATA;
					}
					catch ( Exception ex )
					{
						Thread.CurrentThread.Priority = ThreadPriority.Normal;
						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"Content load error" ,
								string.Format( "An exception occurred while loading the game content.\n{0}" , ex.Message ) ,
								new string[] { "Try Again" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_LOAD_GAME_DATA:
					if ( m_result.IsCompleted )
					{
						// Normal again first, so a throw from EndLoadContent does not leave it at Lowest.
						Thread.CurrentThread.Priority = ThreadPriority.Normal;
						m_playScreen.EndLoadContent( m_result );

						m_activeScreen.Exit();
						m_activeScreen = m_playScreen;
						m_activeScreen.Brightness = m_brightness;

						m_activeScreen.Start();

						m_start_game_score = 0;

						// Subtracts this stage's previously saved score, if any, from the save's
						// total. A first attempt subtracts 0, so GameScore equals TotalGameScore.
						int theme_data_index = m_saved_game_data.FindSavedThemeData( CurrThemeData.id );
						if ( theme_data_index >= 0 )
						{
							MiniGolfSavedThemeData saved_theme_data = m_saved_game_data.theme_list[ theme_data_index ];
							int stage_data_index = m_saved_game_data.FindSavedStageData( theme_data_index , CurrThemeStageData.id );
							if ( stage_data_index >= 0 )
							{
								MiniGolfSavedThemeStageData saved_stage_data = saved_theme_data.stage_list[ stage_data_index ];
								m_start_game_score = saved_stage_data.score;
							}
						}

						m_start_game_score = m_saved_game_data.TotalGameScore - m_start_game_score;
						m_phase = PHASE.PLAY;
					}
					break;

				case PHASE.UNLOAD_GAME_DATA:
					// The loading screen covers the unload. If BeginUnloadContent throws, the
					// phase stays here and the whole step is retried on the next frame.
					m_activeScreen.Exit();
					m_activeScreen = m_loadingScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();

					try
					{
						m_result = m_playScreen.BeginUnloadContent();
						m_phase = PHASE.WAIT_UNLOAD_GAME_DATA;
					}
					catch
					{
					}
					break;

				case PHASE.WAIT_UNLOAD_GAME_DATA:
					if ( m_result.IsCompleted )
					{
						// After unloading, a fresh play screen with its handlers but no content
						// replaces the old one, so m_playScreen is never left disposed. Control
						// then passes to the recovery phase.
						m_playScreen.EndUnloadContent( m_result );

						m_playScreen.Dispose();
						GC.Collect();

						m_playScreen = new MiniGolfGameScreen( m_game_screen_cm , graphics ,
							m_audio_manager , m_vibration_manager );
						m_playScreen.ExitLevel += new MiniGolfGameScreen.ExitLevelEventHandler( this.m_game_screen_ExitLevel );
						m_playScreen.CompleteLevel += new MiniGolfGameScreen.CompleteLevelEventHandler( this.m_play_screen_CompleteLevel );
						m_playScreen.PausedLevel += new MiniGolfGameScreen.PausedLevelEventHandler( this.m_play_screen_PausedLevel );
						m_playScreen.PlayerIndex = m_player_index;

						m_phase = m_recovery_phase;
					}
					break;

				case PHASE.SAVE_PLAYER_DATA:
					m_activeScreen.Exit();
					m_activeScreen = m_savingScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();

					// The save is stamped with the current local time before it is written to the
					// file chosen at game selection.
					m_saved_game_data.last_played_date = DateTime.Now;

					try
					{
						m_result = m_saved_game_data_serializer.BeginSerialize( m_saved_game_data );
						m_phase = PHASE.WAIT_SAVE_PLAYER_DATA;
					}
					catch ( Exception ex )
					{
						// Recovery SAVE_PLAYER_DATA makes "Try again" repeat the save; "Exit"
						// returns to INIT.
						m_recovery_phase = m_phase;
						m_phase = PHASE.SHOW_MESSAGE;
						try
						{
							m_result = Guide.BeginShowMessageBox(
								m_player_index ,
								"File save error" ,
								string.Format( "An exception occurred while saving the game file.\n{0}" , ex.Message ) ,
								new string[] { "Try again" , "Exit" } ,
								0 ,
								MessageBoxIcon.Error ,
								null , null );
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.WAIT_SAVE_PLAYER_DATA:
					if ( m_result.IsCompleted )
					{
						try
						{
							m_saved_game_data_serializer.EndSerialize( m_result );

							m_phase = PHASE.UNLOAD_GAME_DATA;
						}
						catch ( Exception ex )
						{
							// The player is told the progress was not saved; Exit goes on to
							// m_recovery_phase, the next stage or stage select.
							m_phase = PHASE.SHOW_MESSAGE;
							m_result = Guide.BeginShowMessageBox( m_player_index , "File save error" ,
								string.Format( "An exception occurred while saving the game file.\n{0}" , ex.Message ) ,
								new string[] { "Exit" } , 0 , MessageBoxIcon.Error , null , null );
						}
					}
					break;

				case PHASE.SHOW_MESSAGE:
					if ( m_result.IsCompleted )
					{
						try
						{
							// A result with no value, meaning the box was closed without a button,
							// always returns to INIT.
							var ret = Guide.EndShowMessageBox( m_result );
							if ( !ret.HasValue )
							{
								m_phase = PHASE.INIT;
							}
							else
							{
								switch ( m_recovery_phase )
								{
								case PHASE.WAIT_GET_STORAGE_DEVICE:
									switch ( ret.Value )
									{
									case 0:
										m_phase = PHASE.GET_STORAGE_DEVICE;
										break;

									case 1:
										if ( !Guide.IsTrialMode )
											m_phase = PHASE.START_MAIN_MENU;
										else
											m_phase = PHASE.TRIAL_STAGE_SELECT;
										break;

									default:
										m_phase = PHASE.INIT;
										break;
									}
									break;

								// Button 0 ("Try again") repeats the load that failed; any other
								// button returns to INIT.
								case PHASE.LOAD_GAME_DEFS:
									if ( ret.Value == 0 )
									{
										m_phase = m_recovery_phase;
									}
									else
									{
										m_phase = PHASE.INIT;
									}
									break;

								// These phases share the same two-button rule: 0 retries the
								// failed step and anything else restarts at INIT.
								case PHASE.LOAD_SAVED_GAME_OPTIONS_DATA:
								case PHASE.LOAD_SAVED_GAMES_DATA:
								case PHASE.LOAD_GAME_DATA:
								case PHASE.SAVE_PLAYER_DATA:
									if ( ret.Value == 0 )
									{
										m_phase = m_recovery_phase;
									}
									else
									{
										m_phase = PHASE.INIT;
									}
									break;

								default:
									// Other recovery phases resume as they are, except that a logo
									// phase is replaced by INIT so the logo is never shown twice.
									if ( m_recovery_phase < PHASE.INIT )
									{
										m_recovery_phase = PHASE.INIT;
									}
									m_phase = m_recovery_phase;
									break;
								}
							}
						}
						catch
						{
							m_phase = PHASE.INIT;
						}
					}
					break;

				case PHASE.ENTER_PAUSED:
					// When pausing from play, the play screen is not exited, so GameContinue can
					// resume it. A placeholder or menu screen arriving here through a recovery
					// phase is exited.
					if ( m_activeScreen != m_playScreen && m_activeScreen != null )
					{
						m_activeScreen.Exit();
					}
					m_gamePausedScreen.PlayerIndex = m_player_index;
					m_activeScreen = m_gamePausedScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();
					m_phase = PHASE.PAUSED;
					break;

				case PHASE.ENTER_FORCED_PAUSE:
					// The interrupted screen was only stopped and is held in
					// m_recovery_forced_pause_screen; it is not exited here.
					m_forcedPauseScreen.PlayerIndex = m_player_index;
					m_activeScreen = m_forcedPauseScreen;
					m_activeScreen.Brightness = m_brightness;
					m_activeScreen.Start();
					m_phase = PHASE.FORCED_PAUSE;
					break;

				case PHASE.TRIAL_STAGE_SELECT:
					// Searches from the current position for a theme and stage both flagged for
					// trial, and wraps to 0,0 after the last theme. For example, from theme 0,
					// stage 1, where that stage is not flagged and theme 1 is not flagged, the
					// search runs past the end, wraps, and picks theme 0, stage 0 if that stage is
					// flagged.
					do
					{
						while ( m_curr_theme_index < m_game_data.theme_list.Count )
						{
							if ( CurrThemeData.use_in_trial_mode != 0 )
							{
								while ( m_curr_stage_index < CurrThemeData.stage_list.Count )
								{
									if ( CurrThemeStageData.use_in_trial_mode != 0 )
									{
										m_phase = PHASE.LOAD_GAME_DATA;
										break;
									}
									m_curr_stage_index++;
								}
								if ( m_phase != PHASE.TRIAL_STAGE_SELECT )
								{
									break;
								}
							}
							m_curr_stage_index = 0;
							m_curr_theme_index++;
						}
						if ( m_phase == PHASE.TRIAL_STAGE_SELECT )
						{
							m_curr_theme_index = 0;
							m_curr_stage_index = 0;
						}
					}
					while ( m_phase == PHASE.TRIAL_STAGE_SELECT );
					break;

				// These phases are driven by their screens' events, so the logic has nothing to do
				// each frame.
				case PHASE.SHOW_LOGO:
				case PHASE.SPLASH:
				case PHASE.SPLASH_TRIAL:
				case PHASE.MAIN_MENU:
				case PHASE.STAGE_SELECT:
				case PHASE.GAME_SELECT:
				case PHASE.PLAY:
				case PHASE.PAUSED:
				case PHASE.FORCED_PAUSE:

				case PHASE.WAIT_SCORE_RESUME:

				case PHASE.OPTIONS:
				case PHASE.HELP:
				case PHASE.CREDITS:
					break;

				default:
					// Every named phase has a case above, so only a value outside the enum reaches
					// this reset.
					m_phase = PHASE.INIT;
					break;
				}
			}
			catch
			{
				// Any exception from the phase logic, such as an index out of range or a failed
				// End call, restarts at the splash.
				m_phase = PHASE.INIT;
			}
		}

		private void m_game_select_screen_Back(object sender , EventArgs e)
		{
			// START_MAIN_MENU exits the game select screen on the next frame.
			m_phase = PHASE.START_MAIN_MENU;
		}

		private void m_game_select_screen_Option(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_optionsScreen.SavedGameOptionsData = m_saved_game_options_data;
			m_optionsScreen.PlayerIndex = m_player_index;
			m_activeScreen = m_optionsScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			// With recovery LOAD_SAVED_GAMES_DATA, closing options rebuilds the game select
			// screen.
			m_recovery_phase = PHASE.LOAD_SAVED_GAMES_DATA;
			m_phase = PHASE.OPTIONS;
		}

		private void m_game_select_screen_GameSelected(object sender , EventArgs e)
		{
			// Later saves in SAVE_PLAYER_DATA write to this file, and stage select shows this
			// data.
			m_saved_game_data = m_gameSelectScreen.CurrSavedGameData;
			m_saved_game_data_serializer.Filename = m_gameSelectScreen.CurrSavedGameFilename;

			m_curr_saved_game_index = m_gameSelectScreen.CurrSavedGameIndex;

			m_phase = PHASE.START_STAGE_SELECT;
		}

		private void m_stage_select_screen_Option(object sender , EventArgs e)
		{
			m_activeScreen.Exit();
			m_optionsScreen.SavedGameOptionsData = m_saved_game_options_data;
			m_activeScreen = m_optionsScreen;
			m_activeScreen.Brightness = m_brightness;
			m_activeScreen.Start();
			// With recovery START_STAGE_SELECT, closing options rebuilds stage select with the
			// current indices.
			m_recovery_phase = PHASE.START_STAGE_SELECT;
			m_phase = PHASE.OPTIONS;
		}

		private void m_stage_select_screen_Back(object sender , EventArgs e)
		{
			// Going back rebuilds the save list from storage.
			m_phase = PHASE.LOAD_SAVED_GAMES_DATA;
		}

		protected override void Draw(GameTime gameTime)
		{
			// Render the screen.
			long totalMillisec = ( long )gameTime.TotalGameTime.TotalMilliseconds;
			long elapsedMillisec = ( long )gameTime.ElapsedGameTime.TotalMilliseconds;

			if ( m_activeScreen != null )
			{
				m_activeScreen.Draw( totalMillisec , elapsedMillisec );
			}

			// Render the graphics device context.
			base.Draw( gameTime );
		}

		/// <summary>
		/// The storage container is disposed along with the screens before the base class disposes
		/// the game.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if ( m_loadingScreen != null )
			{
				m_loadingScreen.Dispose();
			}

			if ( m_splashScreen != null )
			{
				m_splashScreen.Dispose();
			}

			if ( m_stageSelectScreen != null )
			{
				m_stageSelectScreen.Dispose();
			}

			if ( m_playScreen != null )
			{
				m_playScreen.Dispose();
			}

			if ( m_scoreResumeScreen != null )
			{
				m_scoreResumeScreen.Dispose();
			}
			if ( m_gamePausedScreen != null )
			{
				m_gamePausedScreen.Dispose();
			}
			if ( m_storage_container != null )
			{
				m_storage_container.Dispose();
			}

			base.Dispose( disposing );
		}

		private void SetOptions()
		{
			AudioCategory music_category = m_audio_manager.MusicCategory;
			// Options are stored in thousandths: music_volume_001 = 500 gives a volume of 0.5, and
			// 1000 gives 1.0.
			music_category.SetVolume( m_saved_game_options_data.music_volume_001 * 0.001f );
			m_audio_manager.EffectCategory.SetVolume( m_saved_game_options_data.effect_volume_001 * 0.001f );

			SetBrightness( m_saved_game_options_data.brightness_001 * 0.001f );

			// Any non-zero use_vibration value enables vibration.
			m_vibration_manager.Enabled = ( m_saved_game_options_data.use_vibration == 0 ) ? false : true;
		}

		private void SetBrightness(float brightness)
		{
			// The value is stored so every screen started later is given it. It is also pushed to
			// the active screen and to the play screen, which may be paused behind another screen.
			m_brightness = brightness;
			if ( m_activeScreen != null )
			{
				m_activeScreen.Brightness = m_brightness;
			}
			if ( m_playScreen != null )
			{
				m_playScreen.Brightness = m_brightness;
			}
		}
	}
}
