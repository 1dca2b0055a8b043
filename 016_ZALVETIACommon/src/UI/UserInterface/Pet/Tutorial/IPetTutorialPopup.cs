/*
 * Pet tutorial popup that returns Evtero.Unit and starts through ITutorialPopup.
 * CreateTutorialPages takes the end timestamp and an optional page list that defaults to null.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;
using Slots.Common.StagesBase;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Tutorial
{
    public interface IPetTutorialPopup: IPopupV3<Evtero.Unit>, ITutorialPopup<Evtero.Unit>
    {
        void CreateTutorialPages(long endFeatureDateTs, IList<AbstractNode> pages = null);
    }
}
