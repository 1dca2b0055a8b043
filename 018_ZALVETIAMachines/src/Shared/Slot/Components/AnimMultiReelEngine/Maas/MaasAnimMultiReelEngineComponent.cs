/*
 * Writes the visible symbols of the current spin into the stopped cells of one engine of the
 * multi-reel engine, chosen by its index, each time the slot runs it as a runner. It prefers that
 * engine's own slice of the view from the multi-engine response holder and falls back to the whole
 * current response's view. When the index is out of range or no view exists, it does nothing.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.Components;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas
{
    /// <summary>
    /// A MAAS slot's animation engine (417's module hands it the engine's index): as the slot's
    /// runners run after a stop, the engine shows its part of the response (as the multi-engine spin requestor split
    /// it), else the whole response's view.
    /// </summary>
    public class MaasAnimMultiReelEngineComponent : SlotComponent, IAnimMultiReelEngine, IRunnerComponent
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly int _animEngineIndex;

        public MaasAnimMultiReelEngineComponent(IMultiReelEngine multiReelEngine, IResponseProvider<SpinResponse> responseProvider,
            IMultiEngineResponseHolder responseHolder, int animEngineIndex)
        {
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
            _responseHolder = responseHolder;
            _animEngineIndex = animEngineIndex;
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            UpdateAnimEngine();
        }

        public void UpdateAnimEngine()
        {
            var engines = _multiReelEngine.ReelEngines;
            // With two engines, an index of 2 or -1 returns here, so a wrong index leaves the
            // cells unchanged instead of throwing.
            if (engines == null || _animEngineIndex < 0 || _animEngineIndex >= engines.Count)
                return;
            // Holding fewer sub-views than the index, for example none before a split, gives null
            // here, and the line below falls back to the full view.
            var viewReels = _animEngineIndex < _responseHolder.SubViewReels.Count ? _responseHolder.SubViewReels[_animEngineIndex] : null;
            viewReels ??= _responseProvider.Current?.ViewReels;
            if (viewReels == null)
                return;
            var engine = engines[_animEngineIndex];
            // The drawable-index slot is looked up once so that every cell below is set through
            // the same component index.
            var drawIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var row = 0; row < viewReels[reel].Count; row++)
                {
                    // Reel and row counts come from the view, not the engine, and any cell without
                    // a stopped entity is skipped.
                    engine.GetStopedEntity(reel, row)?.Set(drawIndex, viewReels[reel][row]);
                }
            }
        }
    }
}
