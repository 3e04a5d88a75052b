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

        /// <summary>Main menu → Game play: the first trial stage loads, its tour ends in play.</summary>
        private void ToRunningHole()
        {
            m_driver.ToMainMenu();
            m_driver.Press(Buttons.A);
            m_driver.Until(() => m_driver.Phase == "PLAY" && m_driver.LevelStatus == "RUNNING", "the hole running after its tour", 180);
        }

        [Fact]
        public void GamePlayLoadsTheFirstTrialStageAndItsTourEndsInPlay()
        {
            ToRunningHole();

            Assert.IsType<MiniGolfGameScreen>(m_driver.ActiveScreen);
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(m_driver.Level, "m_theme_data");
            Assert.Equal("A1", theme.stage_list[(int)GameDriver.Field(m_driver.Level, "m_stage_index")].id);
        }

        [Fact]
        public void ShotsAtTheCupEndTheHoleWithItsScoresAndBGoesToTheNextTrialStage()
        {
            ToRunningHole();
            int shots = m_driver.HoleOut();

            MiniGolfScoreResumeScreen score = (MiniGolfScoreResumeScreen)m_driver.ActiveScreen;
            m_driver.Until(() => GameDriver.Field(score, "m_score_phase").ToString() == "END", "the score count");
            Assert.Equal(shots, (int)GameDriver.Field(score, "m_num_shoots"));
            // Saved shots, saved time and completion: 100 a shot under 8, 10 a second under 120, 1000.
            Assert.InRange(score.StageScore, 1000 + (8 - shots) * 100, 1000 + (8 - shots) * 100 + 1200);

            m_driver.Press(Buttons.B);
            m_driver.Until(() => m_driver.Phase == "PLAY" && m_driver.LevelStatus == "RUNNING", "the next trial stage running", 180);
            MiniGolfThemeData theme = (MiniGolfThemeData)GameDriver.Field(m_driver.Level, "m_theme_data");
            Assert.Equal("A2", theme.stage_list[(int)GameDriver.Field(m_driver.Level, "m_stage_index")].id);
        }

        [Fact]
        public void BonusesHitByTheBallAddScoreAndTakeOffPlayTime()
        {
            ToRunningHole();

            // The first stage's score bonus stands at (-3, 0.2, 0.5), its time bonus at (-6, 0.2, -0.5).
            m_driver.Shoot(new Vector3(-3, 0, 0.5f), 3.6f);
            Assert.Equal(200, m_driver.Level.Score);
            Assert.Equal(200, m_driver.Level.ScoreBonus);

            double before = 0;
            m_driver.Until(() => m_driver.LevelStatus == "RUNNING" && m_driver.ShootStatus == "WAIT_FOR_SHOOT", "ready to shoot", 60);
            m_driver.Run(() => before = m_driver.Level.PlayTime);
            m_driver.Shoot(new Vector3(-6, 0, -0.5f), m_driver.DistanceTo(new Vector3(-6, 0, -0.5f)) + 1.5f);
            Assert.True(m_driver.Level.PlayTime < before, "play time " + m_driver.Level.PlayTime + " ms, before the shot " + before);
        }

        [Fact]
        public void AShotOutOfBoundsRestartsFromTheLastShotWithThePenalty()
        {
            ToRunningHole();

            // The first stage's -z wall has a gap at x -5..-4 onto a pond (out of bounds).
            for (int shots = 0; shots < 4 && (m_driver.Ball.Position.X > -4.15f || m_driver.Ball.Position.X < -4.85f); ++shots)
                m_driver.Shoot(new Vector3(-4.5f, 0, m_driver.Ball.Position.Z), m_driver.DistanceTo(new Vector3(-4.5f, 0, m_driver.Ball.Position.Z)));
            Assert.InRange(m_driver.Ball.Position.X, -4.85f, -4.15f);
            Vector3 lastShot = m_driver.Ball.Position;

            m_driver.Shoot(new Vector3(lastShot.X, 0, -2.5f), 2.5f);
            m_driver.Until(() => m_driver.LevelStatus.StartsWith("OUT_OF_WORLD"), "out of bounds");
            m_driver.Until(() => m_driver.LevelStatus == "RUNNING" && m_driver.ShootStatus == "WAIT_FOR_SHOOT", "the hole running again", 60);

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
