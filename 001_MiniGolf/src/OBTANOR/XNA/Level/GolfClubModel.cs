/*
 * Drives a skinned model with shoes and a club. The whole model turns about Y (the COG rotation)
 * and the club bone turns about Z, and each turn is checked against the level before it is
 * applied. The COGRotation and ClubRotation setters only record a pending delta under
 * m_collision_rot_lock. DoCheckShoeCollisions and DoCheckClubCollisions later cast short segments
 * from the shoe or club spheres into every collidable model, then either cancel that delta or
 * commit it to the rotation, the bone override and a walk clip. The Direct setters skip the
 * checks. UpdateInitTransform must run first.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using OBTANOR.XNA.Helper;
using OBTANOR.XNA.Helper.Geometry;

using OBTANOR.XNA.Level;
using OBTANOR.XNA.Level.Skinning;
using OBTANOR.XNA.Collisions;

namespace OBTANOR.XNA.Level
{
  public class GolfClubModel : SkinnedModel
  {
    protected const int MAX_ANIMATIONS = 4;
    protected const string ANIMATIONS_PREFIX = "ANIM";
    protected const string CLUB_BONE_NAME = "CLUB_ROT";

    protected string STYLUS_MESH_NAME;
    protected string CLUB_MESH_NAME;

    /// <summary>
    /// Both boxes stay empty until InitClub runs from UpdateInitTransform; the stylus box height
    /// sets the length of the collision probes.
    /// </summary>
    protected BoundingBox m_stylus_box = new BoundingBox();
    protected BoundingBox m_target_box = new BoundingBox();

    public BoundingBox StylusBox
    {
      get { return m_stylus_box; }
    }

    public BoundingBox TargetBox
    {
      get { return m_target_box; }
    }

    /// <summary>
    /// Stays -1 until InitClub finds the CLUB_ROT bone; InitClub throws if it is missing, so after
    /// initialization the index is valid.
    /// </summary>
    protected int m_club_bone_index = -1;
    protected float m_club_rotation = 0;
    /// <summary>
    /// The delta fields hold pending changes: the non-Direct setters write them, and the DoCheck
    /// methods either commit them or cancel them, then zero them.
    /// </summary>
    protected float m_club_delta_rotation = 0;
    protected float m_cog_rotation = 0;
    protected float m_cog_delta_rotation = 0;

    protected Matrix m_collision_point_xform = Matrix.Identity;
    protected Vector3 m_collision_vector_up;
    protected Vector3 m_collision_vector_down;
    /// <summary>
    /// Guards the rotation and delta fields shared between the setters and the commit step of the
    /// collision checks.
    /// </summary>
    protected object m_collision_rot_lock = new object();

    public float ClubRotationDirect
    {
      set {
            lock (m_collision_rot_lock)
            {
              // An equal value leaves the bone override untouched, and any pending ClubRotation
              // delta also stays in place.
              if (m_club_rotation == value) return;

              m_club_rotation = value;
              m_club_delta_rotation = 0;

              // The bone turns by the negated angle, the same way the commit in
              // DoCheckClubCollisions sets it.
              m_animation_player.SetOverride(m_club_bone_index,
                     Matrix.CreateRotationZ(-m_club_rotation));
            }
          }
    }

    public float ClubRotation
    {
      set {
            lock (m_collision_rot_lock)
            {
              // Stores only the difference from the committed angle: with current 0.3 and value
              // 0.5 the pending delta is 0.2. A second set before the check replaces the delta
              // rather than adding to it.
              m_club_delta_rotation = (value - m_club_rotation);
            }
          }
    }

    public override Matrix DynamicRotation 
    {
      get
      {
        return base.DynamicRotation;
      }
      set
      {
        // External writes are refused; the COG properties set base.DynamicRotation themselves.
        throw new System.NotSupportedException();
      }
    }

    public float COGRotation
    {
      // Both getters return the committed angle, not one still pending.
      get { return m_cog_rotation; }
      set
      {
        lock (m_collision_rot_lock)
        {
          // Records the turn relative to m_cog_rotation; DoCheckShoeCollisions decides whether it
          // is applied.
          m_cog_delta_rotation = (value - m_cog_rotation);
        }
      }
    }

    public float COGRotationDirect
    {
      get { return m_cog_rotation; }
      set
      {
        lock (m_collision_rot_lock)
        {
          m_cog_rotation = value;
          m_cog_delta_rotation = 0;
          
          // Applied at once with no collision test; the fast side-walk clip then starts outside
          // the lock.
          base.DynamicRotation = Matrix.CreateRotationY(m_cog_rotation);
        }

        WalkSideFast();
      }
    }

    public GolfClubModel(Level level) : base(level)
    {
    }

    protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
    {
      return new GolfClubModelData(content_manager,
       m_graphics.GraphicsDevice,
       m_particle_system,
       m_audio_manager,
       m_vibration_manager,
       content_name);
    }

    public GolfClubModelData GolfClubModelData
    {
      get { return this.m_model_data as GolfClubModelData; }
    }

    protected void SetupCollisionXForm(Matrix transform)
    {
      Vector3 scale, translation;
      Quaternion rotation;

      // Conjugating the decomposed unit quaternion inverts it. The stored transform keeps the init
      // scale and translation but undoes the init rotation, and the checks then add their own Y
      // rotation and the current translation.
      transform.Decompose(out scale, out rotation, out translation);
      rotation.Conjugate();

      m_collision_point_xform =
             Matrix.CreateScale(scale) *
             Matrix.CreateFromQuaternion(rotation) *
             Matrix.CreateTranslation(translation);

      // Requires the model data to be the GolfClubModelData built by GetModelData; otherwise gcmd
      // is null.
      GolfClubModelData gcmd = this.m_model_data as GolfClubModelData;

      // The upward probe is as long as the stylus box is tall, which is why InitClub has to run
      // before this.
      m_collision_vector_up = Vector3.Up * (StylusBox.Max.Y - StylusBox.Min.Y);
      // The downward probe length is the transformed left-shoe centre height plus 0.05, so a
      // centre at Y 0.1 gives a probe 0.15 long.
      m_collision_vector_down = Vector3.Up * (Vector3.Transform(gcmd.ShoeLeftSphere.Center, m_collision_point_xform).Y + 0.05f);
    }

    protected override void SetupDefValues()
    {
      base.SetupDefValues();
      STYLUS_MESH_NAME = "STYLUS";
      CLUB_MESH_NAME = "CLUB";
    }

    protected override void UpdateInitTransform(ref Matrix transform)
    {
      base.UpdateInitTransform(ref transform);

      // Order matters: InitClub fills StylusBox, which SetupCollisionXForm reads.
      InitClub(ref transform);

      SetupCollisionXForm(transform);
    }

    protected void InitClub(ref Matrix transform)
    {
      // Both corners go through the full init transform, and the result is passed through
      // GeometryHelper.Normalize, since a transformed min need not stay below the transformed max.
      Vector3 min = Vector3.Transform(m_model_data.BoundingBox.Min, transform);
      Vector3 max = Vector3.Transform(m_model_data.BoundingBox.Max, transform);

      m_stylus_box = GeometryHelper.Normalize(new BoundingBox(min, max));
      m_target_box = m_model_data.GetMeshBoundingBox(CLUB_MESH_NAME, transform);

      m_club_bone_index = SkinnedModelData.SkinningData.BoneIndex(CLUB_BONE_NAME);
      if (m_club_bone_index < 0)
        throw new Exception("Club bone index not found!");
    }

    public bool StartRandomClip(bool overwrite)
    {
      // With MAX_ANIMATIONS at 4 the bounds passed are 1 and 5; D3 pads the number to three
      // digits, so 2 becomes ANIM.002.
      int sel = m_rnd.Next(1, MAX_ANIMATIONS+1);
      return StartClip(string.Format("{0}.{1:D3}", ANIMATIONS_PREFIX, sel), false, overwrite);
    }

    private void WalkSideFast()
    {
      AnimationClip clip = SkinnedModelData.SkinningData.AnimationClips["WALK_SIDE_FAST"];
      m_animation_player.StartClip(clip, false, true);
    }

    private void WalkSideSlow()
    {
      AnimationClip clip = SkinnedModelData.SkinningData.AnimationClips["WALK_SIDE_SLOW"];
      m_animation_player.StartClip(clip, false, true);
    }

    /// <summary>
    /// Overridden with an empty body, so nothing is added to collision_hits here.
    /// </summary>
    protected override void AddCollisionEvents(List<CollisionHit> collision_hits, long totalElapsedMillisec, long elapsedMillisec)
    {
    }

    /// <summary>
    /// Tests a pending COG turn before applying it. It returns false when nothing is pending (delta
    /// within 0.0001) or when the turn is committed, and true when it is cancelled, with
    /// collision_type set to CLIMBRAISED, CLIMBSUNKEN or NOCOLLISION. collision_hits serves as
    /// scratch space.
    /// </summary>
    public bool DoCheckShoeCollisions(Level level, List<CollisionHit> collision_hits,
     float elapsed_msec, ref COLLISION_TYPE collision_type, bool testBothShoe)
    {
      collision_type = COLLISION_TYPE.NONE;

      if (Math.Abs(m_cog_delta_rotation) > 0.0001f)
      {
        collision_type = COLLISION_TYPE.FOOT;

        float delta_rot = m_cog_delta_rotation;

        GolfClubModelData gcmd = this.m_model_data as GolfClubModelData;
        // Shoe positions are computed at the target angle m_cog_rotation + delta, so the test is
        // made where the shoes would end up.
        Matrix world_matrix = m_collision_point_xform *
                          Matrix.CreateRotationY((m_cog_rotation + delta_rot)) *
                          Matrix.CreateTranslation(this.DynamicTranslation);

        CollisionGrid.COLLISION_TYPE hit_type = CollisionGrid.COLLISION_TYPE.NONE;

        for (int fi = 0; fi < 2; fi++)
        {

          BoundingSphere shoeSphere;
          switch (fi)
          {
            case 0:
              {
                // Unless both shoes are tested, a positive turn checks only the right shoe and a
                // negative turn checks only the left.
                if (!testBothShoe && delta_rot > 0)
                  continue;

                shoeSphere = gcmd.ShoeLeftSphere;
                break;
              }
            case 1:
              {
                if (!testBothShoe && delta_rot < 0)
                  continue;

                shoeSphere = gcmd.ShoeRightSphere;
                break;
              }
            default:
              throw new System.NotSupportedException();
          }

          Vector3 world_translation =
            Vector3.Transform(shoeSphere.Center, world_matrix);

          // Upward pass: a segment runs from the shoe centre up by the stylus height, and a raised
          // or a sunken hit cancels the turn.
          collision_hits.Clear();

          foreach (ModelEx model in level.CollidableModels)
          {
            model.CheckCollisions(world_translation,
             world_translation + m_collision_vector_up,
             collision_hits,
             ref hit_type);

            switch (hit_type)
            {
              case CollisionGrid.COLLISION_TYPE.RAISED:
                {
                  collision_type = COLLISION_TYPE.CLIMBRAISED;
                  m_cog_delta_rotation = 0f;
                  return true;
                }
              case CollisionGrid.COLLISION_TYPE.SUNKEN:
                {
                  collision_type = COLLISION_TYPE.CLIMBSUNKEN;
                  m_cog_delta_rotation = 0f;
                  return true;
                }
              default:
                break;
            }
          }

          // Downward pass: a segment runs from below the shoe up to its centre. A raised hit
          // cancels the turn, a sunken hit is ignored, and hits from all models accumulate in
          // collision_hits.
          collision_hits.Clear();

          foreach (ModelEx model in level.CollidableModels)
          {
            model.CheckCollisions(world_translation - m_collision_vector_down,
             world_translation,
             collision_hits,
             ref hit_type);

            switch (hit_type)
            {
              case CollisionGrid.COLLISION_TYPE.RAISED:
                {
                  collision_type = COLLISION_TYPE.CLIMBRAISED;
                  m_cog_delta_rotation = 0f;
                  return true;
                }
              case CollisionGrid.COLLISION_TYPE.SUNKEN:
                {
                  break;
                }
              default:
                break;
            }
          }

          // Nothing was hit beneath this shoe, so the turn is cancelled with NOCOLLISION.
          if (collision_hits.Count == 0)
          {
            m_cog_delta_rotation = 0f;
            collision_type = COLLISION_TYPE.NOCOLLISION;
            return true;
          }
        }

        // Every shoe tested has passed, so the captured delta is committed and the pending one is
        // zeroed.
        lock (m_collision_rot_lock)
        {
          m_cog_rotation += delta_rot;
          m_cog_delta_rotation = 0f;

          base.DynamicRotation = Matrix.CreateRotationY(m_cog_rotation);

          // The size of the turn picks the clip: a delta of 0.03 plays WALK_SIDE_FAST and 0.01
          // plays WALK_SIDE_SLOW.
          if (Math.Abs(delta_rot) >= 0.025)
          {
            WalkSideFast();
          }
          else
          {
            WalkSideSlow();
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Same return contract as DoCheckShoeCollisions, applied to a pending club-bone turn. It uses
    /// one probe from the club sphere, and both raised and sunken hits cancel the turn.
    /// </summary>
    public bool DoCheckClubCollisions(Level level, List<CollisionHit> collision_hits,
     float elapsed_msec, ref COLLISION_TYPE collision_type)
    {
      collision_type = COLLISION_TYPE.NONE;

      if (Math.Abs(m_club_delta_rotation) > 0.0001f)
      {
        collision_type = COLLISION_TYPE.FOOT;

        float delta_rot = m_club_delta_rotation;

        GolfClubModelData gcmd = this.m_model_data as GolfClubModelData;
        Matrix world_matrix = m_collision_point_xform *
                          Matrix.CreateRotationY(m_club_rotation) *
                          Matrix.CreateTranslation(this.DynamicTranslation);

        CollisionGrid.COLLISION_TYPE hit_type = CollisionGrid.COLLISION_TYPE.NONE;

        BoundingSphere clubSphere = gcmd.ClubSphere;
        // Probe length scales with the target angle: a target of 0.5 and a stylus height of 2 give
        // 1.0 along the model's local X, taken through m_dynamicRotation. A negative target points
        // the probe the other way.
        float elevation = (m_club_rotation + m_club_delta_rotation) * (StylusBox.Max.Y - StylusBox.Min.Y);

        Vector3 world_translation =
          Vector3.Transform(clubSphere.Center, world_matrix);

        collision_hits.Clear();

        foreach (ModelEx model in level.CollidableModels)
        {
          model.CheckCollisions(world_translation,
                   world_translation + Vector3.Transform(Vector3.UnitX * elevation, m_dynamicRotation),
                   collision_hits,
                   ref hit_type);

          switch (hit_type)
          {
            case CollisionGrid.COLLISION_TYPE.RAISED:
              {
                collision_type = COLLISION_TYPE.CLIMBRAISED;
                m_club_delta_rotation = 0f;
                return true;
              }
            case CollisionGrid.COLLISION_TYPE.SUNKEN:
              {
                collision_type = COLLISION_TYPE.CLIMBSUNKEN;
                m_club_delta_rotation = 0f;
                return true;
              }
            default:
              break;
          }
        }

        lock (m_collision_rot_lock)
        {
          m_club_rotation += delta_rot;
          m_club_delta_rotation = 0f;

          // Same negated Z rotation as ClubRotationDirect.
          m_animation_player.SetOverride(m_club_bone_index,
                 Matrix.CreateRotationZ(-m_club_rotation));
        }
      }
      return false;
    }
  }
}
