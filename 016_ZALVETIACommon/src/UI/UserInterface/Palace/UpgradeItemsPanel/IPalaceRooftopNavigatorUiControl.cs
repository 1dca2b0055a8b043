/*
 * Contract for a rooftop navigation control. It raises NavigationClicked, lets the caller toggle
 * the button, and stores a PalaceRooftopNavigationState that can be set and read back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Palace.UpgradeItemsPanel
{
    public interface IPalaceRooftopNavigatorUiControl
    {
        event Action NavigationClicked;
        bool NavigationButtonEnabled { get; set; }

        void SetRooftopNavigationState(PalaceRooftopNavigationState state);
        PalaceRooftopNavigationState GetRooftopNavigationState();
        Task TryHideRooftopNavigationAsync(CancellationToken token);
    }


    /// <summary>
    /// Hidden is 0, so a default-initialized value reads as Hidden; the other states follow as 1 to
    /// 3.
    /// </summary>
    public enum PalaceRooftopNavigationState
    {
        Hidden,
        Closed,
        Completed,
        Active
    }
}
