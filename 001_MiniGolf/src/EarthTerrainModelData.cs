/*
 * Assigns surface behaviour to each mesh of a terrain model as it loads. The base class builds the
 * per-mesh record, then the prefix of the mesh name picks a particle effect, an m_dumping_factor
 * value and a bounce sound. Names are upper-cased and matched with StartsWith, so numbered copies
 * such as "grass.002" get the same settings as "GRASS". The branches are tried in order and the
 * first matching prefix wins. A mesh that matches none keeps whatever the base class set.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace MiniGolf
{
    public class EarthTerrainModelData : ModelData
    {
        public EarthTerrainModelData(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager,
                                           string content_name, bool is_collidable)
            : base(content_manager, graphics_device, particle_system, audio_manager, vibration_manager, content_name, is_collidable)
        { }

        protected override ModelMeshEx GetModelMeshEx(ModelMesh mm)
        {
            // The base record is built first, and each branch below only overwrites the particle,
            // factor and sound fields on it.
            ModelMeshEx mesh_ex = base.GetModelMeshEx(mm);

            // set particle effect spec
            if (mm.Name.ToUpper().StartsWith("BASE"))
            {
                // Each branch creates its own effect instance and Inits it at once with the shared
                // content manager, device and particle system.
                mesh_ex.m_particle_effect = new RollingSphereParticleEffect();
                mesh_ex.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                mesh_ex.m_dumping_factor = 0.0f;
                mesh_ex.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Drop");
            }
            else if (mm.Name.ToUpper().StartsWith("GRASS"))
            {
                mesh_ex.m_particle_effect = new RollingSphereParticleEffect();
                mesh_ex.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                // GRASS gets the largest factor here: 3.0e-3 is three times the 0.001 of SAND and
                // six times the 5.0e-4 of WOOD.
                mesh_ex.m_dumping_factor = 3.0e-3f;
                mesh_ex.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Sand_Drop");
            }
            else if (mm.Name.ToUpper().StartsWith("SAND"))
            {
                mesh_ex.m_particle_effect = new RollingSphereParticleEffect();
                mesh_ex.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                mesh_ex.m_dumping_factor = 0.001f;
                mesh_ex.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Sand_Drop");
            }
            else if (mm.Name.ToUpper().StartsWith("METAL"))
            {
                // METAL gets a sound but no particle effect, so m_particle_effect stays as the
                // base left it.
                mesh_ex.m_dumping_factor = 0.0f;
                mesh_ex.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Drop");
            }
            else if (mm.Name.ToUpper().StartsWith("WOOD"))
            {
                mesh_ex.m_particle_effect = new RollingSphereParticleEffect();
                mesh_ex.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                mesh_ex.m_dumping_factor = 5.0e-4f;
                mesh_ex.m_audio_effect = new BounceRollingSphere(m_audio_manager, "Sand_Drop");
            }
            else if (mm.Name.ToUpper().StartsWith("SIDE"))
            {
                mesh_ex.m_particle_effect = new RollingSphereParticleEffect();
                mesh_ex.m_particle_effect.Init(m_content_manager, m_graphics_device, m_particle_system);
                mesh_ex.m_dumping_factor = 0.001f;
                // SIDE is the only branch that uses a plain AudioEffect instead of
                // BounceRollingSphere, with the same "Drop" cue as BASE and METAL.
                mesh_ex.m_audio_effect = new AudioEffect(m_audio_manager, "Drop");
            }

            return mesh_ex;
        }
    }
}
