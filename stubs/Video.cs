// Stand-in for XNA's Video and VideoPlayer: on MonoGame DesktopGL loading a Video and
// `new VideoPlayer()` throw NotImplementedException. This plays a placeholder video: it has a size
// and a duration, "plays" for that long (paused time not counted) and shows a black frame.
//
// A video is an .xnb read by VideoReader ("Stubs.Media.VideoReader, Stubs"), whose payload is
//   int32 width, int32 height, int64 duration in milliseconds.
// The library's VideoWidget points its Video / VideoPlayer at these with using-aliases.
//
// GetTexture returns one black texture of the video's size, made on first use with the graphics
// device of the ContentManager that loaded the video; the same texture comes back on later calls.
// Once handed out the texture belongs to the caller, who disposes it (VideoWidget does, and keeps
// drawing the last frame after the player stopped): the player never disposes it, and a call after the
// caller disposed it makes a new one.

using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Stubs.Media
{
	/// <summary>A placeholder video: size and duration.</summary>
	public sealed class Video
	{
		internal Video(int width, int height, TimeSpan duration, IGraphicsDeviceService graphics)
		{
			Width = width;
			Height = height;
			Duration = duration;
			Graphics = graphics;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public TimeSpan Duration { get; private set; }

		/// <summary>Where the frame texture's device comes from.</summary>
		internal IGraphicsDeviceService Graphics { get; private set; }
	}

	/// <summary>Reads a Video .xnb: int32 width, int32 height, int64 duration in milliseconds.</summary>
	public sealed class VideoReader : ContentTypeReader<Video>
	{
		public VideoReader()
		{
		}

		protected override Video Read(ContentReader input, Video existingInstance)
		{
			int width = input.ReadInt32();
			int height = input.ReadInt32();
			long durationMilliseconds = input.ReadInt64();
			if (width <= 0 || height <= 0)
			{
				throw new ContentLoadException(string.Format(
					"Video '{0}': width and height must be positive, got {1}x{2}.", input.AssetName, width, height));
			}
			if (durationMilliseconds < 0)
			{
				throw new ContentLoadException(string.Format(
					"Video '{0}': negative duration {1} ms.", input.AssetName, durationMilliseconds));
			}
			IGraphicsDeviceService graphics =
				input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
			return new Video(width, height, TimeSpan.FromMilliseconds(durationMilliseconds), graphics);
		}
	}

	/// <summary>Plays a Video: Playing for the video's Duration of playing time, then Stopped.</summary>
	public sealed class VideoPlayer : IDisposable
	{
		private readonly Stopwatch m_clock = new Stopwatch();
		private Video m_video;
		private MediaState m_state = MediaState.Stopped;
		private Texture2D m_frame;
		private bool m_disposed;

		public VideoPlayer()
		{
		}

		/// <summary>The video last given to Play, or null.</summary>
		public Video Video
		{
			get { return m_video; }
		}

		/// <summary>Stopped, Playing or Paused; Playing turns to Stopped once the video's Duration has been played.</summary>
		public MediaState State
		{
			get
			{
				if (m_state == MediaState.Playing && m_clock.Elapsed >= m_video.Duration)
				{
					m_clock.Stop();
					m_state = MediaState.Stopped;
				}
				return m_state;
			}
		}

		/// <summary>Starts <paramref name="video"/> from its beginning.</summary>
		public void Play(Video video)
		{
			CheckDisposed();
			if (video == null)
			{
				throw new ArgumentNullException("video");
			}
			if (m_frame != null && (m_frame.Width != video.Width || m_frame.Height != video.Height))
			{
				// The old frame belongs to whoever got it from GetTexture.
				m_frame = null;
			}
			m_video = video;
			m_clock.Restart();
			m_state = MediaState.Playing;
		}

		/// <summary>Pauses a playing video; paused time does not count towards its Duration.</summary>
		public void Pause()
		{
			CheckDisposed();
			if (State == MediaState.Playing)
			{
				m_clock.Stop();
				m_state = MediaState.Paused;
			}
		}

		/// <summary>Resumes a paused video.</summary>
		public void Resume()
		{
			CheckDisposed();
			if (m_state == MediaState.Paused)
			{
				m_clock.Start();
				m_state = MediaState.Playing;
			}
		}

		/// <summary>Stops the video.</summary>
		public void Stop()
		{
			CheckDisposed();
			m_clock.Reset();
			m_state = MediaState.Stopped;
		}

		/// <summary>
		/// The current frame: a black texture of the video's size. The same texture comes back until
		/// the caller disposes it; the caller owns it.
		/// </summary>
		public Texture2D GetTexture()
		{
			CheckDisposed();
			if (m_video == null)
			{
				throw new InvalidOperationException("No video has been played.");
			}
			if (m_frame == null || m_frame.IsDisposed)
			{
				GraphicsDevice device = m_video.Graphics != null ? m_video.Graphics.GraphicsDevice : null;
				if (device == null)
				{
					throw new InvalidOperationException("The video was loaded without a graphics device service.");
				}
				m_frame = new Texture2D(device, m_video.Width, m_video.Height, false, SurfaceFormat.Color);
				Color[] black = new Color[m_video.Width * m_video.Height];
				Array.Fill(black, Color.Black);
				m_frame.SetData(black);
			}
			return m_frame;
		}

		/// <summary>Stops the player. A texture from GetTexture stays the caller's to dispose.</summary>
		public void Dispose()
		{
			if (m_disposed)
			{
				return;
			}
			m_disposed = true;
			m_clock.Stop();
			m_state = MediaState.Stopped;
			m_frame = null;
		}

		private void CheckDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("VideoPlayer");
			}
		}
	}
}
