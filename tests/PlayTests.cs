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

        private SphereModel Ball { get { return (SphereModel)GameDriver.Field(Level, "m_sphere"); } }

        private float Strength { get { return (float)GameDriver.Field(Level, "m_shooter_trasl"); } }

        /// <summary>
        /// One shot as a player makes it: the shoulder buttons set the strength (watching the
        /// strength bar), A shoots; then wait until the golfer is ready again or the hole ends.
        /// </summary>
        private void Shoot(float strength)
        {
            m_driver.Until(() => Status == "RUNNING" && GameDriver.Field(Level, "m_shoot_status").ToString() == "WAIT_FOR_SHOOT", "ready to shoot", 60);
            Buttons shoulder = Strength < strength ? Buttons.RightShoulder : Buttons.LeftShoulder;
            m_driver.Run(() => m_driver.Pad.SetButton(shoulder, true));
            m_driver.Until(() => shoulder == Buttons.RightShoulder ? Strength >= strength : Strength <= strength, "the strength");
            m_driver.Run(() => m_driver.Pad.SetButton(shoulder, false));
            m_driver.Press(Buttons.A);
            m_driver.Until(() => m_driver.Phase != "PLAY" || Status != "RUNNING" ||
                                 GameDriver.Field(Level, "m_shoot_status").ToString() == "WAIT_FOR_SHOOT" && Ball.V.LengthSquared() == 0,
                           "the ball stopping", 60);
        }

        [Fact]
        public void ShotsAlongTheLineIntoTheCupEndTheHoleWithItsScoresAndBGoesToTheNextTrialStage()
        {
            ToRunningHole();
            Vector3 cup = ((TerrainModel)GameDriver.Field(Level, "m_terrain")).TargetPos;

            // The first trial stage is straight: the ball leaves towards the cup; softer shots as
            // it gets closer.
            int shots = 0;
            while (m_driver.Phase == "PLAY" && Status == "RUNNING" && shots < 8)
            {
                float distance = Vector2.Distance(new Vector2(Ball.Position.X, Ball.Position.Z), new Vector2(cup.X, cup.Z));
                Shoot(distance > 4 ? 0.15f : distance > 1.5f ? 0.075f : 0.045f);
                shots++;
            }

            m_driver.Until(() => m_driver.Phase == "WAIT_SCORE_RESUME", "the score screen after " + shots + " shots, level " + Status, 60);
            MiniGolfScoreResumeScreen score = (MiniGolfScoreResumeScreen)m_driver.ActiveScreen;
            m_driver.Until(() => GameDriver.Field(score, "m_score_phase").ToString() == "END", "the score count");
            Assert.Equal(shots, (int)GameDriver.Field(score, "m_num_shoots"));
            // Saved shots, saved time and completion: 100 a shot under 8, 10 a second under 120, 1000.
            Assert.InRange(score.StageScore, 1000 + (8 - shots) * 100, 1000 + (8 - shots) * 100 + 1200);

            m_driver.Press(Buttons.B);
            m_driver.Until(() => m_driver.Phase == "PLAY" && Status == "RUNNING", "the next trial stage running", 180);
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(Level, "m_theme_data");
            Assert.Equal("A2", theme.stage_list[(int)GameDriver.Field(Level, "m_stage_index")].id);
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
