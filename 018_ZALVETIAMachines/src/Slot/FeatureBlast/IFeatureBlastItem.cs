using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.FeatureBlast
{
    /// <summary>
    /// The feature blast panel's view: its logo and blast button (heard through their events), the container's
    /// start, active and inactive looks and the button's up and disabled looks.
    /// </summary>
    public interface IFeatureBlastItem : IFeatureBlastTooltipItem
    {
        event Action LogoClicked;

        event Action ButtonClicked;

        /// <summary>Raised once the container's start animation has played.</summary>
        event Action StartActionDone;

        AbstractNode Root { get; }

        void Load();

        void FeatureBlastContainer_Start();

        void FeatureBlastContainer_Active();

        void FeatureBlastContainer_Inactive();

        void FeatureBlastButton_Up();

        void FeatureBlastButton_Disable();
    }
}
