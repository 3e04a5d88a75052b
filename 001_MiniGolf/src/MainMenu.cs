/*
 * Builds the main menu as a vertical column of blinking texture items, one for each triple of
 * texture names, centred in a rectangle given by the caller. Each item stores its list position,
 * cast to MENU_ITEM_INDEX, in its Tag. A shared focus handler copies that tag into
 * m_selected_menu_item whenever an item gains focus, and SelectedMenuItem reports that value.
 * Every item shares the same scroll sound effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Menu;

namespace MiniGolf
{
    class MainMenu : Menu
    {
        //-------------------- constant --------------------------------

        protected const int ITEM_WIDTH = 300;
        protected const int ITEM_HEIGHT = 80;
        protected const int ITEM_Y_SPACE = 0;

        //------------------ instance ----------------------------------

        protected AudioEffect m_menu_item_audio_effect;
        protected AudioEffect m_select_audio_effect;
        protected Rectangle m_draw_rectangle;

        /// <summary>
        /// This is GAME_PLAY (zero) until the first focus event, which matches the initially
        /// focused item.
        /// </summary>
        protected MENU_ITEM_INDEX m_selected_menu_item;

        public MENU_ITEM_INDEX SelectedMenuItem
        {
            get { return this.m_selected_menu_item; }
        }

        protected readonly Color MENU_ITEM_COLOR = Color.White;
        protected readonly Color FOCUSED_MENU_ITEM_COLOR = Color.White;
        protected readonly Color DISABLED_MENU_ITEM_COLOR = Color.LightGray;

        /// <summary>
        /// Each item takes three consecutive entries: its normal texture, its focused texture, then
        /// a third name. The order of the triples must match MENU_ITEM_INDEX, because an item's
        /// loop index is cast straight to that enum.
        /// </summary>
        protected readonly string[] ITEMS_TEXTURE_NAME = 
        {
            "menu_main_game_play",
            "menu_main_game_play_focused",
            "",

            "menu_options",
            "menu_options_focused",
            "",

            "menu_help",
            "menu_help_focused",
            "",

            "menu_credits",
            "menu_credits_focused",
            "",
        };

        public MainMenu(
            Microsoft.Xna.Framework.Content.ContentManager content_manager,
            GraphicsDeviceManager graphics,
            AudioManager audio_manager,
            Rectangle draw_rectangle
            ) : base(content_manager, graphics)
        {
            this.m_menu_item_audio_effect = new AudioEffect(audio_manager, "Menu_Scroll");
            this.m_select_audio_effect = new AudioEffect(audio_manager, "Menu_Accept");

            this.m_draw_rectangle = draw_rectangle;
        }

        // Methods
        protected override void InitWidgetContainer()
        {
            // Twelve names give four items. Example with the 944x370 rectangle at (166,190) that
            // the title screen passes: total_height is 320, so y starts at 190 + 25 = 215 and x is
            // 166 + 322 = 488. The items then sit at y 215, 295, 375 and 455.
            int item_count = this.ITEMS_TEXTURE_NAME.Length / 3;
            int total_height = MainMenu.ITEM_HEIGHT * item_count;

            int y = this.m_draw_rectangle.Y + (this.m_draw_rectangle.Height - total_height) / 2;
            int x = this.m_draw_rectangle.X + (this.m_draw_rectangle.Width - MainMenu.ITEM_WIDTH) / 2;

            List<Widget> widgets = new List<Widget>();

            for (int ii = 0; ii < item_count; ++ii)
            {
                Widget w;

                w = new BlinkTextureMenuItem(
                        this.m_content_manager,
                        this.ITEMS_TEXTURE_NAME[ii * 3],
                        this.ITEMS_TEXTURE_NAME[ii * 3 + 1],
                        this.ITEMS_TEXTURE_NAME[ii * 3 + 2],
                        new Vector2(x, y),
                        this.MENU_ITEM_COLOR,
                        this.FOCUSED_MENU_ITEM_COLOR,
                        this.DISABLED_MENU_ITEM_COLOR,
                        this.m_menu_item_audio_effect
                        );
                w.Enabled = true;
                // The Tag is the only link from a widget back to its menu entry; w_FocusChanged
                // reads it back.
                w.Tag = (MainMenu.MENU_ITEM_INDEX)ii;
                w.FocusChanged += new Widget.FocusChangedEventHandler(w_FocusChanged);

                widgets.Add(w);

                y += MainMenu.ITEM_HEIGHT;
            }

            this.m_widget_container = new WidgetContainer(this.m_content_manager, widgets);
            // Focusing item 0 first agrees with the default GAME_PLAY selection, so
            // SelectedMenuItem is correct before any focus change.
            this.m_widget_container.InitActiveWidgetIndex = 0;
            this.m_widget_container.PlayerIndex = base.PlayerIndex;
        }

        private void w_FocusChanged(object sender, OBTANOR.XNA.Screen.Widget.FocusChangedEventArgs e)
        {
            // Only focus gains matter. The newly focused item reports its own Tag, so the loss on
            // the previous item can be ignored.
            if (e.Focus == false)
            {// lose focus
                return;
            }

            this.m_selected_menu_item = (MainMenu.MENU_ITEM_INDEX)((Widget)sender).Tag;
        }

        //------------ event -------------------

        public delegate void ItemChangedEventHandler(Object sender, System.EventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected virtual void OnItemChanged()
        {
            // ItemChanged is raised with empty EventArgs, and only when a handler is subscribed.
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }
        }

        //-----------ennum, class, struct------------------
        public enum MENU_ITEM_INDEX
        {
            GAME_PLAY = 0,
            OPTIONS,
            HELP,
            CREDITS,
        }
    }
}
