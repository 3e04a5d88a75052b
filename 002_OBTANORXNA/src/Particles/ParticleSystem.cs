using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using OBTANOR.XNA.Rendering;

using OBTANOR.XNA.Xact;

using OBTANOR.XNA.Audio;

using OBTANOR.XNA.Vibration;

using OBTANOR.XNA.Helper.Content;

using OBTANOR.XNA.Wrapper.Input;

namespace OBTANOR.XNA.Particles
{
    /// <summary>
    /// Holds the active effects and draws them as point sprites with shared render states.
    /// </summary>
    public class ParticleSystem
    {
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
            // States are set once for all effects; each effect relies on them being in place.
            SetParticleRenderStates(device.RenderState);
            
            // Iterated without the lock, unlike Update; Add from another thread while drawing can
            // change the list.
            foreach (ParticleEffect particle_effect in m_active_particles_effects)
            {
                particle_effect.Draw(totalMillisec, elapsedMillisec, device);
            }

            // always reset these states as we don't know what our 
            // caller is going to want to draw next!
            device.RenderState.PointSpriteEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.DepthBufferEnable = true;
            device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        /// <summary>
        /// Helper for setting the renderstates used when drawing sprites.
        /// </summary>
        private void SetParticleRenderStates(RenderState renderState)
        {
            renderState.PointSpriteEnable = true;
            // Caps point sprite size in pixels.
            renderState.PointSizeMax = 256;
            renderState.AlphaBlendEnable = true;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.AlphaTestEnable = true;
            renderState.AlphaFunction = CompareFunction.Greater;
            // With Greater and 0, fully transparent texels are discarded.
            renderState.ReferenceAlpha = 0;
            renderState.DepthBufferEnable = true;
            // Depth is tested but not written, so overlapping particles do not hide each other.
            renderState.DepthBufferWriteEnable = false;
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
            foreach (ParticleEffect particle_effect in m_active_particles_effects)
            {
                particle_effect.SetCamera(view, projection);
            }
        }
        #endregion

    }
}
