/*
 * Bumper model that shows a visual pulse on its meshes whose names begin with EFX_ when it is hit.
 * OnCollided arms the pulse. On the next Update the pulse gets a start time and starts running,
 * and each later frame grows a radius from the elapsed time. DrawTechnique draws the EFX_ meshes
 * only while the pulse runs and passes that radius to their shader. ProcessMeshes sets the flags
 * that DrawTechnique uses to tell effect meshes from regular ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Particles;

namespace OBTANOR.XNA.Level
{
    public class BumperModel : DynamicModel
    {
        /// <summary>
        /// Phases cycle IDLE, then START on a collision, then RUNNING on the next Update, then IDLE
        /// again once the duration has passed. INIT holds the radius at zero without advancing.
        /// </summary>
        private enum EFFECT_PHASE
        {
            INIT,
            IDLE,
            START,
            RUNNING
        }

        protected const string EFFECT_MESH_NAME_PREFIX = "EFX_";

        /// <summary>
        /// Pulse length in milliseconds of game time.
        /// </summary>
        private const float EFFECT_DURATION_MS = 2000;

        /// <summary>
        /// Radius growth per millisecond. After 1000 ms the radius is 0.00025 × 1000 = 0.25, and it
        /// peaks at 0.5 when the 2000 ms end is reached.
        /// </summary>
        private const float EFFECT_SPEED = 0.00025f;

        private float m_effectRadius;
        private long m_effectStartTime;
        private EFFECT_PHASE m_effectPhase = EFFECT_PHASE.IDLE;

        public BumperModel(Level level) : base(level) { }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // START is resolved here rather than in OnCollided, so the start time comes from the
            // same clock as the later updates.
            switch (m_effectPhase)
            {
                case EFFECT_PHASE.INIT:
                    m_effectRadius = 0.0f;
                    break;
                case EFFECT_PHASE.START:
                    m_effectStartTime = totalMillisec;
                    m_effectRadius = 0.0f;
                    m_effectPhase = EFFECT_PHASE.RUNNING;
                    break;
                case EFFECT_PHASE.RUNNING:
                    // The comparison is strictly greater-than, so the frame exactly 2000 ms after
                    // the start still draws with radius 0.5. The next frame resets the radius to
                    // zero and returns to IDLE.
                    if (totalMillisec - m_effectStartTime > EFFECT_DURATION_MS)
                    {
                        m_effectRadius = 0.0f;
                        m_effectPhase = EFFECT_PHASE.IDLE;
                    }
                    else
                    {
                        m_effectRadius = EFFECT_SPEED * (totalMillisec - m_effectStartTime);
                    }
                    break;
                case EFFECT_PHASE.IDLE:
                    break;
            }


        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // The name test goes through ToUpper, so a mesh named efx_glow also counts as an
                // effect mesh.
                if (mesh.Name.ToUpper().StartsWith(EFFECT_MESH_NAME_PREFIX))
                {
                    ModelMeshEx mesh_ex = (ModelMeshEx)mesh.Tag;
                    // Effect meshes lose UV offset, shadow and sun-direction handling and gain
                    // CUSTOM_FLAG_1, which makes DrawTechnique give them only the Radius
                    // parameter. Losing HAS_SHADOW also keeps them out of the shadow pass.
                    mesh_ex.m_type &= ~(ModelMeshEx.TYPE.HAS_UV_OFFSET | ModelMeshEx.TYPE.HAS_SHADOW | ModelMeshEx.TYPE.HAS_SUN_DIRECTION);
                    mesh_ex.m_type |= ModelMeshEx.TYPE.CUSTOM_FLAG_1;
                    // Assigning back to Tag keeps the changed flags whether ModelMeshEx is a class
                    // or a struct.
                    mesh.Tag = mesh_ex;
                }
            }
        }

        public override void DrawTechnique(string technique)
        {
            Matrix transform = this.Transform;
            Model model = m_model_data.Model;

            // Every mesh of this model is drawn with non-premultiplied blending, and the state is
            // set back to opaque after the loop.
            m_graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            foreach (ModelMesh mesh in model.Meshes)
            {
                if ((((ModelMeshEx)mesh.Tag).m_type & ModelMeshEx.TYPE.VISIBLE) != 0)
                {
                    ModelMeshEx mesh_ex = (ModelMeshEx)mesh.Tag;
                    // In the shadow technique only meshes flagged HAS_SHADOW are drawn; any other
                    // technique draws all visible meshes.
                    if ((technique != SHADOW_TECHNIQUE) || ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SHADOW) != 0))
                    {
                        // Effect meshes are drawn only while the pulse is RUNNING, while regular
                        // meshes are always drawn.
                        if ((mesh_ex.m_type & ModelMeshEx.TYPE.CUSTOM_FLAG_1) == 0 ||
                            m_effectPhase == EFFECT_PHASE.RUNNING)
                        {
                            m_graphics.GraphicsDevice.RasterizerState = mesh_ex.CullState;

                            foreach (Effect effect in mesh.Effects)
                            {
                                effect.CurrentTechnique = effect.Techniques[technique];

                                if ((mesh_ex.m_type & ModelMeshEx.TYPE.CUSTOM_FLAG_1) != 0)
                                {
                                    effect.Parameters["Radius"].SetValue(m_effectRadius);
                                }
                                else
                                {
                                    if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_UV_OFFSET) != 0)
                                    {
                                        // With a dynamic texture list, the first entry for this
                                        // mesh supplies the offset, and the break ends the search.
                                        // If no entry matches, UVOffset keeps whatever value it
                                        // had before. Without a list the offset is zero.
                                        if (m_dynTexMeshList != null)
                                        {
                                            foreach (DynTexMesh dyn_tex_mesh in m_dynTexMeshList)
                                            {
                                                lock (dyn_tex_mesh)
                                                {
                                                    if (dyn_tex_mesh.m_mesh == mesh)
                                                    {
                                                        effect.Parameters["UVOffset"].SetValue(dyn_tex_mesh.m_uvOffset);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            effect.Parameters["UVOffset"].SetValue(Vector2.Zero);

                                        }
                                    }
                                    if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SHADOW) != 0)
                                    {
                                        effect.Parameters["ShadowEnabled"].SetValue(m_shadow_enabled);
                                    }
                                    if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SUN_DIRECTION) != 0)
                                    {
                                        effect.Parameters["InvertSunDirection"].SetValue(m_invertSunDirection);
                                    }
                                }

                                // World applies the mesh's bone transform first and then the model
                                // transform.
                                effect.Parameters["World"].SetValue(m_bones_transforms[mesh.ParentBone.Index] * transform);
                            }

                            mesh.Draw();
                        }
                    }
                }
            }

            m_graphics.GraphicsDevice.BlendState = BlendState.Opaque;
        }

        public override void OnCollided(List<CollisionHit> collision_hits)
        {
            // Only an idle bumper starts a pulse, so hits during a running pulse do not restart
            // it.
            if (m_effectPhase == EFFECT_PHASE.IDLE)
            {
                m_effectPhase = EFFECT_PHASE.START;
            }
        }
    }
}
