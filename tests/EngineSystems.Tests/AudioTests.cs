/*
 * Tests the audio layer on the null audio device: sound and streaming players, submix volumes,
 * buffer sizes, the WAV decoder, and loading WAV, Ogg and MP3 sounds through a game's content
 * manager. Players hand events back through a marshaller. QueueMarshaller runs synchronous calls
 * at once but holds asynchronous ones until the test pumps them, so PlayingFinished only fires
 * inside PumpUntil. Sounds are generated as 16-bit PCM from a sine channel and, for the file
 * tests, wrapped in a WAV header written by hand.
 */
using System;
using System.Collections.Concurrent;
using Evtero.Audio;
using Evtero.Audio.Generation;
using Evtero.Audio.NullAudio;
using Evtero.Audio.VolumeBasedMixVoices;
using Evtero.Audio.Wav;
using Evtero.AudioPlayers;
using Evtero.Threading;
using Xunit;

namespace EngineSystems.Tests
{
	public class AudioTests
	{
		/// <summary> Runs marshalled work when the test pumps it, as the game thread would. </summary>
		private sealed class QueueMarshaller : IMarshaller
		{
			/// <summary>
			/// ConcurrentQueue lets MarshalAsync enqueue from any thread while the test thread
			/// drains it.
			/// </summary>
			private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

			public void Marshal(Action action) => action();

			public void Marshal<T>(Action<T> action, T state) => action(state);

			public void MarshalAsync(Action action) => _queue.Enqueue(action);

			public void MarshalAsync<T>(Action<T> action, T state) => _queue.Enqueue(() => action(state));

			/// <summary>
			/// Drains the queue, sleeps 2 ms and checks again until done holds or the time runs
			/// out. The result is done's final value, so false means the deadline passed. With the
			/// default 3000 ms, a player that never finishes fails the test instead of blocking it.
			/// </summary>
			public bool PumpUntil(Func<bool> done, int milliseconds = 3000)
			{
				var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
				while (!done() && DateTime.UtcNow < deadline)
				{
					while (_queue.TryDequeue(out Action action))
					{
						action();
					}
					System.Threading.Thread.Sleep(2);
				}
				return done();
			}
		}

		private sealed class Sine : IChannelStream
		{
			/// <summary>
			/// A step of 0.1 radian per sample gives a period of about 62.8 samples, roughly a 127
			/// Hz tone at 8000 samples per second.
			/// </summary>
			public float ReadSample(int sample) => (float)Math.Sin(sample * 0.1);
		}

		/// <summary> A decoder over PCM bytes in memory. </summary>
		private sealed class MemoryDecoder : IAudioDecoder
		{
			private readonly byte[] _data;
			private int _position;

			public MemoryDecoder(PcmFormat format, byte[] data)
			{
				Format = format;
				_data = data;
			}

			public PcmFormat Format { get; }
			public long PcmLength => _data.Length;
			/// <summary>
			/// Positions and lengths are in bytes, and the times divide them by the format's bytes
			/// per second, so 1600 bytes of Mono16 last 0.1 s.
			/// </summary>
			public float PositionTime => (float)_position / Format.BytesPerSecond;
			public float Duration => (float)_data.Length / Format.BytesPerSecond;
			/// <summary>
			/// Counts calls to Read, so a test can check how many chunks the player pulled.
			/// </summary>
			public int Reads;

			public int Read(byte[] buffer, int offset, int length)
			{
				Reads++;
				// The copy is clamped to what is left, so a read at the end copies nothing and
				// returns 0, which ends the stream.
				int count = Math.Min(length, _data.Length - _position);
				Array.Copy(_data, _position, buffer, offset, count);
				_position += count;
				return count;
			}

			public bool CanSeek() => true;

			/// <summary>
			/// Sets the byte position with no alignment to sample frames, and returns it through
			/// the assignment's value.
			/// </summary>
			public long Seek(long offset) => _position = (int)offset;

			public void SeekTime(float time) => _position = (int)(time * Format.BytesPerSecond);

			public void Dispose() { }
		}

		/// <summary>
		/// 8000 samples per second of 16-bit mono: 2 bytes per sample, 16,000 bytes per second,
		/// 1600 bytes in 0.1 s.
		/// </summary>
		private static readonly PcmFormat Mono16 = new PcmFormat(8000, 16, 1);

		/// <summary>
		/// Generates PCM for the given length, copies it into a device buffer of exactly that size
		/// and wraps it as a resource; 0.05 s gives 800 bytes.
		/// </summary>
		private static SoundResource GeneratedSound(IAudioDevice device, float seconds)
		{
			byte[] pcm = PcmGenerator.Generate(new SoundDescription { Format = Mono16, Duration = seconds, LeftMonoChannel = new Sine() });
			AudioBuffer buffer = device.CreateAudioBuffer(pcm.Length);
			buffer.SetData(Mono16, pcm);
			return new SoundResource(device, Mono16, buffer);
		}

		[Fact]
		public void SoundPlayerPlaysAGeneratedToneToItsEnd()
		{
			var device = new NullAudioDevice();
			var support = new AudioSupport(device);
			var marshaller = new QueueMarshaller();
			var player = new SoundPlayer(support, marshaller) { SoundResource = GeneratedSound(device, 0.05f) };
			bool finished = false;
			player.PlayingFinished += () => finished = true;

			Assert.True(player.Play());
			Assert.Equal(PlayerState.Playing, player.State);
			// PlayingFinished arrives through MarshalAsync, so it is only seen while pumping.
			Assert.True(marshaller.PumpUntil(() => finished));

			Assert.Equal(PlayerState.Stopped, player.State);
			// Once the sound ends, the player's voice is expected back in the voice manager's free
			// pool, leaving one free voice.
			Assert.Equal(1, support.VoiceManager.FreeCount);
			player.Dispose();
			support.Dispose();
			device.Dispose();
		}

		[Fact]
		public void LoopingSoundKeepsPlayingUntilStopped()
		{
			var device = new NullAudioDevice();
			var support = new AudioSupport(device);
			var marshaller = new QueueMarshaller();
			var player = new SoundPlayer(support, marshaller) { SoundResource = GeneratedSound(device, 0.02f), Looping = true };
			bool finished = false;
			player.PlayingFinished += () => finished = true;

			player.Play();
			// Looping over a 0.02 s sound, no end arrives within 150 ms, so the pump returns
			// false.
			Assert.False(marshaller.PumpUntil(() => finished, 150));
			Assert.Equal(PlayerState.Playing, player.State);

			player.Stop();
			Assert.Equal(PlayerState.Stopped, player.State);
			// Stopping by hand leaves PlayingFinished unraised.
			Assert.False(finished);
			support.Dispose();
			device.Dispose();
		}

		[Fact]
		public void StreamingPlayerReadsTheDecoderThroughItsBuffers()
		{
			var device = new NullAudioDevice();
			var support = new AudioSupport(device);
			var marshaller = new QueueMarshaller();
			// A tenth of a second of silence: 16,000 / 10 = 1600 bytes.
			var decoder = new MemoryDecoder(Mono16, new byte[Mono16.BytesPerSecond / 10]);
			// With 400-byte buffers, the 1600 bytes take at least 1600 / 400 = 4 reads, which the
			// assertion below checks.
			var player = new StreamingPlayer(support, marshaller, 2, 400) { Decoder = decoder };
			bool finished = false;
			player.PlayingFinished += () => finished = true;

			Assert.True(player.Play());
			Assert.True(marshaller.PumpUntil(() => finished));

			Assert.True(decoder.Reads >= 1600 / 400, "every chunk of the data went through a buffer");
			// Position 0 at the end means the player is expected to have rewound the decoder once
			// playback finished.
			Assert.Equal(0.0f, decoder.PositionTime);
			player.Dispose();
			support.Dispose();
			device.Dispose();
		}

		[Fact]
		public void PlayerWithoutSoundDoesNotStart()
		{
			var device = new NullAudioDevice();
			var support = new AudioSupport(device);
			var player = new SoundPlayer(support, new QueueMarshaller());

			// With no SoundResource, Play refuses and the player stays stopped.
			Assert.False(player.Play());
			Assert.Equal(PlayerState.Stopped, player.State);
			support.Dispose();
		}

		private sealed class VolumeProbe : VolumeBasedSourceVoice
		{
			/// <summary>
			/// Starts at -1 so that a volume never pushed to the source stands apart from any real
			/// one.
			/// </summary>
			public float Applied = -1.0f;

			public VolumeProbe(IAudioDevice device) : base(device, Mono16) { }

			protected override void SetVolumeToSource(float volume) => Applied = volume;
			protected override void DoEnqueBuffer(AudioBuffer buffer) { }
			protected override void DoPlay() { }
			protected override void DoPause() { }
			protected override void DoResume() { }
			protected override void DoStop() { }
		}

		[Fact]
		public void VolumeBasedVoicesPlayAtTheirVolumeTimesTheirSubmix()
		{
			var device = new NullAudioDevice();
			var submixes = new SubmixVoiceManager(device);
			SubmixVoice music = submixes.GetVoice(VoiceCategory.Music);
			var voice = new VolumeProbe(device);

			voice.OutputVoice = music;
			voice.Volume = 0.5f;
			music.Volume = 0.5f;
			// The source gets its own 0.5 times the submix's 0.5, which is 0.25.
			Assert.Equal(0.25f, voice.Applied, 4);

			voice.OutputVoice = null;
			// Detached from the submix, the source falls back to its own 0.5, and later submix
			// changes no longer reach it.
			Assert.Equal(0.5f, voice.Applied, 4);
			music.Volume = 0.1f;
			Assert.Equal(0.5f, voice.Applied, 4);

			// GetVoice hands back the same submix for a category each time, and none for
			// VoiceCategory.None.
			Assert.Same(music, submixes.GetVoice(VoiceCategory.Music));
			Assert.Null(submixes.GetVoice(VoiceCategory.None));
		}

		[Fact]
		public void BuffersRefuseMoreDataThanTheyHold()
		{
			var device = new NullAudioDevice();
			AudioBuffer buffer = device.CreateAudioBuffer(16);

			// Putting 32 bytes into a 16-byte buffer must throw rather than truncate.
			Assert.Throws<ArgumentOutOfRangeException>(() => buffer.SetData(Mono16, new byte[32]));
			// 0.1 s × 8000 samples × 2 bytes = 1600.
			Assert.Equal(1600, PcmFormat.SizeInBytes(Mono16, 0.1f));
			Assert.Equal(PcmFormat.SizeInBytes(Mono16, 0.25f), PcmGenerator.Generate(new SoundDescription { Format = Mono16, Duration = 0.25f, LeftMonoChannel = new Sine() }).Length);
		}

		private static System.IO.MemoryStream Wav(PcmFormat format, byte[] pcm)
		{
			var stream = new System.IO.MemoryStream();
			var writer = new System.IO.BinaryWriter(stream);
			writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
			// The RIFF size counts everything after this field: 4 for WAVE, 12 for the LIST chunk,
			// 24 for fmt, and 8 plus the PCM for data, which is 36 + 8 + 4 + pcm.Length in all.
			writer.Write(36 + 8 + 4 + pcm.Length);
			writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
			// An empty LIST chunk placed before fmt, so a decoder must skip chunks it does not use
			// to find fmt and data.
			writer.Write(System.Text.Encoding.ASCII.GetBytes("LIST"));
			writer.Write(4);
			writer.Write(System.Text.Encoding.ASCII.GetBytes("INFO"));
			writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
			// A 16-byte fmt body; format tag 1 is plain PCM.
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)format.Channels);
			writer.Write(format.SampleRate);
			writer.Write(format.BytesPerSecond);
			writer.Write((short)format.BlockAlign);
			writer.Write((short)format.Bits);
			writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
			writer.Write(pcm.Length);
			writer.Write(pcm);
			writer.Flush();
			// Rewound so readers start at RIFF.
			stream.Position = 0;
			return stream;
		}

		[Fact]
		public void WavDecoderReadsTheDataChunkAfterOtherChunks()
		{
			var stereo = new PcmFormat(22050, 16, 2);
			var pcm = new byte[400];
			for (int i = 0; i < pcm.Length; i++)
			{
				pcm[i] = (byte)i;
			}
			System.IO.MemoryStream stream = Wav(stereo, pcm);
			// The stream is rewound after the check, before the decoder reads it.
			Assert.True(WavAudioDecoder.IsCompatible(stream));
			stream.Position = 0;

			var decoder = new WavAudioDecoder(stream);
			Assert.Equal(stereo, decoder.Format);
			Assert.Equal(400, decoder.PcmLength);

			var buffer = new byte[1000];
			Assert.Equal(400, decoder.Read(buffer, 0, buffer.Length));
			Assert.Equal(pcm, buffer.AsSpan(0, 400).ToArray());
			Assert.Equal(0, decoder.Read(buffer, 0, buffer.Length));

			// Stereo 16-bit frames are 4 bytes, so 102 is rounded down to 100. Since each byte
			// holds its own index, the next byte read is 100.
			Assert.Equal(100, decoder.Seek(102));
			Assert.Equal(4, decoder.Read(buffer, 0, 4));
			Assert.Equal((byte)100, buffer[0]);
			// A header with a data chunk but no fmt chunk must be refused.
			Assert.Throws<System.IO.InvalidDataException>(() => new WavAudioDecoder(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEdata\0\0\0\0"))));
		}
			[Fact]
		public void WavSoundFromTheGamesContentPlaysOnTheGamesAudio()
		{
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sound-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			try
			{
				byte[] pcm = PcmGenerator.Generate(new SoundDescription { Format = Mono16, Duration = 0.05f, LeftMonoChannel = new Sine() });
				// Written as beep.wav in a fresh folder that serves as both the platform's current
				// directory and the content storage root.
				System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "beep.wav"), Wav(Mono16, pcm).ToArray());
				using var platform = new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions { CurrentDirectory = folder });
				using var game = new Evtero.DefaultGame(platform, 1);
				// Runs after the game is built, so the load below proceeds with no synchronization
				// context on the test thread, whatever construction set.
				System.Threading.SynchronizationContext.SetSynchronizationContext(null);
				using var content = new Evtero.Content.ContentManager(game, new Evtero.Storage.FileStorage(folder));

				// The content manager must return a sound in the format written to the file's
				// header.
				SoundResource sound = content.Load<SoundResource>("beep.wav");

				Assert.Equal(Mono16, sound.Format);
				var marshaller = new QueueMarshaller();
				var player = new SoundPlayer(game.AudioSupport, marshaller) { SoundResource = sound };
				bool finished = false;
				player.PlayingFinished += () => finished = true;
				Assert.True(player.Play());
				Assert.True(marshaller.PumpUntil(() => finished));
				Assert.Equal(PlayerState.Stopped, player.State);
				player.Dispose();
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
		}

		/// <summary> Silent MPEG-1 layer III frames: 128 kbit/s, 44.1 kHz, mono, no CRC; all-zero side info and data. </summary>
		private static byte[] SilentMp3(int frames)
		{
			// Each frame is 417 bytes; only its first four bytes are set, and the rest stay zero.
			var data = new byte[frames * 417];
			for (int i = 0; i < frames; i++)
			{
				data[i * 417] = 0xFF;
				data[i * 417 + 1] = 0xFB;
				data[i * 417 + 2] = 0x90;
				data[i * 417 + 3] = 0xC0;
			}
			return data;
		}

		[Theory]
		[InlineData("beep.ogg", 8000)]
		[InlineData("beep.mp3", 44100)]
		public void CompressedSoundFromTheGamesContentPlaysOnTheGamesAudio(string name, int rate)
		{
			// Native bindings are set up before any compressed sound is loaded.
			Evtero.Internal.NativeBindings.NativeInitializer.Initialize();
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sound-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			try
			{
				if (name.EndsWith(".ogg"))
				{
					// Encoded from a tone with Vorbis' encoder (vorbis-tools).
					byte[] pcm = PcmGenerator.Generate(new SoundDescription { Format = Mono16, Duration = 0.3f, LeftMonoChannel = new Sine() });
					System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "beep.wav"), Wav(Mono16, pcm).ToArray());
					using var encoder = System.Diagnostics.Process.Start("oggenc", new[] { "-Q", "-o", System.IO.Path.Combine(folder, name), System.IO.Path.Combine(folder, "beep.wav") });
					// The encoder must exit before the load, or the file may still be incomplete.
					encoder.WaitForExit();
				}
				else
				{
					System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, name), SilentMp3(20));
				}
				using var platform = new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions { CurrentDirectory = folder });
				using var game = new Evtero.DefaultGame(platform, 1);
				System.Threading.SynchronizationContext.SetSynchronizationContext(null);
				using var content = new Evtero.Content.ContentManager(game, new Evtero.Storage.FileStorage(folder));

				SoundResource sound = content.Load<SoundResource>(name);

				Assert.Equal(new PcmFormat(rate, 16, 1), sound.Format);
				// Mono 16-bit at the format's rate is rate × 2 bytes per second, so the buffer
				// must hold between 0.2 s and 1 s of sound; the Ogg source is 0.3 s long.
				Assert.InRange(sound.Buffer.Size, rate * 2 / 5, rate * 2);
				var marshaller = new QueueMarshaller();
				var player = new SoundPlayer(game.AudioSupport, marshaller) { SoundResource = sound };
				bool finished = false;
				player.PlayingFinished += () => finished = true;
				Assert.True(player.Play());
				Assert.True(marshaller.PumpUntil(() => finished));
				player.Dispose();
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
		}
	}
}
