/*
 * Combines the screen, view context, scene item and scene object holder contracts, and adds a
 * shown event and a method that marks the popup as shown.
 */
using System;
using JetBrains.Annotations;
using Slots.Common.Navigation;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UserInterface.Popups
{
    public interface IPopup : IScreen, IViewContext, ISceneItem, ISceneObjectHolder
    {
        event Action Showed;

        void SetShown();
    }
}
