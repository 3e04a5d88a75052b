/*
 * Drives the game's menu screens through a GameDriver, pressing pad buttons and waiting for each
 * expected screen or state before taking the next step. xUnit builds a new instance, and so a new
 * driver, for each test and disposes it afterwards, so every test starts from the beginning of the
 * game. One test works on an AudioEffect directly inside the driver's Run and reads its private
 * cue list through GameDriver.Field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;
using Xunit;

namespace MiniGolf.Tests
{
    // The menu screens, driven from the start of the game with the pad, in trial mode.
    public class ScreenFlowTests : IDisposable
    {
        private readonly GameDriver m_driver = new GameDriver();

        public void Dispose()
        {
            m_driver.Dispose();
        }

        [Fact]
        public void StartShowsLogoTitleAndTrialSplashThenTheMainMenu()
        {
            // The flow under test includes the trial splash, so the run must be in trial mode
            // before ToMainMenu is called.
            Assert.True(Guide.IsTrialMode);
            // ToMainMenu fails if a screen on the way does not come up.
            m_driver.ToMainMenu();
        }

        /// <summary>The emitters of an audio effect's playing cues.</summary>
        private static List<object> Emitters(AudioEffect effect)
        {
            List<object> emitters = new List<object>();
            foreach (object cue in (IEnumerable)GameDriver.Field(effect, "m_active_cue_list"))
                emitters.Add(GameDriver.Field(cue, "m_emitter"));
            return emitters;
        }

        [Fact]
        public void ASoundStoppedAndThenSeenStoppedFreesItsEmitterOnce()
        {
            m_driver.Run(() =>
            {
                AudioEffect effect = new AudioEffect((AudioManager)GameDriver.Field(m_driver.Game, "m_audio_manager"), "Button_Accept");
                effect.AddEvent(Vector3.Zero, Vector3.Zero, Vector3.Up);
                effect.Stop();
                // The Update after Stop is the point where the stopped cue is seen as stopped; the
                // two AddEvent calls after it then show whether its emitter was given back once or
                // more than once.
                effect.Update(0, 16);

                // Two new sounds at once get two emitters.
                effect.AddEvent(Vector3.Zero, Vector3.Zero, Vector3.Up);
                effect.AddEvent(Vector3.One, Vector3.Zero, Vector3.Up);
                List<object> emitters = Emitters(effect);
                Assert.Equal(2, emitters.Count);
                // A second free of the one emitter would let both new cues get the same object,
                // and NotSame catches that.
                Assert.NotSame(emitters[0], emitters[1]);
            });
        }

        [Fact]
        public void MainMenuOpensOptionsHelpAndCreditsAndBackReturnsToIt()
        {
            m_driver.ToMainMenu();

            // The main menu starts on its first item, the one that A uses to start play, so one
            // step down reaches Options.
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfOptionsMenuScreen>("OPTIONS");
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");

            // The menu keeps its selection: Options, then Help below it.
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<HelpScreen>("HELP");
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");

            // A third step down from the kept selection reaches Credits.
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<CreditsScreen>("CREDITS");
            m_driver.Press(Buttons.B);
            m_driver.UntilScreen<MiniGolfMainMenuScreen>("MAIN_MENU");
        }

        [Fact]
        public void OptionsSlidersChangeMusicAndEffectVolumesAndScreenBrightness()
        {
            m_driver.ToMainMenu();
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.A);
            m_driver.UntilScreen<MiniGolfOptionsMenuScreen>("OPTIONS");
            // Full music volume is the starting point for the range checks below.
            Assert.Equal(1.0f, m_driver.Volume(a => a.MusicCategory));

            // Music, then effects, one step down each; then brightness one step up.
            m_driver.Press(Buttons.DPadLeft);
            m_driver.Press(Buttons.DPadDown);
            // The thumbstick is used here so that both kinds of direction input on the pad are
            // shown to move a slider.
            m_driver.Press(Buttons.LeftThumbstickLeft);
            m_driver.Press(Buttons.DPadDown);
            float brightness_before = m_driver.ActiveScreen.Brightness;
            m_driver.Press(Buttons.DPadRight);

            // The range allows one step down from 1.0 without fixing the step size, and it rules
            // out both no change and a large drop.
            Assert.InRange(m_driver.Volume(a => a.MusicCategory), 0.8f, 0.95f);
            Assert.InRange(m_driver.Volume(a => a.EffectCategory), 0.8f, 0.95f);
            Assert.True(m_driver.ActiveScreen.Brightness > brightness_before);
        }
    }
}
