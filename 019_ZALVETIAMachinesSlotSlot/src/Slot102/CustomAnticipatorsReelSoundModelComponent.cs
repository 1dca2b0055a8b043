/*
 * Builds a per-anticipator, per-reel table of sounds from scene objects found by name. It then
 * wraps both the regular and the free-spin sound models in CustomAnticipatorsReelSoundModel, and
 * both share that one table. Load must run before ProcessEnvironment, because ProcessEnvironment
 * reads the stored context.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class CustomAnticipatorsReelSoundModelComponent : EnvironmentComponent
	{
		private LoadContext _loadContext;

		public override void Load(LoadContext context)
		{
			_loadContext = context;
		}

		public override void ProcessEnvironment()
		{
			var anticipatorList = new List<Dictionary<int, ISoundPlayerWrapper>>();
			IAnticipationConfig anticipationConfig = _loadContext.ReelsGame.GameConfig.AnticipationConfig;
			GameComponent sceneRoot = _loadContext.Scene;
			for (int anticipatorIdx = 0; anticipatorIdx < anticipationConfig.AnticipationIcons.Length;
				anticipatorIdx++)
			{
				var icon = anticipationConfig.AnticipationIcons[anticipatorIdx];
				var soundsList = new Dictionary<int, ISoundPlayerWrapper>();
				// The dictionary is added even when no reel gets a sound. This keeps the list
				// index equal to the anticipator's position in AnticipationIcons, which
				// GetAnticipatorSound relies on.
				anticipatorList.Add(soundsList);
				for (int reelIdx = 0; reelIdx < _loadContext.SlotParams.SlotColumns; reelIdx++)
				{
					// For icon 10 on reel 3 the name searched is "anticipationSound_10_3". A
					// missing object leaves that reel out of the dictionary, so the wrapped model
					// supplies its sound.
					SceneObject anticipatorObject = sceneRoot.BfSearch<SceneObject>($"anticipationSound_{icon}_{reelIdx}");
					if (anticipatorObject != null)
					{
						// First throws if the found object yields no SoundPlayerSceneObject.
						SoundPlayerSceneObject player = anticipatorObject.FindByType<SoundPlayerSceneObject>().First();
						soundsList[reelIdx] = SoundPlayerWrapperBuilder.ToSoundWrapper(player);
					}
				}
			}

			// The current models become the fallbacks, so this must run after the default sound
			// models are assigned.
			MachineEnvironment.RegularSpinSoundModel = new CustomAnticipatorsReelSoundModel(
				MachineEnvironment.RegularSpinSoundModel, anticipatorList);

			MachineEnvironment.FreeSpinSoundModel =
				new CustomAnticipatorsReelSoundModel(MachineEnvironment.FreeSpinSoundModel, anticipatorList);
		}
	}
}
