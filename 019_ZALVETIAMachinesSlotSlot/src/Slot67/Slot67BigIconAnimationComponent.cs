using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
    /// <summary>
    /// The base of machine 67's big icon animations. The special icons are the machine's wilds; a subclass finds their
    /// blocks on a spin's view (FindBigIcons), and BuildSpecialObjects loads for each block the scene its path names
    /// (BuildScenePath) and puts it over the block, on a holder that stands at the reels' top left corner. A new spin
    /// takes the last spin's scenes away.
    /// </summary>
    internal abstract class Slot67BigIconAnimationComponent : EnvironmentComponent, IRunnerComponent
    {
        protected readonly string _scenePathPattern;
        protected readonly List<int> _specialIcons = new List<int>();

        protected ResponseWrapper _responseWrapper;
        protected BaseReelsGame _reelsGame;
        protected GameComponent _gameScene;
        protected GameComponent _scene;

        /// <summary>The holder of the big icons' scenes, at the reels' top left corner.</summary>
        protected ContainerNode _bigIconAnimationPosition;

        protected Vector2D _iconSize;

        private readonly List<ControlNode> _specialObjects = new List<ControlNode>();

        protected Slot67BigIconAnimationComponent(string scenePathPattern)
        {
            _scenePathPattern = scenePathPattern;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _reelsGame = context.ReelsGame;
            _gameScene = context.GameScene;
            _scene = context.Scene;
        }

        public override void ProcessEnvironment()
        {
            _iconSize = MachineEnvironment.ReelEngine.ReelConfig.SymbolSize;
        }

        public override void Initialize()
        {
            base.Initialize();
            _specialIcons.AddRange(MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex));
            _bigIconAnimationPosition = new ContainerNode(_scene.Game);
            MachineEnvironment.IconRenderObject.GameComponent.AddChild(_bigIconAnimationPosition);
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
        }

        public override void Deinitialize()
        {
            if (_reelsGame?.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            ClearSpecialObjects();
            _bigIconAnimationPosition?.RemoveFromParentAndDispose();
            _bigIconAnimationPosition = null;
            base.Deinitialize();
        }

        public abstract void Run(Awaiter<bool> awaiter = null);

        /// <summary>The scene file of a block's animation.</summary>
        protected abstract string BuildScenePath(BigIconData data);

        /// <summary>The blocks of special icons on the view that the animation plays over.</summary>
        protected abstract void FindBigIcons(List<List<int>> viewReels, List<WinLineResult> winLines);

        /// <summary>The last spin's scenes taken away.</summary>
        protected virtual void OnSpin()
        {
            ClearSpecialObjects();
        }

        /// <summary>
        /// Each block's scene loaded and put on the holder at the block's first reel and row; added to
        /// <paramref name="objects"/> in the order of <paramref name="data"/>.
        /// </summary>
        protected void BuildSpecialObjects(List<BigIconData> data, List<ControlNode> objects)
        {
            ClearSpecialObjects();
            foreach (var iconData in data)
            {
                var sceneObject = (ControlNode)Shared.Utils.Load(MachineEnvironment.ResourceFactory, BuildScenePath(iconData),
                    MachineEnvironment.SlotParams.SceneVersion);
                sceneObject.TransformModel.Position = new Vector2D(iconData.Line * _iconSize.X, iconData.Reel * _iconSize.Y);
                _bigIconAnimationPosition.AddChild(sceneObject);
                sceneObject.GetStateMachine().Start();
                _specialObjects.Add(sceneObject);
                objects.Add(sceneObject);
            }
        }

        private void ClearSpecialObjects()
        {
            _specialObjects.ForEach(sceneObject => sceneObject.RemoveFromParentAndDispose());
            _specialObjects.Clear();
        }
    }
}
