/*
 * Drives the video player and the buffered streaming classes with hand-made inputs. A fake decoder
 * serves an 8x8 YUV clip and logs each frame number it is asked for. A manual frame pulse feeds
 * exact elapsed times, so frame changes, loops, pauses and stops can be counted precisely. The
 * streaming tests push a slow source or a failing one through a circular buffer with a pumper and
 * read it back through a precaching stream. They check the content, the buffer-state events and
 * how errors are reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Evtero;
using Evtero.Platform.Null;
using Evtero.Utils;
using Evtero.Video;
using Xunit;

namespace EngineSystems.Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test and disposes it afterwards, so every test gets
	/// its own null platform.
	/// </summary>
	public class VideoTests : IDisposable
	{
		/// <summary>
		/// A YUV 4:2:0 clip of 8x8 pixels, 10 frames at 10 frames a second, each plane filled with its frame number.
		/// </summary>
		private sealed class ClipDecoder : IVideoDecoder
		{
			/// <summary>
			/// There is one unmanaged buffer per plane: 8x8 bytes for Y and 4x4 for each of U and
			/// V. The same three buffers are handed out for every frame.
			/// </summary>
			private readonly IntPtr _y = Marshal.AllocHGlobal(64), _u = Marshal.AllocHGlobal(16), _v = Marshal.AllocHGlobal(16);
			public readonly List<int> Decoded = new List<int>();

			public VideoDescription Description { get; } = new VideoDescriptionYuv
			{
				FrameFormat = VideoFrameFormat.Yuv,
				FrameWidth = 8,
				FrameHeight = 8,
				TotalFrames = 10,
				FrameRate = 10.0f,
				FrameBufferSize = new Size(8, 8),
				UBufferSize = new Size(4, 4),
				VBufferSize = new Size(4, 4),
				UvTexCoordScale = new Vector2D(1.0f, 1.0f)
			};

			public VideoFrameRaw DecodeFrame(int frameNumber)
			{
				// The log lets tests check that each frame is decoded once and that nothing is
				// decoded during a pause.
				Decoded.Add(frameNumber);
				return new VideoFrameYuvRaw { FrameNumber = frameNumber, FrameBuffer = _y, UBuffer = _u, VBuffer = _v };
			}

			/// <summary>
			/// Frees the planes; any frame that still points at them must not be used after this.
			/// </summary>
			public void Dispose()
			{
				Marshal.FreeHGlobal(_y);
				Marshal.FreeHGlobal(_u);
				Marshal.FreeHGlobal(_v);
			}
		}

		private readonly NullPlatform _platform;

		public VideoTests()
		{
			_platform = new NullPlatform(new NullPlatformOptions { CurrentDirectory = Path.GetTempPath() });
		}

		public void Dispose() => _platform.Dispose();

		/// <summary>
		/// frameId is passed by ref so pulse ids keep rising across calls, and every pulse in one
		/// call reports the same elapsed milliseconds.
		/// </summary>
		private static void Play(ManualFramePulse pulse, ref uint frameId, int frames, float milliseconds)
		{
			for (int i = 0; i < frames; i++)
			{
				pulse.Pulsate(++frameId, milliseconds);
			}
		}

		[Fact]
		public void PlayerShowsTheFramesOfTheClipInTimeAndLoops()
		{
			var decoder = new ClipDecoder();
			var pulse = new ManualFramePulse();
			using var player = new VideoPlayer(_platform, pulse, decoder);
			var shown = new List<int>();
			int loops = 0;
			player.FrameChanged += frame => shown.Add(frame.FrameNumber);
			player.Looped += () => loops++;
			uint frameId = 0;

			// Start shows the first frame; each pulse of 101 ms moves a frame on.
			player.Start();
			Play(pulse, ref frameId, 3, 101.0f);
			// At 10 frames a second, a frame lasts 100 ms, so three 101 ms pulses after the first
			// frame reach frame 3.
			Assert.Equal(new[] { 0, 1, 2, 3 }, shown);
			var yuv = Assert.IsType<VideoFrameYuv>(player.CurrentFrame);
			Assert.NotNull(yuv.FrameTexture);
			Assert.NotNull(yuv.UTexture);
			Assert.NotNull(yuv.VTexture);
			// The clip has no alpha plane, so only the Y, U and V textures exist.
			Assert.Null(yuv.ATexture);

			// Half a frame later nothing changes; then on to the last frame, which loops.
			Play(pulse, ref frameId, 1, 50.0f);
			Assert.Equal(4, shown.Count);
			// Six more pulses reach frame 9, the last of the 10 frames.
			Play(pulse, ref frameId, 6, 101.0f);
			Assert.Equal(9, shown[shown.Count - 1]);
			Assert.Equal(1, loops);

			// Paused, time stands still; then the clip wraps round to its first frame, the same loop.
			player.Pause = true;
			Play(pulse, ref frameId, 5, 101.0f);
			Assert.Equal(9, shown[shown.Count - 1]);
			player.Pause = false;
			Play(pulse, ref frameId, 1, 101.0f);
			Assert.Equal(0, shown[shown.Count - 1]);
			Assert.Equal(1, loops);
			// Every frame was decoded exactly once before the wrap, none was decoded during the
			// pause, and frame 0 was decoded again after it.
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }, decoder.Decoded);
		}

		[Fact]
		public void PlayerWithoutLoopStopsOnTheLastFrame()
		{
			var pulse = new ManualFramePulse();
			using var player = new VideoPlayer(_platform, pulse, new ClipDecoder()) { Loop = false };
			int done = 0;
			player.Done += () => done++;
			uint frameId = 0;

			player.Start();
			// Twelve pulses are more than the nine needed to reach the last frame, so the extra
			// ones show that the player stays put and raises Done only once.
			Play(pulse, ref frameId, 12, 101.0f);

			Assert.Equal(1, done);
			Assert.Equal(PlayerState.Stopped, player.PlayerState);
			Assert.Equal(9, player.CurrentFrame.FrameNumber);
		}

		/// <summary>
		/// A source that hands out its bytes a few at a time, slower than the reader takes them.
		/// </summary>
		private sealed class TrickleStream : MemoryStream
		{
			public TrickleStream(byte[] data) : base(data) { }

			public override int Read(byte[] buffer, int offset, int count)
			{
				System.Threading.Thread.Sleep(1);
				// Each read returns at most 7 bytes after a 1 ms pause, so the reader drains the
				// buffer faster than the source fills it.
				return base.Read(buffer, offset, Math.Min(count, 7));
			}
		}

		[Fact]
		public void BufferedStreamingHandsOnTheWholeSourceThroughTheCircularBuffer()
		{
			var data = new byte[5000];
			// A fixed seed gives the same data on every run.
			new Random(5).NextBytes(data);
			// The 256-byte buffer is much smaller than the 5000 bytes sent, so the data has to
			// wrap round it many times.
			var buffer = new WaitableCircularBuffer(256);
			var stream = new PrecacheBufferedStream(16, 64, buffer);
			var states = new List<BufferState>();
			int ended = 0;
			stream.BufferStateChanged += states.Add;
			stream.StreamEnded += s => ended++;

			byte[] copy;
			using (new CircularBufferPumper(32, new TrickleStream(data), buffer))
			{
				var output = new MemoryStream();
				// Copies in chunks of 100 until the stream reports its end; the pumper is disposed
				// only after the whole copy is done.
				stream.CopyTo(output, 100);
				copy = output.ToArray();
			}

			Assert.Equal(data, copy);
			Assert.Equal(data.Length, stream.Position);
			Assert.Equal(1, ended);
			// The reader outran the source, so it waited for the buffer to fill past the edge.
			Assert.Contains(BufferState.Empty, states);
			Assert.Equal(BufferState.AboveEdge, states[states.IndexOf(BufferState.Empty) + 1]);
			// Once the stream has ended, further reads return 0 bytes.
			Assert.Equal(0, stream.Read(new byte[4], 0, 4));
		}

		[Fact]
		public void BufferedStreamingEndsWithTheErrorOfTheSource()
		{
			var buffer = new WaitableCircularBuffer(64);
			var stream = new PrecacheBufferedStream(1, 1, buffer);
			Exception error = null;
			stream.ExceptionOccured += (s, e) => error = e;

			using (new CircularBufferPumper(8, new FailingStream(), buffer))
			{
				var output = new MemoryStream();
				stream.CopyTo(output);
				// The three bytes delivered before the failure still arrive, and the copy then
				// ends without throwing.
				Assert.Equal(new byte[] { 1, 2, 3 }, output.ToArray());
			}

			// The source's exception reaches the ExceptionOccured handler with its own type
			// intact.
			Assert.IsType<InvalidDataException>(error);
		}

		private sealed class FailingStream : MemoryStream
		{
			private bool _sent;

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Only the first read succeeds, writing three bytes whatever count asks for; every
				// later read throws.
				if (_sent)
					throw new InvalidDataException("broken source");
				_sent = true;
				buffer[offset] = 1;
				buffer[offset + 1] = 2;
				buffer[offset + 2] = 3;
				return 3;
			}
		}
	}
}
