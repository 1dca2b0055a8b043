/*
 * Pet main-menu button contract that exposes only a Clicked event.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Scene.V3.Widgets;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Pet.MainMenu
{
    public interface IPetMainMenuButton
    {
        event Action Clicked;
    }
}
