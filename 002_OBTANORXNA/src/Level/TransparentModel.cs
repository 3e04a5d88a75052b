/*
 * A DynamicModel flagged as transparent that switches off face culling on some or all of its
 * meshes. After the base mesh processing, it sets CullMode.None on each mesh whose upper-cased
 * name starts with one of the given prefixes. When no prefix list was set, it does this for every
 * mesh.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Rendering;
using SR = System.Reflection;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Audio;

// bounding volumes


namespace OBTANOR.XNA.Level
{
    public class TransparentModel : DynamicModel
    {
        protected List<String> m_transparentMeshNamesPrefix;

        #region Product

        public TransparentModel(Level level)
            : base(level)
        {
            this.IsTransparent = true;
        }


        /// <summary>
        /// Write-only; it has an effect only if set before ProcessMeshes runs. Names are
        /// upper-cased before comparison but prefixes are not, so "glass" never matches a mesh
        /// named "GlassPane" while "GLASS" does.
        /// </summary>
        public List<String> TransparentMeshNamesPrefix
        {
            set { m_transparentMeshNamesPrefix = value; }
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            // A null list means every mesh; an empty list means none.
            if (m_transparentMeshNamesPrefix != null)
            {
                foreach (ModelMesh mesh in m_model_data.Model.Meshes)
                {
                    foreach (String name in m_transparentMeshNamesPrefix)
                    {
                        if (mesh.Name.ToUpper().StartsWith(name))
                        {
                            // get tag
                            ModelMeshEx tag = (ModelMeshEx)mesh.Tag;
                            tag.m_cull_mode = CullMode.None;
                            // The tag is assigned back; if ModelMeshEx is a value type, the change
                            // would otherwise stay on a local copy.
                            mesh.Tag = tag;

                            // break inner for
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (ModelMesh mesh in m_model_data.Model.Meshes)
                {
                    // get tag
                    ModelMeshEx tag = (ModelMeshEx)mesh.Tag;
                    tag.m_cull_mode = CullMode.None;
                    mesh.Tag = tag;
                }
            }
        }
        #endregion

    }
}
