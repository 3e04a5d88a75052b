/*
 * Hides placeholder meshes in a background model after the base mesh processing. If a mesh's
 * upper-cased name equals a dynamic model parameter's placeholder name, the mesh loses its visible
 * and collidable flags and its absolute translation is written into that parameter. A mesh that
 * only matches one of the placeholder prefixes is just hidden. Dynamic-texture meshes named
 * OFB_DTEX_ then get their random ranges set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using OBTANOR.XNA.Helper.Geometry;

using OBTANOR.XNA.Level;

namespace MiniGolf
{
    public class BackgroundTerrainModel : ModelEx
    {
        public class BackgroundTagData
        {
            public List<MiniGolfThemeStageData.DynamicModelParam> m_dynamicModelParams;
            public string[] m_placeholderMeshNamePrefixes = null;
        }

        /// <summary>
        /// Casts the tag given to the constructor, so a tag of any other type throws here.
        /// </summary>
        public BackgroundTagData BackgroundTag { get { return (BackgroundTagData)m_tag; } }

        public BackgroundTerrainModel(Level level, BackgroundTagData tag)
            : base(level, tag) { }

        /// <summary>
        /// Linear search that returns the first matching index, or -1 if none matches. The caller
        /// upper-cases the mesh name, so placeholder names must be stored in upper case to match.
        /// </summary>
        protected int FindDynamicModel(string meshName)
        {
            int i;
            for (i = 0; i < BackgroundTag.m_dynamicModelParams.Count; i++)
            {
                if (meshName == BackgroundTag.m_dynamicModelParams[i].placeHolderMeshName)
                    return i;
            }

            return -1;
        }

        protected override void ProcessMeshes()
        {
            base.ProcessMeshes();

            int dynamic_model_index;

            foreach (ModelMesh mesh in m_model_data.Model.Meshes)
            {
                // The dynamic-model match is tried first, so a mesh that also starts with a
                // placeholder prefix takes this branch.
                if ((dynamic_model_index = FindDynamicModel(mesh.Name.ToUpper())) >= 0)
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    // Clearing the static flags (drawn, collided) keeps this mesh out of the static set so it can be
                    // moved or replaced at runtime.
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;
                    
                    Matrix transform = GeometryHelper.GetAbsoluteTransform(mesh.ParentBone);
                    // The parameter object held in the tag's list is updated, so later readers of
                    // the tag get the placeholder's position.
                    BackgroundTag.m_dynamicModelParams[dynamic_model_index].staticTranslation = transform.Translation;
                }
                else if (FindPlaceHolderMesh(mesh.Name.ToUpper()) >= 0)
                {
                    ModelMeshEx mex = (ModelMeshEx)mesh.Tag;
                    mex.m_type &= ~(ModelMeshEx.TYPE.VISIBLE | ModelMeshEx.TYPE.COLLIDABLE);
                    mesh.Tag = mex;
                }
            }

           if (m_dynTexMeshList != null)
           {
                for (int i = 0;i < m_dynTexMeshList.Count;i++)
                {
                    DynTexMesh dynTexMesh = m_dynTexMeshList[i];

                    ModelMesh mesh = dynTexMesh.m_mesh;
                    if (mesh.Name.StartsWith("OFB_DTEX_"))
                    {
                        // X is pinned to 1.0 in both bounds while Y spans -0.5 to 0.5.
                        dynTexMesh.m_maxRnd = new Vector2(1.0f, 0.5f);
                        dynTexMesh.m_minRnd = new Vector2(1.0f, -0.5f);
                    }
                }
           }

        }

        /// <summary>
        /// A null prefix array means there are no placeholders. Otherwise this returns the index of
        /// the first prefix the name starts with, or -1.
        /// </summary>
        protected int FindPlaceHolderMesh(string meshName)
        {
            if (BackgroundTag.m_placeholderMeshNamePrefixes == null)
                return -1;

            for (int i = 0; i < BackgroundTag.m_placeholderMeshNamePrefixes.Length; i++)
            {
                if (meshName.StartsWith(BackgroundTag.m_placeholderMeshNamePrefixes[i]))
                    return i;
            }

            return -1;
        }
    }
}
