/*
 * Checks the saved-game helpers against a save built by hand, then loads the shipped game
 * definitions file and checks every theme and stage in it. The lookup and total tests share one
 * save in which the second theme has a null stage list. The tests check that lookups return an
 * index or -1, and that totals skip the theme without stages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OBTANOR.XNA.IO;
using Xunit;

namespace MiniGolf.Tests
{
    // The game's own data rules: saved-game lookups and totals, and the shipped game definitions.
    public class GameDataTests
    {
        private static MiniGolfSavedThemeStageData Stage(string id, int score, int seconds)
        {
            return new MiniGolfSavedThemeStageData { id = id, score = score, played_time_sec = seconds };
        }

        /// <summary>
        /// THEME_B's null stage_list is the edge case: both the lookups and the totals must cope
        /// with a theme that has no list at all.
        /// </summary>
        private static MiniGolfSavedGameData TwoThemesOneWithoutStages()
        {
            MiniGolfSavedGameData saved = new MiniGolfSavedGameData();
            saved.theme_list = new List<MiniGolfSavedThemeData>
            {
                new MiniGolfSavedThemeData { id = "THEME_A", stage_list = new List<MiniGolfSavedThemeStageData> { Stage("A1", 900, 40), Stage("A2", 1200, 65) } },
                new MiniGolfSavedThemeData { id = "THEME_B", stage_list = null },
            };
            return saved;
        }

        [Fact]
        public void SavedThemesAndStagesAreFoundByIdAndMissingOnesAreMinusOne()
        {
            MiniGolfSavedGameData saved = TwoThemesOneWithoutStages();

            // Lookups return the position in theme_list, so THEME_B, the second entry, gives 1.
            Assert.Equal(1, saved.FindSavedThemeData("THEME_B"));
            Assert.Equal(-1, saved.FindSavedThemeData("THEME_C"));
            // The first argument is the theme's index (0 is THEME_A). The result is the stage's
            // position within that theme's stage_list, so A2 gives 1.
            Assert.Equal(1, saved.FindSavedStageData(0, "A2"));
            Assert.Equal(-1, saved.FindSavedStageData(0, "A3"));
            // A theme saved without stages has none to find.
            Assert.Equal(-1, saved.FindSavedStageData(1, "B1"));
            // A new game has no themes at all.
            Assert.Equal(-1, new MiniGolfSavedGameData().FindSavedThemeData("THEME_A"));
        }

        [Fact]
        public void TotalsAddUpEveryStageAndSkipThemesWithoutStages()
        {
            MiniGolfSavedGameData saved = TwoThemesOneWithoutStages();

            // Only THEME_A's two stages count; THEME_B adds nothing.
            Assert.Equal(2, saved.TotalStages);
            // 900 + 1200 = 2100.
            Assert.Equal(2100, saved.TotalGameScore);
            // 40 + 65 = 105 seconds.
            Assert.Equal(105, saved.TotalGameTime);
            // An empty slot shows as a new game because its total time is 0.
            Assert.Equal(0, new MiniGolfSavedGameData().TotalGameTime);
        }

        [Fact]
        public void ShippedGameDefinitionsLoadFromTheProgramFolderWithPlayableStages()
        {
            // The file is read from the test's output folder, so the data file has to be copied
            // there at build.
            MiniGolfGameData data = new XmlFileSerializer<MiniGolfGameData>(
                Path.Combine(AppContext.BaseDirectory, "Data", "game_defs.xml")).Deserialize();

            Assert.True(data.theme_list.Count >= 2);
            Assert.Equal(4, data.TotalStages);
            // At least one theme marked for trial mode must also contain a stage marked for trial
            // mode.
            Assert.Contains(data.theme_list, theme => theme.use_in_trial_mode != 0 && theme.stage_list.Exists(stage => stage.use_in_trial_mode != 0));
            foreach (MiniGolfThemeData theme in data.theme_list)
            {
                Assert.NotEmpty(theme.stage_list);
                foreach (MiniGolfThemeStageData stage in theme.stage_list)
                {
                    // Mesh names are compared with upper-cased mesh names, and an empty prefix
                    // would match every mesh.
                    foreach (string name in new[] { stage.start_mesh_name, stage.target_mesh_name, stage.score_bonus_mesh_name_prefix,
                                                    stage.time_bonus_mesh_name_prefix, stage.out_of_bounds_mesh_name_prefix, stage.cameraPointTourMeshNamePrefix })
                    {
                        Assert.False(string.IsNullOrEmpty(name));
                        Assert.Equal(name.ToUpper(), name);
                    }
                    Assert.True(stage.penaltyScore < 0);
                    // The class name is qualified with the MiniGolf assembly. Type.GetType returns
                    // null when no such type exists there, which fails the check.
                    Assert.NotNull(Type.GetType(stage.terrainClassName + ", MiniGolf"));
                }
            }
        }
    }
}
