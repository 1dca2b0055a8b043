using System.Collections.Generic;
using System.Linq;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The wilds' animations over the reels: for each reel that may hold a wild (all unless the machine names them),
    /// as many wild animations as a reel may show at once, loaded from the package, played in the animated icons
    /// holder where a wild icon lands; handed to the environment.
    /// </summary>
    public class CommonWildActivatorComponent : EnvironmentComponent
    {
        /// <summary>The wild's animation in the machine's package.</summary>
        public const string WildSceneName = "slot/wild.object";

        protected readonly int _slotColumns;
        protected readonly IEnumerable<IconDescr> _wildIndexes;
        protected int _maxWildsPerReel;
        protected List<int> _wildReelsIndexes;

        /// <summary>The slot's scene.</summary>
        protected GameComponent _scene;

        private GameComponent _animIconHolder;

        public CommonWildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 2,
            List<int> wildReelsIndexes = null)
        {
            _slotColumns = slotColumns;
            _wildIndexes = wildIndexes ?? Enumerable.Empty<IconDescr>();
            _maxWildsPerReel = maxWildsPerReel;
            _wildReelsIndexes = wildReelsIndexes;
        }

        /// <summary>That many wild animations on each of the reels given, none on the others (117's builder sets them).</summary>
        public void SetWildsOnReels(int maxWildsPerReel, List<int> wildReelsIndexes)
        {
            _maxWildsPerReel = maxWildsPerReel;
            _wildReelsIndexes = wildReelsIndexes;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _scene = context.Scene;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _animIconHolder = scene.BfSearch<GameComponent>(MachineEnvironment.SlotParams.ResourceConvention.AnimIconHolderName) ?? scene;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            if (!_wildIndexes.Any())
            {
                return;
            }

            MachineEnvironment.WildActivator = CreateWildActivator(MachineEnvironment,
                LoadWilds(MachineEnvironment.ResourceFactory, MachineEnvironment.SlotParams.SceneVersion), _animIconHolder);
        }

        /// <summary>
        /// A wild activator of the component's own (the environment's is left as it is): its wild animations loaded from
        /// the package and played in the scene given.
        /// </summary>
        protected IReelAnimationActivator CreateWildActivator(GameComponent scene, IResourceFactory resourceFactory,
            GameEnvironment environment)
        {
            return CreateWildActivator(environment, LoadWilds(resourceFactory, MachineEnvironment.SlotParams.SceneVersion), scene);
        }

        /// <summary>As many wild animations on each reel as it may show at once.</summary>
        private GameComponent[][] LoadWilds(IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            var wilds = new GameComponent[_slotColumns][];
            for (var reel = 0; reel < _slotColumns; reel++)
            {
                wilds[reel] = new GameComponent[_wildReelsIndexes == null || _wildReelsIndexes.Contains(reel) ? _maxWildsPerReel : 0];
                for (var i = 0; i < wilds[reel].Length; i++)
                {
                    wilds[reel][i] = ZALVETIA.Machines.Shared.Utils.Load(resourceFactory, WildSceneName, sceneVersion);
                }
            }
            return wilds;
        }

        protected virtual IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, GameComponent[][] wilds,
            GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new AdvancedWildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes,
                nameConvention ?? new WildNameConvention());
        }
    }
}
