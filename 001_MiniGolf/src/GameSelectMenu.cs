/*
 * Save-slot menu offering MAX_SAVED_GAMES slots, each backed by an XML file. InitWidgetContainer
 * first loads every existing slot file through the storage container, when one is set. It then
 * builds one menu item per slot, stacked and centred in m_draw_rectangle, showing the saved-game
 * texture for slots with nonzero TotalGameTime and the new-game texture otherwise. Each item's Tag
 * holds its slot index, and gaining focus makes that slot current and raises GameChanged with its
 * data and filename. StorageContainer must be set before InitWidgetContainer runs for any saves to
 * be read.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;


using OBTANOR.XNA.Menu;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.IO;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace MiniGolf
{
    class GameSelectMenu:Menu
    {
        /// <summary>
        /// Carries the focused slot's index, its loaded data and the file path that SavedFilename
        /// gives for it.
        /// </summary>
        public class GameChangedEventArgs : System.EventArgs
        {
            public int m_game_index;
            public MiniGolfSavedGameData m_saved_game_data;
            public string m_filename;

            public GameChangedEventArgs(int game_index, MiniGolfSavedGameData saved_game_data, string filename)
            {
                m_game_index = game_index;
                m_saved_game_data = saved_game_data;
                m_filename = filename;
            }
        }

        public delegate void GameChangedEventHandler(object sender, GameChangedEventArgs e);

        #region Constructors
        public GameSelectMenu(ContentManager content_manager, GraphicsDeviceManager graphics,
            AudioManager audio_manager, Rectangle draw_rectangle)
            : base(content_manager, graphics)
        {
            m_menu_item_audio_effect = new AudioEffect(audio_manager, "Menu_Scroll");
            m_select_audio_effect = new AudioEffect(audio_manager, "Menu_Accept");
            m_draw_rectangle = draw_rectangle;
        }
        #endregion

        #region Constants
        protected const int THUMB_WIDTH = 300;
        protected const int THUMB_HEIGHT = 80;
        protected const int THUMB_Y_SPACE = 0;
        /// <summary>
        /// Fixes the slot count, the length of m_saved_game_data_array and the number of menu items
        /// built.
        /// </summary>
        private const int MAX_SAVED_GAMES = 6;
        private const string BASE_SAVE_FILE_NAME = "saved_game_data";

        private const string NEW_GAME_TEXTURE_NAME = "menu_new_game";
        private const string NEW_GAME_FOCUSED_TEXTURE_NAME = "menu_new_game_focused";
        private const string SAVED_GAME_TEXTURE_NAME = "menu_saved_game";
        private const string SAVED_GAME_FOCUSED_TEXTURE_NAME = "menu_saved_game_focused";
        #endregion

        #region Members
        protected readonly Color MENU_ITEM_COLOR = Color.White;
        protected readonly Color FOCUSED_MENU_ITEM_COLOR = Color.White;

        protected AudioEffect m_menu_item_audio_effect;
        protected AudioEffect m_select_audio_effect;

        /// <summary>
        /// Indexed by slot; a slot whose file is missing or fails to load keeps the array's default
        /// entry.
        /// </summary>
        protected MiniGolfSavedGameData[] m_saved_game_data_array =
            new MiniGolfSavedGameData[MAX_SAVED_GAMES];
        /// <summary>
        /// One serializer serves every slot: its Filename is set before each Deserialize call.
        /// </summary>
        private XmlFileSerializer<MiniGolfSavedGameData>  m_saved_game_data_serializer =
            new XmlFileSerializer<MiniGolfSavedGameData>();

        protected Rectangle m_draw_rectangle;

        /// <summary>
        /// When null, SavedFilename returns a bare file name and InitWidgetContainer loads no
        /// saves.
        /// </summary>
        protected StorageContainer m_storage_container = null;

        /// <summary>
        /// Slot of the focused item, set by w_FocusChanged or CurrSavedGameIndex and used as the
        /// initial focus when the container is built.
        /// </summary>
        protected int m_curr_game_index;
        #endregion

        #region Properties
        public StorageContainer StorageContainer
        {
            get { return m_storage_container; }
            set { m_storage_container = value; }
        }
        public int CurrSavedGameIndex
        {
            get { return m_curr_game_index; }
            set {
                m_curr_game_index = value;
                // Before the container exists only the field is set; InitWidgetContainer later
                // reads it for the initial focus.
                if (m_widget_container != null)
                {
                    m_widget_container.InitActiveWidgetIndex = value;
                }
            }
        }
        public MiniGolfSavedGameData CurrSavedGameData
        {
            get { return m_saved_game_data_array[m_curr_game_index]; }            
        }
        public string CurrSavedGameFilename
        {
            get { return SavedFilename(m_curr_game_index); }            
        }
        #endregion

        #region Methods
        /// <summary>
        /// Index 2 gives saved_game_data_2.xml, joined to the container's path when a container is
        /// set.
        /// </summary>
        protected string SavedFilename(int index)
        {
            if (m_storage_container != null)
            {
                // XBOX360 has a saved game path.
                return Path.Combine(m_storage_container.Path, string.Format("{0}_{1}.xml", BASE_SAVE_FILE_NAME, index));
            }
            // WINDOWS has not a saved game path.
            return string.Format("{0}_{1}.xml", BASE_SAVE_FILE_NAME, index);
        }

        protected override void InitWidgetContainer()
        {
            // Load the previous game data
            if (m_storage_container != null)
            {
                string filename;
                for (int i = 0; i < MAX_SAVED_GAMES; ++i)
                {
                    filename = SavedFilename(i);
                    // A missing file leaves that slot's array entry untouched.
                    if (File.Exists(filename))
                    {
                        m_saved_game_data_serializer.Filename = filename;
                        try
                        {
                            m_saved_game_data_array[i] = m_saved_game_data_serializer.Deserialize();
                        }
                        catch (Exception)
                        {
                            // Ignore errors if can't open previous config
                        }
                    }
                }
            }
            int num_items = MAX_SAVED_GAMES;
            // Items are packed with no gap, so the column height is THUMB_HEIGHT times the slot
            // count: 6 × 80 = 480.
            int menu_height = THUMB_HEIGHT * num_items;

            // Centres the column: in a 1280×720 rectangle at the origin, y starts at (720 - 480) /
            // 2 = 120 and x at (1280 - 300) / 2 = 490.
            int y = m_draw_rectangle.Y + (m_draw_rectangle.Height - menu_height) / 2;
            int x = m_draw_rectangle.X + (m_draw_rectangle.Width - THUMB_WIDTH) / 2 ;

            List<Widget> widget_list = new List<Widget>();

            // Create a widget container with the menu items.
            for (int i = 0; i < num_items; ++i)
            {
                Widget b;
                // A nonzero TotalGameTime picks the saved-game textures; otherwise the slot shows
                // the new-game textures.
                if (m_saved_game_data_array[i].TotalGameTime != 0)
                {
                    b = new BlinkTextureMenuItem(
                        m_content_manager,
                        SAVED_GAME_TEXTURE_NAME,
                        SAVED_GAME_FOCUSED_TEXTURE_NAME,
                        "", // There is nothing to draw
                        new Vector2(x, y),
                        MENU_ITEM_COLOR, FOCUSED_MENU_ITEM_COLOR, Color.LightGray,
                        m_menu_item_audio_effect);
                }
                else
                {
                    b = new BlinkTextureMenuItem(
                        m_content_manager,
                        NEW_GAME_TEXTURE_NAME,
                        NEW_GAME_FOCUSED_TEXTURE_NAME,
                        "", // There is nothing to draw
                        new Vector2(x, y),
                        MENU_ITEM_COLOR, FOCUSED_MENU_ITEM_COLOR, Color.LightGray,
                        m_menu_item_audio_effect);
                }
                // The slot index stored here is cast back to int in w_FocusChanged to find which
                // slot gained focus.
                b.Tag = i;
                b.FocusChanged += new Widget.FocusChangedEventHandler(w_FocusChanged);
                widget_list.Add(b);
                // Each item sits THUMB_HEIGHT below the last: 120, 200, 280 and so on in the
                // example above.
                y += THUMB_HEIGHT;
            }
            m_widget_container = new WidgetContainer(m_content_manager, widget_list);
            m_widget_container.InitActiveWidgetIndex = m_curr_game_index;
            m_widget_container.PlayerIndex = this.PlayerIndex;
        }

        void w_FocusChanged(object sender, Widget.FocusChangedEventArgs e)
        {
            // Losing focus is ignored, so each move between items raises GameChanged once, for the
            // newly focused slot.
            if (e.Focus)
            {                
                m_curr_game_index = (int)((Widget)sender).Tag;
                OnGameChanged(m_curr_game_index, m_saved_game_data_array[m_curr_game_index], 
                    SavedFilename(m_curr_game_index));
            }
        }
        public event GameChangedEventHandler GameChanged;
        protected virtual void OnGameChanged(int game_index,
            MiniGolfSavedGameData saved_game_data, string filename)
        {
            // Raised only when a handler is attached.
            if (GameChanged != null)
            {
                GameChanged(this, new GameChangedEventArgs(game_index, 
                    saved_game_data, filename));
            }
        }
        #endregion
    }
}
