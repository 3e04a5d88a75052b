/*
 * Builds a vertically centred column of thumbnail menu items, one per theme in the game data, and
 * tracks which theme has focus. Each item stores its list index in Tag. When an item gains focus,
 * the handler copies that index into m_curr_theme_index and raises ThemeIndexChanged. GameData
 * must be set before InitWidgetContainer runs, since both the layout and CurrThemeData read
 * m_game_data.theme_list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Menu;
using OBTANOR.XNA.Audio;

namespace MiniGolf
{
  class ThemeSelectMenu : Menu
  {
    public class ThemeIndexChangedEventArgs : EventArgs
    {
      /// <summary>
      /// Index into theme_list of the theme that just gained focus.
      /// </summary>
      public int m_theme_index;

      public ThemeIndexChangedEventArgs(int theme_index)
      {
        m_theme_index = theme_index;
      }
    }

    public delegate void ThemeIndexChangedEventHandler(
     object sender,
     ThemeIndexChangedEventArgs e);

    protected const int THUMB_WIDTH = 300;
    protected const int THUMB_HEIGHT = 100;
    protected const int THUMB_Y_SPACE = 10;
    protected readonly Color MENU_ITEM_COLOR = Color.White;
    protected readonly Color FOCUSED_MENU_ITEM_COLOR = Color.White;

    protected AudioEffect m_menu_item_audio_effect;
    protected AudioEffect m_select_audio_effect;
    protected Rectangle m_draw_rectangle;
    protected MiniGolfGameData m_game_data;

    protected int m_curr_theme_index;
    public int CurrThemeIndex
    {
      get { return m_curr_theme_index; }
      set { m_curr_theme_index = value; }
    }

    public MiniGolfThemeData CurrThemeData
    {
      // There is no bounds check, so the index must be valid for theme_list.
      get { return m_game_data.theme_list[m_curr_theme_index]; }
    }

    public MiniGolfGameData GameData
    {
      set { m_game_data = value; }
    }

    public ThemeSelectMenu(
     ContentManager content_manager,
     GraphicsDeviceManager graphics,
     AudioManager audio_manager,
     Rectangle draw_rectangle)
      : base(content_manager, graphics)
    {
      m_menu_item_audio_effect = new AudioEffect(audio_manager,
       "Menu_Scroll");
      m_select_audio_effect = new AudioEffect(audio_manager,
       "Menu_Accept");

      m_draw_rectangle = draw_rectangle;
    }

    protected override void InitWidgetContainer()
    {
      int len = m_game_data.theme_list.Count;

      // Column height is n thumbs plus n-1 gaps, so 3 themes give 110*3-10 = 320.
      int total_height = (THUMB_HEIGHT + THUMB_Y_SPACE)*len - THUMB_Y_SPACE;

      // Centres the column and then shifts it down by one gap. For a 0,0,1280,720 rectangle and 3
      // themes, top is 200+10 = 210 and left is 490, and the items sit at Y 210, 320 and 430.
      int top = m_draw_rectangle.Y + (m_draw_rectangle.Height - total_height)/2 + THUMB_Y_SPACE;
      int left = m_draw_rectangle.X + (m_draw_rectangle.Width - THUMB_WIDTH) / 2;

      List<Widget> widget_list = new List<Widget>();

      for(int i = 0; i < len; ++i)
      {
        Widget w = new BlinkTextureMenuItem(m_content_manager,
         m_game_data.theme_list[i].thumb_name,
         m_game_data.theme_list[i].focused_thumb_name,
         "",
         new Vector2(left, top),
         MENU_ITEM_COLOR,
         FOCUSED_MENU_ITEM_COLOR,
         Color.LightGray,
         m_menu_item_audio_effect);

        // w_FocusChanged casts Tag back to int to recover the theme index.
        w.Tag = i;
        w.FocusChanged += new Widget.FocusChangedEventHandler(w_FocusChanged);

        widget_list.Add(w);

        top += THUMB_HEIGHT + THUMB_Y_SPACE;
      }

      m_widget_container = new WidgetContainer(m_content_manager, widget_list);

      // Initial focus goes to the theme at m_curr_theme_index.
      m_widget_container.InitActiveWidgetIndex = m_curr_theme_index;
      m_widget_container.PlayerIndex = PlayerIndex;
    }

    private void w_FocusChanged(object sender, Widget.FocusChangedEventArgs e)
    {
      // Only a gain of focus updates the index; a loss of focus is ignored.
      if (e.Focus)
      {
        m_curr_theme_index = (int)((Widget)sender).Tag;
        OnThemeIndexChanged(m_curr_theme_index);
      }
    }

    public event ThemeSelectMenu.ThemeIndexChangedEventHandler ThemeIndexChanged;
    protected virtual void OnThemeIndexChanged(int theme_index)
    {
      // With no subscribers the index still changes, but no event is raised.
      if (ThemeIndexChanged != null)
      {
        ThemeIndexChanged(this, new ThemeIndexChangedEventArgs(theme_index));
      }
    }
  }
}
