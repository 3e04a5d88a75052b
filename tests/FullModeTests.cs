using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Screen;
using OBTANOR.XNA.Vibration;
using Xunit;

namespace MiniGolf.Tests
{
    // The full (bought) game, driven from the start with the pad: each test sets the stand-in paid
    // itself, on the title, before the title's Start.
    public class FullModeTests : IDisposable
    {
        private readonly GameDriver m_driver = new GameDriver();

        private string Container { get { return Path.Combine(m_driver.StorageFolder, "NDA_MINI_GOLF"); } }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
            SignedInGamer.SimulateSignIn(PlayerIndex.One, SignedInGamer.LocalProfileGamertag);
            if (File.Exists(m_driver.StorageFolder))
                StorageConnected(true);
            m_driver.Dispose();
        }

        /// <summary>The logo, the title; the test pays there (the title restarts on the change).</summary>
        private void ToTitleInFullMode()
        {
            m_driver.UntilScreen<LogoSplashScreen>("SHOW_LOGO");
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<SplashScreen>("SPLASH");
            Guide.SimulateTrialMode = false;
            m_driver.Frames(1);
            m_driver.UntilScreen<SplashScreen>("SPLASH");
        }

        private void ToFullModeMainMenu()
        {
            ToTitleInFullMode();
            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
        }

        /// <summary>Main menu → Game play (its first item) → the saved games.</summary>
        private void ToSavedGames()
        {
            ToFullModeMainMenu();
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfGameSelectScreen>("GAME_SELECT");
        }

        private string Label(string name)
        {
            return ((Label)GameDriver.Field(m_driver.ActiveScreen, name)).Text;
        }

        private bool Vibration { get { return ((VibrationManager)GameDriver.Field(m_driver.Game, "m_vibration_manager")).Enabled; } }

        /// <summary>A saved game with one record: theme A, stage A1.</summary>
        private void WriteSavedGame(int slot, int score, int seconds, DateTime date)
        {
            string when = date.ToString("s");
            Directory.CreateDirectory(Container);
            File.WriteAllText(Path.Combine(Container, "saved_game_data_" + slot + ".xml"),
                "<MiniGolfSavedGameData><last_played_date>" + when + "</last_played_date><theme_list><MiniGolfSavedThemeData>" +
                "<id>THEME_A</id><last_played_date>" + when + "</last_played_date><stage_list><MiniGolfSavedThemeStageData>" +
                "<id>A1</id><last_played_date>" + when + "</last_played_date><score>" + score + "</score><shoots_num>3</shoots_num>" +
                "<played_time_sec>" + seconds + "</played_time_sec></MiniGolfSavedThemeStageData></stage_list>" +
                "</MiniGolfSavedThemeData></theme_list></MiniGolfSavedGameData>");
        }

        /// <summary>Takes the storage device away (a file where its folder was) or gives it back.</summary>
        private void StorageConnected(bool connected)
        {
            if (connected)
            {
                File.Delete(m_driver.StorageFolder);
                Directory.CreateDirectory(m_driver.StorageFolder);
            }
            else
            {
                Directory.Delete(m_driver.StorageFolder, true);
                File.WriteAllText(m_driver.StorageFolder, "");
            }
        }

        [Fact]
        public void StartLoadsDefaultOptionsAndOptionsBackSavesThemForTheNextStart()
        {
            ToFullModeMainMenu();
            Assert.True(Directory.Exists(Container));
            Assert.False(File.Exists(Path.Combine(Container, "saved_game_options.xml")));
            Assert.Equal(1.0f, m_driver.Volume(a => a.MusicCategory));
            Assert.Equal(1.0f, m_driver.Volume(a => a.EffectCategory));
            Assert.True(Vibration);

            // Options: music one step down, brightness one step up, vibration off; Back saves.
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfOptionsMenuScreen>("OPTIONS");
            m_driver.Press(Buttons.DPadLeft);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.DPadRight);
            float brightness = m_driver.ActiveScreen.Brightness;
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.DPadLeft);
            Assert.False(Vibration);
            m_driver.Press(Buttons.B);
            m_driver.Until(() => m_driver.ActiveScreen is SavingScreen, "the saving screen");
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
            Assert.True(File.Exists(Path.Combine(Container, "saved_game_options.xml")));

            // The next start loads them from the file and applies them.
            m_driver.Restart();
            ToFullModeMainMenu();
            Assert.InRange(m_driver.Volume(a => a.MusicCategory), 0.8f, 0.95f);
            Assert.Equal(1.0f, m_driver.Volume(a => a.EffectCategory));
            Assert.Equal(brightness, m_driver.ActiveScreen.Brightness, 3);
            Assert.False(Vibration);
        }

        [Fact]
        public void SavedGamesShowTheirSlotAndXDeletesOnlyAfterOk()
        {
            DateTime played = new DateTime(2024, 5, 17, 14, 30, 0);
            WriteSavedGame(1, 1234, 95, played);
            ToSavedGames();

            // Slot 0 is empty, slot 1 saved: total score, time, last played and 1 of 4 stages.
            Assert.Equal("------", Label("m_game_score_label"));
            m_driver.Press(Buttons.DPadDown);
            Assert.Equal(1234.ToString("N0"), Label("m_game_score_label"));
            Assert.Equal("00:01:35", Label("m_game_time_label"));
            Assert.Equal(played.ToShortDateString() + " " + played.ToShortTimeString(), Label("m_game_last_saved_label"));
            Assert.Equal("25 %", Label("m_game_completion_label"));

            // X asks; B (dismissed) and Cancel (the focused button) keep the file and the screen.
            string saved = Path.Combine(Container, "saved_game_data_1.xml");
            foreach (Buttons[] answer in new[] { new[] { Buttons.B }, new[] { Buttons.A } })
            {
                m_driver.Press(Buttons.X);
                Assert.True(Guide.IsVisible);
                foreach (Buttons button in answer)
                    m_driver.Press(button);
                m_driver.Frames(2);
                Assert.False(Guide.IsVisible);
                Assert.True(File.Exists(saved));
                Assert.Equal("GAME_SELECT", m_driver.Phase);
                Assert.Equal(1234.ToString("N0"), Label("m_game_score_label"));
            }

            // Ok deletes the file and rebuilds the list: no saved game is shown any more.
            m_driver.Press(Buttons.X);
            m_driver.Press(Buttons.DPadUp);
            m_driver.Press(Buttons.A);
            m_driver.Frames(2);
            Assert.False(File.Exists(saved));
            Assert.Equal("GAME_SELECT", m_driver.Phase);
            Assert.Equal("------", Label("m_game_score_label"));
            // The old list is disposed; the textures it shared with the new one through the
            // screen's content manager are not.
            object items = GameDriver.Field(GameDriver.Field(GameDriver.Field(m_driver.ActiveScreen, "m_game_select_menu"), "m_widget_container"), "m_widgets_list");
            Assert.All((List<Widget>)items, item => Assert.False(((Texture2D)GameDriver.Field(item, "m_texture")).IsDisposed));

            // An empty slot starts a new game: stage select, no file written yet.
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfStageSelectScreen>("STAGE_SELECT");
            Assert.Equal("0", Label("m_game_score_label"));
            Assert.Empty(Directory.GetFiles(Container, "saved_game_data_*"));
        }

        [Fact]
        public void StageSelectOpensStagesWithARecordOrAfterOneAndStartsOrGoesBack()
        {
            WriteSavedGame(0, 900, 60, new DateTime(2024, 5, 17));
            ToSavedGames();
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfStageSelectScreen>("STAGE_SELECT");
            Assert.Equal("Earth", Label("m_theme_name_label"));
            Assert.Equal(900.ToString("N0"), Label("m_stage_score_label"));

            // A2 opens after A1's record; there is no third stage.
            m_driver.Press(Buttons.DPadRight);
            m_driver.Press(Buttons.DPadRight);
            Assert.Equal("------", Label("m_stage_score_label"));
            Assert.Equal(1, ((MiniGolfStageSelectScreen)m_driver.ActiveScreen).CurrStageIndex);

            // Sand has no record: only its first stage is open.
            m_driver.Press(Buttons.DPadDown);
            Assert.Equal("Sand", Label("m_theme_name_label"));
            m_driver.Press(Buttons.DPadRight);
            Assert.Equal(0, ((MiniGolfStageSelectScreen)m_driver.ActiveScreen).CurrStageIndex);

            // B goes back to the saved games; A there and A here start Earth 2.
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<MiniGolfGameSelectScreen>("GAME_SELECT");
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfStageSelectScreen>("STAGE_SELECT");
            m_driver.Press(Buttons.DPadRight);
            // B pressed during the exit that A started does not turn it into a back.
            m_driver.Press(Buttons.A);
            m_driver.Press(Buttons.B);
            // Stops there: the hole itself is the play flow's.
            m_driver.Until(() => m_driver.Phase == "LOAD_GAME_DATA", "the stage to load");
            Assert.Equal(0, (int)GameDriver.Field(m_driver.Game, "m_curr_theme_index"));
            Assert.Equal(1, (int)GameDriver.Field(m_driver.Game, "m_curr_stage_index"));
        }

        /// <summary>
        /// The first slot is empty: a new game, its stage select, Earth 1 played to its score
        /// screen. Returns the number of shots.
        /// </summary>
        private int NewGameEarth1HoledOut()
        {
            ToSavedGames();
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfStageSelectScreen>("STAGE_SELECT");
            m_driver.Press(Buttons.A);
            m_driver.UntilHoleRunning("Earth 1 running after its tour");
            return m_driver.HoleOut();
        }

        [Fact]
        public void AHoleSavesItsRecordAndLoadsTheNextStageWhosePauseMenuOpensStageSelect()
        {
            int shots = NewGameEarth1HoledOut();
            MiniGolfScoreResumeScreen score = (MiniGolfScoreResumeScreen)m_driver.ActiveScreen;

            // B saves the record to the slot's file, then the next stage with no record loads.
            m_driver.Press(Buttons.B);
            m_driver.Until(() => m_driver.ActiveScreen is SavingScreen, "the saving screen");
            m_driver.UntilHoleRunning("Earth 2 running");
            string saved = File.ReadAllText(Path.Combine(Container, "saved_game_data_0.xml"));
            Assert.Contains("<id>A1</id>", saved);
            Assert.Contains("<score>" + score.StageScore + "</score>", saved);
            Assert.Contains("<shoots_num>" + shots + "</shoots_num>", saved);
            Assert.Equal(1, (int)GameDriver.Field(m_driver.Game, "m_curr_stage_index"));

            // Pause: Select stage (the third item, open in full mode) leaves the hole for stage
            // select, which shows Earth 1's record.
            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfGamePausedScreen>("PAUSED");
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfStageSelectScreen>("STAGE_SELECT");
            Assert.Equal(1, ((MiniGolfStageSelectScreen)m_driver.ActiveScreen).CurrStageIndex);
            m_driver.Press(Buttons.DPadLeft);
            Assert.Equal(score.StageScore.ToString("N0"), Label("m_stage_score_label"));
        }

        [Fact]
        public void AHoleWhoseRecordCannotBeWrittenSaysSoAndGoesOnToTheNextStage()
        {
            NewGameEarth1HoledOut();

            // A folder where the slot's file goes: the save fails, the box says so; Exit goes on.
            Directory.CreateDirectory(Path.Combine(Container, "saved_game_data_0.xml"));
            m_driver.Press(Buttons.B);
            m_driver.Until(() => Guide.IsVisible, "the save error box");
            Assert.Equal("SHOW_MESSAGE", m_driver.Phase);
            m_driver.Press(Buttons.A);
            m_driver.UntilHoleRunning("Earth 2 running");
            Assert.Equal(1, (int)GameDriver.Field(m_driver.Game, "m_curr_stage_index"));
        }

        [Fact]
        public void LosingTheWindowFocusForcesAPauseAndRegainingItResumesTheSameScreen()
        {
            ToSavedGames();
            Screen screen = m_driver.ActiveScreen;

            m_driver.WindowFocus(false);
            m_driver.UntilScreen<MiniGolfForcedPauseScreen>("FORCED_PAUSE");
            m_driver.Press(Buttons.B);
            Assert.Equal("FORCED_PAUSE", m_driver.Phase);

            m_driver.WindowFocus(true);
            m_driver.Until(() => m_driver.ActiveScreen == screen && m_driver.Phase == "GAME_SELECT", "the saved games again");
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
        }

        [Fact]
        public void StorageAndOptionsSaveFailuresShowBoxesAnsweredWithThePad()
        {
            // No storage device: the warning box; Exit restarts at the title.
            StorageConnected(false);
            ToTitleInFullMode();
            m_driver.Press(Buttons.Start);
            m_driver.Until(() => Guide.IsVisible, "the storage box");
            Assert.Equal("SHOW_MESSAGE", m_driver.Phase);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<SplashScreen>("SPLASH");

            // Again; with the device back, "Select another storage device" goes on to the main menu.
            m_driver.Press(Buttons.Start);
            m_driver.Until(() => Guide.IsVisible, "the storage box");
            StorageConnected(true);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
            Assert.True(Directory.Exists(Container));

            // The device gone when options are saved: the save error box; Exit returns to where
            // the options were opened from.
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfOptionsMenuScreen>("OPTIONS");
            StorageConnected(false);
            m_driver.Press(Buttons.B);
            m_driver.Until(() => Guide.IsVisible, "the save error box");
            Assert.Equal("SHOW_MESSAGE", m_driver.Phase);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");

            // The device is back, but the options file cannot be written: the same box.
            StorageConnected(true);
            Directory.CreateDirectory(Path.Combine(Container, "saved_game_options.xml"));
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfOptionsMenuScreen>("OPTIONS");
            m_driver.Press(Buttons.B);
            m_driver.Until(() => Guide.IsVisible, "the save error box");
            Assert.Equal("SHOW_MESSAGE", m_driver.Phase);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
        }

        [Fact]
        public void ProfileOrTrialChangeRestartsAtTheTitle()
        {
            // Bought while in the (trial) main menu: the title, then Start goes on in full mode.
            m_driver.ToMainMenu();
            Guide.SimulateTrialMode = false;
            m_driver.UntilScreen<SplashScreen>("SPLASH");
            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
            Assert.True(Directory.Exists(Container));

            // Another profile signs in on the player's pad.
            SignedInGamer.SimulateSignIn(PlayerIndex.One, "Other");
            m_driver.UntilScreen<SplashScreen>("SPLASH");
        }

        [Fact]
        public void QuitReturnsToTheTitleAndBackOnTheTitleExitsTheProgram()
        {
            ToSavedGames();
            m_driver.Press(Buttons.Back);
            m_driver.UntilScreen<SplashScreen>("SPLASH");
            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
            m_driver.Press(Buttons.Back);
            m_driver.UntilScreen<SplashScreen>("SPLASH");
            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<SplashScreen>("SPLASH");

            m_driver.Press(Buttons.Back);
            Assert.True(m_driver.Exited);
        }
    }
}
