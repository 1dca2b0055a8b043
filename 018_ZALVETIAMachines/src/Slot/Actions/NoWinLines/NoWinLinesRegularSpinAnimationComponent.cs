using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations
{
    /// <summary>
    /// Regular spins of slots that pay without lines: a win frames its icons instead of drawing its lines, once and
    /// quickly while auto spins run (no free spins' music plays then, so none is lowered).
    /// </summary>
    public class NoWinLinesRegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new RegularSpinNoWinLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
                _wildsIconsIndexes, _bonusIconsIndexes, _scatterIconsIndexes, soundModelFactory.GetWinSound());
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new AutoSpinNoWinLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.GameConfig.FreeSpinConfig,
                soundModelFactory.GetWinSound(), null);
        }
    }
}
