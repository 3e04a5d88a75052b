using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Level;

namespace OBTANOR.XNA.Rendering
{
    /// <summary>
    /// Renders shadow-casting models into an off-screen 2048x2048 depth target for one directional
    /// light.
    /// </summary>
    public class Shadow
    {
        // shadow map size
        private const int shadowMapSize = 2048;

        // used for rendering the shadow map scene. 
        protected RenderTarget2D shadowRenderTarget;

        // used for rendering the shadow map scene.
        protected DepthStencilBuffer shadowDepthBuffer;

        // the rendered shadow map, stored in this texture. 
        protected Texture2D shadowMap;

        private DirectionalLight light;

        #region Properties
        public Texture2D ShadowMap
        {
            get { return shadowMap; }
        }
        #endregion

        #region Methods
        public Shadow()
        {
        }

        public void Initialize(GraphicsDevice device, ContentManager content, DirectionalLight light)
        {
            // save light reference
            this.light = light;

            // create shadow render target
            SurfaceFormat format = SurfaceFormat.Unknown;
            // Prefers a 32-bit float target, then a 16-bit one; if neither is supported the format
            // stays Unknown.
            if (GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                    DeviceType.Hardware,
                    GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                    TextureUsage.Linear,
                    QueryUsages.None,
                    ResourceType.RenderTarget,
                    SurfaceFormat.Single))
            {
                format = SurfaceFormat.Single;
            }
            else if (GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                    DeviceType.Hardware,
                    GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                    TextureUsage.Linear,
                    QueryUsages.None,
                    ResourceType.RenderTarget,
                    SurfaceFormat.HalfSingle))
            {
                format = SurfaceFormat.HalfSingle;
            }

            this.shadowRenderTarget = new RenderTarget2D(
                                device,
                                shadowMapSize,
                                shadowMapSize,
                                1,
                                format);

            // Depth buffer must match the render target size, since a smaller depth buffer cannot
            // be used with the larger target.
            this.shadowDepthBuffer = new DepthStencilBuffer(
                                       device,
                                       shadowMapSize,
                                       shadowMapSize,
                                       DepthFormat.Depth24);

        }

        /// <summary>
        /// Models draw themselves with their shadow technique; only visible models with shadows
        /// enabled are drawn.
        /// </summary>
        public void GetShadowMap(GraphicsDevice device, List<ModelEx> models, Camera camera)
        {

            // save previous render target
            RenderTarget2D prevRenderTarget = (RenderTarget2D)device.GetRenderTarget(0);

            // set as render target 0
            device.SetRenderTarget(0, this.shadowRenderTarget);

            // save previous depth stencil buffer
            DepthStencilBuffer prevDepthStencilBuffer = device.DepthStencilBuffer;

            // set as depth stencil buffer
            device.DepthStencilBuffer = this.shadowDepthBuffer;

            foreach (ModelEx model in models)
            {
                if (model.ShadowEnabled && model.Visible)
                {
                    model.DrawShadowTechnique();
                }
            }

            // reset render target
            device.SetRenderTarget(0, prevRenderTarget);

            // reset depths stencil buffer
            device.DepthStencilBuffer = prevDepthStencilBuffer;

            // Texture is taken only after the target is unset, since it cannot be read while still
            // bound.
            this.shadowMap = this.shadowRenderTarget.GetTexture();
        }
        #endregion
    }
}
