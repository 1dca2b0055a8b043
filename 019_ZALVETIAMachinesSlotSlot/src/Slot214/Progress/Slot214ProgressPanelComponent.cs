/*
 * Shows one Slot214 progress panel per progressive id, each fed a state scaled from the progress
 * value to a 100-point bar. After each spin, Run marks which dynamic icon positions hold a
 * progressive icon and passes that list, with fresh progress, to every panel in turn. Bonus start
 * resets all panels.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot214;
using ZALVETIA.Machines.Slot.Slot.Slot214.Progress;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    class Slot214ProgressPanelComponent : ListenerSlotComponent, IRunnerComponent, IListener<Slot153Events.BonusStart>
    {
        private const int MajorProgressiveSize = 100;
        /// <summary>
        /// The progress value times 5 gives the bar position, so 20 fills the 100-point bar and 7
        /// gives 35.
        /// </summary>
        private const int ProgressiveCoefficient = 5;

        private readonly int _slotId;
        private readonly IIconFilter _filter;
        private readonly IList<int> _progressiveIds;
        private readonly Slot214Config _slotConfig;
        private readonly List<Slot214ProgressPanel> _panels = new List<Slot214ProgressPanel>();

        public Slot214ProgressPanelComponent(
            int slotId,
            IList<int> progressiveIds, 
            IIconFilter filter,
            Slot214Config slotConfig)
        {
            _slotId = slotId;
            _filter = filter;
            _progressiveIds = progressiveIds;
            _slotConfig = slotConfig;
        }

        public override void Initialize()
        {
            base.Initialize();

            int i = 0;
            foreach (var progressiveId in _progressiveIds)
            {
                // Panels are added in the same order as the id list, so Run can pair them by
                // index.
                var panel = new Slot214ProgressPanel(new Slot214ProgressPanelView(MachineEnvironment.EventAggregator, _slotConfig, _slotId, i++),
                                                     Slot214Constants.ProgressiveIconIds);
                panel.Initialize(GetState(StartGameResponse, progressiveId), MachineEnvironment);
                _panels.Add(panel);
            }
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // The awaiter reference is held from before the first await until every panel run has
            // completed.
            awaiter.AddRef();

            var icons = CurrentResponse.FindIcons(Slot214Constants.ProgressiveIconIds.ToArray())
                                       .Where(x => _filter.Check(x)).ToList();
            // Each dynamic icon position becomes an entry flagged true if a filtered progressive
            // icon sits there and false otherwise; the filter is then applied again to the result.
            var cross = CurrentResponse.GetDynamicIcons().Select(x => GetCrossIcon(icons, x.position, 10))
                                       .Where(x => _filter.Check(x)).ToList();

            int i = 0;
            foreach (var progressiveId in _progressiveIds)
            {
                // Panels run one after another, each awaited before the next starts.
                await _panels[i++].Run(cross, GetState(CurrentResponse, progressiveId));
            }

            awaiter.Release();
        }

        private IconIndex GetCrossIcon(IList<IconIndex> collides, int position, int reelCount)
        {
            var reel = position % reelCount;
            var line = position / reelCount;

            var collide = collides.FirstOrDefault(x => x.Line == line && x.Reel == reel);

            if (collide != null)
            {
                // Removing the match lets each progressive icon flag only one position, even if
                // dynamic icons repeat a position.
                collides.Remove(collide);
                return new IconIndex(reel, line, 0, true);
            }

            return new IconIndex(reel, line, 0, false);
        }

        private ProgressiveState GetState(SpinResponse response, int id)
        {
            return new ProgressiveState()
            {
                progressiveSize = MajorProgressiveSize,
                currentProgress = response.GetProgressValue(id) * ProgressiveCoefficient
            };
        }

        public void Handle(Slot153Events.BonusStart message)
        {
            foreach (var panel in _panels)
            {
                panel.ResetProgress();
            }
        }
    }
}
