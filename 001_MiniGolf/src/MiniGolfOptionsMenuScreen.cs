/*
 * Shows the options screen: a background, back and quit buttons and an OptionsMenu, all built in
 * InitObject and added to m_screen_object_list. Brightness and vibration changes from the menu are
 * passed on at once through this screen's own events, with no phase check. Back and quit instead
 * go through the exit transition: the handler stores the choice in m_pressed_button, and OnExited
 * raises Back or Quit when the transition ends. SavedGameOptionsData reads and writes the menu's
 * data directly.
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
    // オプション設定画面
    class MiniGolfOptionsMenuScreen : AnimatedBackgroundScreen
    {
        /// <summary>
        /// 選択ボタン種類
        /// </summary>
        protected enum BUTTONS { BACK, QUIT };

        /// <summary>
        /// 選択されたボタン
        /// </summary>
        protected BUTTONS m_pressed_button;

        /// <summary>
        /// 画面の背景
        /// </summary>
        protected Bitmap m_background_bitmap;

        /// <summary>
        /// 戻るボタン
        /// </summary>
        protected Button m_back_button;

        /// <summary>
        /// 終了ボタン
        /// </summary>
        protected Button m_quit_button;

        /// <summary>
        /// オプションメニュー
        /// </summary>
        protected OptionsMenu m_options_menu;

        /// <summary>
        /// ボタンの位置
        /// </summary>
        protected readonly Vector2 BACK_BUTTON_POS = new Vector2(BACK_BUTTON_POS_X, BUTTON_POS_Y);
        /// <summary>
        /// There is no accept button here, so only the back and quit positions are defined, both on
        /// the row at BUTTON_POS_Y.
        /// </summary>
        protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(QUIT_BUTTON_POS_X, BUTTON_POS_Y);

        /// <summary>
        /// オプションメニュー表示領域
        /// </summary>
        protected readonly Rectangle OPTIONS_MENU_DRAW_RECT = new Rectangle(128, 100, 332, 548);

        /// <summary>
        /// ボタンの表示色
        /// </summary>
        protected readonly Color BUTTON_COLOR = Color.White;

        /// <summary>
        /// 文字の色
        /// </summary>
        protected readonly Color LABEL_COLOR = Color.Red;

        /// <summary>
        /// フォントのオフセット
        /// </summary>
        protected const int FONT_OFFSET_Y = 0;

        /// <summary>
        /// 背景テクスチャ
        /// </summary>
        protected const string BACKGROUND_TEXTURE_NAME = "game_option_background";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="content_manager">コンテンツマネージャ</param>
        /// <param name="graphics">グラフィックデバイスマネージャ</param>
        /// <param name="audio_manager">オーディオマネージャ</param>
        public MiniGolfOptionsMenuScreen(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, VibrationManager vibration_manager)
            : base(content_manager, graphics, audio_manager, vibration_manager)
        { 
        }

        /// <summary>
        /// 生成処理
        /// </summary>
        protected override void SetupDefValues()
        {
            // Base defaults come first; then the music cue and a random wipe transition override
            // them.
            base.SetupDefValues();            
            m_music_cue_name = "Music_Title";
            m_transition_effect_type = TRANSITION_EFFECT.WIPE;
            m_wipe_effect_type = WIPE_EFFECT_TYPE.RANDOM;
            m_wipe_background_texture_name = "wipe_effect_background";
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitObject()
        {
            // Base initialisation runs before this screen's objects are created.
            base.InitObject();
            //
            // 背景
            //
            m_background_bitmap = new Bitmap(m_content_manager, BACKGROUND_TEXTURE_NAME, Vector2.Zero, Color.White);
            // The background is added ahead of the buttons and menu, making it the first of this
            // screen's objects in m_screen_object_list.
            m_screen_object_list.Add(m_background_bitmap);
            //
            // 戻るボタン
            //
            m_back_button = new Button( m_content_manager, BACK_BUTTON_TEXTURE, BACK_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager,"Button_Back") );
            // Gamepad B or Escape leaves the options screen through the exit transition.
            m_back_button.SelectButton = Buttons.B;
            m_back_button.SelectKey = Keys.Escape;
            m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);        
            m_screen_object_list.Add( m_back_button );
            //
            // 終了ボタン
            //
            m_quit_button = new Button( m_content_manager, QUIT_BUTTON_TEXTURE, QUIT_BUTTON_POS, BUTTON_COLOR, new AudioEffect(m_audio_manager,"Button_Quit") );
            // Quit is bound to the gamepad Back button and the Q key, not to B, which already
            // means back.
            m_quit_button.SelectButton = Buttons.Back;
            m_quit_button.SelectKey = Keys.Q;
            m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
            m_screen_object_list.Add( m_quit_button );
            //
            // オプションメニュー
            //
            m_options_menu = new OptionsMenu(m_content_manager, m_graphics, m_audio_manager, OPTIONS_MENU_DRAW_RECT);
            // The menu's changes are handled with this class's nested delegate types and relayed
            // straight to this screen's subscribers.
            m_options_menu.BrightnessChanged += new BrightnessChangedEventHandler(m_options_menu_BrightnessChanged);
            m_options_menu.VibrationChanged += new VibrationChangedEventHandler(m_options_menu_VibrationChanged);
            
            // The menu is created only here, so m_options_menu and SavedGameOptionsData are usable
            // only after InitObject.
            m_screen_object_list.Add(m_options_menu);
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
            // Only presses in the three phases tested above get here; the choice is stored before
            // the transition because OnExited reads it afterwards.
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

            // BACK is the enum's zero value, so m_pressed_button already holds it before any
            // button is pressed.
            m_pressed_button = BUTTONS.BACK;
            StartExitTransition();
        }

        /// <summary>
        /// 明るさ変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_options_menu_BrightnessChanged(object sender, BrightnessChangedEventArgs e)
        {
            // Unlike the buttons, this relay has no phase check, so a change made during a
            // transition is still passed on; the same argument object is forwarded with this
            // screen as sender.
            OnBrightnessChanged(e);
        }

        /// <summary>
        /// バイブレーション変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_options_menu_VibrationChanged(object sender, VibrationChangedEventArgs e)
        {
            // The vibration setting is forwarded the same way, with no phase check and the same
            // argument object.
            OnVibrationChanged(e);
        }

        /// <summary>
        /// プレイヤーインデックスの設定
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            // This is write-only: it sets the index on every object already in
            // m_screen_object_list, so it should be set after InitObject.
            set
            {
                foreach (IScreenObject screen_object in m_screen_object_list)
                {
                    screen_object.PlayerIndex = value;
                }
            }
        }

        /// <summary>
        /// オプション設定のデータ
        /// </summary>
        public MiniGolfSavedGameOptionsData SavedGameOptionsData
        {
            // No copy is kept here: both accessors go straight to m_options_menu, so they fail
            // with a null reference before InitObject runs.
            get { return m_options_menu.SavedGameOptionsData; }
            set { m_options_menu.SavedGameOptionsData = value; }
        }


        /// <summary>
        /// デリゲート定義
        /// </summary>
        public delegate void BackEventHandler( object sender, EventArgs e );
        /// <summary>
        /// Back and Quit carry plain EventArgs; the two change events carry the new value in their
        /// own argument types.
        /// </summary>
        public delegate void QuitEventHandler( object sender, EventArgs e );
        public delegate void BrightnessChangedEventHandler( object sender, BrightnessChangedEventArgs e );
        public delegate void VibrationChangedEventHandler( object sender, VibrationChangedEventArgs e );

        /// <summary>
        /// イベント定義
        /// </summary>
        public event BackEventHandler    Back;
        /// <summary>
        /// Back and Quit are raised only after the exit transition, while the two change events
        /// fire as soon as the menu reports a change.
        /// </summary>
        public event QuitEventHandler    Quit;
        public event BrightnessChangedEventHandler BrightnessChanged;
        public event VibrationChangedEventHandler VibrationChanged;

        /// <summary>
        /// Without subscribers the event is skipped; each raise makes a new EventArgs with this
        /// screen as sender.
        /// </summary>
        protected virtual void OnBack() {
            if (this.Back != null) {
                this.Back(this, new EventArgs());
            }
        }

        protected virtual void OnQuit() {
            if (this.Quit != null) {
                this.Quit(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes on the menu's argument object unchanged rather than building a new one.
        /// </summary>
        protected virtual void OnBrightnessChanged( BrightnessChangedEventArgs e ) {
            if (this.BrightnessChanged != null) {
                this.BrightnessChanged(this, e);
            }
        }

        protected virtual void OnVibrationChanged(VibrationChangedEventArgs e) {
            if (this.VibrationChanged != null) {
                this.VibrationChanged(this, e);
            }
        }

        /// <summary>
        /// 退場完了後の処理
        /// </summary>
        protected override void OnExited()
        {
            base.OnExited();
            // Both BUTTONS values have a case, so the default is hit only by a value outside the
            // enum's named members.
            switch( m_pressed_button )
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


        /// <summary>
        /// EventArgsの派生クラス定義
        /// </summary>
        public class BrightnessChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Public field holding the new brightness; only the constructor here sets it.
            /// </summary>
            public float m_brightness;
            public BrightnessChangedEventArgs(float brightness)
            {
                m_brightness = brightness;
            }
        }
        public class VibrationChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the new vibration setting passed to the constructor.
            /// </summary>
            public bool m_useVibration;
            public VibrationChangedEventArgs(bool useVibration)
            {
                m_useVibration = useVibration;
            }
        }
    }
}
