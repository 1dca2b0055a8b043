using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    /// <summary>A regular spin of a multi-engine slot: each engine that plays shows its own win lines, all at once.</summary>
    public class MultiEngineRegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => new RegularSpinLineAction(_reelEngines[i],
                _responseHolder.SubViewReels[i], _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i],
                _slotState.GetSpinConfig(_gameConfigs[i]), "repeated",
                _slotParams.Params[i].WildIcons.Select(icon => icon.IconIndex).ToList(),
                _slotParams.Params[i].BonusIcons.Select(icon => icon.IconIndex).ToList(),
                _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex).ToList(), soundModelFactory.GetWinSound()));
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateAutoSpinsLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => new AutoSpinLineAction(_reelEngines[i], _responseHolder.SubWinLines[i],
                _slotParams.MultiLineModels[i], _linesRenderObjects[i], _gameConfigs[i].FreeSpinConfig, soundModelFactory.GetWinSound()));
        }
    }
}
