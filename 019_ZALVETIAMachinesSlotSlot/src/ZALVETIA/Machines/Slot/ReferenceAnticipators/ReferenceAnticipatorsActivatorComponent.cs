using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>
    /// The reels' anticipations as the base finds them (each anticipation icon's frame on each reel), lightened
    /// before they play: the frames of each anticipation share one video player per video (the optimizer's
    /// backgrounds: the first anticipation's; borders: the others').
    /// </summary>
    public class ReferenceAnticipatorsActivatorComponent : AnticipatorsActivatorComponent
    {
        private readonly IAnticipatorOptimizer _optimizer = new AllAnticipatorsOptimizer();

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            for (var anticipation = 0; anticipation < _anticipationIcons.Length; anticipation++)
            {
                var frames = Enumerable.Range(0, _slotColumns)
                    .Select(reel => _slotScene.BfSearch<GameComponent>(string.Format(FramePattern, reel, anticipation)))
                    .Where(frame => frame != null).ToList();
                if (anticipation == 0)
                {
                    _optimizer.OptimizeAnticipatorBackgrounds(frames);
                }
                else
                {
                    _optimizer.OptimizeAnticipatorBorders(frames);
                }
            }
        }
    }
}
