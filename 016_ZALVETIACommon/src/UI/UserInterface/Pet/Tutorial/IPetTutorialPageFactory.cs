/*
 * Async tutorial page factory that also holds a settable end-feature timestamp as a long and
 * accepts a list of page asset nodes.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Tutorial
{
    public interface IPetTutorialPageFactory : ITutorialPageFactoryAsync
    {
        long EndFeatureDateTs { get; set; }
        void SetPagesAssets(IList<AbstractNode> pagesAssets);
    }
}
