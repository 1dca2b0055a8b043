using System;
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons
{
    /// <summary>
    /// A tooltip that shows a reward's benefits: one holder for each benefit's content, shown for
    /// as many benefits as there are, hidden again on a touch.
    /// </summary>
    public interface IBenefitTooltipUiControl
    {
        IList<ContainerNode> TooltipHolders { get; }

        bool IsVisible { get; }

        event Action HideTriggered;

        void ShowTooltip(int benefitsCount);

        void HideTooltip();
    }
}
