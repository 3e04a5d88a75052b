using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace OBTANOR.XNA.Helper.Misc
{
    /// <summary>
    /// Implement an utility class containing rendering functions.
    /// </summary>
    public class Rendering
    {
        /// <summary>
        /// Creates a new RenderTarget2D with the size, format and multisampling of the device back buffer
        /// </summary>
        public static RenderTarget2D CloneRenderTarget(GraphicsDevice device, int numberLevels)
        {        
            // Width, height, depth buffer and multisampling follow the back buffer, but the surface
            // format comes from the display mode. More than one level asks for a mip chain.
            return new RenderTarget2D (device,
                                       device.PresentationParameters.BackBufferWidth,
                                       device.PresentationParameters.BackBufferHeight,
                                       numberLevels > 1,
                                       device.DisplayMode.Format,
                                       device.PresentationParameters.DepthStencilFormat,
                                       device.PresentationParameters.MultiSampleCount,
                                       RenderTargetUsage.DiscardContents);
        }
    }
}
