/*
 * Bonus pickup that adds play time to the level when collected and plays its own collision sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Geometry;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;

namespace OBTANOR.XNA.Level
{
	public class TimeBonusModel : BonusModel
	{
		protected double m_time_msec;

		public TimeBonusModel(double time_sec, Level level)
			: base(level)
		{
			// Stored in milliseconds, so 2.5 seconds becomes 2500.
			m_time_msec = time_sec * 1000.0;
		}

		public override void Collided()
		{
			m_level.IncPlayTime(m_time_msec);
		}

		protected override void SetupDefValues()
		{
			base.SetupDefValues();
			// InitEffects reads this cue name when it builds the collision audio effect.
			COLLISION_CUE_NAME = "Bonus_Time";
		}
	}
}
