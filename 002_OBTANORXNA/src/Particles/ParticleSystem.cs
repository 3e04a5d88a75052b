using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Rendering;


using OBTANOR.XNA.Audio;

using OBTANOR.XNA.Vibration;



namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// Holds the active effects and draws them as camera-facing quads with shared render states.
    /// </summary>
    public class ParticleSystem
    {
        // XNA 4 state objects replacing the old RenderState settings. They are the shared
        // built-in instances, so nothing is created per draw.
        private static readonly DepthStencilState PARTICLE_DEPTH_STATE = DepthStencilState.DepthRead;
        private static readonly RasterizerState PARTICLE_RASTERIZER_STATE = RasterizerState.CullNone;
        private static readonly SamplerState PARTICLE_SAMPLER_STATE = SamplerState.LinearClamp;

        // States restored after drawing: depth on, opaque, default culling and wrap addressing.
        private static readonly DepthStencilState DEFAULT_DEPTH_STATE = DepthStencilState.Default;
        private static readonly BlendState DEFAULT_BLEND_STATE = BlendState.Opaque;
        private static readonly RasterizerState DEFAULT_RASTERIZER_STATE = RasterizerState.CullCounterClockwise;
        private static readonly SamplerState DEFAULT_SAMPLER_STATE = SamplerState.LinearWrap;

        protected object m_lock = new object();

        protected List<ParticleEffect> m_active_particles_effects = new List<ParticleEffect>();

        #region Methods

        public void Add(ParticleEffect particle_effect)
        {
            // Duplicates are ignored, so an effect is updated and drawn once per frame.
            lock (m_lock)
            {
                // chk if already added
                if (m_active_particles_effects.Contains(particle_effect))
                {
                    // done
                    return;
                }

                // add
                m_active_particles_effects.Add(particle_effect);
            }
        }

        public virtual void Draw(long totalMillisec, long elapsedMillisec, GraphicsDevice device)
        {
            // States are set once for all effects; each effect relies on them being in place and
            // sets only its own BlendState.
            SetParticleRenderStates(device);
            
            // Iterated under the lock, as in Update, so an Add from another thread waits.
            lock (m_lock)
            {
                foreach (ParticleEffect particle_effect in m_active_particles_effects)
                {
                    particle_effect.Draw(totalMillisec, elapsedMillisec, device);
                }
            }

            // always reset these states as we don't know what our 
            // caller is going to want to draw next!
            device.DepthStencilState = DEFAULT_DEPTH_STATE;
            device.BlendState = DEFAULT_BLEND_STATE;
            device.RasterizerState = DEFAULT_RASTERIZER_STATE;
            device.SamplerStates[0] = DEFAULT_SAMPLER_STATE;
        }

        /// <summary>
        /// Helper for setting the states used when drawing the particle quads.
        /// </summary>
        private void SetParticleRenderStates(GraphicsDevice device)
        {
            // Depth is tested but not written, so overlapping particles do not hide each other.
            device.DepthStencilState = PARTICLE_DEPTH_STATE;
            // Nothing is culled, so the winding of the quads built on the CPU does not matter.
            device.RasterizerState = PARTICLE_RASTERIZER_STATE;
            // The texture is stretched once over each quad; clamping keeps the opposite edge
            // from bleeding in when filtering.
            device.SamplerStates[0] = PARTICLE_SAMPLER_STATE;
            // XNA 4 has no alpha test state (the old code discarded texels with alpha 0), and
            // BasicEffect cannot do one. The particle effects blend with SourceAlpha as source
            // factor, so an alpha-0 texel adds nothing and stays invisible anyway; as depth is not
            // written, it hides nothing behind it either.
        }

        public virtual void Update(long totalElapsedMillisec, long elapsedMillisec)
        {
            lock (m_lock)
            {
                foreach (ParticleEffect particle_effect in m_active_particles_effects)
                {
                    particle_effect.Update(totalElapsedMillisec, elapsedMillisec);
                }
            }
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            lock (m_lock)
            {
                foreach (ParticleEffect particle_effect in m_active_particles_effects)
                {
                    particle_effect.SetCamera(view, projection);
                }
            }
        }
        #endregion

    }
}
