/*
 * Redraws reel contents when a dance-board feature starts or ends. After Subscribe registers it
 * with the event aggregator, it reacts to FeatureWon and FeatureFinished. Each handler ignores any
 * feature id that is not in the configured list. A win blanks every configured respin engine with
 * the empty icon, and a finish refills the main reel engine with random low icons.
 */
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    internal class Slot212IconEnumeratorComponent : MultiEngineIconEnumeratorComponent,
        Slots.Common.IListener<DanceBoardEvents.FeatureWon>,
        Slots.Common.IListener<DanceBoardEvents.FeatureFinished>
    {
        private readonly IList<int> _featureIds;
        private readonly IList<int> _respinEningeIndexes;
        private readonly IList<int> _lowIcons;
        private readonly int _emptyIconId;

        /// <summary>
        /// The lists are stored as given, not copied, so later changes by the caller are seen here.
        /// </summary>
        public Slot212IconEnumeratorComponent(IList<int> featureIds, IList<int> respinEningeIndexes, IList<int> lowIcons, int emptyIconId)
        {
            _featureIds = featureIds;
            _respinEningeIndexes = respinEningeIndexes;
            _lowIcons = lowIcons;
            _emptyIconId = emptyIconId;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public void Handle(DanceBoardEvents.FeatureWon message)
        {
            if (!_featureIds.Contains(message.FeatureId))
            {
                return;
            }

            // Each configured index must be valid for ReelEngines, or the lookup throws. Each
            // engine is filled with a grid of ReelCount reels by LineCount + 1 rows of the empty
            // icon, for example a grid of 5 by 2 for a 5-reel, 1-line engine.
            var reelEngines = _multiEnvironment.MultiReelEngines.ReelEngines;
            foreach (var respinEngineIndex in _respinEningeIndexes)
            {
                var reelEngine = reelEngines[respinEngineIndex];
                reelEngine.ForceUpdateNew(ViewReelsExtensions.CreateViewReels(_emptyIconId, reelEngine.ReelConfig.ReelCount, reelEngine.ReelConfig.LineCount + 1));
            }
        }

        public void Handle(DanceBoardEvents.FeatureFinished message)
        {
            if (!_featureIds.Contains(message.FeatureId))
            {
                return;
            }

            // Only the main engine is refilled here, with a grid of the same ReelCount by
            // LineCount + 1 shape built by randomizing among the low icon ids.
            var reelEngine = MachineEnvironment.ReelEngine;
            MachineEnvironment.ReelEngine.ForceUpdateNew(ViewReelsExtensions.RandomizeAndWrapInViewReels(_lowIcons, reelEngine.ReelConfig.ReelCount, reelEngine.ReelConfig.LineCount + 1));
        }
    }
}
