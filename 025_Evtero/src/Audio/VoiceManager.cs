using System;
using System.Collections.Generic;

namespace Evtero.Audio
{
	/// <summary>
	/// Lends source voices by format and takes them back stopped, so players reuse voices instead
	/// of making one a sound. A voice that was not given back is the borrower's to dispose.
	/// </summary>
	public class VoiceManager : IDisposable
	{
		private readonly IAudioDevice _device;
		private readonly Dictionary<PcmFormat, Stack<SourceVoice>> _free = new Dictionary<PcmFormat, Stack<SourceVoice>>();

		public VoiceManager(IAudioDevice device)
		{
			_device = device;
		}

		/// <summary> A stopped voice for the format at full volume with no output; null if the device has none. </summary>
		public SourceVoice GetVoice(PcmFormat format)
		{
			lock (_free)
			{
				if (_free.TryGetValue(format, out Stack<SourceVoice> voices) && voices.Count > 0)
				{
					return voices.Pop();
				}
			}
			return _device.CreateSourceVoice(format);
		}

		public void ReleaseVoice(SourceVoice voice)
		{
			voice.Stop();
			voice.OutputVoice = null;
			voice.Volume = 1.0f;
			lock (_free)
			{
				if (!_free.TryGetValue(voice.Format, out Stack<SourceVoice> voices))
				{
					voices = new Stack<SourceVoice>();
					_free.Add(voice.Format, voices);
				}
				voices.Push(voice);
			}
		}

		/// <summary> How many voices wait to be lent. </summary>
		public int FreeCount
		{
			get
			{
				lock (_free)
				{
					int count = 0;
					foreach (Stack<SourceVoice> voices in _free.Values)
					{
						count += voices.Count;
					}
					return count;
				}
			}
		}

		public void Dispose()
		{
			lock (_free)
			{
				foreach (Stack<SourceVoice> voices in _free.Values)
				{
					foreach (SourceVoice voice in voices)
					{
						voice.Dispose();
					}
				}
				_free.Clear();
			}
		}
	}

	/// <summary>
	/// One submix voice a category, made on first request, so setting a category's volume (music,
	/// effects, ...) changes every player in it. VoiceCategory.None has no submix.
	/// </summary>
	public class SubmixVoiceManager : IDisposable
	{
		private readonly IAudioDevice _device;
		private readonly Dictionary<VoiceCategory, SubmixVoice> _voices = new Dictionary<VoiceCategory, SubmixVoice>();

		public SubmixVoiceManager(IAudioDevice device)
		{
			_device = device;
		}

		public SubmixVoice GetVoice(VoiceCategory category)
		{
			if (category == VoiceCategory.None)
			{
				return null;
			}
			lock (_voices)
			{
				if (!_voices.TryGetValue(category, out SubmixVoice voice))
				{
					voice = _device.CreateSubmixVoice();
					_voices.Add(category, voice);
				}
				return voice;
			}
		}

		public void Dispose()
		{
			lock (_voices)
			{
				foreach (SubmixVoice voice in _voices.Values)
				{
					voice.Dispose();
				}
				_voices.Clear();
			}
		}
	}
}
