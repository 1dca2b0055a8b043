namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>The mystery icon's placeholder on the spinning reels and the icon it shows now.</summary>
    public interface ISlot355MultiEngineMysteryIconProvider
    {
        int GetMysteryIcon();

        int GetMysteryIconPlaceholder();
    }
}
