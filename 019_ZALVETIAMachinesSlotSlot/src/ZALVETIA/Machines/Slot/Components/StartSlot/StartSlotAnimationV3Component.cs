using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using XLog;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components.StartSlot
{
    /// <summary>
    /// The start animation of a machine whose scenes are of the newer version: once the slot has started, the
    /// package's start scene is loaded, hosted over the game scene, played through its animation state and let go.
    /// </summary>
    public class StartSlotAnimationV3Component : SlotComponent
    {
        /// <summary>The start animation's scene in the machine's package.</summary>
        public const string AnimationSceneName = "slot/start_slot.object";

        /// <summary>The animation's node in a start scene whose root is a plain container.</summary>
        public const string AnimationNodeName = "start_slot";

        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(StartSlotAnimationV3Component));

        private readonly string _animStateName;
        private GameComponent _gameScene;

        public StartSlotAnimationV3Component(string animStateName = "anim")
        {
            _animStateName = animStateName;
        }

        /// <summary>The start animation's scene (set while it plays).</summary>
        protected ControlNode Animation { get; private set; }

        /// <summary>The start animation hosted in the game scene.</summary>
        protected SceneObject2Node AnimationV2Adapter { get; private set; }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameScene = context.GameScene;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (IsEnable())
            {
                PlayAsync();
            }
        }

        public override void Unload(LoadContext context)
        {
            ReleaseAnimation();
            _gameScene = null;
            base.Unload(context);
        }

        /// <summary>Whether the animation plays: the start response has restored the slot.</summary>
        protected virtual bool IsEnable()
        {
            return StartGameResponse != null;
        }

        /// <summary>Loads the start scene (the animation: the scene, or its start_slot node) and hosts it over the game scene.</summary>
        protected virtual Task CreateAnimationAsync()
        {
            var scene = LoadContext.ResourceFactory.Load<AbstractNode>(AnimationSceneName);
            Animation = scene as ControlNode ?? scene.BfSearch<ControlNode>(AnimationNodeName);
            AnimationV2Adapter = new SceneObject2Node(Game, scene);
            _gameScene.AddChild(AnimationV2Adapter);
            return Task.CompletedTask;
        }

        /// <summary>Plays the animation state; done when its action is.</summary>
        protected virtual Task PlayAnimationAsync()
        {
            return Animation.PostStateMachineEventAsync(_animStateName);
        }

        private async void PlayAsync()
        {
            try
            {
                await CreateAnimationAsync();
                await PlayAnimationAsync();
            }
            catch (Exception exception)
            {
                Log.Error("The start animation failed", exception);
            }
            finally
            {
                ReleaseAnimation();
            }
        }

        private void ReleaseAnimation()
        {
            if (AnimationV2Adapter == null)
            {
                return;
            }
            // Removed from the game scene and disposed with its scene.
            _gameScene?.RemoveChild(AnimationV2Adapter);
            AnimationV2Adapter = null;
            Animation = null;
        }
    }
}
