using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Level;
using Xunit;

namespace MiniGolf.Tests
{
    // Playing a hole in trial mode, driven from the start of the game with the pad.
    public class PlayTests : IDisposable
    {
        private readonly GameDriver m_driver = new GameDriver();

        public void Dispose()
        {
            m_driver.Dispose();
        }

        private MiniGolfLevel Level
        {
            get { return ((MiniGolfGameScreen)GameDriver.Field(m_driver.Game, "m_playScreen")).Level; }
        }

        private string Status { get { return Level.Status.ToString(); } }

        /// <summary>Main menu → Game play: the first trial stage loads, its tour ends in play.</summary>
        private void ToRunningHole()
        {
            m_driver.ToMainMenu();
            m_driver.Press(Buttons.A);
            m_driver.Until(() => m_driver.Phase == "PLAY" && Status == "RUNNING", "the hole running after its tour", 180);
        }

        [Fact]
        public void GamePlayLoadsTheFirstTrialStageAndItsTourEndsInPlay()
        {
            ToRunningHole();

            Assert.IsType<MiniGolfGameScreen>(m_driver.ActiveScreen);
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(Level, "m_theme_data");
            Assert.Equal("A1", theme.stage_list[(int)GameDriver.Field(Level, "m_stage_index")].id);
        }

        [Fact]
        public void StartPausesTheHoleAndContinueResumesIt()
        {
            ToRunningHole();

            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfGamePausedScreen>("PAUSED");
            Assert.Equal("STOPPED", Status);

            // Continue is the pause menu's first item.
            m_driver.Press(Buttons.A);
            m_driver.Until(() => m_driver.Phase == "PLAY" && Status == "RUNNING", "the hole running again");
            Assert.IsType<MiniGolfGameScreen>(m_driver.ActiveScreen);
        }
    }
}
