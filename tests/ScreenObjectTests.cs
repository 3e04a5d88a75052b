/*
 * Checks, on the shared graphics thread, how a background screen object fits a texture larger than
 * the viewport: the texture is scaled by its larger overflow, keeps its aspect ratio and is
 * centred across the viewport.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Screen;
using Xunit;

namespace MiniGolf.Tests
{
    [Collection("Graphics")]
    public class ScreenObjectTests
    {
        private readonly GraphicsFixture m_gpu;

        public ScreenObjectTests(GraphicsFixture gpu)
        {
            m_gpu = gpu;
        }

        [Fact]
        public void ABackgroundLargerThanTheViewportIsShrunkToFitItCentred()
        {
            m_gpu.Run(() =>
            {
                Viewport viewport = m_gpu.Device.Viewport;
                Texture2D texture = new Texture2D(m_gpu.Device, viewport.Width * 2, viewport.Height * 4);
                VoidScreenObject background = new VoidScreenObject(new TestModels.InMemoryContent(texture), m_gpu.Graphics, "background");

                background.LoadContent();

                // The texture is four viewport heights tall but only two wide, so the height sets
                // the scale at 1/4; for an 800×480 viewport, a 1600×1920 texture shows at 400×480
                // with x at 200.
                int width = viewport.Width / 2;
                Assert.Equal(new Rectangle(viewport.X + (viewport.Width - width) / 2, viewport.Y, width, viewport.Height),
                    (Rectangle)GameDriver.Field(background, "m_display_rectangle"));
            });
        }
    }
}
