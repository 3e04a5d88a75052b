/*
 * Loads a skinned golfer model and, as each mesh gets its extended data, picks out helper meshes
 * by name. Hair meshes are drawn without culling, and three collider meshes supply bounding
 * spheres for the left shoe, right shoe and club. The spheres are exposed through read-only
 * properties and keep their default value until a matching mesh is processed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Particles;

namespace OBTANOR.XNA.Level
{
    public class GolfClubModelData : SkinnedModelData
    {
        // 신발의 bounding sphere 를 얻기 위한 함수
        public BoundingSphere ShoeLeftSphere
        {
            get
            {
                return this.m_shoe_left_sphere;
            }
        }
        public BoundingSphere ShoeRightSphere
        {
            get
            {
                return this.m_shoe_right_sphere;
            }
        }

        // 골프채의 bouding sphere 를 얻기 위한 함수
        public BoundingSphere ClubSphere
        {
            get
            {
                return this.m_club_sphere;
            }
        }

        //---------------------------------------------------------------------//

        private BoundingSphere m_shoe_left_sphere = new BoundingSphere();
        private BoundingSphere m_shoe_right_sphere = new BoundingSphere();
        private BoundingSphere m_club_sphere = new BoundingSphere();

        public GolfClubModelData(
                        ContentManager content_manager,
                        GraphicsDevice graphics_device,
                        ParticleSystem particle_system,
                        AudioManager audio_manager,
                        VibrationManager vibration_manager,
                        String content_name
            )
            : base(
                    content_manager,
                    graphics_device,
                    particle_system,
                    audio_manager,
                    vibration_manager,
                    content_name
                    )
        {
        }

        protected override ModelMeshEx GetModelMeshEx(ModelMesh mm)
        {
            // The base result is adjusted, not replaced. The name is upper-cased in each test, so
            // the prefixes match in any case. The branches are exclusive and HAIR is tested first,
            // so a mesh gets at most one of these changes.
            ModelMeshEx result = base.GetModelMeshEx(mm);

            if (mm.Name.ToUpper().StartsWith("HAIR"))
            {
                result.m_cull_mode = CullMode.None;
            }
            else if (mm.Name.ToUpper().StartsWith("COLLIDE_SHOE_LEFT"))// 신발의 bounding sphere 를 구하기 위한 mesh 인 경우
            {
                // Collider meshes get COLLIDABLE and lose VISIBLE, so they only supply a sphere and are
                // never rendered.
                result.m_type |= ModelMeshEx.TYPE.COLLIDABLE;
                result.m_type &= ~ModelMeshEx.TYPE.VISIBLE;

                // The sphere comes from the mesh's own bounds. If several meshes share the prefix,
                // the last one processed wins.
                this.m_shoe_left_sphere = result.m_model_mesh.BoundingSphere;
            }
            else if (mm.Name.ToUpper().StartsWith("COLLIDE_SHOE_RIGHT"))// 신발의 bounding sphere 를 구하기 위한 mesh 인 경우
            {
                result.m_type |= ModelMeshEx.TYPE.COLLIDABLE;
                result.m_type &= ~ModelMeshEx.TYPE.VISIBLE;

                this.m_shoe_right_sphere = result.m_model_mesh.BoundingSphere;
            }
            else if (mm.Name.ToUpper().StartsWith("COLLIDE_CLUB"))// 골프채 bounding sphere 를 구하기 위한 mesh 인 경우
            {
                result.m_type |= ModelMeshEx.TYPE.COLLIDABLE;
                result.m_type &= ~ModelMeshEx.TYPE.VISIBLE;

                this.m_club_sphere = result.m_model_mesh.BoundingSphere;
            }

            return result;
        }
    }
}
