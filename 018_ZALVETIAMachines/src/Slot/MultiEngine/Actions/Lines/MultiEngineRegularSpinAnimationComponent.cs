/*
 * Builds the regular and auto-spin win animations of a multi-engine slot. Each method makes one
 * action per engine index and hands them to a parallel action. Each action reads that index's
 * entry from the per-engine responses, line models, render objects and configs, and from icon
 * lists derived from each engine's params. When no engines are set, both methods fall back to the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    /// <summary>A regular spin of a multi-engine slot: each engine that plays shows its own win lines, all at once.</summary>
    public class MultiEngineRegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        /// <summary>Each engine's wild icons, by engine.</summary>
        protected List<List<int>> _multiWildsIndexes => EnginesIcons(p => p.WildIcons);

        /// <summary>Each engine's bonus icons, by engine.</summary>
        protected List<List<int>> _multiBonusIndexes => EnginesIcons(p => p.BonusIcons);

        /// <summary>Each engine's scatter icons, by engine.</summary>
        protected List<List<int>> _multiScattersIndexes => EnginesIcons(p => p.ScatterIcons);

        /// <summary>
        /// This is recomputed on each read. For every engine's params, the chosen icon list is
        /// mapped to icon indexes, so entry i lines up with engine i.
        /// </summary>
        private List<List<int>> EnginesIcons(Func<IGraphicsSlotParams, List<IconDescr>> icons) =>
            _slotParams.Params.Select(p => icons(p).Select(icon => icon.IconIndex).ToList()).ToList();

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateLineAnimation(response, soundModelFactory);
            // Regular spins use the spin config that the slot state picks for the engine's game
            // config.
            return _reelEngines.CreateAllEnginesParallelAction(i => new RegularSpinLineAction(_reelEngines[i],
                _responseHolder.SubViewReels[i], _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i],
                _slotState.GetSpinConfig(_gameConfigs[i]), "repeated",
                _multiWildsIndexes[i], _multiBonusIndexes[i], _multiScattersIndexes[i], soundModelFactory.GetWinSound()));
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateAutoSpinsLineAnimation(response, soundModelFactory);
            // Auto spins use the free-spin config and take no view reels or icon lists.
            return _reelEngines.CreateAllEnginesParallelAction(i => new AutoSpinLineAction(_reelEngines[i], _responseHolder.SubWinLines[i],
                _slotParams.MultiLineModels[i], _linesRenderObjects[i], _gameConfigs[i].FreeSpinConfig, soundModelFactory.GetWinSound()));
        }
    }
}
