/*
 * Extends the Slot355 mystery icon provider with integer getters for regular, coin, scat, dimmed
 * regular and extra-respin icons, plus placeholders for coin, scat, blank and extra-respin.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels
{
    public interface ISlot417MultiEngineMysteryIconProvider : ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels.ISlot355MultiEngineMysteryIconProvider
    {
        int GetRegularIcon();
        int GetCoinIcon();
        int GetScatIcon();
        int GetDimmedRegularIcon();
        int GetExtraRespinIcon();
        int GetCoinIconPlaceholder();
        int GetScatIconPlaceholder();
        int GetBlankIconPlaceholder();
        int GetExtraRespinIconPlaceholder();
    }
}
