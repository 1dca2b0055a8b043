using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using XLog;
using static ZALVETIA.Machines.Slot.Components.Praise.PraiseEvents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components.Praise
{
    /// <summary>
    /// The praise (the audience's applause) of a machine whose scenes are of the newer version: on each
    /// ShowPraiseEvent, the package's praise scene is loaded, hosted over the game scene, played through its
    /// animation state and let go; the event's sender waits until then.
    /// </summary>
    public class PraiseComponent : SlotComponent, IListener<ShowPraiseEvent>
    {
        /// <summary>The praise's scene in the machine's package (invented: no file names it).</summary>
        public const string AnimationSceneName = "slot/praise.object";

        /// <summary>The praise scene's animation state, as the start animation's is named.</summary>
        public const string AnimationStateName = "anim";

        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(PraiseComponent));

        private GameComponent _gameScene;

        /// <summary>The praise's scene (set while it plays).</summary>
        protected AbstractNode Animation { get; private set; }

        /// <summary>The praise hosted in the game scene.</summary>
        protected SceneObject2Node AnimationAdapter { get; private set; }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameScene = context.GameScene;
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unload(LoadContext context)
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            ReleaseAnimation();
            _gameScene = null;
            base.Unload(context);
        }

        public async void Handle(ShowPraiseEvent message)
        {
            message.AddRef();
            try
            {
                CreateAnimation();
                await PlayAnimationAsync();
            }
            catch (Exception exception)
            {
                Log.Error("The praise failed", exception);
            }
            finally
            {
                ReleaseAnimation();
                message.Release();
            }
        }

        /// <summary>Loads the praise scene and hosts it over the game scene.</summary>
        protected virtual void CreateAnimation()
        {
            Animation = LoadContext.ResourceFactory.Load<AbstractNode>(AnimationSceneName);
            AnimationAdapter = new SceneObject2Node(Game, Animation);
            _gameScene.AddChild(AnimationAdapter);
        }

        /// <summary>Plays the animation state; done when its action is.</summary>
        protected virtual Task PlayAnimationAsync()
        {
            return Animation.PostStateMachineEventAsync(AnimationStateName);
        }

        private void ReleaseAnimation()
        {
            if (AnimationAdapter == null)
            {
                return;
            }
            _gameScene?.RemoveChild(AnimationAdapter);
            AnimationAdapter = null;
            Animation = null;
        }
    }
}
