using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    /// <summary>
    /// Machine 83's footer sender: a winning spin whose cloning icon stopped on the magician's reel tells no win as it
    /// stops; the magician's show tells the re-spin's whole win (the spin's and the clones') as it ends.
    /// </summary>
    internal class MagicShowFooterEventSenderComponent : FooterEventSenderComponent
    {
        /// <summary>A game restored after the magician's re-spin: the start's balance holds its win, which the show tells again.</summary>
        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine is Respin.MagicShowGameStateMachine<SpinResponse> magicShow)
            {
                magicShow.RespinRecovery.ParamedEntered += TakeOutRecoveredWin;
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine is Respin.MagicShowGameStateMachine<SpinResponse> magicShow)
            {
                magicShow.RespinRecovery.ParamedEntered -= TakeOutRecoveredWin;
            }
            base.Unsubscribe();
        }

        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (!MagicShowUtils.Create().IsRunCloning || current.WinLines == null || current.WinLines.Count == 0)
            {
                base.SendWinMessage(current, previous);
            }
        }
    }
}
