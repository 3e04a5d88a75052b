/*
 * Builds the pause menu as a vertical column of blinking texture items, centred in the rectangle
 * given to the constructor, and tracks which item holds focus. ITEMS_TEXTURE_NAME is read in
 * triples of normal, focused and disabled texture names, and each widget's Tag holds its
 * MENU_ITEM_INDEX so focus events can be mapped back to the enum. The trial state is read from
 * Guide.IsTrialMode when the widgets are built; in trial mode each item's Enabled comes from
 * ITEMS_TRIAL_MODE_ENABLED, otherwise every item is enabled. The IsTrialMode setter reapplies that
 * rule to the widgets, so it depends on InitWidgetContainer having built the container.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Menu;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace MiniGolf
{
    class GamePausedMenu : Menu
    {
        /// <summary>
        /// The order here must match the triples in ITEMS_TEXTURE_NAME and the entries in
        /// ITEMS_TRIAL_MODE_ENABLED, because InitWidgetContainer casts the loop index straight to
        /// this enum.
        /// </summary>
        public enum MENU_ITEM_INDEX
        {
            CONTINUE,
            MAIN_MENU,
            SELECT_STAGE,
            OPTIONS,
            HELP,
        }

        public delegate void ItemChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// ITEM_WIDTH is used to centre items horizontally; ITEM_HEIGHT is both an item's height
        /// and the vertical step between consecutive items.
        /// </summary>
        protected const int ITEM_WIDTH = 300;
		protected const int ITEM_HEIGHT = 80;
		protected const int ITEM_Y_SPACE = 0;

		protected readonly Color MENU_ITEM_COLOR = Color.White;
        protected readonly Color FOCUSED_MENU_ITEM_COLOR = Color.White;
        protected readonly Color DISABLED_MENU_ITEM_COLOR = Color.LightGray;
        /// <summary>
        /// Three names per item, in normal, focused, disabled order; only the select-stage item
        /// names a disabled texture, and it is also the only item switched off in trial mode.
        /// </summary>
        protected readonly String[] ITEMS_TEXTURE_NAME = { 
																	 "menu_paused_continue",		"menu_paused_continue_focused",         "",
																	 "menu_main_menu",				"menu_main_menu_focused",				"",
																	 "menu_paused_select_stage",    "menu_paused_select_stage_focused",     "menu_paused_select_stage_disabled",
				                                                     "menu_options",				"menu_options_focused",                 "",
				                                                     "menu_help",					"menu_help_focused",					""
                                                                };
        /// <summary>
        /// Indexed by item position, in MENU_ITEM_INDEX order; only SELECT_STAGE is false.
        /// </summary>
        protected readonly bool[] ITEMS_TRIAL_MODE_ENABLED = { true, true, false, true, true };

        protected AudioEffect m_menu_item_audio_effect;
        protected AudioEffect m_select_audio_effect;
        protected Rectangle m_draw_rectangle;
        protected MENU_ITEM_INDEX m_selected_menu_item;
        protected bool m_is_trial_mode;

        /// <summary>
        /// Acts only when the value changes; the loop index also indexes ITEMS_TRIAL_MODE_ENABLED,
        /// so the widget list must not hold more items than that table.
        /// </summary>
        public bool IsTrialMode
        {
            set
            {
                if (m_is_trial_mode != value)
                {
                    m_is_trial_mode = value;

                    for (int i = 0; i < m_widget_container.WidgetList.Count; i++)
                    {
                        m_widget_container.WidgetList[i].Enabled = (m_is_trial_mode == true) ? ITEMS_TRIAL_MODE_ENABLED[i] : true;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the item that most recently gained focus; before any focus event it is CONTINUE,
        /// the enum's zero value.
        /// </summary>
        public MENU_ITEM_INDEX SelectedMenuItem
        {
            get { return m_selected_menu_item; }
        }

        public GamePausedMenu(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, Rectangle draw_rectangle) : base(content_manager, graphics)
        {
            m_menu_item_audio_effect = new AudioEffect(audio_manager, "Menu_Scroll");
            m_select_audio_effect = new AudioEffect(audio_manager, "Menu_Accept");

            m_draw_rectangle = draw_rectangle;
        }

        /// <summary>
        /// Centres the column: with five items the column is 400 high, so in a rectangle at Y 0
        /// with height 600 the first item sits at y 100, and with width 1280 at X 0 every item sits
        /// at x 490.
        /// </summary>
        protected override void InitWidgetContainer()
        {
            int num_of_items = ITEMS_TEXTURE_NAME.Length / 3;
            int total_item_height = ITEM_HEIGHT * num_of_items;

            int item_pos_y = m_draw_rectangle.Y + (m_draw_rectangle.Height - total_item_height) / 2;
            int item_pos_x = m_draw_rectangle.X + (m_draw_rectangle.Width - ITEM_WIDTH) / 2;

            Widget w;

            // Capturing the trial state here lets the IsTrialMode setter compare against the state
            // the widgets were built with.
            m_is_trial_mode = Guide.IsTrialMode;

            List<Widget> widget_list = new List<Widget>();

            for (int i = 0; i < num_of_items; i++)
            {
                w = new BlinkTextureMenuItem(m_content_manager, ITEMS_TEXTURE_NAME[i * 3], ITEMS_TEXTURE_NAME[i * 3 + 1], ITEMS_TEXTURE_NAME[i * 3 + 2], new Vector2(item_pos_x, item_pos_y), MENU_ITEM_COLOR, FOCUSED_MENU_ITEM_COLOR, DISABLED_MENU_ITEM_COLOR, m_menu_item_audio_effect);
                w.Enabled = (m_is_trial_mode == true) ? ITEMS_TRIAL_MODE_ENABLED[i] : true;
                w.Tag = (MENU_ITEM_INDEX)i;
                w.FocusChanged += new Widget.FocusChangedEventHandler(w_FocusChanged);
                widget_list.Add(w);

                item_pos_y += ITEM_HEIGHT;
            }

            m_widget_container = new WidgetContainer(m_content_manager, widget_list);
			// Focus starts on the first widget, CONTINUE.
			m_widget_container.InitActiveWidgetIndex = 0;
			m_widget_container.PlayerIndex = base.PlayerIndex;
        }

        /// <summary>
        /// Focus-loss events are ignored, so the selection always names the widget that last gained
        /// focus.
        /// </summary>
        private void w_FocusChanged(object sender, Widget.FocusChangedEventArgs e)
        {
            if (e.Focus == false)
            {
                return;
            }

            m_selected_menu_item = (MENU_ITEM_INDEX)((Widget)sender).Tag;
        }

        public event ItemChangedEventHandler ItemChanged;
        protected virtual void OnItemChanged()
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new EventArgs());
            }
        }

    }

}
