/*
 * A serializable save record holding the last played date and a list of theme entries, each with
 * its own list of stages carrying an id, a score and a play time. Lookups find a theme by id, then
 * find a stage by id using that theme's index. The totals walk every theme and stage, treating a
 * null list as empty.
 */
using System;
using System.Collections.Generic;

namespace MiniGolf
{
    [Serializable]
    public struct MiniGolfSavedGameData
    {
        public DateTime last_played_date;
        public List<MiniGolfSavedThemeData> theme_list;

        /// <summary>
        /// Linear search that returns the first index whose id equals the argument by string value.
        /// It returns -1 when the list is null or nothing matches.
        /// </summary>
        public int FindSavedThemeData(string id)
        {
            if (this.theme_list == null)
            {
                return -1;
            }

            for (int ii = 0; ii < this.theme_list.Count; ++ii)
            {
                if (this.theme_list[ii].id == id)
                {
                    return ii;
                }
            }

            return -1;
        }

        /// <summary>
        /// theme_index must be a valid index into theme_list, such as a non-negative result of
        /// FindSavedThemeData; -1 would make the List indexer throw ArgumentOutOfRangeException.
        /// Returns -1 for a null stage list or no match.
        /// </summary>
        public int FindSavedStageData(int theme_index, string id)
        {
            if (this.theme_list[theme_index].stage_list == null)
            {
                return -1;
            }

            for (int ii = 0; ii < this.theme_list[theme_index].stage_list.Count; ++ii)
            {
                if (this.theme_list[theme_index].stage_list[ii].id == id)
                {
                    return ii;
                }
            }

            return -1;
        }

        /// <summary>
        /// Counts stage entries, not distinct ids. A theme whose stage list is null adds zero.
        /// </summary>
        public int TotalStages
        {
            get
            {
                int nResult = 0;

                if (this.theme_list != null)
                {
                    foreach (MiniGolfSavedThemeData it in this.theme_list)
                    {
                        if (it.stage_list != null)
                        {
                            nResult += it.stage_list.Count;
                        }
                    }
                }

                return nResult;
            }
        }

        /// <summary>
        /// Example: one theme with stage scores 3 and 4 and another with 5 give 12. A theme with a
        /// null stage list adds nothing.
        /// </summary>
        public int TotalGameScore
        {
            get
            {
                int nResult = 0;

                if (this.theme_list != null)
                {
                    foreach (MiniGolfSavedThemeData it_theme in this.theme_list)
                    {
                        if (it_theme.stage_list != null)
                        {
                            foreach (MiniGolfSavedThemeStageData it_stage in it_theme.stage_list)
                            {
                                nResult += it_stage.score;
                            }
                        }
                    }
                }

                return nResult;
            }
        }

        /// <summary>
        /// Sums played_time_sec over every stage, so the result is also in seconds.
        /// </summary>
        public int TotalGameTime// second
        {
            get
            {
                int nResult = 0;

                if (this.theme_list != null)
                {
                    foreach (MiniGolfSavedThemeData it_theme in this.theme_list)
                    {
                        if (it_theme.stage_list != null)
                        {
                            foreach (MiniGolfSavedThemeStageData it_stage in it_theme.stage_list)
                            {
                                nResult += it_stage.played_time_sec;
                            }
                        }
                    }
                }

                return nResult;
            }
        }
    }
}
