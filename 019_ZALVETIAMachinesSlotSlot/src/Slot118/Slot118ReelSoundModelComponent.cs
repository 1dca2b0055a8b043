using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot102;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    /// <summary>
    /// The reels' sounds of the mini slots' machines: each of the config's anticipation groups gets its reels'
    /// anticipation sounds from the sounds scene (`anticipation_GROUP_REEL`, an invented name; a reel without one keeps
    /// the model's), and the regular and free spins' models are wrapped with them. The game zone manager is kept for
    /// the machines that follow its zones.
    /// </summary>
    internal class Slot118ReelSoundModelComponent : EnvironmentComponent
    {
        protected readonly Slot118Config _customConfig;
        protected readonly Slot118GameZoneManager _gameZoneManager;
        protected List<Dictionary<int, ISoundPlayerWrapper>> _anticipators;
        protected IReelSoundModel _regularSpinSoundModel;
        protected IReelSoundModel _freeSpinSoundModel;

        public Slot118ReelSoundModelComponent(Slot118Config customConfig, Slot118GameZoneManager gameZoneManager)
        {
            _customConfig = customConfig;
            _gameZoneManager = gameZoneManager;
        }

        public override void ProcessEnvironment()
        {
            _anticipators = new List<Dictionary<int, ISoundPlayerWrapper>>();
            var scene = MachineEnvironment.SoundsScene;
            var version = MachineEnvironment.SlotParams.SceneVersion;
            for (var group = 0; group < _customConfig.MixedAnticipationIcons.Length; group++)
            {
                // A group without sounds still gets its table, so the tables' indexes stay the groups'.
                var sounds = new Dictionary<int, ISoundPlayerWrapper>();
                _anticipators.Add(sounds);
                for (var reel = 0; reel < MachineEnvironment.SlotParams.SlotColumns; reel++)
                {
                    var sound = FindSound(scene, $"anticipation_{group}_{reel}", version);
                    if (sound != null)
                        sounds[reel] = sound;
                }
            }

            MachineEnvironment.RegularSpinSoundModel = _regularSpinSoundModel =
                new CustomAnticipatorsReelSoundModel(MachineEnvironment.RegularSpinSoundModel, _anticipators);
            MachineEnvironment.FreeSpinSoundModel = _freeSpinSoundModel =
                new CustomAnticipatorsReelSoundModel(MachineEnvironment.FreeSpinSoundModel, _anticipators);
        }

        /// <summary>The sound player of the scene's part of that id (an older scene's object or a newer one's node); null when none.</summary>
        public static ISoundPlayerWrapper FindSound(GameComponent scene, string id, SceneVersion version)
        {
            var part = version == SceneVersion.V2
                ? (GameComponent)scene?.BfSearch<Evtero.Scene.V2.SceneObject>(id)
                : scene?.BfSearch<Evtero.Scene.V3.AbstractNode>(id);
            return Utils.GetSound(part).GetSoundWrapper();
        }
    }
}
