/*
 * Widget that draws a single string with a sprite font at its position and colour. The text can be
 * swapped at any time through Text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OBTANOR.XNA.Helper.Math;

namespace OBTANOR.XNA.Screen 
{
	public class Label : Widget
	{
		protected SpriteFont m_sprite_font;
		protected string m_text;
		public string Text
		{
			get
			{
				string ret;
				// Reads and writes of the text both go through m_lock, so a thread changing Text
				// and the draw reading it see a whole string reference.
				lock (m_lock)
				{
					ret = m_text;
				}
				return ret;
			}
			set
			{
				lock (m_lock)
				{
					m_text = value;
				}
			}
		}

		public Label(SpriteFont sprite_font, string text, Vector2 position, Color color)
			: base(position, color, color, color, null, null)
		{
			m_sprite_font = sprite_font;
			m_text = text;
		}

		protected override void SetupDefValues()
		{

		}

		public override void LoadContent()
		{

		}

		public override void UnloadContent()
		{

		}

		/// <summary>
		/// Empty, because all drawing happens in DrawSpriteBatch.
		/// </summary>
		public override void Draw(long totalMillisec, long elapsedMillisec)
		{
		}

		public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch)
		{
			// Reads through Text so the lock applies.
			sprite_batch.DrawString(m_sprite_font, Text, m_position, m_color);
		}
	}
}
