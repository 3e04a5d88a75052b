/*
 * A slider widget that stores its value as a step index between a minimum and a maximum, moves it
 * by one step per newly pressed decrease or increase gamepad input, and draws a track with a
 * cursor placed by the value's fraction of the range. MinValue, MaxValue and NumSteps each
 * recompute the step size, and Value is read as minimum plus step index times step size. MinValue,
 * MaxValue and Value lock on the inherited lock object, while ActStep and NumSteps take no lock.
 * LoadContent must run before drawing; empty disabled texture names fall back to the normal
 * textures.
 */
namespace OBTANOR.XNA.Screen
{
	#region Using Statements

	using System;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;

	using OBTANOR.XNA.Audio;
	using OBTANOR.XNA.Helper.Misc;

	#endregion
	public class Slider : Widget
	{
		#region Fields

		protected ContentManager m_content_manager;

		// min and maximum value of Slider
		protected float m_minValue;
		/// <summary>
		/// With the default minimum of 0 and ten steps, the initial step size 100 / 9 matches the
		/// setters' formula (100 - 0) / (10 - 1), about 11.11.
		/// </summary>
		protected float m_maxValue = 100.0f;

		// do we have discreet steps between the values
		protected int m_numSteps = 10;

		// if we have, whats the step value
		protected float m_stepValue = 100.0f / 9;

		// the actual step (if required)
		protected int m_actStep;

		// textures
		protected Texture2D m_texture;
		protected Texture2D m_focused_texture;
		protected Texture2D m_disabled_texture;
		protected Texture2D m_cursor_texture;
		protected Texture2D m_focused_cursor_texture;
		protected Texture2D m_disabled_cursor_texture;

		/// <summary>
		/// An empty disabled name makes LoadContent reuse the matching normal texture; the
		/// four-texture constructor leaves both disabled names empty.
		/// </summary>
		protected String m_texture_name = "";
		protected String m_focused_texture_name = "";
		protected String m_disabled_texture_name = "";
		protected String m_cursor_texture_name = "";
		protected String m_focused_cursor_texture_name = "";
		protected String m_disabled_cursor_texture_name = "";

		protected Rectangle m_draw_rectangle = Rectangle.Empty;
		/// <summary>
		/// The track is stretched into the draw rectangle; the cursor rectangle gives the cursor's
		/// top edge and the horizontal span its center moves across.
		/// </summary>
		protected Rectangle m_cursor_rectangle = Rectangle.Empty;

		// Sound
		// vom WidGet abgeerbt

		// inital key bindings
		protected Keys m_dec_key = Keys.Left;
		protected Keys m_inc_key = Keys.Right;
		public Keys DecKey { get { return m_dec_key; } set { m_dec_key = value; } }
		public Keys IncKey { get { return m_inc_key; } set { m_inc_key = value; } }

		// initial button bindings
		protected Buttons m_dec_button = Buttons.LeftThumbstickLeft;
		protected Buttons m_inc_button = Buttons.LeftThumbstickRight;
		/// <summary>
		/// A second pair of bindings, the D-pad by default, works alongside the thumbstick pair; a
		/// press on either moves the slider a step.
		/// </summary>
		protected Buttons m_dec_button_1 = Buttons.DPadLeft;
		protected Buttons m_inc_button_1 = Buttons.DPadRight;
		public Buttons DecButton { get { return m_dec_button; } set { m_dec_button = value; } }
		public Buttons IncButton { get { return m_inc_button; } set { m_inc_button = value; } }
		public Buttons DecButton1 { get { return m_dec_button_1; } set { m_dec_button_1 = value; } }
		public Buttons IncButton1 { get { return m_inc_button_1; } set { m_inc_button_1 = value; } }

		// Properties (get/set)
		public float MinValue
		{
			get { lock (this.m_lock) { return m_minValue; } }
			set
			{
				lock (this.m_lock)
				{
					// The step index is kept when the range changes, so Value moves with it: with
					// 11 steps, step 5 reads 50 on 0..100 and 55 on 10..100.
					m_minValue = value;
					// A minimum above the maximum pulls the maximum up to it, which keeps the
					// range from going negative.
					if (m_maxValue < m_minValue) m_maxValue = m_minValue;
					// N steps span N - 1 gaps, e.g. min 10, max 100 and 10 steps give (100 - 10) /
					// 9 = 10; with one step or fewer the step size is the whole range.
					if (m_numSteps > 1)
					{
						m_stepValue = (m_maxValue - m_minValue) / (m_numSteps - 1);
					}
					else
						m_stepValue = m_maxValue - m_minValue;
				}
			}
		}

		// same value limiting as min here
		public float MaxValue
		{
			get { lock (this.m_lock) { return m_maxValue; } }
			set
			{
				lock (this.m_lock)
				{
					m_maxValue = value;
					// A maximum below the minimum pulls the minimum down to it, mirroring the
					// MinValue setter.
					if (m_minValue > m_maxValue) m_minValue = m_maxValue;

					if (m_numSteps > 1)
					{
						m_stepValue = (m_maxValue - m_minValue) / (m_numSteps - 1);
					}
					else
						m_stepValue = m_maxValue - m_minValue;
				}
			}
		}

		// value is readable always
		public float Value
		{
			// Value is derived, not stored, so it always lands on the step grid starting at the
			// minimum.
			get { lock (this.m_lock) { return ((m_actStep) * m_stepValue) + m_minValue; } }
			set
			{
				lock (this.m_lock)
				{
					// this will also force steps
					float tmp = (value - m_minValue) / m_stepValue;
					// Rounds to the nearest step; an exact half rounds down because the comparison
					// is strict, e.g. on 0..100 with 11 steps, 25 gives tmp 2.5 and step 2 (value
					// 20), while 26 gives 2.6 and step 3. Values outside the range are clamped to
					// the first or last step by ActStep.
					if (Math.Ceiling(tmp) - tmp < tmp - Math.Floor(tmp))
						ActStep = (int)Math.Ceiling(tmp);
					else
						ActStep = (int)Math.Floor(tmp);
				}
			}
		}

		/// <summary>
		/// Clamps the index into 0..NumSteps - 1, e.g. with 10 steps 12 becomes 9 and -3 becomes 0.
		/// </summary>
		public int ActStep
		{
			get { return m_actStep; }
			set
			{
				m_actStep = value;
				if (m_actStep < 0)
				{
					m_actStep = 0;
					return;
				}
				if (m_actStep >= m_numSteps) m_actStep = m_numSteps - 1;
			}
		}

		// steps are handled returned. m_stepValue is calculated so it works with the jumping integeral above
		public int NumSteps
		{
			get { return m_numSteps; }
			set
			{
				// The step size is rebuilt with the same formula as the range setters and the
				// index is pulled down if it no longer fits, but it is not rescaled: going from 11
				// to 6 steps on 0..100 moves step 3 from value 30 to 60.
				m_numSteps = value;
				if (m_numSteps > 1)
				{
					m_stepValue = (m_maxValue - m_minValue) / (m_numSteps - 1);
				}
				else
					m_stepValue = m_maxValue - m_minValue;

				if (m_actStep >= m_numSteps) m_actStep = m_numSteps - 1;
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// The base gets the track's top-left corner from the draw rectangle, white for the first
		/// two colors and light gray for the third; the disabled texture names stay empty.
		/// </summary>
		public Slider(ContentManager content_manager, String texture_name, String focused_texture_name, String cursor_texture_name, String focused_cursor_texture_name, Rectangle draw_rectangle, Rectangle cursor_rectangle, AudioEffect focused_audio_effect, AudioEffect selected_audio_effect)
			: base(new Vector2(draw_rectangle.X, draw_rectangle.Y), Color.White, Color.White, Color.LightGray, focused_audio_effect, selected_audio_effect)
		{
			m_content_manager = content_manager;
			m_texture_name = texture_name;
			m_focused_texture_name = focused_texture_name;
			m_cursor_texture_name = cursor_texture_name;
			m_focused_cursor_texture_name = focused_cursor_texture_name;
			m_draw_rectangle = draw_rectangle;
			m_cursor_rectangle = cursor_rectangle;
		}

		/// <summary>
		/// Same as the other constructor, plus explicit disabled track and cursor texture names.
		/// </summary>
		public Slider(ContentManager content_manager, String texture_name, String focused_texture_name, String disabled_texture_name, String cursor_texture_name, String focused_cursor_texture_name, String disabled_cursor_texture_name, Rectangle draw_rectangle, Rectangle cursor_rectangle, AudioEffect focused_audio_effect, AudioEffect selected_audio_effect)
			: base(new Vector2(draw_rectangle.X, draw_rectangle.Y), Color.White, Color.White, Color.LightGray, focused_audio_effect, selected_audio_effect)
		{
			m_content_manager = content_manager;
			m_texture_name = texture_name;
			m_focused_texture_name = focused_texture_name;
			m_cursor_texture_name = cursor_texture_name;
			m_focused_cursor_texture_name = focused_cursor_texture_name;
			m_draw_rectangle = draw_rectangle;
			m_cursor_rectangle = cursor_rectangle;

			m_disabled_cursor_texture_name = disabled_cursor_texture_name;
			m_disabled_texture_name = disabled_texture_name;
		}

		protected override void SetupDefValues()
		{
		}

		/// <summary>
		/// Four textures are always loaded by name; the two disabled ones fall back to the normal
		/// track and cursor when their names are empty.
		/// </summary>
		public override void LoadContent()
		{
			m_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);
			m_focused_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_focused_texture_name);
			m_cursor_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_cursor_texture_name);
			m_focused_cursor_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_focused_cursor_texture_name);

			if (m_disabled_texture_name.Length != 0)
			{
				m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_disabled_texture_name);
			}
			else
				m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);

			if (m_disabled_cursor_texture_name.Length != 0)
			{
				m_disabled_cursor_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_disabled_cursor_texture_name);
			}
			else
				m_disabled_cursor_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_cursor_texture_name);

		}

		public override void UnloadContent()
		{
		}
		#endregion
		#region GamePadHandling

		public override void HandleGamePad(long totalMillisec, long elapsedMillisec, GamePadState game_pad_state, GamePadState prev_game_pad_state)
		{
			base.HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state, prev_game_pad_state);

			// Base handling runs even when disabled; only the slider movement is skipped.
			if (!m_enabled) return;

			// slider handling
			if ((game_pad_state.IsButtonDown(m_dec_button, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_dec_button, Defaults.GAME_PAD_DEAD_ZONE))
				|| (game_pad_state.IsButtonDown(m_dec_button_1, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_dec_button_1, Defaults.GAME_PAD_DEAD_ZONE)))
			{
				// ActStep clamps at the ends, but the sound and ValueChanged still follow every
				// decrease press, even when the index is already 0.
				ActStep--;
				// play sound
				if (m_selected_audio_effect != null) m_selected_audio_effect.AddEvent();
				// modification event notifying
				OnValueChanged();
			}
			// Both directions are checked in the same call, so pressing decrease and increase
			// together applies both changes in that order and raises ValueChanged twice.
			if ((game_pad_state.IsButtonDown(m_inc_button, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_inc_button, Defaults.GAME_PAD_DEAD_ZONE))
				|| (game_pad_state.IsButtonDown(m_inc_button_1, Defaults.GAME_PAD_DEAD_ZONE) && !prev_game_pad_state.IsButtonDown(m_inc_button_1, Defaults.GAME_PAD_DEAD_ZONE)))
			{
				ActStep++;
				// play sound
				if (m_selected_audio_effect != null) m_selected_audio_effect.AddEvent();
				// modification event notifying
				OnValueChanged();
			}
		}

		#endregion

		#region Cleanup
		/// <summary>
		/// Dispose all memory consuming resources
		/// </summary>
		public override void Dispose()
		{
			// The textures are the content manager's, which can hand the same one to other widgets:
			// they are only dropped here, and released when the manager unloads.
			base.Dispose();

			if (m_texture != null)
			{
				m_texture = null;
			}
			if (m_focused_texture != null)
			{
				m_focused_texture = null;
			}
			if (m_disabled_texture != null)
			{
				m_disabled_texture = null;
			}
			if (m_cursor_texture != null)
			{
				m_cursor_texture = null;
			}
			if (m_focused_cursor_texture != null)
			{
				m_focused_cursor_texture = null;
			}
			if (m_disabled_cursor_texture != null)
			{
				m_disabled_cursor_texture = null;
			}
		}
		#endregion

		#region Events

		public delegate void ValueChangedEventHandler(object sender, EventArgs e);

		///<summary>
		///Fires when the value of the slider is changed
		///</summary>
		public event ValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Raises the ValueChanged event.
		/// </summary>
		protected virtual void OnValueChanged()
		{
			// In this class the event is raised only after a gamepad step; setting Value, ActStep,
			// NumSteps or the range from code does not raise it.
			if (ValueChanged != null)
			{
				ValueChanged(this, new EventArgs());
			}
		}

		#endregion

		#region Main Methods

		/// <summary>
		/// All of the slider's drawing happens in DrawSpriteBatch; this override draws nothing.
		/// </summary>
		public override void Draw(long totalMillisec, long elapsedMillisec)
		{
		}

		public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
		{
			// Each property read takes the lock on its own, so the three values are not read under
			// one lock.
			float val = Value;
			float min = MinValue;
			float max = MaxValue;
			// estimate the percentage of the actual value along the max-min range
			float perc = (val - min) / (max - min);

			// perc is the value's fraction of the range, 0 at the minimum and 1 at the maximum.
			// For example, value 30 on 0..100 gives 0.3, so a cursor rectangle at x 200 that is
			// 300 wide and a 20-pixel cursor give x = 200 + 90 - 10 = 280, centering the cursor on
			// x 290.
			if (m_enabled)
			{
				if (m_focus)
				{
					// The focused track uses the focused color, but the cursor is drawn with the
					// normal color in every branch.
					sprite_batch.Draw(m_focused_texture, m_draw_rectangle, m_focused_color);
					Vector2 position = new Vector2(m_cursor_rectangle.Location.X + m_cursor_rectangle.Width * perc - m_focused_cursor_texture.Width * 0.5f, m_cursor_rectangle.Location.Y);
					sprite_batch.Draw(m_focused_cursor_texture, position, m_color);
				}
				else
				{
					sprite_batch.Draw(m_texture, m_draw_rectangle, m_color);
					Vector2 position = new Vector2(m_cursor_rectangle.Location.X + m_cursor_rectangle.Width * perc - m_cursor_texture.Width * 0.5f, m_cursor_rectangle.Location.Y);
					sprite_batch.Draw(m_cursor_texture, position, m_color);
				}
			}
			else
			{
				sprite_batch.Draw(m_disabled_texture, m_draw_rectangle, m_disabled_color);
				// Width / 2 is integer division, so for an odd-width disabled cursor the
				// half-width rounds down, e.g. 21 pixels gives 10 rather than 10.5.
				Vector2 position = new Vector2(m_cursor_rectangle.Location.X + m_cursor_rectangle.Width * perc - m_disabled_cursor_texture.Width / 2, m_cursor_rectangle.Location.Y);
				sprite_batch.Draw(m_disabled_cursor_texture, position, m_color);
			}
		}

		#endregion
	}
}
