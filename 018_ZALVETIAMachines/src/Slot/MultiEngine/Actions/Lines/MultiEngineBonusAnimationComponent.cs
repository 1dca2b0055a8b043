/*
 * Replaces the bonus animation with one built per engine index: a BonusLineAction fed from that
 * index's view reels, win lines, line model, render object and spin config, with that engine's
 * bonus icon indexes, all handed to a parallel action.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    /// <summary>A bonus spin of a multi-engine slot: each engine that plays shows its own bonus win, all at once.</summary>
    public class MultiEngineBonusAnimationComponent : BonusAnimationComponent
    {
        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            // With no engines set, the single-engine animation of the base class is used.
            if (_reelEngines == null)
                return base.CreateBonusAnimation(response);
            return _reelEngines.CreateAllEnginesParallelAction(i => new BonusLineAction(_reelEngines[i], _responseHolder.SubViewReels[i],
                _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i],
                _slotState.GetSpinConfig(_gameConfigs[i]), "repeated", GetRegularSoundModel().GetWinSound(),
                _slotParams.Params[i].BonusIcons.Select(icon => icon.IconIndex).ToList()));
        }
    }
}
