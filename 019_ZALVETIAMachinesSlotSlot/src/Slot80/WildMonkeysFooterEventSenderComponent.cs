/*
 * Footer event sender that replaces the base Stop-state win handler with one that adjusts the
 * reported win before sending a Win message with the free-spin count.
 */
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysFooterEventSenderComponent: FooterEventSenderComponent
    {
        GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _gameScene;

        public override void Load(LoadContext context)
        {
            // Null when the game scene is not this GraphicsSlotGame type.
            _gameScene = context.GameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>;
            base.Load(context);
        }

        protected override void SubscribeWinAmount()
        {
            base.SubscribeWinAmount();
            // The base handler is removed right after the base subscribes it, so only the adjusted
            // handler runs on Stop.
            GameStateMachine.Stop.ParamedEntered -= SendWinMessage;
            GameStateMachine.Stop.ParamedEntered += SendWinMessageWithRandomEventMultiplier;
        }

        protected override void UnSubscribeWinAmount()
        {
            base.UnSubscribeWinAmount();
            GameStateMachine.Stop.ParamedEntered -= SendWinMessageWithRandomEventMultiplier;
        }

        private void SendWinMessageWithRandomEventMultiplier(SpinResponse current, SpinResponse previous)
        {
            // Example: a win of 300 with multiplier 3 is reported as 100. Without a multiplier, a
            // silly monkey free-spin response during free spins reports 0, and any other response
            // reports WinAmount unchanged.
            var win = current.RandomEventMultiplier > 0
                ? current.WinAmount / current.RandomEventMultiplier
                : (current.freeSpinModeId == WildMonkeysConstants.SILLY_MONKEY_FREESPINS_ID && _gameScene.SlotStateListener.IsFreeSpins)
                    ? 0
                    : current.WinAmount;
            MachineEnvironment.EventAggregator.SendMessageAsync(new Win(win, current.FreeSpinsAmount));
        }
    }
}
