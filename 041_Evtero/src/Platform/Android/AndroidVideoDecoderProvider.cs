/*
 * Allows Bink video decoding only on CPUs that qualify. On the ARM family without NEON, Bink is
 * disabled and both decoder getters return null. Other families and NEON-capable ARM keep it. When
 * enabled, the constructor registers OpenSL ES as Bink's sound system with the values 44100 and 2,
 * and decoder creation goes to the base provider.
 */
using Evtero.Audio;
using Evtero.Internal.NativeBindings.Bink;
using Evtero.Internal.NativeBindings.CpuFeatures;
using Evtero.Media;
using Evtero.Video;
using System;
using System.IO;

namespace Evtero.Platform.Android {
	public class AndroidVideoDecoderProvider : DefaultVideoDecoderProvider{

		public AndroidVideoDecoderProvider(int ioBufferSize = 5 * 1024) : base(ioBufferSize) {
			var family = CpuFeaturesNativeImpl.GetCpuFamily();
			if (family == AndroidCpuFamily.AndroidCpuFamilyArm) {
				var features = CpuFeaturesNativeImpl.GetCpuFeatures();
				if ((features & AndroidCpuFeatures.AndroidCpuArmFeatureNeon) == 0) {
					_disableBink = true;
				}
			}
			if (!_disableBink) {
				BinkNativeImpl.BinkSetSoundSystem2(BinkNativeImpl.BinkOpenSLES, new IntPtr(44100), new IntPtr(2));
			}
		}

		public override IVideoDecoder GetVideoDecoder(Stream stream) {
			if (_disableBink) {
				return null;
			} else {
				return base.GetVideoDecoder(stream);
			} 
		}

		public override IAudioSyncedVideoDecoder GetAudioSyncedVideoDecoder(Stream stream, SubmixVoice voice) {
			if (_disableBink) {
				return null;
			} else {
				return base.GetAudioSyncedVideoDecoder(stream, voice);
			}
		}

		private readonly bool _disableBink;
	}
}
