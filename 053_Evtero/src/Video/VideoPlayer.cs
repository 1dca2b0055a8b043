using System;
using Evtero.Graphics;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.Video
{
	/// <summary>
	/// Plays decoded frames in step with an IFramePulse. Frames are fetched only on the pulse or
	/// through PresentFrame, and the player is either Stopped or Playing.
	/// </summary>
	public class VideoPlayer : IDisposable
	{
		private VideoDecoderFrameSource _videoFrameSource;
		private readonly IThreadEnvironment _threadEnv;
		private readonly IGraphicsDevice _device;
		private readonly IFramePulse _pulse;

		private double _inverseTotalFrames, _totalTime, _msFrameRate;
		private int _totalFrames;
		private int _currentFrameNumber;
		private VideoFrame _currentFrame;
		private WeakEventHandler<IFramePulse, VideoPlayer, float> _eventHandler;

		private PlayerState _ps;

		public event Action<VideoFrame> FrameChanged;

		public event Action Started;
		public event Action Stopped;
		public event Action Looped;
		public event Action Done;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer passes false, so the other objects are touched only on an explicit
		/// Dispose.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stop runs first so the pulse handler is detached before the frame source is
				// disposed.
				Stop();
				if (_videoFrameSource != null)
				{
					_videoFrameSource.Dispose();
				}
				_device.DeviceReady -= OnGfxContextualReady;
				_device.DeviceLost -= OnGfxContextualLost;
			}
		}

		~VideoPlayer()
		{
			Dispose(false);
		}

		private void OnGfxContextualReady()
		{
			// After a device reset, the frame is fetched again, but only if one was ever shown (-1
			// means none).
			if (_currentFrameNumber >= 0 && _videoFrameSource != null)
			{
				_videoFrameSource.ContextReady();
				ChangeFrame(_currentFrameNumber);
			}
		}

		private void OnGfxContextualLost()
		{
			// The old frame belonged to the lost context, so CurrentFrame stays null until
			// DeviceReady fetches it again.
			_currentFrame = null;
		}

		public VideoPlayer(Platform.IPlatform platform, IFramePulse pulse, IVideoDecoder decoder)
		{
			_threadEnv = platform.GameThreadEnvironment;
			_device = platform.GraphicsDevice;
			_device.DeviceReady += OnGfxContextualReady;
			_device.DeviceLost += OnGfxContextualLost;
			_pulse = pulse;

			_ps = PlayerState.Stopped;
			Loop = true;

			if (decoder != null)
			{
				_videoFrameSource = new VideoDecoderFrameSource(_device, decoder);
			}

			Reset();
		}

		private void Reset()
		{
			// -1 marks that no frame has been shown yet.
			_currentFrameNumber = -1;
			_currentFrame = null;
			if (_videoFrameSource != null)
			{
				_totalFrames = (int) _videoFrameSource.Description.TotalFrames;
				_inverseTotalFrames = 1.0d / _totalFrames;
				// Frames per millisecond. For example, 30 fps gives 0.03, so 500 elapsed ms maps
				// to frame 15.
				_msFrameRate = _videoFrameSource.Description.FrameRate / 1000f;
			}
		}

		public VideoDescription VideoDescription
		{
			get
			{
				return _videoFrameSource != null
							? _videoFrameSource.Description
							: null;
			}
		}

		public IVideoDecoder VideoDecoder
		{
			set
			{
				// With a null value, Reset leaves the previous clip's frame counts in place.
				Stop();
				if (_videoFrameSource != null)
				{
					_videoFrameSource.Dispose();
					_videoFrameSource = null;
				}
				if (value != null)
				{
					_videoFrameSource = new VideoDecoderFrameSource(_device, value);
				}
				Reset();
			}
		}


		public PlayerState PlayerState
		{
			get
			{
				return _ps;
			}
		}

		/// <summary>
		/// Puts a frame onto the screen on the game thread.
		/// </summary>
		/// <param name="frameNumber">The frame to present.</param>
		public void PresentFrame(int frameNumber = 0)
		{
			// Marshalled so that ChangeFrame and FrameChanged run on the game thread.
			_threadEnv.Marshal(() =>
				{
					ChangeFrame(frameNumber);
				});
		}

		/// <summary>
		/// Pauses or unpauses the video player.
		/// </summary>
		public bool Pause
		{
			get;
			set;
		}

		/// <summary>
		/// Stops the video player if it is playing.
		/// Sets the state to <see cref="PlayerState.Stopped"/>.
		/// </summary>
		public void Stop()
		{
			// This does nothing when already stopped, so Stopped fires once per run.
			if (_ps != PlayerState.Stopped)
			{
				_pulse.FramePulsate -= _eventHandler;
				_ps = PlayerState.Stopped;

				if (Stopped != null)
				{
					Stopped();
				}
			}
		}

		/// <summary>
		/// Ends the video player if it is playing, whether or not looping is on.
		/// Sets the state to <see cref="PlayerState.Stopped"/>.
		/// </summary>
		public void Finish()
		{
			// This does the same as Stop but raises Done instead of Stopped.
			if (_ps != PlayerState.Stopped)
			{
				_pulse.FramePulsate -= _eventHandler;
				_ps = PlayerState.Stopped;

				if (Done != null)
				{
					Done();
				}
			}
		}

		/// <summary>
		/// Gets/sets whether or not to continue playing the video at the end
		/// instead of stopping the video player.
		/// </summary>
		public bool Loop
		{
			get;
			set;
		}


		public VideoFrame CurrentFrame
		{
			get
			{
				return _currentFrame;
			}
		}

		/// <summary>
		/// Starts playing a video from a frame.
		/// </summary>
		/// <param name="frameNumber">The frame to start from.</param>
		public void Start(int frameNumber = 0)
		{
			// Ignored while playing. Call Stop first to restart from another frame.
			if (_ps == PlayerState.Stopped)
			{
				// Turns the start frame into elapsed time, e.g. frame 15 at 0.03 gives 500.
				_totalTime = (double)frameNumber / _msFrameRate;
				// The last lambda is how the handler unsubscribes itself from the pulse.
				_eventHandler = WeakEventHandler.Make<IFramePulse, VideoPlayer, float>(_pulse, this, (c, p) => c.OnUpdate(p), (s, e) => s.FramePulsate -= e);
				_pulse.FramePulsate += _eventHandler;
				_ps = PlayerState.Playing;

				PresentFrame(frameNumber);

				if (Started != null)
				{
					Started();
				}
			}
		}

		private void OnUpdate(float time)
		{
			// While paused, _totalTime does not advance, so playback resumes on the same frame.
			if (!Pause && _ps == PlayerState.Playing)
			{
				_totalTime += time;
				// Wraps the elapsed frame count into the clip length, e.g. 105 in a 100-frame clip
				// gives 5.
				int frame = MathHelper.Mod((int) (_totalTime * _msFrameRate), _totalFrames, (float) _inverseTotalFrames);
				if (frame != _currentFrameNumber)
				{
					// The end is detected either on the last frame or when the wrap moved the
					// frame backwards because a long pulse skipped the last frame.
					if (frame == _totalFrames - 1 || (frame < _currentFrameNumber && _currentFrameNumber != _totalFrames - 1))
					{
						Action action = null;

						// we are at the end of the video, signal things
						if (Loop)
						{
							action = this.Looped;
						}
						else
						{
							// not looped, just go to the last frame
							action = this.Finish;
							// Without looping, playback clamps to the last frame so it stays on
							// screen after Finish.
							frame = _totalFrames - 1;
						}

						// only change the current frame once
						ChangeFrame(frame);

						// raise the event after
						if (action != null)
						{
							// Raised after ChangeFrame, so handlers see the final frame as
							// CurrentFrame.
							action();
						}
					}
					else
					{
						// we just normally change the frame
						ChangeFrame(frame);
					}
				}
			}
		}

		private void ChangeFrame(int frame)
		{
			// Stored even without a source, so a later DeviceReady can present it.
			_currentFrameNumber = frame;
			if (_videoFrameSource != null && !_videoFrameSource.IsDisposed)
			{
				_currentFrame = _videoFrameSource.GetFrame(_device.ImmediateContext, frame);
				if (_currentFrame != null && FrameChanged != null)
				{
					FrameChanged(_currentFrame);
				}
			}
		}
	}
}
