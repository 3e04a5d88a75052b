/*
 * Renders an arrow indicator, without a shadow, that bobs back and forth along its own rotated X
 * axis around a settable offset. GetModelData supplies ArrowIndicatorModelData, and each Update
 * rewrites DynamicTranslation from the total game time.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Level;

namespace MiniGolf
{
  class ArrowShootIndicatorModel : ModelEx
  {

    public Vector3 Offset
    {
      get { return m_offset; }
      set { m_offset = value; }
    }

    protected float MAX_TRANSLATION = 0.2f;
    protected float TRANSLATION_PERIOD = (float)Math.PI * 2.0f;
    protected Vector3 m_offset = Vector3.Zero;

    public ArrowShootIndicatorModel(Level level)
      : base(level)
    {
    }

    protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
    {
      // Shadow is turned off here, before the model data is built.
      m_shadow_enabled = false;

      return new ArrowIndicatorModelData(content_manager,
       m_graphics.GraphicsDevice,
       m_particle_system,
       m_audio_manager,
       m_vibration_manager,
       content_name);
    }

    public override void Update(long totalMillisec, long elapsedMillisec)
    {
      base.Update(totalMillisec, elapsedMillisec);

      // The sine of 2π times seconds repeats once a second: at 250 ms the arrow sits 0.2 along its
      // rotated X axis plus m_offset, and at 750 ms it sits 0.2 the other way.
      DynamicTranslation = Vector3.Transform(Vector3.UnitX,
       DynamicRotation) * MAX_TRANSLATION * (float)Math.Sin(TRANSLATION_PERIOD * totalMillisec * 0.001f) + m_offset;
    }
  }
}
