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

        // the rendered shadow map, stored in this texture. 
        protected Texture2D shadowMap;

        private OBTANOR.XNA.Level.DirectionalLight light;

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

        public void Initialize(GraphicsDevice device, ContentManager content, OBTANOR.XNA.Level.DirectionalLight light)
        {
            // save light reference
            this.light = light;

            // create shadow render target
            SurfaceFormat format = SurfaceFormat.Color;
            SurfaceFormat selectedFormat;
            DepthFormat selectedDepthFormat;
            int selectedMultiSampleCount;
            // Prefers a 32-bit float target, then a 16-bit one; if the device's profile supports
            // neither the format stays Color.
            if (GraphicsAdapter.DefaultAdapter.QueryRenderTargetFormat(device.GraphicsProfile, SurfaceFormat.Single,
                    DepthFormat.Depth24, 0, out selectedFormat, out selectedDepthFormat, out selectedMultiSampleCount))
            {
                format = SurfaceFormat.Single;
            }
            else if (GraphicsAdapter.DefaultAdapter.QueryRenderTargetFormat(device.GraphicsProfile, SurfaceFormat.HalfSingle,
                    DepthFormat.Depth24, 0, out selectedFormat, out selectedDepthFormat, out selectedMultiSampleCount))
            {
                format = SurfaceFormat.HalfSingle;
            }

            // The depth buffer is part of the render target, at the target's size.
            this.shadowRenderTarget = new RenderTarget2D(
                                device,
                                shadowMapSize,
                                shadowMapSize,
                                false,
                                format,
                                DepthFormat.Depth24);

        }

        /// <summary>
        /// Models draw themselves with their shadow technique; only visible models with shadows
        /// enabled are drawn.
        /// </summary>
        public void GetShadowMap(GraphicsDevice device, List<ModelEx> models, Camera camera)
        {

            // save previous render targets
            RenderTargetBinding[] prevRenderTargets = device.GetRenderTargets();

            // set as render target, with its own depth buffer
            device.SetRenderTarget(this.shadowRenderTarget);
            // XNA 4 discards a target's contents when it is set: start from the farthest depth
            device.Clear(Color.White);

            foreach (ModelEx model in models)
            {
                if (model.ShadowEnabled && model.Visible)
                {
                    model.DrawShadowTechnique();
                }
            }

            // reset render targets
            device.SetRenderTargets(prevRenderTargets);

            // The render target is the texture; it is read only after it is unset.
            this.shadowMap = this.shadowRenderTarget;
        }
        #endregion
    }
}
