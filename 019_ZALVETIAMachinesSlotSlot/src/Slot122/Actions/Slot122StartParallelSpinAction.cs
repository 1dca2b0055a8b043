using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    /// <summary>
    /// One engine's spin start, which the spin animations run for all the engines at once: the framework's start
    /// spin action under the name its callers give it.
    /// </summary>
    internal class Slot122StartParallelSpinAction : StartSpinAction
    {
        internal Slot122StartParallelSpinAction(ReelEngine engine, IReelAnimationActivator anticipator, IAnticipationConfig anticipationConfig,
            IReelsLinesObject lineRenderer, ISoundPlayerWrapper startSpinSound, ISpinConfig config)
            : base(engine, anticipator, anticipationConfig, lineRenderer, startSpinSound, config)
        {
        }
    }
}
