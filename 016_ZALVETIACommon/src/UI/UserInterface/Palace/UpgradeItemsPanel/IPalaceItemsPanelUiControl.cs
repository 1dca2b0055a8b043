/*
 * Contract for a palace items panel view. It exposes the close and build-all buttons and lets a
 * caller insert and remove layout items. Showing, hiding and item-state changes are awaitable
 * tasks that take a cancellation token. BlockPanel and UnblockPanel form a pair, and the type
 * extends IDisposable, so its owner must dispose it.
 */
using Slots.Common.Screen;
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.Palace.UpgradeItemsPanel
{
    public interface IPalaceItemsPanelUiControl : IDisposable
    {
        bool ItemsHolderActive
        {
            get;
        }
        event Action OnItemsActiveChanged;
        ButtonNode ClosePanelButton
        {
            get;
        }
        ButtonNode BuildAllButton
        {
            get;
        }
        bool PanelIsOpened 
        {
            get;
        }
        void InsertItem(LayoutElementUiControl item);
        void RemoveItem(LayoutElementUiControl item);

        Task ShowPanelAsync(CancellationToken token);
        Task HidePanelAsync(CancellationToken token);
        Task ShowItemsInProgressState(CancellationToken token);
        Task ShowItemsCompletedState(CancellationToken token);
        Task ShowBuildAllButtonAsync(CancellationToken token);
        Task HideBuildAllButtonAsync(CancellationToken token);

        void BlockPanel();
        void UnblockPanel();

        /// <summary>
        /// The glow and explosion effects take an item count, not item references.
        /// </summary>
        void SetItemGlow(int itemsCount);
        void SetItemExplosion(int itemsCount);

    }
}
