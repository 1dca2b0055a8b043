using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.ReelEngine
{
    /// <summary>
    /// The 355 family's reel engines: every engine, one a cell and the animation engine,
    /// a <see cref="Slot355ReelEngine"/> made from its parts as the multi-engine component makes its engines.
    /// </summary>
    public class Slot355ReelEngineComponent : ZALVETIA.Machines.Shared.Slot.MultiEngine.MultiEngineReelEngineComponent
    {
        protected override ZALVETIA.Machines.Core.ReelEngine NewReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            return new Slot355ReelEngine(Game, IconRenderObjects[index], AnimIconRenderObjects[index],
                environment.MultiIconModels?[index] ?? environment.IconModel, environment.MultiReelsConfigs[index],
                environment.MultiIconEnumerators[index], FixFirstLineShift);
        }
    }
}
