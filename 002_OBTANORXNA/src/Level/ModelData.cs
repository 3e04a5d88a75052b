/*
 * Loads a model from the models folder and keeps the data built from it: a ModelMeshEx tag on each
 * mesh, optional collision triangles and a model-space bounding box. The constructor works in a
 * fixed order (load, tag every mesh through the virtual GetModelMeshEx, extract collision
 * triangles if collidable, then compute the bounding box) because extraction reads the tags.
 * Subclasses such as BonusModelData change the tags by overriding GetModelMeshEx. The particle,
 * audio and vibration managers are only stored here for users of the data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Helper.Misc;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
	public class ModelData : IDisposable
	{
		protected string m_content_name = "";
		protected BoundingBox m_bounding_box;
		/// <summary>
		/// Filled only when the model is collidable. The triangles are in model space, with bone
		/// transforms applied but no world transform.
		/// </summary>
		protected List<Triangle> m_collision_triangles = new List<Triangle>();
		protected bool m_is_collidable = true;
		protected GraphicsDevice m_graphics_device;
		protected ParticleSystem m_particle_system;
		protected AudioManager m_audio_manager;
		protected VibrationManager m_vibration_manager;

		/// <summary>
		/// Midpoint of the cached box. For example, Min (0,0,0) and Max (2,4,6) give (1,2,3).
		/// </summary>
		public Vector3 Centre { get { return (m_bounding_box.Max + m_bounding_box.Min) * 0.5f; } }
		public BoundingBox BoundingBox { get { return m_bounding_box; } }
		public bool IsCollidable { get { return m_is_collidable; } }
        public ParticleSystem ParticleSystem { get { return m_particle_system; } set { m_particle_system = value; } }
        public AudioManager AudioManager { get { return m_audio_manager; } set { m_audio_manager = value; } }
        public VibrationManager VibrationManager { get { return m_vibration_manager; } set { m_vibration_manager = value; } }
        public List<Triangle> CollisionTriangles { get { return m_collision_triangles; } }

		protected Model m_model;
		public Model Model { get { return m_model; } }
		protected ContentManager m_content_manager;
		public ContentManager ContentManager { get { return m_content_manager; } }

		public ModelData(ContentManager content_manager, GraphicsDevice graphics_device, ParticleSystem particle_system
            , AudioManager audio_manager, VibrationManager vibration_manager, string content_name, bool is_collidable)
		{
            m_graphics_device = graphics_device;
            m_particle_system = particle_system;
            m_audio_manager = audio_manager;
            m_vibration_manager = vibration_manager;
			m_content_manager = content_manager;
			m_content_name = content_name;
			m_is_collidable = is_collidable;
			// The content name is appended to Defaults.MODELS_FOLDER, so callers pass a name
			// relative to that folder.
			m_model = content_manager.Load<Model>(Defaults.MODELS_FOLDER + content_name);
            // Set the tag for each mesh.
            foreach (ModelMesh mm in m_model.Meshes)
            {
                // GetModelMeshEx is virtual and runs here inside the base constructor, before any
                // subclass constructor body, so overrides must not rely on subclass fields set
                // there.
                mm.Tag = GetModelMeshEx(mm);
            }
            if (m_is_collidable)
            {
                List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>();
                List<Vector3> vertices = new List<Vector3>();
                // Only m_collision_triangles keeps the result; these vertex and index lists are
                // local and dropped.
                ExtractCollisionData(vertices, indices);
            }
			// Computed after tagging. It covers every mesh, placeholder meshes included, because
			// GetMeshBoundingBox ignores the type flags.
			m_bounding_box = GetBoundingBox();
		}

		protected void ExtractCollisionData(List<Vector3> vtcs, List<TriangleVertexIndices> idcs)
		{
			Matrix abs_xform = Matrix.Identity;
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				// The absolute bone transform puts each mesh's vertices in model space.
				abs_xform = GeometryHelper.GetAbsoluteTransform(mesh.ParentBone);
				// includeNoncoll is false, so only meshes tagged COLLIDABLE contribute triangles.
				ExtractModelMeshData(mesh, ref abs_xform, vtcs, idcs, false, m_collision_triangles);
			}
		}

		protected virtual ModelMeshEx GetModelMeshEx(ModelMesh mm)
		{
			ModelMeshEx mmd = new ModelMeshEx();
			mmd.m_model_mesh = mm;
			return mmd;
		}

		protected void ExtractModelMeshData(ModelMesh mm, ref Matrix xform, List<Vector3> vertices, List<TriangleVertexIndices> indices, bool includeNoncoll, List<Triangle> triangleList)
		{
			// The cast relies on the constructor having tagged every mesh with a ModelMeshEx.
			ModelMeshEx ddmm = (ModelMeshEx)mm.Tag;
			// Placeholder meshes are skipped even when includeNoncoll is true.
			if ((ddmm.m_type & ModelMeshEx.TYPE.PLACE_HOLDER) != 0)
				return;

			if ((ddmm.m_type & ModelMeshEx.TYPE.COLLIDABLE) == 0 && !includeNoncoll)
				return;

			foreach (ModelMeshPart part in mm.MeshParts)
			{
				GeometryHelper.ExtractModelMeshPartData(mm, part, ref xform, vertices, indices, triangleList);
			}
		}

		public BoundingBox GetMeshBoundingBox(string mesh_name, Matrix transform)
		{
			ModelMesh mesh;
			// An unknown name gives a default box with Min and Max both at the origin rather than
			// an exception.
			if (!m_model.Meshes.TryGetValue(mesh_name, out mesh))
				return new BoundingBox();
			// The bone transform is applied first, then the caller's transform, so passing a world
			// matrix yields a world-space box.
			Matrix abs_xform = GeometryHelper.GetAbsoluteTransform(mesh.ParentBone) * transform;
			List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>();
			List<Vector3> vertices = new List<Vector3>();
			List<Triangle> triangleList = new List<Triangle>();
			ModelMeshEx mmd = (ModelMeshEx)mesh.Tag;
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				GeometryHelper.ExtractModelMeshPartData(mesh, part, ref abs_xform, vertices, indices, triangleList);
			}
			return GeometryHelper.BoundingBoxFromTriangles(triangleList);
		}

		public BoundingBox GetBoundingBox()
		{
			// Merging starts from an empty (inverted) box, so the result covers the meshes only. For
			// example, a single mesh spanning x 2..4 gives x 2..4.
			BoundingBox ret = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				// Identity keeps the result in model space. The constructor caches this value as
				// BoundingBox, while each call to this method rebuilds it from the meshes.
				ret = BoundingBox.CreateMerged(ret, GetMeshBoundingBox(mesh.Name, Matrix.Identity));
			}
			return ret;
		}

		public void Dispose()
		{
		}
	}
}
