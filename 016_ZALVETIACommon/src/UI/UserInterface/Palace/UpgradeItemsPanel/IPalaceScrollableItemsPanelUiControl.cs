/*
 * Combines the items panel and rooftop navigator contracts into one scrollable panel. It adds
 * content, size-template and scroll-area nodes, previous, next and scroll-position events, and a
 * separate enable switch for each arrow.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Palace.UpgradeItemsPanel
{
    /// <summary>
    /// IDisposable also comes through IPalaceItemsPanelUiControl, so one Dispose covers both.
    /// </summary>
    public interface IPalaceScrollableItemsPanelUiControl : IPalaceItemsPanelUiControl, IDisposable, IPalaceRooftopNavigatorUiControl
    {
        ControlNode ContentHolder { get; }
        ControlNode ItemsSizeTemplate { get; }

        ScrollAreaNode ContentScrollNode { get; }
        
        event Action OnScrollToNextItemClicked;
        event Action OnScrollToPreviousItemClicked;

        event Action OnDisplayedContentPositionChanged;

        void PlayAdditionalEffectOnItemsScoll();

        void SetPreviousItemEnabled(bool enabled);
        void SetNextItemEnabled(bool enabled);
    }
}
