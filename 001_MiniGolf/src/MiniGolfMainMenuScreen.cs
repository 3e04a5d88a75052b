/*
 * Hosts the title screen: a background image, accept, back and quit buttons, and the MainMenu
 * column, all kept in the screen's object list. Pressing accept reads the menu's current
 * selection, while back and quit both choose quitting. Each handler records the choice in
 * m_pressed_button and starts the exit transition. OnExited then turns that recorded choice into
 * exactly one of the GamePlay, Options, Help, Credits or Quit events, so listeners act when the
 * screen exits rather than at the key press.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;

namespace MiniGolf
{
    class MiniGolfMainMenuScreen : AnimatedBackgroundScreen
    {
        protected const string BACKGROUND_TEXTURE_NAME = "game_main_menu_background";
        

        /// <summary>
        /// The first four values mirror MainMenu.MENU_ITEM_INDEX; QUIT is added, and both the back
        /// and the quit buttons map to it.
        /// </summary>
        protected enum BUTTONS
        {
            GAME_PLAY = 0,
            OPTIONS,
            HELP,
            CREDITS,
            QUIT,
        };

        /// <summary>
        /// Carries the choice from the button handler to OnExited. It is GAME_PLAY by default until
        /// a handler assigns it.
        /// </summary>
        protected BUTTONS m_pressed_button;
        protected Bitmap m_background_bitmap;

        protected Button m_accept_button;
        protected Button m_back_button;
        protected Button m_quit_button;

        protected readonly Vector2 ACCEPT_BUTTON_POS = new Vector2(
                                                        Screen.ACCEPT_BUTTON_POS_X,
                                                        Screen.BUTTON_POS_Y);
        protected readonly Vector2 BACK_BUTTON_POS = new Vector2(
                                                        Screen.BACK_BUTTON_POS_X,
                                                        Screen.BUTTON_POS_Y);
        protected readonly Vector2 QUIT_BUTTON_POS = new Vector2(
                                                        Screen.QUIT_BUTTON_POS_X,
                                                        Screen.BUTTON_POS_Y);

        /// <summary>
        /// This is the area in which MainMenu centres its items. With four 80-pixel items in this
        /// 370-pixel height, the column starts 25 pixels below the top.
        /// </summary>
        protected readonly Rectangle MENU_DRAW_RECT = new Rectangle(
                                                            166,
                                                            190,
                                                            944,
                                                            370);

        protected readonly Color BUTTON_COLOR = Color.White;
        protected readonly Color LABEL_COLOR = Color.Red;

        protected MainMenu m_menu;

        //--------------------------------------------------------------------//

        public PlayerIndex PlayerIndex
        {
            // The setter is write-only. The value is pushed into each object in the list at the
            // time of the call, so objects added later do not receive it.
            set
            {
                foreach (IScreenObject i in this.m_screen_object_list)
                {
                    i.PlayerIndex = value;
                }
            }
        }

        public MiniGolfMainMenuScreen(
                                ContentManager content_manager,
                                GraphicsDeviceManager graphics,
                                AudioManager audio_manager,
                                VibrationManager vibration_manager)
            :
            base(content_manager,
                    graphics,
                    audio_manager,
                    vibration_manager
            )
        {
        }

        protected override void SetupDefValues()
        {
            // The music cue, the wipe-dissolve transition and its background texture are assigned
            // after the base defaults, so they override them.
            base.SetupDefValues();
            this.m_music_cue_name = "Music_Title";
            this.m_transition_effect_type = Screen.TRANSITION_EFFECT.WIPE;
            this.m_wipe_effect_type = Screen.WIPE_EFFECT_TYPE.WIPE_DISSOLVE;
            this.m_wipe_background_texture_name = "wipe_effect_background";
        }

        protected override void InitObject()
        {
            base.InitObject();

            this.m_background_bitmap = new Bitmap(
                                        this.m_content_manager,
                                        BACKGROUND_TEXTURE_NAME,
                                        Vector2.Zero,
                                        Color.White);
            // The background is added first, ahead of the buttons and the menu in the list.
            this.m_screen_object_list.Add(this.m_background_bitmap);

            // Each button gets its own AudioEffect built from a cue name, and its handler checks
            // the screen phase before acting.
            this.m_accept_button = new Button(
                                                this.m_content_manager,
                                                Screen.SELECT_BUTTON_TEXTURE,
                                                this.ACCEPT_BUTTON_POS,
                                                this.BUTTON_COLOR,
                                                new AudioEffect(m_audio_manager, "Button_Accept")
                                                );
            this.m_accept_button.SelectButton = Buttons.A;
            this.m_accept_button.SelectKey =  Keys.Enter;
            this.m_accept_button.Selected += new Widget.SelectedEventHandler(m_accept_button_Selected);
            this.m_screen_object_list.Add(this.m_accept_button);

            this.m_back_button = new Button(
                                                this.m_content_manager,
                                                Screen.BACK_BUTTON_TEXTURE,
                                                this.BACK_BUTTON_POS,
                                                this.BUTTON_COLOR,
                                                new AudioEffect(m_audio_manager, "Button_Back")
                                                );
            this.m_back_button.SelectButton = Buttons.B;
            this.m_back_button.SelectKey = Keys.Escape;
            this.m_back_button.Selected += new Widget.SelectedEventHandler(m_back_button_Selected);
            this.m_screen_object_list.Add(this.m_back_button);

            this.m_quit_button = new Button(
                                                this.m_content_manager,
                                                Screen.QUIT_BUTTON_TEXTURE,
                                                this.QUIT_BUTTON_POS,
                                                this.BUTTON_COLOR,
                                                new AudioEffect(m_audio_manager, "Button_Quit")
                                                );
            this.m_quit_button.SelectButton = Buttons.Back;
            this.m_quit_button.SelectKey = Keys.Q;
            this.m_quit_button.Selected += new Widget.SelectedEventHandler(m_quit_button_Selected);
            this.m_screen_object_list.Add(this.m_quit_button);

            this.m_menu = new MainMenu(
                                this.m_content_manager,
                                this.m_graphics,
                                this.m_audio_manager,
                                this.MENU_DRAW_RECT
                                );
            // The menu is added as an ordinary screen object, so it receives the same treatment as
            // the buttons, including PlayerIndex.
            this.m_screen_object_list.Add(this.m_menu);
        }

        private void m_back_button_Selected(object sender, EventArgs e)
        {
            // A press counts only while the screen is starting to enter, entering or running. In
            // every other phase it is ignored, so m_pressed_button cannot be changed from those
            // phases.
            if (this.m_phase != PHASE.ENTER_TRANSITION &&
                this.m_phase != PHASE.RUNNING &&
                this.m_phase != PHASE.START_ENTER_TRANSITION)
                return;

            // Back has the same outcome as the quit button: the screen exits and then raises Quit.
            this.m_pressed_button = BUTTONS.QUIT;
            this.StartExitTransition();
        }

        private void m_accept_button_Selected(object sender, System.EventArgs e)
        {
            if (this.m_phase != PHASE.ENTER_TRANSITION &&
                this.m_phase != PHASE.RUNNING &&
                this.m_phase != PHASE.START_ENTER_TRANSITION)
                return;

            // Maps the menu's selection, which is the item that last gained focus, one-to-one onto
            // BUTTONS. Each case starts the same exit transition.
            switch (this.m_menu.SelectedMenuItem)
            {
            case MainMenu.MENU_ITEM_INDEX.GAME_PLAY:
                this.m_pressed_button = BUTTONS.GAME_PLAY;
                this.StartExitTransition();
                break;

            case MainMenu.MENU_ITEM_INDEX.OPTIONS:
                this.m_pressed_button = BUTTONS.OPTIONS;
                this.StartExitTransition();
                break;

            case MainMenu.MENU_ITEM_INDEX.HELP:
                this.m_pressed_button = BUTTONS.HELP;
                this.StartExitTransition();
                break;

            case MainMenu.MENU_ITEM_INDEX.CREDITS:
                this.m_pressed_button = BUTTONS.CREDITS;
                this.StartExitTransition();
                break;

            default:
                // Reached only if SelectedMenuItem holds a value outside the four named items.
                throw new Exception("Unhandled MainMenu.MENU_ITEM_INDEX : " + this.m_menu.SelectedMenuItem);
            }
        }

        private void m_quit_button_Selected(object sender, EventArgs e)
        {
            if (this.m_phase != PHASE.ENTER_TRANSITION &&
                this.m_phase != PHASE.RUNNING &&
                this.m_phase != PHASE.START_ENTER_TRANSITION)
                return;

            this.m_pressed_button = BUTTONS.QUIT;
            this.StartExitTransition();
        }

        protected override void OnExited()
        {
            // The base exit handling runs first, then the recorded choice picks exactly one event.
            // For example, accept with CREDITS focused stores BUTTONS.CREDITS, so OnCredits fires
            // here.
            base.OnExited();

            switch(this.m_pressed_button)
            {
            case BUTTONS.GAME_PLAY:
                this.OnGamePlay();
                break;
            case BUTTONS.OPTIONS:
                this.OnOptions();
                break;
            case BUTTONS.HELP:
                this.OnHelp();
                break;
            case BUTTONS.CREDITS:
                this.OnCredits();
                break;
            case BUTTONS.QUIT:
                this.OnQuit();
                break;
            default:
                // Reached only if m_pressed_button holds a value outside the five named buttons.
                throw new Exception("Unhandled MiniGolfGame.BUTTONS :" + this.m_pressed_button);
            }
        }

        //Event
        public delegate void GamePlayEventHandler(Object sender, System.EventArgs e);
        public event GamePlayEventHandler GamePlay;
        /// <summary>
        /// Each On method here raises its event with empty EventArgs and does nothing when no
        /// handler is subscribed.
        /// </summary>
        protected virtual void OnGamePlay()
        {
            if(this.GamePlay != null)
                this.GamePlay(this, new EventArgs());
        }

        public delegate void OptionEventHandler(Object sender, System.EventArgs e);
        public event OptionEventHandler Options;
        protected virtual void OnOptions()
        {
            if (this.Options != null)
                this.Options(this, new EventArgs());
        }

        public delegate void HelpEventHandler(Object sender, System.EventArgs e);
        public event HelpEventHandler Help;
        protected virtual void OnHelp()
        {
            if (this.Help != null)
                this.Help(this, new EventArgs());
        }

        public delegate void CreditsEventHandler(Object sender, System.EventArgs e);
        public event CreditsEventHandler Credits;
        protected virtual void OnCredits()
        {
            if (this.Credits != null)
                this.Credits(this, new EventArgs());
        }

        public delegate void QuitEventHandler(Object sender, System.EventArgs e);
        public event QuitEventHandler Quit;
        protected virtual void OnQuit()
        {
            if (this.Quit != null)
                this.Quit(this, new EventArgs());
        }
    }
}
