/*
 * Combines the active vibration effects into one motor setting per frame for the gamepad chosen by
 * PlayerIndex. AddVibrationEffect queues effects. Update asks each active one for motor values,
 * sends the result to the gamepad and then drops effects that report inactive. A single lock
 * guards the list across these calls and the Enabled setter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace OBTANOR.XNA.Vibration
{
    public class VibrationManager
    {
        #region Member variables
		/// <summary>
		/// Shared by Enabled, AddVibrationEffect and Update, so effects can be added from another
		/// thread while Update walks the list.
		/// </summary>
		protected object m_lock = new object();
        protected List<VibrationEffect> m_activeVibrationEffectList = new List<VibrationEffect>();
        /// <summary>
        /// Scratch list so inactive effects are removed after the loop; removing during foreach
        /// would throw.
        /// </summary>
        protected List<VibrationEffect> m_removeVibrationEffectList = new List<VibrationEffect>();
        protected bool m_enabled = true;
        protected PlayerIndex m_playerIndex;
        protected long m_totalMillisec;
        #endregion
        #region Properties
        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                // Switching in either direction empties the active list, so effects added before a
                // toggle never resume.
                lock(m_lock)
                {
	                m_enabled = value;
	                // remove all used vibration effects
	                m_activeVibrationEffectList.Clear();
                }
            }
        }
        public long TotalMillisec
        {
            get { return m_totalMillisec; }
        }
        public Microsoft.Xna.Framework.PlayerIndex PlayerIndex
        {
            get { return m_playerIndex; }
            set { m_playerIndex = value; }
        }
        #endregion
        #region Initialization
        public VibrationManager()
        {
            Init();
        }
        public void Init()
        {
        }
	    #endregion
	
        #region Vibration API
        public void AddVibrationEffect(VibrationEffect vibration_effect)
        {
            lock(m_lock)
            {
	            if(!m_enabled)   // vibration manager disabled !!
	                return;
	            // List.Contains uses the default equality of VibrationEffect, so adding the same
	            // instance twice keeps one entry.
	            if(m_activeVibrationEffectList.Contains(vibration_effect))   // already activated
	                return;
	            // store only unique instance
	            m_activeVibrationEffectList.Add(vibration_effect);
            }
        }
        public virtual void Update(long totalMillisec, long elapsedMillisec)
        {
            lock(m_lock)
            {
                m_totalMillisec = totalMillisec;
                Single middle_large_motor = 0.0f;
                Single middle_small_motor = 0.0f;
                Single left_large_motor = 0.0f;
                Single right_small_motor = 0.0f;
                foreach(VibrationEffect vibration_effect in m_activeVibrationEffectList)
                {
        	        if(!vibration_effect.IsActive)
        	        {
        	            m_removeVibrationEffectList.Add(vibration_effect);
        	            continue;
        	        }
        	        // Both refs carry values between iterations; the large motor adds up every
        	        // active effect while the small motor keeps whatever the last active effect
        	        // left, for example large values 0.3 and 0.4 give 0.7.
        	        vibration_effect.MotorValues(totalMillisec, ref left_large_motor, ref right_small_motor);
        	        middle_large_motor += left_large_motor;
        	        middle_small_motor = right_small_motor;
                }
                GamePad.SetVibration(m_playerIndex, middle_large_motor, middle_small_motor);
                // remove all deactivated vibration effects
                foreach(VibrationEffect vibration_effect in m_removeVibrationEffectList)
                    m_activeVibrationEffectList.Remove(vibration_effect);
                m_removeVibrationEffectList.Clear();
            }
        }
        public void StopVibration()
        {
            GamePad.SetVibration(m_playerIndex, 0.0f, 0.0f);
        }
	    #endregion
    }
}
