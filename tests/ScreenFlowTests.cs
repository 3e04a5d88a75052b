using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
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
            Assert.True(Guide.IsTrialMode);
            // ToMainMenu fails if a screen on the way does not come up.
            m_driver.ToMainMenu();
        }

        [Fact]
        public void MainMenuOpensOptionsHelpAndCreditsAndBackReturnsToIt()
        {
            m_driver.ToMainMenu();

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
            Assert.Equal(1.0f, m_driver.Volume(a => a.MusicCategory));

            // Music, then effects, one step down each; then brightness one step up.
            m_driver.Press(Buttons.DPadLeft);
            m_driver.Press(Buttons.DPadDown);
            m_driver.Press(Buttons.LeftThumbstickLeft);
            m_driver.Press(Buttons.DPadDown);
            float brightness_before = m_driver.ActiveScreen.Brightness;
            m_driver.Press(Buttons.DPadRight);

            Assert.InRange(m_driver.Volume(a => a.MusicCategory), 0.8f, 0.95f);
            Assert.InRange(m_driver.Volume(a => a.EffectCategory), 0.8f, 0.95f);
            Assert.True(m_driver.ActiveScreen.Brightness > brightness_before);
        }
    }
}
