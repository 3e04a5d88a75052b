/*
 * Shows the in-game pause menu and turns the player's choice into one of six events. InitObject
 * builds the background, the accept, back and quit buttons and a GamePausedMenu, and adds each to
 * m_screen_object_list. A button handler acts only in the entry or running phases: it stores the
 * choice in m_pressed_button and starts the exit transition. Once that transition finishes,
 * OnExited reads the stored choice and raises the matching event, so the choice must be recorded
 * before StartExitTransition is called.
 */
#region Using Statements
using System;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Screen;
#endregion

namespace MiniGolf
{
    // ゲーム中のポーズメニュー
    class MiniGolfGamePausedScreen : AnimatedBackgroundScreen
    {
        /// <summary>
        /// 選択ボタン種類
        /// </summary>
        protected enum BUTTONS { 
            /// <summary>
            /// OnExited turns each value into one event; a value added here without a case there
            /// makes OnExited throw. STAGE_SELECT is the zero value, so m_pressed_button holds it
            /// until a handler sets another.
            /// </summary>
            STAGE_SELECT,       // ステージセレクト
            CONTINUE_GAME,      // ゲーム再開
            OPTIONS,            // オプション設定
            MAIN_MENU,          // メインメニュー
            HELP,               // ヘルプ
            /// <summary>
            /// Only the quit button sets QUIT; none of the menu's items map to it.
            /// </summary>
            QUIT                // ゲーム終了
        };

        /// <summary>
        /// 選択されたボタン
        /// </summary>
        protected BUTTONS m_pressed_button;

        /// <summary>
        /// 画面の背景
        /// </summary>
        protected Bitmap m_background_bitmap;

        /// <summary>
        /// 選択ボタン
        /// </summary>
        protected Button m_accept_button;

        /// <summary>
        /// 戻るボタン
        /// </summary>
        protected Button m_back_button;

        /// <summary>
        /// 終了ボタン
        /// </summary>
        protected Button m_quit_button;

        /// <summary>
        /// メニュー
        /// </summary>
        protected GamePausedMenu m_menu;

        /// <summary>
        /// ボタンの位置
        /// </summary>
        protected readonly Vector2 ACCEPT_BUTTON_POS = new Vector2(ACCEPT_BUTTON_POS_X, BUTTON_POS_Y);
        /// <summary>
        /// The three button positions share BUTTON_POS_Y and differ only in x, so the buttons sit
        /// on one row.
        /// </summary>
        protected readonly Vector2 BACK_BUTTON_POS = new Vector2(BACK_BUTTON_POS_X, BUTTON_POS_Y);
        protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(QUIT_BUTTON_POS_X, BUTTON_POS_Y);

        /// <summary>
        /// メニュー表示領域
        /// </summary>
        protected readonly Rectangle MENU_DRAW_RECT = new Rectangle(166, 190, 944, 370);

        /// <summary>
        /// ボタンの表示色
        /// </summary>
        protected readonly Color BUTTON_COLOR = Color.White;

        /// <summary>
        /// 文字の色
        /// </summary>
        protected readonly Color LABEL_COLOR = Color.Red;

        /// <summary>
        /// 背景テクスチャ
        /// </summary>
        protected const string BACKGROUND_TEXTURE_NAME = "game_paused_background";

        /// <summary>
        /// トライアルモード
        /// </summary>
        public bool IsTrialMode
        {
            // This is write-only and forwarded to m_menu, which InitObject creates; setting it
            // before InitObject runs dereferences a null m_menu.
            set { m_menu.IsTrialMode = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="content_manager">コンテンツマネージャ</param>
        /// <param name="graphics">グラフィックデバイスマネージャ</param>
        /// <param name="audio_manager">オーディオマネージャ</param>
        public MiniGolfGamePausedScreen( ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager )
            : base( content_manager, graphics, audio_manager, vibration_manager )
        { 
        }

        /// <summary>
        /// 生成処理
        /// </summary>
        protected override void SetupDefValues()
        {
            // Base defaults are applied first so that the four assignments below override them.
            base.SetupDefValues();            
            m_music_cue_name = "Music_Title";
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;
            // The screen enters and leaves with a wipe whose pattern is picked at random, using
            // the named wipe background texture.
            m_wipe_effect_type = WIPE_EFFECT_TYPE.RANDOM;
            m_wipe_background_texture_name = "wipe_effect_background";
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitObject()
        {
            // Base initialisation runs before this screen creates its own objects.
            base.InitObject();
            //
            // 背景
            //
            m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White );
            // The background is the first of this screen's objects added to m_screen_object_list,
            // ahead of the buttons and the menu.
            m_screen_object_list.Add(m_background_bitmap);
            //
            // 選択ボタン
            //
            m_accept_button = new Button( m_content_manager, SELECT_BUTTON_TEXTURE, ACCEPT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager,"Button_Accept") );
            // The accept button fires on the gamepad A button or the Enter key and confirms
            // whatever item the menu has selected.
            m_accept_button.SelectButton = Buttons.A;
            m_accept_button.SelectKey = Keys.Enter;
            m_accept_button.Selected += new Widget.SelectedEventHandler(m_accept_button_Selected);
            m_screen_object_list.Add( m_accept_button );
            //
            // 戻るボタン
            //
            m_back_button = new Button( m_content_manager, BACK_BUTTON_TEXTURE, BACK_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager,"Button_Back") );
            // Back is bound to gamepad B or Escape; it resumes play rather than leaving the game.
            m_back_button.SelectButton = Buttons.B;
            m_back_button.SelectKey = Keys.Escape;
            m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);        
            m_screen_object_list.Add( m_back_button );
            //
            // 終了ボタン
            //
            m_quit_button = new Button( m_content_manager, QUIT_BUTTON_TEXTURE, QUIT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager,"Button_Quit") );
            // Quit uses the gamepad Back button or the Q key, which keeps it apart from B, the
            // resume button.
            m_quit_button.SelectButton = Buttons.Back;
            m_quit_button.SelectKey = Keys.Q;
            m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
            m_screen_object_list.Add( m_quit_button );
            //
            // メニュー
            //
            m_menu = new GamePausedMenu(m_content_manager, m_graphics, m_audio_manager, MENU_DRAW_RECT);
            // The menu goes into the list last; the accept handler reads its SelectedMenuItem.
            m_screen_object_list.Add(m_menu);
        }

        /// <summary>
        /// 終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_quit_button_Selected(object sender, EventArgs e)
        {
            // wipeエフェクトしてない時か無表示状態の時のみのみ処理
            if (m_phase != PHASE.START_ENTER_TRANSITION && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.RUNNING)
                return;
            // Presses outside the three phases tested above are dropped. The choice is stored
            // before the exit transition starts because OnExited reads it only after that
            // transition ends.
            m_pressed_button = BUTTONS.QUIT;
            StartExitTransition();
        }

        /// <summary>
        /// 戻るイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_back_button_Selected(object sender, EventArgs e)
        {
            // wipeエフェクトしてない時か無表示状態の時のみのみ処理
            if (m_phase != PHASE.START_ENTER_TRANSITION && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.RUNNING)
                return;

            // Backing out records the same choice as the menu's Continue item, so both raise
            // GameContinue.
            m_pressed_button = BUTTONS.CONTINUE_GAME;
            StartExitTransition();
        }

        /// <summary>
        /// 選択イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_accept_button_Selected(object sender, EventArgs e)
        {
            // wipeエフェクトしてない時か無表示状態の時のみのみ処理
            if (m_phase != PHASE.START_ENTER_TRANSITION && m_phase != PHASE.ENTER_TRANSITION && m_phase != PHASE.RUNNING)
                return;

            // Maps the highlighted menu item to a choice and starts the exit transition. For
            // example, with HELP selected, m_pressed_button becomes HELP and the Help event is
            // raised after the exit. SELECT_STAGE in the menu maps to STAGE_SELECT here.
            switch (m_menu.SelectedMenuItem)
            {
                case GamePausedMenu.MENU_ITEM_INDEX.CONTINUE:
                    m_pressed_button = BUTTONS.CONTINUE_GAME;
                    StartExitTransition();
                    break;
                case GamePausedMenu.MENU_ITEM_INDEX.SELECT_STAGE:
                    m_pressed_button = BUTTONS.STAGE_SELECT;
                    StartExitTransition();
                    break;
                case GamePausedMenu.MENU_ITEM_INDEX.OPTIONS:
                    m_pressed_button = BUTTONS.OPTIONS;
                    StartExitTransition();
                    break;
                case GamePausedMenu.MENU_ITEM_INDEX.HELP:
                    m_pressed_button = BUTTONS.HELP;
                    StartExitTransition();
                    break;
                case GamePausedMenu.MENU_ITEM_INDEX.MAIN_MENU:
                    m_pressed_button = BUTTONS.MAIN_MENU;
                    StartExitTransition();
                    break;
                default:
                    // A menu item with no case here throws before any assignment, so the previous
                    // choice is left untouched.
                    throw new Exception("Unhandled GamePausedMenu.MENU_ITEM_INDEX : " + m_menu.SelectedMenuItem);
            }
        }

        /// <summary>
        /// プレイヤーインデックスの設定
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            // This is write-only: every object currently in m_screen_object_list gets the index,
            // so the index reaches the buttons and menu only when set after InitObject has added
            // them.
            set
            {
                foreach (IScreenObject screen_object in m_screen_object_list)
                {
                    screen_object.PlayerIndex = value;
                }
            }
        }

        /// <summary>
        /// デリゲート定義
        /// </summary>
        public delegate void StageSelectEventHandler(object sender, EventArgs e);
        /// <summary>
        /// All six delegate types share the (object, EventArgs) signature; each event below carries
        /// no data beyond its sender.
        /// </summary>
        public delegate void GameContinueEventHandler(object sender, EventArgs e);
        public delegate void OptionEventHandler(object sender, EventArgs e);
        public delegate void MainMenuEventHandler(object sender, EventArgs e);
        public delegate void HelpEventHandler(object sender, EventArgs e);
        public delegate void QuitEventHandler(object sender, EventArgs e);

        /// <summary>
        /// イベント定義
        /// </summary>
        public event StageSelectEventHandler StageSelect;
        /// <summary>
        /// Subscribers learn the player's choice only through these events, which OnExited raises
        /// after the exit transition.
        /// </summary>
        public event GameContinueEventHandler GameContinue;
        public event OptionEventHandler     Options;
        public event MainMenuEventHandler   MainMenu;
        public event HelpEventHandler       Help;
        public event QuitEventHandler       Quit;

        /// <summary>
        /// With no subscribers the event is skipped and the choice does nothing; each raise sends a
        /// new EventArgs with this screen as sender.
        /// </summary>
        protected virtual void OnStageSelect() {
            if (this.StageSelect != null) {
                this.StageSelect(this, new EventArgs());
            }
        }

        protected virtual void OnGameContinue() {
            if (this.GameContinue != null) {
                this.GameContinue(this, new EventArgs());
            }
        }

        protected virtual void OnOptions() {
            if (this.Options != null) {
                this.Options(this, new EventArgs());
            }
        }

        protected virtual void OnMainMenu() {
            if (this.MainMenu != null) {
                this.MainMenu(this, new EventArgs());
            }
        }

        protected virtual void OnHelp() {
            if (this.Help != null) {
                this.Help(this, new EventArgs());
            }
        }

        /// <summary>
        /// Like the other raisers, this is virtual, so a subclass can change what a quit does while
        /// OnExited still calls it.
        /// </summary>
        protected virtual void OnQuit() {
            if (this.Quit != null) {
                this.Quit(this, new EventArgs());
            }
        }

        /// <summary>
        /// 退場完了後の処理
        /// </summary>
        protected override void OnExited()
        {
            // The base exit handling runs before any event, so subscribers react only after it has
            // finished.
            base.OnExited();
            // Each of the six BUTTONS values has a case here, so the default is reached only by a
            // value outside the enum's named members.
            switch( m_pressed_button )
            {
                case BUTTONS.STAGE_SELECT:
                    OnStageSelect();
                    break;
                case BUTTONS.CONTINUE_GAME:
                    OnGameContinue();
                    break;
                case BUTTONS.OPTIONS:
                    OnOptions();
                    break;
                case BUTTONS.MAIN_MENU:
                    OnMainMenu();
                    break;
                case BUTTONS.HELP:
                    OnHelp();
                    break;
                case BUTTONS.QUIT:
                    OnQuit();
                    break;
                default:
                    throw new Exception("Unhandled MiniGolfGame.BUTTONS :" + m_pressed_button);
            }
        }
    }
}
