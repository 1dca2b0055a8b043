/*
 * Declares a disposable lobby button with an image, a machine id, and background and badge
 * holders; ILobbySceneItemsFactory hands these out.
 */
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items.GeneralBigButtonItem
{
    public interface IFeatureLobbyButtonWithImageItem : IFeatureLobbyButton, IDisposable
    {
        void InitializeData(string imageUrl);
        void SetMachineId(long id);
        ContainerNode BackgroundHolder { get; }
        ContainerNode SpecialIconBadgeHolder { get; }
    }
}
