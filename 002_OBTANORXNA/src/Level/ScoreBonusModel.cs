/*
 * A bonus model that, when hit, adds its fixed score to the level in two places and uses the
 * "Bonus_Score" collision cue.
 */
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
    public class ScoreBonusModel : BonusModel
    {
        protected int m_score;


        #region Methods

        public ScoreBonusModel(int score, Level level)
            : base(level)
        {
            m_score = score;
        }

        /// <summary>
        /// The same amount goes to both the running score and the bonus score.
        /// </summary>
        public override void Collided()
        {
            m_level.IncScore(m_score);

            m_level.IncBonusScore(m_score);
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // Assigned after the base call so it replaces whatever cue the base sets.
            COLLISION_CUE_NAME = "Bonus_Score";
        }
        #endregion
    }
}
