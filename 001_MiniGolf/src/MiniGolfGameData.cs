/*
 * Serializable holder of the theme list whose TotalStages sums every theme's stage count, counting
 * a null theme list or null stage list as zero: two themes of 3 and 4 stages give 7.
 */
using System;
using System.Collections.Generic;

namespace MiniGolf
{
    [Serializable]
    public struct MiniGolfGameData
    {
        public List<MiniGolfThemeData> theme_list;

        public int TotalStages
        {
            get
            {
                int total = 0;
                if (theme_list != null)
                {
                    foreach (MiniGolfThemeData theme in theme_list)
                    {
                        if (theme.stage_list != null)
                        {
                            total += theme.stage_list.Count;
                        }
                    }
                }
                return (total);
            }
        }
    }
}
