/*
 * An abstract tooltip for an upgrade button, generic over a UiControl package type. Show and Hide
 * only forward to the abstract SetTooltipShownState and SetTooltipHideState hooks, so derived
 * classes define every visual change. PackageHolders can be set only from derived classes.
 */
using System.Collections.Generic;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.UpgradeButton.Odyssey
{
    public abstract class UpgradeButtonTooltipUiControlBase<TPackageControl> : UiControl
        where TPackageControl : UiControl
    {
        public List<ContainerNode> PackageHolders { get; protected set; }

        protected UpgradeButtonTooltipUiControlBase(ContainerNode root)
            : base(root)
        {

        }

        public void Show()
        {
            SetTooltipShownState();
        }

        public void Hide()
        {
            SetTooltipHideState();
        }

        protected abstract void SetTooltipShownState();

        protected abstract void SetTooltipHideState();
    }
}
