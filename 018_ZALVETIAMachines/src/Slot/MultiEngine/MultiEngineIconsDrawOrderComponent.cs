using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The draw order of a slot of several reel engines: each engine's static and animated icon renderers draw the
    /// upper icons above the others (DefaultIconsComparer), as the single engine's component does for its renderers.
    /// </summary>
    public class MultiEngineIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        public MultiEngineIconsDrawOrderComponent()
        {
        }

        public MultiEngineIconsDrawOrderComponent(List<int> upperIcons) : base(upperIcons)
        {
        }

        public override void Initialize()
        {
            var engines = (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiReelEngines?.ReelEngines;
            if (engines == null)
            {
                base.Initialize();
                return;
            }

            foreach (var engine in engines)
            {
                if (engine.IconRenderObject != null)
                    engine.IconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperStaticIcons);
                if (engine.AnimationIconRenderObject != null)
                    engine.AnimationIconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperAnimIcons);
            }
        }
    }
}
