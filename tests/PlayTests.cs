using System;
using System.Collections.Generic;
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

        /// <summary>Main menu → Game play: the first trial stage loads, its tour ends in play.</summary>
        private void ToRunningHole()
        {
            m_driver.ToMainMenu();
            m_driver.Press(Buttons.A);
            m_driver.UntilHoleRunning("the hole running after its tour");
        }

        [Fact]
        public void GamePlayLoadsTheFirstTrialStageAndItsTourEndsInPlay()
        {
            ToRunningHole();

            Assert.IsType<MiniGolfGameScreen>(m_driver.ActiveScreen);
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(m_driver.Level, "m_theme_data");
            Assert.Equal("A1", theme.stage_list[(int)GameDriver.Field(m_driver.Level, "m_stage_index")].id);

            // The terrain is at unit scale: its sun energy and lamp range stay as its model has them.
            object terrain = GameDriver.Field(m_driver.Level, "m_terrain");
            Assert.Equal(0.8f, ((Vector4)GameDriver.Field(terrain, "m_sunColorAndEnergy")).W, 3);
            Assert.Equal(4f, ((Vector4[])GameDriver.Field(terrain, "m_lampPosAndRange"))[0].W, 3);
        }

        [Fact]
        public void ShotsAtTheCupEndTheHoleWithItsScoresAndBGoesToTheNextTrialStage()
        {
            ToRunningHole();
            int shots = m_driver.HoleOut();

            MiniGolfScoreResumeScreen score = (MiniGolfScoreResumeScreen)m_driver.ActiveScreen;
            Assert.Equal(shots, (int)GameDriver.Field(score, "m_num_shoots"));
            // Saved shots, saved time and completion: 100 a shot under 8, 10 a second under 120, 1000.
            Assert.InRange(score.StageScore, 1000 + (8 - shots) * 100, 1000 + (8 - shots) * 100 + 1200);

            // Back pressed during the exit that B started does not turn it into a quit.
            m_driver.Press(Buttons.B);
            m_driver.Press(Buttons.Back);
            m_driver.UntilHoleRunning("the next trial stage running");
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(m_driver.Level, "m_theme_data");
            Assert.Equal("A2", theme.stage_list[(int)GameDriver.Field(m_driver.Level, "m_stage_index")].id);
        }

        /// <summary>Shots at the bonus until the ball takes it; the play time before the last shot.</summary>
        private double ShootUntilTaken(BonusModel bonus)
        {
            double before = 0;
            Vector3 at = bonus.BoundingSphere.Center;
            for (int shots = 0; shots < 4 && bonus.Visible; ++shots)
            {
                m_driver.UntilReadyToShoot("ready to shoot");
                m_driver.Run(() => before = m_driver.Level.PlayTime);
                m_driver.Shoot(new Vector3(at.X, 0, at.Z), m_driver.DistanceTo(at) + 1.5f);
            }
            Assert.False(bonus.Visible);
            return before;
        }

        [Fact]
        public void BonusesHitByTheBallAddScoreAndTakeOffPlayTime()
        {
            ToRunningHole();
            List<BonusModel> bonuses = (List<BonusModel>)GameDriver.Field(m_driver.Level, "m_bonus_list");

            ShootUntilTaken(bonuses.Find(bonus => bonus is ScoreBonusModel));
            Assert.Equal(200, m_driver.Level.Score);
            Assert.Equal(200, m_driver.Level.ScoreBonus);

            double before = ShootUntilTaken(bonuses.Find(bonus => bonus is TimeBonusModel));
            Assert.True(m_driver.Level.PlayTime < before, "play time " + m_driver.Level.PlayTime + " ms, before the shot " + before);
        }

        [Fact]
        public void AShotOutOfBoundsRestartsFromTheLastShotWithThePenalty()
        {
            ToRunningHole();

            // A first shot leaves the tee; the next goes through the middle of the gap in the first
            // stage's -z wall (x -5..-4) onto the pond beyond it, out of bounds.
            m_driver.Shoot(new Vector3(-3, 0, 0), 2.5f);
            Vector3 lastShot = m_driver.Ball.Position;
            Vector3 gap = new Vector3(-4.5f, 0, -1.25f);
            m_driver.Shoot(lastShot + (gap - lastShot) * 2, m_driver.DistanceTo(gap) + 1.5f);
            m_driver.Until(() => m_driver.LevelStatus.StartsWith("OUT_OF_WORLD"), "out of bounds");
            m_driver.UntilReadyToShoot("the hole running again");

            Assert.True(Vector3.Distance(lastShot, m_driver.Ball.Position) < 0.01f, "ball at " + m_driver.Ball.Position + ", last shot at " + lastShot);
            Assert.Equal(-200, m_driver.Level.ScorePenalty);
            Assert.Equal(-200, m_driver.Level.Score);
        }

        [Fact]
        public void StartPausesTheHoleAndContinueResumesIt()
        {
            ToRunningHole();

            m_driver.Press(Buttons.Start);
            m_driver.UntilScreen<MiniGolfGamePausedScreen>("PAUSED");
            Assert.Equal("STOPPED", m_driver.LevelStatus);

            // Continue is the pause menu's first item.
            m_driver.Press(Buttons.A);
            m_driver.Until(() => m_driver.Phase == "PLAY" && m_driver.LevelStatus == "RUNNING", "the hole running again");
            Assert.IsType<MiniGolfGameScreen>(m_driver.ActiveScreen);
        }
    }
}
