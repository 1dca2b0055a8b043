/*
 * Disposable purchase benefit that switches between small and big icon sizes and returns its
 * container node.
 */
using Evtero.Scene.V3;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Popups.PurchaseSuccessfulPopup
{
    public interface IPurchaseBenefit : IDisposable
    {
        void SizeStatesContainer_SmallIcon();
        void SizeStatesContainer_BigIcon();

        ContainerNode ExtractContainer();
    }
}
