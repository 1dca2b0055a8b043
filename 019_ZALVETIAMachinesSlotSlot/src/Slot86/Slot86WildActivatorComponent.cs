/*
 * Builds the Slot86 wild activator with the reel symbol size and the sticky wild component's
 * CreateStickyWild as its stop callback. Each time the activator reports a non-cycle wild
 * animation stop, CreateStickyWild is called with that reel's number.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// wild activator component for slot86, implemented update sticky wild positions after stoping any wild
    /// </summary>
    internal class Slot86WildActivatorComponent : CommonWildActivatorComponent
    {
        private Slot86StickyWildComponent _stickyWildComponent;

        /// <summary>
        /// By default two wilds are allowed per reel and no explicit wild reel list is passed to
        /// the base.
        /// </summary>
        public Slot86WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, Slot86StickyWildComponent stickyWildComponent, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null)
            : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
        {
            _stickyWildComponent = stickyWildComponent;
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, GameComponent[][] wilds, GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            // animIconHolder is cast with as, so a holder that is not a SceneObject reaches the
            // activator as null.
            return new Slot86WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder as SceneObject, _wildIndexes, nameConvention, _stickyWildComponent.CreateStickyWild);
        }
    }
}
