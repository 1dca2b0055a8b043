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
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (!MagicShowUtils.Create().IsRunCloning || current.WinLines == null || current.WinLines.Count == 0)
            {
                base.SendWinMessage(current, previous);
            }
        }
    }
}
