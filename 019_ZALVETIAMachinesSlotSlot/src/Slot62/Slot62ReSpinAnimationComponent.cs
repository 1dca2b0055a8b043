/*
 * Plays a one-off animation when re-spins start and holds the re-spins' awaiter until it finishes.
 * Handle takes a reference on the awaiter and starts a new feature holder, and OnAnimDone or
 * Unload releases that reference.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using Slots.Common;
using ReSpins = ReelsEngine.EventArgs.ReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot62
{
    /// <summary>
    /// Machine 62's re-spins' start: the re-spin animation (its scene <c>respinAnim/respinAnim.object</c> and its state
    /// "show", invented as 86's feature animations are named) played over the reels, the re-spins waiting for its end.
    /// </summary>
    internal class Slot62ReSpinAnimationComponent : FeatureAnimComponent, IListener<ReSpins.Start>
    {
        private const string ReSpinScenePath = "respinAnim/respinAnim.object";
        private const string ShowState = "show";

        private Awaiter _awaiter;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unload(LoadContext context)
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            ReleaseAwaiter();
            base.Unload(context);
        }

        /// <summary>
        /// Any awaiter from an earlier start is released first and the old holder disposed, so a
        /// repeated Start neither keeps the previous round waiting nor leaves two animations
        /// running.
        /// </summary>
        public void Handle(ReSpins.Start message)
        {
            ReleaseAwaiter();
            _awaiter = message.Awaiter;
            _awaiter?.AddRef();
            _featureHolder?.Dispose();
            _featureHolder = new SlotFeatureHolder(ReSpinScenePath, _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            _featureHolder.OnAnimDone += OnAnimDone;
            _featureHolder.Start(_iconRendererObject.GetTransformModel().Position, ShowState);
        }

        protected override void OnAnimDone(GameComponent holder)
        {
            base.OnAnimDone(holder);
            ReleaseAwaiter();
        }

        private void ReleaseAwaiter()
        {
            // Clearing the field after Release makes a second call do nothing, so OnAnimDone
            // followed by Unload releases the reference only once.
            _awaiter?.Release();
            _awaiter = null;
        }
    }
}
