/*
 * Handles re-spin retrigger icons after a regular re-spin stops. It finds the positions in the
 * response's view reels that match the configured retrigger icons. Each stopped entity there plays
 * a "disappear" animation, and when that animation finishes its drawable index is swapped to the
 * mapped replacement icon. After a fixed wait the sound stops and the counter shows the response's
 * re-spin count.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Evtero;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs
{
    internal class Slot409RegularRsRetriggerController
    {
        /// <summary>
        /// Fixed wait before the counter updates. It is not tied to the length of the animations,
        /// so swaps may still be running when the counter changes.
        /// </summary>
        private const int AnimationDelay = 600;
        private readonly Slot409SoundController _soundController;
        private readonly Slot409ReSpinsCounter _reSpinsCounter;
        private readonly IResponseProvider<Slot409MaasSpinModel> _responseProvider;
        private readonly ISlotModeEnginesProvider _regularRsReelEnginesProvider;
        private readonly Slot409IconsConfig _iconsConfig;

        public Slot409RegularRsRetriggerController(
            Slot409SoundController soundController,
            Slot409ReSpinsCounter reSpinsCounter,
            IResponseProvider<Slot409MaasSpinModel> responseProvider,
            ISlotModeEnginesProvider regularRsReelEnginesProvider,
            Slot409IconsConfig iconsConfig)
        {
            _soundController = soundController;
            _reSpinsCounter = reSpinsCounter;
            _responseProvider = responseProvider;
            _regularRsReelEnginesProvider = regularRsReelEnginesProvider;
            _iconsConfig = iconsConfig;
        }

        public async Task RetriggerProcessAsync(CancellationToken token)
        {
            var rsRetriggerIndexes = _responseProvider.Current.ViewReels.Find(_iconsConfig.RsRetriggerIndexes);
            
            if (rsRetriggerIndexes.IsNullOrEmpty())
            {
                return;
            }

            _soundController.PlayReTriggerSound();

            foreach (var rsRetriggerIndex in rsRetriggerIndexes)
            {
                // ReelEngines is indexed by the retrigger index's Line, and the stopped entity is
                // taken by its Reel within that engine.
                var engine = _regularRsReelEnginesProvider.ReelEngines[rsRetriggerIndex.Line];
                var stopedEntity = engine.GetStopedEntity(rsRetriggerIndex.Reel);
                var drawableIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                // The result of TryGetValue is ignored. Without a mapping, toIcon keeps its
                // default value, and that value is still written when the animation finishes.
                _iconsConfig.RetriggerIconsMapping.TryGetValue(rsRetriggerIndex.DrawableIndex, out var toIcon);
                // The swap runs in the completion callback, so the icon changes only after
                // "disappear" has finished.
                engine.StartAnimation(stopedEntity, "disappear", () =>
                {
                    stopedEntity.Set(drawableIndex, toIcon);
                });
            }
            
            await GameTimer.Wait(AnimationDelay, null, token);
            _soundController.StopReTriggerSound();
            _reSpinsCounter.SetText(_responseProvider.Current.ReSpinCount);
            _reSpinsCounter.Win();
        }
    }
}
