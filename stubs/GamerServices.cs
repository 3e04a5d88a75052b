// Stand-in for the Xbox 360 Guide / GamerServices, which MonoGame DesktopGL lacks: the members
// MiniGolf calls, and no more.
//
// - Guide.IsTrialMode answers "trial" (unpaid) always. Only a test's own call
//   `Guide.SimulateTrialMode = false` makes it answer "full"; nothing is read from the environment,
//   a file, the command line or the settings.
// - There is one local profile. It is signed in on PlayerIndex.One from the start, so the title's
//   Start goes straight on; Guide.ShowSignIn only makes sure someone is signed in on PlayerIndex.One.
//   Gamer.SignedInGamers[index] hands back the same object on every call until the sign-in changes.
//   Tests can change it with SignedInGamer.SimulateSignIn / SimulateSignOut.
// - Guide.BeginShowMessageBox prints the box to the console and is answered with the pad of the
//   player it was opened for, as on the console: D-pad or left stick up/down move the focus, A picks
//   the focused button (result = its index), B dismisses it (result null). Only press edges count:
//   a button already held when the box opens does not answer it. The pad is read in
//   GamerServicesComponent.Update, so the game must have the component in its Components.
// - Guide.BeginShowStorageDeviceSelector completes at once with the one storage device
//   (see Storage.cs).
// - The game polls IAsyncResult.IsCompleted each frame; a callback, if one is given, is called when
//   the operation completes.
// - While a message box is open Guide.IsVisible is true and opening another Guide window (message
//   box, sign-in, storage selector) throws InvalidOperationException, as on the console. The pad
//   input is not hidden from the game while the box is open.

using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>Icon of a Guide message box (printed only).</summary>
	public enum MessageBoxIcon
	{
		None,
		Error,
		Warning,
		Alert
	}

	/// <summary>
	/// Drives the Guide: each Update reads the pad of the player an open message box belongs to and
	/// answers the box on press edges.
	/// </summary>
	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game)
			: base(game)
		{
		}

		public override void Update(GameTime gameTime)
		{
			Guide.Update();
			base.Update(gameTime);
		}
	}

	/// <summary>The system UI: trial state, sign-in, message boxes and the storage device selector.</summary>
	public static class Guide
	{
		private static readonly object s_lock = new object();
		private static MessageBox s_messageBox;

		/// <summary>
		/// For tests only. What IsTrialMode answers; true (trial) unless a test sets it to false to
		/// play the full (bought) game. Nothing else sets it.
		/// </summary>
		public static bool SimulateTrialMode { get; set; } = true;

		/// <summary>True: the game runs as the unpaid trial. See SimulateTrialMode.</summary>
		public static bool IsTrialMode
		{
			get { return SimulateTrialMode; }
		}

		/// <summary>True while a message box is waiting for its answer.</summary>
		public static bool IsVisible
		{
			get
			{
				lock (s_lock)
				{
					return s_messageBox != null;
				}
			}
		}

		/// <summary>
		/// Signs the one local profile in on PlayerIndex.One if nobody is signed in there; completes
		/// at once.
		/// </summary>
		/// <param name="paneCount">1, 2 or 4, as on the console.</param>
		/// <param name="onlineOnly">Ignored: the local profile has no online account.</param>
		public static void ShowSignIn(int paneCount, bool onlineOnly)
		{
			if (paneCount != 1 && paneCount != 2 && paneCount != 4)
			{
				throw new ArgumentOutOfRangeException("paneCount", "paneCount must be 1, 2 or 4.");
			}
			ThrowIfVisible();
			SignedInGamer.EnsureLocalProfileSignedIn();
			Console.WriteLine("[Guide] Sign-in: \"{0}\" is signed in on PlayerIndex.One.",
				Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
		}

		/// <summary>
		/// Opens a message box for <paramref name="player"/> and prints it. The returned result
		/// completes when the player answers with that pad (see the file header).
		/// </summary>
		public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
			IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			if (buttons == null)
			{
				throw new ArgumentNullException("buttons");
			}
			List<string> buttonList = new List<string>(buttons);
			if (buttonList.Count < 1 || buttonList.Count > 3)
			{
				throw new ArgumentException("A message box has 1 to 3 buttons.", "buttons");
			}
			if (focusButton < 0 || focusButton >= buttonList.Count)
			{
				throw new ArgumentOutOfRangeException("focusButton");
			}

			GuideAsyncResult result = new GuideAsyncResult(callback, state);
			MessageBox box = new MessageBox(player, title ?? string.Empty, text ?? string.Empty,
				buttonList, focusButton, icon, result);
			lock (s_lock)
			{
				ThrowIfVisible();
				// Input already held now is the baseline: only later presses answer the box.
				box.Previous = GamePad.GetState(player);
				s_messageBox = box;
			}
			box.Print();
			return result;
		}

		/// <summary>
		/// The answer of a message box: the index of the chosen button, or null if it was dismissed.
		/// Call it once IsCompleted is true.
		/// </summary>
		public static int? EndShowMessageBox(IAsyncResult result)
		{
			GuideAsyncResult guideResult = CheckResult(result, "EndShowMessageBox");
			return (int?)guideResult.Answer;
		}

		/// <summary>Opens the storage device selector; it completes at once with the one device.</summary>
		public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			ThrowIfVisible();
			GuideAsyncResult result = new GuideAsyncResult(callback, state);
			StorageDevice device = new StorageDevice(StorageDevice.ResolveRootFolder());
			Console.WriteLine("[Guide] Storage device selected for {0}: {1}", player, device.RootFolder);
			result.Complete(device, true);
			return result;
		}

		/// <summary>The device chosen in the selector.</summary>
		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			GuideAsyncResult guideResult = CheckResult(result, "EndShowStorageDeviceSelector");
			return guideResult.Answer as StorageDevice;
		}

		/// <summary>Called by GamerServicesComponent once a frame.</summary>
		internal static void Update()
		{
			MessageBox box;
			lock (s_lock)
			{
				box = s_messageBox;
			}
			if (box == null)
			{
				return;
			}

			GamePadState current = GamePad.GetState(box.Player);
			GamePadState previous = box.Previous;
			box.Previous = current;

			if (Pressed(current, previous, Buttons.A))
			{
				Console.WriteLine("[Guide] Answered: button {0} \"{1}\"", box.Focus, box.Buttons[box.Focus]);
				Close(box, box.Focus);
				return;
			}
			if (Pressed(current, previous, Buttons.B))
			{
				Console.WriteLine("[Guide] Dismissed (no button).");
				Close(box, null);
				return;
			}

			int move = 0;
			if (Pressed(current, previous, Buttons.DPadUp) || StickPressed(current, previous, true))
			{
				move = -1;
			}
			else if (Pressed(current, previous, Buttons.DPadDown) || StickPressed(current, previous, false))
			{
				move = 1;
			}
			int focus = Math.Max(0, Math.Min(box.Buttons.Count - 1, box.Focus + move));
			if (focus != box.Focus)
			{
				box.Focus = focus;
				box.PrintFocus();
			}
		}

		private static void Close(MessageBox box, int? answer)
		{
			lock (s_lock)
			{
				if (s_messageBox == box)
				{
					s_messageBox = null;
				}
			}
			box.Result.Complete(answer, false);
		}

		private static bool Pressed(GamePadState current, GamePadState previous, Buttons button)
		{
			return current.IsButtonDown(button) && !previous.IsButtonDown(button);
		}

		// The left stick counts as "up" or "down" past half way.
		private const float StickThreshold = 0.5f;

		private static bool StickPressed(GamePadState current, GamePadState previous, bool up)
		{
			float now = current.ThumbSticks.Left.Y;
			float before = previous.ThumbSticks.Left.Y;
			if (up)
			{
				return now > StickThreshold && !(before > StickThreshold);
			}
			return now < -StickThreshold && !(before < -StickThreshold);
		}

		private static void ThrowIfVisible()
		{
			if (IsVisible)
			{
				throw new InvalidOperationException("The Guide is already visible: a message box is waiting for an answer.");
			}
		}

		private static GuideAsyncResult CheckResult(IAsyncResult result, string method)
		{
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}
			GuideAsyncResult guideResult = result as GuideAsyncResult;
			if (guideResult == null)
			{
				throw new ArgumentException("The result did not come from the Guide.", "result");
			}
			if (!guideResult.IsCompleted)
			{
				// Waiting here would block the thread that drives the Guide; the game polls IsCompleted first.
				throw new InvalidOperationException(method + " called before the result completed: poll IsCompleted first.");
			}
			return guideResult;
		}

		private sealed class MessageBox
		{
			public readonly PlayerIndex Player;
			public readonly string Title;
			public readonly string Text;
			public readonly List<string> Buttons;
			public readonly MessageBoxIcon Icon;
			public readonly GuideAsyncResult Result;
			public int Focus;
			public GamePadState Previous;

			public MessageBox(PlayerIndex player, string title, string text, List<string> buttons,
				int focus, MessageBoxIcon icon, GuideAsyncResult result)
			{
				Player = player;
				Title = title;
				Text = text;
				Buttons = buttons;
				Focus = focus;
				Icon = icon;
				Result = result;
			}

			public void Print()
			{
				Console.WriteLine("[Guide] Message box ({0}) for {1}: {2}", Icon, Player, Title);
				foreach (string line in Text.Split('\n'))
				{
					Console.WriteLine("[Guide]   {0}", line.TrimEnd('\r'));
				}
				for (int i = 0; i < Buttons.Count; i++)
				{
					Console.WriteLine("[Guide]   {0} {1}: {2}", i == Focus ? ">" : " ", i, Buttons[i]);
				}
				Console.WriteLine("[Guide]   Focus: button {0} \"{1}\" (up/down move, A chooses, B dismisses)",
					Focus, Buttons[Focus]);
			}

			public void PrintFocus()
			{
				Console.WriteLine("[Guide]   Focus: button {0} \"{1}\"", Focus, Buttons[Focus]);
			}
		}
	}

	/// <summary>The IAsyncResult the Guide hands out.</summary>
	internal sealed class GuideAsyncResult : IAsyncResult
	{
		private readonly AsyncCallback m_callback;
		private readonly object m_state;
		private readonly ManualResetEvent m_waitHandle = new ManualResetEvent(false);
		private volatile bool m_completed;
		private bool m_completedSynchronously;

		public GuideAsyncResult(AsyncCallback callback, object state)
		{
			m_callback = callback;
			m_state = state;
		}

		/// <summary>The operation's answer: int? for a message box, StorageDevice for the selector.</summary>
		public object Answer { get; private set; }

		public object AsyncState
		{
			get { return m_state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return m_waitHandle; }
		}

		public bool CompletedSynchronously
		{
			get { return m_completedSynchronously; }
		}

		public bool IsCompleted
		{
			get { return m_completed; }
		}

		public void Complete(object answer, bool synchronously)
		{
			Answer = answer;
			m_completedSynchronously = synchronously;
			m_completed = true;
			m_waitHandle.Set();
			if (m_callback != null)
			{
				m_callback(this);
			}
		}
	}

	/// <summary>A profile.</summary>
	public abstract class Gamer
	{
		private static readonly SignedInGamerCollection s_signedInGamers = new SignedInGamerCollection();

		protected Gamer(string gamertag)
		{
			Gamertag = gamertag;
		}

		public string Gamertag { get; private set; }

		/// <summary>The profiles signed in, by pad.</summary>
		public static SignedInGamerCollection SignedInGamers
		{
			get { return s_signedInGamers; }
		}

		public override string ToString()
		{
			return Gamertag;
		}
	}

	/// <summary>A profile signed in on a pad. One object per sign-in: it stays the same until the sign-in changes.</summary>
	public class SignedInGamer : Gamer
	{
		/// <summary>Gamertag of the one local profile.</summary>
		public const string LocalProfileGamertag = "Player";

		internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
			: base(gamertag)
		{
			PlayerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex { get; private set; }

		/// <summary>
		/// For tests: signs <paramref name="gamertag"/> in on <paramref name="playerIndex"/>,
		/// replacing whoever was there. Returns the new object, which differs from every earlier one.
		/// </summary>
		public static SignedInGamer SimulateSignIn(PlayerIndex playerIndex, string gamertag)
		{
			if (string.IsNullOrEmpty(gamertag))
			{
				throw new ArgumentException("A gamertag is needed.", "gamertag");
			}
			SignedInGamer gamer = new SignedInGamer(gamertag, playerIndex);
			Gamer.SignedInGamers.Set(playerIndex, gamer);
			return gamer;
		}

		/// <summary>For tests: signs out whoever is signed in on <paramref name="playerIndex"/>.</summary>
		public static void SimulateSignOut(PlayerIndex playerIndex)
		{
			Gamer.SignedInGamers.Set(playerIndex, null);
		}

		internal static void EnsureLocalProfileSignedIn()
		{
			Gamer.SignedInGamers.SetIfEmpty(PlayerIndex.One,
				() => new SignedInGamer(LocalProfileGamertag, PlayerIndex.One));
		}
	}

	/// <summary>The signed-in profiles, one slot per pad.</summary>
	public sealed class SignedInGamerCollection
	{
		private readonly object m_lock = new object();
		private readonly SignedInGamer[] m_gamers = new SignedInGamer[4];

		internal SignedInGamerCollection()
		{
			// The local profile is signed in on the first pad from the start.
			m_gamers[(int)PlayerIndex.One] = new SignedInGamer(SignedInGamer.LocalProfileGamertag, PlayerIndex.One);
		}

		/// <summary>The profile signed in on that pad, or null.</summary>
		public SignedInGamer this[PlayerIndex index]
		{
			get
			{
				CheckIndex(index);
				lock (m_lock)
				{
					return m_gamers[(int)index];
				}
			}
		}

		internal void Set(PlayerIndex index, SignedInGamer gamer)
		{
			CheckIndex(index);
			lock (m_lock)
			{
				m_gamers[(int)index] = gamer;
			}
		}

		internal void SetIfEmpty(PlayerIndex index, Func<SignedInGamer> create)
		{
			CheckIndex(index);
			lock (m_lock)
			{
				if (m_gamers[(int)index] == null)
				{
					m_gamers[(int)index] = create();
				}
			}
		}

		private static void CheckIndex(PlayerIndex index)
		{
			if ((int)index < 0 || (int)index > 3)
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}
	}
}
