/*
 * Model data for sand terrain that, after the base class builds each mesh's ModelMeshEx, adds a
 * particle effect, an m_dumping_factor and a sound chosen by the upper-cased mesh name prefix.
 * Prefixes are tested in the order BASE, METAL, WOOD, then SIDE, so the first match wins, and any
 * other mesh keeps the base settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


using OBTANOR.XNA;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Audio;

namespace MiniGolf
{
    public class SandTerrainModelData : ModelData
    {
        #region Constructors

        public SandTerrainModelData(ContentManager content_manager,
            GraphicsDevice graphics_device, OBTANOR.XNA.Particles.ParticleSystem particle_system,
            AudioManager audio_manager, OBTANOR.XNA.Vibration.VibrationManager vibration_manager,
            string content_name, bool is_collidable)
            :
            base(content_manager, graphics_device, particle_system, audio_manager, 
            vibration_manager, content_name, is_collidable)
        {
        }

        #endregion

        
        protected override ModelMeshEx GetModelMeshEx(ModelMesh mm)
        {
            ModelMeshEx mesh = base.GetModelMeshEx(mm);

            // BASE gets sand particles, dumping factor 0.001 and a sand bounce sound.
            if (mm.Name.ToUpper().StartsWith("BASE"))
            {
                mesh.m_particle_effect = new OBTANOR.XNA.Particles.SandRollingSphereParticleEffect();
                // Each particle effect is initialised as soon as it is created, with the stored
                // content manager, device and particle system.
                mesh.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                mesh.m_dumping_factor = 0.001f;
                mesh.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Sand_Drop");
            }
            else 
                if (mm.Name.ToUpper().StartsWith("METAL"))
                {
                    // METAL gets no particle effect, a zero dumping factor and the plain drop
                    // bounce sound.
                    mesh.m_dumping_factor = 0.000f;
                    mesh.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Drop");
                }
                else 
                    if (mm.Name.ToUpper().StartsWith("WOOD"))
                {
                    // WOOD uses rolling particles and half the BASE dumping factor, 0.0005.
                    mesh.m_particle_effect = new OBTANOR.XNA.Particles.RollingSphereParticleEffect();
                    mesh.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                    mesh.m_dumping_factor = 0.0005f;
                    mesh.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Sand_Drop");
                }
                else 
                    if (mm.Name.ToUpper().StartsWith("SIDE"))
                {
                    mesh.m_particle_effect = new OBTANOR.XNA.Particles.RollingSphereParticleEffect();
                    mesh.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                    mesh.m_dumping_factor = 0.001f;
                    // SIDE uses a plain AudioEffect rather than a BounceRollingSphere, with the
                    // same cue as BASE.
                    mesh.m_audio_effect = new AudioEffect(m_audio_manager, "Sand_Drop");
                }
            
            return (mesh);
        }
    }
}
