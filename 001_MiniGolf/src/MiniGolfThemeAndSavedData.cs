/*
 * Plain data records for themes and saved progress. MiniGolfThemeData describes a theme and its
 * stages, the two saved structs hold the last played date and per-stage results, and
 * MiniGolfSavedGameOptionsData keeps the option settings as ints.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;


namespace MiniGolf
{
  [Serializable()]
  public struct MiniGolfThemeData
  {
    public enum ThemeClass {DEFAULT, CLASSIC, EARTH, SAND, MOON};

    public string id;
    public string name;
    public ThemeClass class_id;
    public string description;

    public string thumb_name;
    public string focused_thumb_name;

    public int use_in_trial_mode;
    /// <summary>
    /// Theme and saved records carry their own id strings rather than references to one another.
    /// </summary>
    public List<MiniGolfThemeStageData> stage_list;
  }

  [Serializable()]
  public struct MiniGolfSavedThemeData
  {
    public string id;
    public DateTime last_played_date;
    /// <summary>
    /// Each saved stage keeps its score, shot count and play time in seconds beside its id.
    /// </summary>
    public List<MiniGolfSavedThemeStageData> stage_list;
  };

  [Serializable()]
  public struct MiniGolfSavedThemeStageData
  {
    public string id;
    public DateTime last_played_date;
    public int score;
    public int shoots_num;
    public int played_time_sec;
  }

  [Serializable()]
  public struct MiniGolfSavedGameOptionsData
  {
    public int music_volume_001;
    public int effect_volume_001;
    public int brightness_001;

    public int use_vibration;
  };
}
