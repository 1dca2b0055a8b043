/*
 * Wraps another reel sound model and forwards its stop, start-spin, win and acceleration sounds
 * unchanged. Anticipator sounds come from a table indexed by anticipator and then by reel, and any
 * lookup the table can't answer falls back to the wrapped model.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class CustomAnticipatorsReelSoundModel : IReelSoundModel
	{
		protected readonly IReelSoundModel _defaultModel;
		/// <summary>
		/// The outer list is indexed by anticipator number, and each dictionary maps a reel index
		/// to its sound. A reel may be missing from a dictionary.
		/// </summary>
		private readonly List<Dictionary<int, ISoundPlayerWrapper>> _anticipators;

		public CustomAnticipatorsReelSoundModel(IReelSoundModel defaultModel,
												List<Dictionary<int, ISoundPlayerWrapper>> anticipators)
		{
			_defaultModel = defaultModel;
			_anticipators = anticipators;
		}

		public ISoundPlayerWrapper GetStopReelSound()
		{
			return _defaultModel.GetStopReelSound();
		}

		public virtual ISoundPlayerWrapper GetStartSpinSound()
		{
			return _defaultModel.GetStartSpinSound();
		}

		public ISoundPlayerWrapper GetWinSound()
		{
			return _defaultModel.GetWinSound();
		}

		public ISoundPlayerWrapper GetAnticipatorSound(int reel, int anticipator)
		{
			// An out-of-range anticipator or a reel with no entry is passed to the default model.
			// For example, with two anticipators, anticipator 2 always falls back.
			if (anticipator >= 0 && anticipator < _anticipators.Count && _anticipators[anticipator].ContainsKey(reel))
			{
				return _anticipators[anticipator][reel];
			}
			return _defaultModel.GetAnticipatorSound(reel, anticipator);
		}

		public ISoundPlayerWrapper GetReelAccelerationSound()
		{
			return _defaultModel.GetReelAccelerationSound();
		}
	}
}
