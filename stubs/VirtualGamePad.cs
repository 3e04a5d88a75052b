// Stand-in for an Xbox 360 controller: these PCs have no gamepad, and the game reads only
// GamePad.GetState (it force-pauses while its pad is disconnected). VirtualGamePad attaches a virtual
// SDL game controller inside the process (SDL_JoystickAttachVirtual, SDL 2.0.14+), which MonoGame
// then reports as PlayerIndex.One, connected, with all buttons, both sticks and both triggers.
// The SDL library is bound by the name libSDL2-2.0.so.0, i.e. the copy MonoGame has already loaded.
//
// Program.Main calls VirtualGamePad.Attach(game) after the game's constructor and before game.Run().
// It adds a GameComponent that maps the keyboard onto the pad every frame:
//
//   Keyboard              Pad
//   --------------------  ---------------------------------------------
//   Arrow keys            Left stick (up/left/down/right, full tilt)
//   T / F / G / H         D-pad up / left / down / right
//   I / J / K / L         Right stick up / left / down / right
//   Space                 A
//   B                     B
//   X                     X
//   Y                     Y
//   Enter                 Start
//   Escape or Backspace   Back
//   Q                     Left shoulder (LB)
//   E                     Right shoulder (RB)
//   Z                     Left trigger (LT, fully pressed)
//   C                     Right trigger (RT, fully pressed)
//   (W/A/S/D are not used.)
//
// Tests can drive the pad directly with SetButton, SetLeftStick, SetRightStick and SetTriggers. The
// keyboard writes a control only in frames where one of that control's keys changed, so values a test
// sets stay put while no key is touched; KeyboardEnabled = false turns the keyboard off altogether.
// A value set during a frame's Update shows in GamePad.GetState from the next frame on.
// MonoGame applies its default dead zone to the sticks (GamePadDeadZone.IndependentAxes), so a
// partial tilt reads a little lower than it was set; full tilt reads 1.

using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
	/// <summary>A virtual game controller on PlayerIndex.One, fed by the keyboard or by tests.</summary>
	public sealed class VirtualGamePad
	{
		private const string SdlLibrary = "libSDL2-2.0.so.0";

		private const int JoystickTypeGameController = 1;
		private const int AxisCount = 6;
		private const int ButtonCount = 15;

		private const int AxisLeftX = 0;
		private const int AxisLeftY = 1;
		private const int AxisRightX = 2;
		private const int AxisRightY = 3;
		private const int AxisTriggerLeft = 4;
		private const int AxisTriggerRight = 5;

		[DllImport(SdlLibrary, EntryPoint = "SDL_JoystickAttachVirtual")]
		private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

		[DllImport(SdlLibrary, EntryPoint = "SDL_JoystickDetachVirtual")]
		private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

		[DllImport(SdlLibrary, EntryPoint = "SDL_JoystickOpen")]
		private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

		[DllImport(SdlLibrary, EntryPoint = "SDL_JoystickSetVirtualButton")]
		private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

		[DllImport(SdlLibrary, EntryPoint = "SDL_JoystickSetVirtualAxis")]
		private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

		[DllImport(SdlLibrary, EntryPoint = "SDL_GetError")]
		private static extern IntPtr SDL_GetError();

		private readonly IntPtr m_joystick;
		private readonly object m_lock = new object();
		private Buttons m_buttons;
		private Vector2 m_leftStick;
		private Vector2 m_rightStick;
		private float m_leftTrigger;
		private float m_rightTrigger;

		private VirtualGamePad(IntPtr joystick)
		{
			m_joystick = joystick;
			KeyboardEnabled = true;
		}

		/// <summary>True (default): the keyboard drives the pad (see the file header).</summary>
		public bool KeyboardEnabled { get; set; }

		/// <summary>
		/// Attaches the virtual controller and adds the keyboard-mapping component to
		/// <paramref name="game"/>.Components. Call it after the Game constructor (SDL is initialised
		/// there) and before Run. Returns null, after printing one line, if SDL refuses.
		/// </summary>
		public static VirtualGamePad Attach(Game game)
		{
			if (game == null)
			{
				throw new ArgumentNullException("game");
			}

			IntPtr joystick;
			try
			{
				int deviceIndex = SDL_JoystickAttachVirtual(JoystickTypeGameController, AxisCount, ButtonCount, 0);
				if (deviceIndex < 0)
				{
					Console.WriteLine("VirtualGamePad: SDL_JoystickAttachVirtual failed: " + LastSdlError());
					return null;
				}
				joystick = SDL_JoystickOpen(deviceIndex);
				if (joystick == IntPtr.Zero)
				{
					Console.WriteLine("VirtualGamePad: SDL_JoystickOpen failed: " + LastSdlError());
					SDL_JoystickDetachVirtual(deviceIndex);
					return null;
				}
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				Console.WriteLine("VirtualGamePad: SDL virtual joysticks are not available: " + e.Message);
				return null;
			}

			VirtualGamePad pad = new VirtualGamePad(joystick);
			pad.WriteAll();
			game.Components.Add(new KeyboardMapper(game, pad));
			return pad;
		}

		/// <summary>
		/// Presses or releases pad buttons. Flags may be combined. LeftTrigger/RightTrigger press the
		/// trigger fully; thumbstick directions tilt that stick fully along that axis (release centres it).
		/// </summary>
		public void SetButton(Buttons button, bool down)
		{
			lock (m_lock)
			{
				foreach (Buttons flag in Enum.GetValues<Buttons>())
				{
					if (flag == 0 || (button & flag) != flag)
					{
						continue;
					}
					int index = SdlButtonIndex(flag);
					if (index >= 0)
					{
						m_buttons = down ? (m_buttons | flag) : (m_buttons & ~flag);
						SDL_JoystickSetVirtualButton(m_joystick, index, down ? (byte)1 : (byte)0);
						continue;
					}
					switch (flag)
					{
					case Buttons.LeftTrigger:
						SetTriggersLocked(down ? 1f : 0f, m_rightTrigger);
						break;
					case Buttons.RightTrigger:
						SetTriggersLocked(m_leftTrigger, down ? 1f : 0f);
						break;
					case Buttons.LeftThumbstickUp:
						SetLeftStickLocked(new Vector2(m_leftStick.X, down ? 1f : 0f));
						break;
					case Buttons.LeftThumbstickDown:
						SetLeftStickLocked(new Vector2(m_leftStick.X, down ? -1f : 0f));
						break;
					case Buttons.LeftThumbstickLeft:
						SetLeftStickLocked(new Vector2(down ? -1f : 0f, m_leftStick.Y));
						break;
					case Buttons.LeftThumbstickRight:
						SetLeftStickLocked(new Vector2(down ? 1f : 0f, m_leftStick.Y));
						break;
					case Buttons.RightThumbstickUp:
						SetRightStickLocked(new Vector2(m_rightStick.X, down ? 1f : 0f));
						break;
					case Buttons.RightThumbstickDown:
						SetRightStickLocked(new Vector2(m_rightStick.X, down ? -1f : 0f));
						break;
					case Buttons.RightThumbstickLeft:
						SetRightStickLocked(new Vector2(down ? -1f : 0f, m_rightStick.Y));
						break;
					case Buttons.RightThumbstickRight:
						SetRightStickLocked(new Vector2(down ? 1f : 0f, m_rightStick.Y));
						break;
					}
				}
			}
		}

		/// <summary>Left stick, each axis -1..1, +Y up (as GamePadState reports it).</summary>
		public void SetLeftStick(Vector2 value)
		{
			lock (m_lock)
			{
				SetLeftStickLocked(value);
			}
		}

		/// <summary>Right stick, each axis -1..1, +Y up (as GamePadState reports it).</summary>
		public void SetRightStick(Vector2 value)
		{
			lock (m_lock)
			{
				SetRightStickLocked(value);
			}
		}

		/// <summary>Triggers, 0 (released) .. 1 (fully pressed).</summary>
		public void SetTriggers(float left, float right)
		{
			lock (m_lock)
			{
				SetTriggersLocked(left, right);
			}
		}

		private void SetLeftStickLocked(Vector2 value)
		{
			m_leftStick = Clamp(value);
			SDL_JoystickSetVirtualAxis(m_joystick, AxisLeftX, StickAxis(m_leftStick.X));
			// SDL's +Y is down; MonoGame flips it back.
			SDL_JoystickSetVirtualAxis(m_joystick, AxisLeftY, StickAxis(-m_leftStick.Y));
		}

		private void SetRightStickLocked(Vector2 value)
		{
			m_rightStick = Clamp(value);
			SDL_JoystickSetVirtualAxis(m_joystick, AxisRightX, StickAxis(m_rightStick.X));
			SDL_JoystickSetVirtualAxis(m_joystick, AxisRightY, StickAxis(-m_rightStick.Y));
		}

		private void SetTriggersLocked(float left, float right)
		{
			m_leftTrigger = MathHelper.Clamp(left, 0f, 1f);
			m_rightTrigger = MathHelper.Clamp(right, 0f, 1f);
			SDL_JoystickSetVirtualAxis(m_joystick, AxisTriggerLeft, TriggerAxis(m_leftTrigger));
			SDL_JoystickSetVirtualAxis(m_joystick, AxisTriggerRight, TriggerAxis(m_rightTrigger));
		}

		private void WriteAll()
		{
			lock (m_lock)
			{
				for (int i = 0; i < ButtonCount; i++)
				{
					SDL_JoystickSetVirtualButton(m_joystick, i, 0);
				}
				SetLeftStickLocked(Vector2.Zero);
				SetRightStickLocked(Vector2.Zero);
				// A virtual axis starts at 0, which reads as a half-pressed trigger.
				SetTriggersLocked(0f, 0f);
			}
		}

		internal Vector2 LeftStick
		{
			get { lock (m_lock) { return m_leftStick; } }
		}

		internal Vector2 RightStick
		{
			get { lock (m_lock) { return m_rightStick; } }
		}

		internal float LeftTrigger
		{
			get { lock (m_lock) { return m_leftTrigger; } }
		}

		internal float RightTrigger
		{
			get { lock (m_lock) { return m_rightTrigger; } }
		}

		private static Vector2 Clamp(Vector2 value)
		{
			return new Vector2(MathHelper.Clamp(value.X, -1f, 1f), MathHelper.Clamp(value.Y, -1f, 1f));
		}

		private static short StickAxis(float value)
		{
			return (short)Math.Round(value * 32767f);
		}

		private static short TriggerAxis(float value)
		{
			// -32768 = released, 32767 = fully pressed.
			return (short)Math.Round(-32768f + value * 65535f);
		}

		/// <summary>SDL game controller button index of a pad button, or -1 if it is not a plain button.</summary>
		private static int SdlButtonIndex(Buttons button)
		{
			switch (button)
			{
			case Buttons.A: return 0;
			case Buttons.B: return 1;
			case Buttons.X: return 2;
			case Buttons.Y: return 3;
			case Buttons.Back: return 4;
			case Buttons.BigButton: return 5;
			case Buttons.Start: return 6;
			case Buttons.LeftStick: return 7;
			case Buttons.RightStick: return 8;
			case Buttons.LeftShoulder: return 9;
			case Buttons.RightShoulder: return 10;
			case Buttons.DPadUp: return 11;
			case Buttons.DPadDown: return 12;
			case Buttons.DPadLeft: return 13;
			case Buttons.DPadRight: return 14;
			default: return -1;
			}
		}

		private static string LastSdlError()
		{
			IntPtr error = SDL_GetError();
			string text = error == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(error);
			return string.IsNullOrEmpty(text) ? "(no SDL error text)" : text;
		}

		/// <summary>Maps the keyboard onto the pad, once a frame, before every other component.</summary>
		private sealed class KeyboardMapper : GameComponent
		{
			private static readonly Keys[][] s_buttonKeys =
			{
				new[] { Keys.T }, new[] { Keys.F }, new[] { Keys.G }, new[] { Keys.H },
				new[] { Keys.Space }, new[] { Keys.B }, new[] { Keys.X }, new[] { Keys.Y },
				new[] { Keys.Enter }, new[] { Keys.Escape, Keys.Back },
				new[] { Keys.Q }, new[] { Keys.E }
			};

			private static readonly Buttons[] s_buttons =
			{
				Buttons.DPadUp, Buttons.DPadLeft, Buttons.DPadDown, Buttons.DPadRight,
				Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
				Buttons.Start, Buttons.Back,
				Buttons.LeftShoulder, Buttons.RightShoulder
			};

			private readonly VirtualGamePad m_pad;
			private readonly bool[] m_buttonDown = new bool[s_buttons.Length];
			private Vector2 m_leftStick;
			private Vector2 m_rightStick;
			private bool m_leftTrigger;
			private bool m_rightTrigger;

			public KeyboardMapper(Game game, VirtualGamePad pad)
				: base(game)
			{
				m_pad = pad;
				UpdateOrder = int.MinValue;
			}

			public override void Update(GameTime gameTime)
			{
				if (m_pad.KeyboardEnabled)
				{
					KeyboardState keys = Keyboard.GetState();

					for (int i = 0; i < s_buttons.Length; i++)
					{
						bool down = AnyDown(keys, s_buttonKeys[i]);
						if (down != m_buttonDown[i])
						{
							m_buttonDown[i] = down;
							m_pad.SetButton(s_buttons[i], down);
						}
					}

					Vector2 left = Direction(keys, Keys.Up, Keys.Left, Keys.Down, Keys.Right);
					if (left != m_leftStick)
					{
						m_leftStick = left;
						m_pad.SetLeftStick(left);
					}

					Vector2 right = Direction(keys, Keys.I, Keys.J, Keys.K, Keys.L);
					if (right != m_rightStick)
					{
						m_rightStick = right;
						m_pad.SetRightStick(right);
					}

					bool leftTrigger = keys.IsKeyDown(Keys.Z);
					bool rightTrigger = keys.IsKeyDown(Keys.C);
					if (leftTrigger != m_leftTrigger || rightTrigger != m_rightTrigger)
					{
						float l = leftTrigger != m_leftTrigger ? (leftTrigger ? 1f : 0f) : m_pad.LeftTrigger;
						float r = rightTrigger != m_rightTrigger ? (rightTrigger ? 1f : 0f) : m_pad.RightTrigger;
						m_leftTrigger = leftTrigger;
						m_rightTrigger = rightTrigger;
						m_pad.SetTriggers(l, r);
					}
				}
				base.Update(gameTime);
			}

			private static bool AnyDown(KeyboardState keys, Keys[] candidates)
			{
				foreach (Keys key in candidates)
				{
					if (keys.IsKeyDown(key))
					{
						return true;
					}
				}
				return false;
			}

			private static Vector2 Direction(KeyboardState keys, Keys up, Keys left, Keys down, Keys right)
			{
				float x = (keys.IsKeyDown(right) ? 1f : 0f) - (keys.IsKeyDown(left) ? 1f : 0f);
				float y = (keys.IsKeyDown(up) ? 1f : 0f) - (keys.IsKeyDown(down) ? 1f : 0f);
				return new Vector2(x, y);
			}
		}
	}
}
