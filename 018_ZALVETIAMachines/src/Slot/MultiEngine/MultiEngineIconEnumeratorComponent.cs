using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The icon enumerators of a slot with several reel engines, one an engine, put into the environment before the
    /// engines are made: each engine's as the machine's parameters make it (a machine's own, or one that lays its engine's
    /// strips out as the slot's enumerator does, with the icons its engine's random function gives where the strips leave a
    /// cell to fill: the machines pick them by engine); the slot's own
    /// enumerator is the first engine's. A machine may prepare each engine's strips from the engines' game configs
    /// (before the slot's enumerator takes the start's strips) and set up each enumerator on the start (after it), the
    /// steps 424's enumerator gives.
    /// </summary>
    public class MultiEngineIconEnumeratorComponent : IconEnumeratorComponent
    {
        protected readonly Random Random = new Random();
        protected MultiEngineMachineEnvironment _multiEnvironment;
        protected MultiEngineSlotParams _multiSlotParams;
        protected List<MultiEngineReelMapping> _reelMappings;
        protected IReadOnlyList<IIconEnumerator> _iconEnumerators;
        /// <summary>The engines' game configs: the machine's for each engine (as the multi-engine game config gives them).</summary>
        protected IReadOnlyList<IGameConfig> _gameConfigs;
        protected List<List<List<int>>> _multiRegularSpinReels;
        protected List<List<List<int>>> _multiFreeSpinReels;
        protected MultiEngineResponseHolder _responseHolder;

        public override void ProcessEnvironment()
        {
            _multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _multiSlotParams = _multiEnvironment.MultiSlotParams;
            _reelMappings = _multiSlotParams.ReelMappings;
            _responseHolder = _multiEnvironment.MultiResponseHolder;
            var parameters = _multiSlotParams.Params;
            // Each engine's enumerator as the machine's parameters make it (the plain one on the engine's random function).
            _multiSlotParams.IconsRandomFunc = GetIconsRandomFunc;
            _multiEnvironment.MultiIconEnumerators = new ReadOnlyCollection<IIconEnumerator>(_multiSlotParams.CreateIconEnumerators());
            _iconEnumerators = _multiEnvironment.MultiIconEnumerators;
            _gameConfigs = Enumerable.Repeat(MachineEnvironment.GameConfig, parameters.Count).ToList();
            _multiRegularSpinReels = Enumerable.Repeat<List<List<int>>>(null, parameters.Count).ToList();
            _multiFreeSpinReels = Enumerable.Repeat<List<List<int>>>(null, parameters.Count).ToList();
            MachineEnvironment.IconEnumerator = _multiEnvironment.MultiIconEnumerators[0];
            PrepareReels();
            base.ProcessEnvironment();
            PrepareEnumerator();
        }

        /// <summary>Each engine's regular and free spins' strips (none by default: the start's).</summary>
        protected virtual void PrepareReels()
        {
        }

        /// <summary>Each engine's enumerator set up on the start: by default on its part of the start's view.</summary>
        protected virtual void PrepareEnumerator() => SetInitialReels(_multiEnvironment, GetInitialReels);

        /// <summary>
        /// Each engine whose place the start's view (row by row) holds shows its part of it, laid on its enumerator before the
        /// engine draws its cells (the reels game lays the view on the slot's enumerator only as it starts, after that).
        /// </summary>
        public static void SetInitialReels(MultiEngineMachineEnvironment environment, List<List<int>> initialReels)
        {
            var view = initialReels.Transpose();
            for (var i = 0; view.Count > 0 && i < environment.EnginesCount; i++)
            {
                var mapping = environment.MultiSlotParams.ReelMappings[i];
                if (Evtero.Rectangle.GetRight(mapping.Bounds) <= view.Count && Evtero.Rectangle.GetBottom(mapping.Bounds) <= view[0].Count)
                    environment.MultiIconEnumerators[i].SetInitialReels(mapping.ExtractSubViewReels(view));
            }
        }

        /// <summary>An engine's view of the size given, reel by reel, filled by its enumerator's random function.</summary>
        protected virtual List<List<int>> CreateFakeInitialReels(int index, int width, int height)
        {
            var icons = GetIconsRandomFunc(index);
            return Enumerable.Range(0, width).Select(reel => Enumerable.Range(0, height).Select(_ => icons(reel)).ToList()).ToList();
        }

        /// <summary>The icon an engine's enumerator fills a cell of a reel with: by default the slot parameters' (the reel's index).</summary>
        protected virtual Func<int, int> GetIconsRandomFunc(int index)
        {
            return reel => reel;
        }
    }
}
