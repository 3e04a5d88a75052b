/*
 * A textured button widget that draws one texture when enabled and another when disabled, and
 * calls OnSelected when its gamepad select button goes from up to down. LoadContent must run
 * before DrawSpriteBatch: it loads both textures through the content manager and sizes the
 * destination rectangle from the enabled texture. When no disabled texture name was given, the
 * normal texture is loaded again for the disabled state.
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
	public class Button : Widget
	{

		#region Fields

		// content
		protected ContentManager m_content_manager;

		protected String m_texture_name;
		protected Texture2D m_texture;

		protected Texture2D m_disabled_texture;

		protected Rectangle m_dest_rectangle;

		// sound
		// vom WidGet abgeerbt

		// key bindings
		protected Keys m_select_key = Keys.Enter;
		public Keys SelectKey { get { return m_select_key; } set { m_select_key = value; } }

		// button bindings
		protected Buttons m_select_button = Buttons.A;
		public Buttons SelectButton { get { return m_select_button; } set { m_select_button = value; } }

		protected String m_disabled_texture_name = "";

		#endregion

		#region Initialization

		/// <summary>
		/// The same color goes into all three base color arguments, and the disabled texture name
		/// stays empty, so LoadContent reuses the normal texture.
		/// </summary>
		public Button(ContentManager content_manager, String texture_name, Vector2 position, Color color, AudioEffect selected_audio_effect)
			: base(position, color, color, color, null, selected_audio_effect)
		{
			m_content_manager = content_manager;
			m_texture_name = texture_name;
		}

		public Button(ContentManager content_manager, String texture_name, String disabled_texture_name, Vector2 position, Color color, Color disabled_color, AudioEffect selected_audio_effect)
			: base(position, color, color, disabled_color, null, selected_audio_effect)
		{
			m_content_manager = content_manager;
			m_texture_name = texture_name;
			m_disabled_texture_name = disabled_texture_name;
		}

		public override void LoadContent()
		{
			// Asset paths are the shared textures folder prefix followed by the given name.
			m_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);

			if (m_disabled_texture_name.Length != 0)
			{
				m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_disabled_texture_name);
			}
			else
				m_disabled_texture = m_content_manager.Load<Texture2D>(Defaults.TEXTURES_FOLDER + m_texture_name);

			// The rectangle takes the position truncated to whole pixels and the texture's own
			// size, e.g. position (10.7, 20.2) with a 64x32 texture gives (10, 20, 64, 32);
			// nothing else in this class recomputes it.
			m_dest_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_texture.Width, m_texture.Height);
		}

		public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
		{
			if (m_enabled)
				sprite_batch.Draw(m_texture, m_dest_rectangle, m_color);
			else
				sprite_batch.Draw(m_disabled_texture, m_dest_rectangle, m_disabled_color);
		}

		/// <summary>
		/// The texture references are only cleared here; nothing in this method disposes the
		/// textures.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (m_texture != null)
			{
				m_texture = null;
			}
			if (m_disabled_texture != null)
			{
				m_disabled_texture = null;
			}
		}

		protected override void SetupDefValues()
		{
		}

		public override void UnloadContent()
		{
		}

		#endregion

		#region Main methods

		public override void Draw(long totalMillisec, long elapsedMillisec)
		{
		}

		#endregion

		#region Handling

		public override void HandleGamePad(long totalMillisec, long elapsedMillisec, GamePadState game_pad_state, GamePadState prev_game_pad_state)
		{

			base.HandleGamePad(totalMillisec, elapsedMillisec, game_pad_state, prev_game_pad_state);

			// Base handling runs even when disabled; only the select check is skipped.
			if (!m_enabled) return;

			// Edge check: this fires once, on the frame the button goes down, and not on every
			// frame it stays held.
			if (game_pad_state.IsButtonDown(m_select_button) && !prev_game_pad_state.IsButtonDown(m_select_button))
			{
				OnSelected();
			}
		}

		#endregion
	}
}
