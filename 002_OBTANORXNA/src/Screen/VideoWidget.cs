/*
 * Plays a video as a screen widget and calls the widget's own Exited event once playback has ended
 * and a delay has passed. LoadContent loads the video and creates a fresh player. Start, Stop,
 * Continue and Exit drive the player and set the play phase. DrawSpriteBatch copies the current
 * frame into a texture and draws it into the destination rectangle. Update watches the player's
 * state and moves the phase toward EXITED, so the order of draw and update calls affects when the
 * end is detected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Video = Stubs.Media.Video;
using VideoPlayer = Stubs.Media.VideoPlayer;
using OBTANOR.XNA.Helper.Misc;

namespace OBTANOR.XNA.Screen
{
	public class VideoWidget : Widget
	{
		protected ContentManager m_contentManager;
		protected string m_videoName;

		protected Video m_video;
		protected VideoPlayer m_videoPlayer;
		protected Texture2D m_videoTexture;

		public long ExitDelay {
			set {
				m_exitDelay = value;
			}
		}

		public string VideoName {
			get {
				return m_videoName;
			}
			// Setting a name reloads at once, replacing the player; the rectangle keeps its size
			// unless it has never been sized from a video.
			set {
				m_videoName = value;
				LoadContent();
			}
		}

		protected enum PLAY_PHASE {
			IDLE,
			PLAYING,
			STOPPED,
			WAIT_END_DELAY,
			EXITED
		}

		protected Rectangle m_destRectangle;
		/// <summary>
		/// True means the next LoadContent sizes the rectangle from the video; the rectangle
		/// constructor clears it so the given rectangle is kept.
		/// </summary>
		protected bool m_setRect = true;

		protected PLAY_PHASE m_playPhase;
		protected long m_exitTimeout;
		protected long m_exitDelay;

		public int Width {
			get {
				return m_destRectangle.Width;
			}
		}
		public int Height {
			get {
				return m_destRectangle.Height;
			}
		}

		public override Vector2 Position {
			get {
				return base.Position;
			}

			set {
				if(m_position.Equals(value)) {
					return;
				}
				// Removes the old offset and then adds the new one, so moving from (10,20) to
				// (30,20) shifts the rectangle by +20 in X and keeps its size.
				m_destRectangle.Offset(-(int)m_position.X, -(int)m_position.Y);
				base.Position = value;
				m_destRectangle.Offset((int)m_position.X, (int)m_position.Y);
			}
		}

		public VideoWidget(ContentManager contentManager, string videoName,
			Vector2 position, Color color)
			: base(position, color, color, color, null, null) {
			m_contentManager = contentManager;
			m_videoName = videoName;
		}
		public VideoWidget(ContentManager contentManager, string videoName,
			Rectangle destRect, Color color)
			: base(new Vector2(destRect.X, destRect.Y), color, color, color, null, null) {
			m_contentManager = contentManager;
			m_videoName = videoName;
			m_destRectangle = destRect;
			m_setRect = false;
		}

		public override void Dispose() {
			base.Dispose();
			if(m_videoTexture != null) {
				m_videoTexture.Dispose();
				m_videoTexture = null;
			}
			if(m_videoPlayer != null) {
				m_videoPlayer.Dispose();
				m_videoPlayer = null;
			}
		}

		protected override void SetupDefValues() {
		}

		public override void LoadContent() {
			m_video = m_contentManager.Load<Video>(Defaults.VIDEO_FOLDER + m_videoName);
			// The old player is disposed before it is replaced, so reloading does not leave a
			// second player behind.
			if(m_videoPlayer != null) {
				m_videoPlayer.Dispose();
			}
			m_videoPlayer = new VideoPlayer();
			if(m_setRect) {
				m_destRectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_video.Width, m_video.Height);
				m_setRect = false;
			}
		}
		public override void UnloadContent() { }

		public override void Start() {
			base.Start();
			// Without a prior LoadContent there is no player, so the phase stays unchanged.
			if(m_videoPlayer != null) {
				m_videoPlayer.Play(m_video);
				m_playPhase = PLAY_PHASE.PLAYING;
			}
		}

		public override void Stop() {
			base.Stop();
			if(m_videoPlayer != null) {
				m_videoPlayer.Pause();
				m_playPhase = PLAY_PHASE.STOPPED;
			}
		}

		public override void Continue() {
			base.Continue();
			if(m_videoPlayer != null) {
				m_videoPlayer.Resume();
				m_playPhase = PLAY_PHASE.PLAYING;
			}
		}

		public override void Exit() {
			base.Exit();
			if(m_videoPlayer != null) {
				m_videoPlayer.Stop();
				m_playPhase = PLAY_PHASE.EXITED;
			}
		}

		public override void Update(long totalMillisec, long elapsedMillisec) {
			base.Update(totalMillisec, elapsedMillisec);
			switch(m_playPhase) {
			case PLAY_PHASE.IDLE:
				if(m_videoPlayer.State == MediaState.Playing) {
					m_playPhase = PLAY_PHASE.PLAYING;
				}
				break;
			case PLAY_PHASE.PLAYING:
				switch(m_videoPlayer.State) {
				case MediaState.Playing:
					break;
				case MediaState.Stopped:
					// A stop counts as the end only after DrawSpriteBatch has captured a frame.
					// With a delay of 500 and a stop seen at total 10000, the exit fires at 10500.
					if(m_videoTexture != null) {
						m_playPhase = PLAY_PHASE.WAIT_END_DELAY;
						m_exitTimeout = m_exitDelay + totalMillisec;
					}
					break;
				case MediaState.Paused:
					m_playPhase = PLAY_PHASE.STOPPED;
					break;
				}
				break;
			case PLAY_PHASE.WAIT_END_DELAY:
				if(totalMillisec >= m_exitTimeout) {
					OnExited();
					m_playPhase = PLAY_PHASE.EXITED;
				}
				break;
			// A paused widget waits here until Continue resets the phase to PLAYING.
			case PLAY_PHASE.STOPPED:
				break;
			}
		}

		public override void Draw(long totalMillisec, long elapsedMillisec) {
		}

		public override void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch) {
			if (m_videoPlayer == null) {
				return;
			}
			// The texture is refreshed only while the player is not stopped, so the last frame
			// stays on screen during the exit delay.
			if (m_videoPlayer.State != MediaState.Stopped) {
				m_videoTexture = m_videoPlayer.GetTexture();
			}
			if(m_videoTexture != null) {
				sprite_batch.Draw(m_videoTexture, m_destRectangle, m_color);
			}
		}

		public delegate void ExitedEventHandler(object sender, System.EventArgs e);
		public event ExitedEventHandler Exited;
		protected virtual void OnExited() {
			// Exit runs first, stopping the player and setting EXITED before handlers see the
			// event.
			Exit();
			if(Exited != null) {
				Exited(this, new System.EventArgs());
			}
		}
	}
}
