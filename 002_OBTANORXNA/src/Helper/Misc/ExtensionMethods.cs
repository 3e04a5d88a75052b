/*
 * Adds a GamePadState test that treats stick directions and triggers as buttons that count as
 * pressed once they pass a threshold. The discrete flags in the mask are checked with the state's
 * own IsButtonDown. The analog flags are checked by an else-if chain in which only the first
 * matching flag, in the order left stick, right stick, left trigger, right trigger, is looked at.
 * The result is true only when the discrete part is down and that one analog check, if any,
 * passes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace OBTANOR.XNA.Helper.Misc
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// perTolerance is compared with stick axes (-1 to 1) and triggers (0 to 1). With 0.5, a
        /// Left.X of -0.6 passes LeftThumbstickLeft but -0.4 does not. A tolerance of 0 makes a
        /// resting stick or a released trigger count as pressed, since 0 &lt;= -0 and 0 &gt;= 0 are
        /// both true. If a value combines two analog flags, the first one in chain order is tested
        /// and the other is ignored.
        /// </summary>
        public static bool IsButtonDown(this GamePadState gamePadState, Buttons button, float perTolerance)
        {
            // extract real button
            Buttons b = (button & (Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight | Buttons.Start | Buttons.Back | Buttons.LeftStick | Buttons.RightStick | Buttons.LeftShoulder | Buttons.RightShoulder | Buttons.BigButton | Buttons.A | Buttons.B | Buttons.X | Buttons.Y));
            // Analog flags are masked out because the state does not report them through this
            // check. No discrete button left counts as down (XNA's IsButtonDown(0) is true,
            // MonoGame's is false).
            bool discreteDown = b == 0 || gamePadState.IsButtonDown(b);

            // Left Thumb
            int pressedDiscreteCount = 0;
            // At most one branch below runs, so pressedDiscreteCount and good each end as 0 or 1.
            // Equal counts mean either no analog flag was given or the given one passed.
            int good = 0;
            // The test compares with the whole flag value, so only a value containing every bit of
            // that flag takes the branch.
            if ((button & Buttons.LeftThumbstickLeft) == Buttons.LeftThumbstickLeft)
            {
                ++pressedDiscreteCount;

                // Negative directions (left, down) compare with the negated tolerance; positive
                // ones compare with the tolerance itself.
                if (gamePadState.ThumbSticks.Left.X <= -perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.LeftThumbstickRight) == Buttons.LeftThumbstickRight)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Left.X >= perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.LeftThumbstickDown) == Buttons.LeftThumbstickDown)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Left.Y <= -perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.LeftThumbstickUp) == Buttons.LeftThumbstickUp)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Left.Y >= perTolerance)
                {
                    ++good;
                }
            }
            // Right Thumb
            else if ((button & Buttons.RightThumbstickLeft) == Buttons.RightThumbstickLeft)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Right.X <= -perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.RightThumbstickRight) == Buttons.RightThumbstickRight)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Right.X >= perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.RightThumbstickDown) == Buttons.RightThumbstickDown)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Right.Y <= -perTolerance)
                {
                    ++good;
                }
            }
            else if ((button & Buttons.RightThumbstickUp) == Buttons.RightThumbstickUp)
            {
                ++pressedDiscreteCount;

                if (gamePadState.ThumbSticks.Right.Y >= perTolerance)
                {
                    ++good;
                }
            }
            // Left Trigger
            else if (((button & Buttons.LeftTrigger) == Buttons.LeftTrigger))
            {
                ++pressedDiscreteCount;

                // Triggers only range from 0 up, so only the >= comparison is used.
                if (gamePadState.Triggers.Left >= perTolerance)
                {
                    ++good;
                }
            }
            // Right Trigger
            else if (((button & Buttons.RightTrigger) == Buttons.RightTrigger))
            {
                ++pressedDiscreteCount;

                if (gamePadState.Triggers.Right >= perTolerance)
                {
                    ++good;
                }
            }

            // Example: A | RightTrigger with A held and Triggers.Right 0.3 at tolerance 0.5 gives
            // discreteDown true, count 1 and good 0, so the result is false.
            bool result = ((discreteDown == true) && (pressedDiscreteCount == good));

            return result;
        }
    }
}
