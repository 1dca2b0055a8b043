/*
 * Extends the lobby icon contract with disposal and a background container node that is marked
 * never null.
 */
using System;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems
{
    public interface ILobbyIconUiControlWithImageItem : ILobbyIconUiControl, IDisposable
    {
        [NotNull]
        ContainerNode BackgroundHolder { get; }
    }
}
