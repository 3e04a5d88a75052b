/*
 * Sky dome model that turns slowly about the Y axis and is drawn without shadows and with the sun
 * direction inverted.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using OBTANOR.XNA.Particles;

namespace OBTANOR.XNA.Level
{
    public class SkyDomeModel : ModelEx
    {
        protected float SKYDOME_ROT_SPEED;

        public SkyDomeModel(Level level)
            : base(level)
        {
            ShadowEnabled = false;
            InvertSunDirection = true;
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();

            // π/180 radians per second, so the dome turns one degree per second; a 16 ms frame
            // adds about 0.00028 rad.
            SKYDOME_ROT_SPEED = (float)Math.PI / 180.0f;
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // Rotate skydome
            this.DynamicRotation *= Matrix.CreateRotationY(SKYDOME_ROT_SPEED * elapsedMillisec * 0.001f);
        }
    }
}
