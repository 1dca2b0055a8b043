using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// The reel engines of a multi-engine slot: each engine's icons drawn in its own holders (the engine's
    /// convention's names with its index), its engine made from its reels config, icon model and enumerator
    /// (the slot's where the machine makes none of its own), all kept in the environment's
    /// <see cref="MultiEngineMachineEnvironment.MultiReelEngines"/>; the first is the slot's engine until a
    /// default engine component picks another. The engines the reels game does not update are updated on the
    /// frame's pulse. It is the slot's <see cref="IMultiReelEngine"/> (the machines' modules resolve it so).
    /// </summary>
    public class MultiEngineReelEngineComponent : ReelEngineComponentBase, IMultiReelEngine, IMultiEngineIconEnumerators, IMultiEngineIconRenderObjects
    {
        private readonly List<IReelsIconsObject> _iconRenderObjects = new List<IReelsIconsObject>();
        private readonly List<IReelsIconsObject> _animIconRenderObjects = new List<IReelsIconsObject>();

        public MultiEngineReelEngineComponent(bool allowSecondWildPerEngine = false) : base(false)
        {
            AllowSecondWildPerEngine = allowSecondWildPerEngine;
        }

        /// <summary>Whether each engine may show a wild of its own beside the slot's.</summary>
        protected bool AllowSecondWildPerEngine { get; }

        protected Game Game => MachineEnvironment.Game;

        public List<ZALVETIA.Machines.Core.ReelEngine> ReelEngines => Engines?.ReelEngines;

        public IReadOnlyList<IIconEnumerator> IconEnumerators => (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiIconEnumerators;

        public IReadOnlyList<IReelsIconsObject> IconRenderObjects => _iconRenderObjects;

        public IReadOnlyList<IReelsIconsObject> AnimIconRenderObjects => _animIconRenderObjects;

        private MultiReelEngines Engines => (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiReelEngines;

        public int GetActiveEngineIndex()
        {
            return Engines?.ActiveEngineIndex ?? 0;
        }

        /// <summary>The engines other than the slot's (which the reels game updates).</summary>
        public void Update(GameTime gameTime)
        {
            var engines = Engines;
            if (engines == null)
                return;
            foreach (var engine in engines.ReelEngines)
            {
                if (engine != MachineEnvironment.ReelEngine)
                    engine.Update(gameTime);
            }
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _iconRenderObjects.Clear();
            _animIconRenderObjects.Clear();
            for (var i = 0; i < environment.EnginesCount; i++)
            {
                var convention = environment.MultiSlotParams.Params[i].ResourceConvention;
                _iconRenderObjects.Add(CreateRenderObject(scene, string.Format(convention.IconsHolderName, i)));
                _animIconRenderObjects.Add(CreateRenderObject(scene, string.Format(convention.AnimIconHolderName, i)));
            }
        }

        protected override ReelEngine CreateReelEngine()
        {
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            if (environment.MultiIconEnumerators == null)
            {
                environment.MultiIconEnumerators = new ReadOnlyCollection<IIconEnumerator>(environment.MultiSlotParams.CreateIconEnumerators());
                // No icon enumerator component laid the engines out on the start (as 417's and 424's do): each engine whose
                // place the start's view holds shows its part of it (the reels game lays the view on the slot's enumerator
                // only as it starts, after the engines have drawn their cells).
                MultiEngineIconEnumeratorComponent.SetInitialReels(environment, MachineEnvironment.ResponseWrapper?.REStartGameResponse?.InitialReels);
            }
            var engines = new List<ZALVETIA.Machines.Core.ReelEngine>(environment.EnginesCount);
            for (var i = 0; i < environment.EnginesCount; i++)
            {
                engines.Add(CreateReelEngine(i, environment));
            }

            environment.MultiReelEngines = new MultiReelEngines(engines);
            Game.FramePulse.FramePulsate += OnPulsate;
            return engines[0];
        }

        /// <summary>Each engine was initialized as it was made (the first, the environment's, too): none is again.</summary>
        protected override ReelEngine InitializeEngine(ReelEngine engine) => engine;

        /// <summary>
        /// An engine made and initialized from its parts (the machines' core engine, as the MAAS machines make theirs), then
        /// playing (active: the engines' actions are made for the active ones; a machine's switcher rests some), as 424's is.
        /// </summary>
        protected virtual ZALVETIA.Machines.Core.ReelEngine CreateReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            // As the slot's enumerator: the engine lays its cells out over its reels' strips of the start response (row by
            // row: each row cut to the engine's reels; an engine whose reels lie past the start's field, as 409's double
            // re-spin grid's right half, takes the field's rows as they are).
            var strips = MachineEnvironment.ResponseWrapper?.REStartGameResponse?.SpinedReels;
            if (strips != null)
            {
                var bounds = environment.MultiSlotParams.ReelMappings[index].Bounds;
                var cut = strips.Select(row => row.Skip(bounds.X).Take(bounds.Width).ToList()).ToList();
                environment.MultiIconEnumerators[index].SetSpinedReels(cut.Any(row => row.Count > 0) ? cut : strips);
            }
            var engine = NewReelEngine(index, environment);
            engine.Initialize();
            engine.Active = true;
            return engine;
        }

        /// <summary>An engine of the index from its parts, not yet initialized: the machines' core engine.</summary>
        protected virtual ZALVETIA.Machines.Core.ReelEngine NewReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            return new ZALVETIA.Machines.Core.ReelEngine(Game, _iconRenderObjects[index], _animIconRenderObjects[index],
                environment.MultiIconModels?[index] ?? environment.IconModel, environment.MultiReelsConfigs[index],
                environment.MultiIconEnumerators[index], FixFirstLineShift);
        }

        private IReelsIconsObject CreateRenderObject(GameComponent scene, string holderName)
        {
            var holder = scene.BfSearch<GameComponent>(holderName) ?? scene;
            var start = holder.BfSearch<GameComponent>(DefaultGraphicsSlotParams.SlotStartName);
            if (MachineEnvironment.SlotParams.SceneVersion == SceneVersion.V3)
            {
                var node = new IconsNode(Game);
                if (start is AbstractNode startNode)
                    node.TransformModel.Position = startNode.TransformModel.Position;
                holder.AddChild(node);
                return node;
            }

            var sceneObject = new IconsSceneObject(Game);
            if (start is SceneObject startObject)
                sceneObject.TransformModel.Position = startObject.TransformModel.Position;
            holder.AddChild(sceneObject);
            return sceneObject;
        }

        private void OnPulsate(float dt)
        {
            Update(new GameTime(Game.GameTime.FrameId, Game.TotalTime, TimeSpan.FromMilliseconds(dt)));
        }

        public override void Dispose()
        {
            if (MachineEnvironment is MultiEngineMachineEnvironment environment && environment.MultiReelEngines != null)
            {
                Game.FramePulse.FramePulsate -= OnPulsate;
                var engines = environment.MultiReelEngines;
                environment.MultiReelEngines = null;
                engines.Dispose();
                // The first engine is the base's to dispose.
                for (var i = 1; i < engines.ReelEngines.Count; i++)
                    engines.ReelEngines[i].Dispose();
            }

            base.Dispose();
        }
    }
}
