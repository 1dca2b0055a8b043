/*
 * Start-of-slot animation, placed at the world position of "start_animation_placeholder" with iPad
 * scaling and draw order 2. Playing it also starts a one-shot 3000 ms timer that sends
 * ShowPraiseEvent and waits for it. The play task ends only when both the base animation and that
 * praise event are done. The animation is disabled when the start response needs a cloning respin.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Components.Praise.PraiseEvents;
using ZALVETIA.Machines.Slot.Components.StartSlot;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.StartSlot
{
    internal class MagicShowStartSlotAnimationComponent : StartSlotAnimationV3Component
    {
        private const int StartApplauseDelay = 3000;
        private const int AnimationDrawOrder = 2;

        private GameComponent _slotScene;
        private GameTimer _applauseTimer;
        private TaskCompletionSource<Unit> _applauseCompletionSource;

        public MagicShowStartSlotAnimationComponent() : base("on")
        { }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotScene = context.Scene;
        }

        public override void Unload(LoadContext context)
        {
            // Stopping the timer keeps the praise from starting after unload.
            _applauseTimer?.Stop();
            base.Unload(context);
        }
        
        protected override async Task CreateAnimationAsync()
        {
            await base.CreateAnimationAsync();
            // Runs after the base has created Animation, which SetupAnimation then positions.
            SetupAnimation();
        }
        
        private void SetupAnimation()
        {
            var position = _slotScene.BfSearch<ControlNode>("start_animation_placeholder").TransformModel.WorldTransform.Position;

            Utils.AddIpadScale(Animation.TransformModel);
            Animation.TransformModel.Position = position;
            AnimationV2Adapter.DrawOrder = AnimationDrawOrder;
        }
        
        protected override Task PlayAnimationAsync()
        {
            // Each play gets a fresh completion source, so it waits for its own praise.
            _applauseCompletionSource = new TaskCompletionSource<Unit>();
            _applauseTimer = new GameTimer(StartApplauseDelay, GameTimer.TimerMode.Oneshot);
            _applauseTimer.Elapsed += StartApplause;
            _applauseTimer.Start();
            return Task.WhenAll(base.PlayAnimationAsync(), _applauseCompletionSource.Task);
        }
        
        private async void StartApplause()
        {
            // Unhooks itself so the handler runs only once per timer.
            _applauseTimer.Elapsed -= StartApplause;
            var event1 = new ShowPraiseEvent();
            MachineEnvironment.EventAggregator.SendMessageAsync(event1);
            await (AwaitEvent)event1;
            // Completes the second task that the play waits on, once the praise event has been
            // awaited.
            _applauseCompletionSource.SetResult(Unit.Nothing);
        }

        protected override bool IsEnable()
        {
            // Returns false when reel 2 of the start response holds icon 15, which is the case
            // that InitGame sends to respin recovery.
            return base.IsEnable() && !MagicShowUtils.IsNeedRunCloning(StartGameResponse);
        }
    }
}
