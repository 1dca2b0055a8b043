/*
 * Declares a disposable lobby collectibles button that raises a click event and accepts a new-item
 * count, a countdown, a lock level, a badge and a background.
 */
using System;

namespace ZALVETIA.Common.UserInterface.Lobby.Items
{
    public interface ILobbyCollectiblesButton : IDisposable
    {
        event Action Clicked;

        int NewItemsCount { set; }

        TimeSpan Countdown { set; }

        int LockLevel { set; }

        void SetBadge(LobbyCollectiblesButtonBadge badge);

        void OnClickLockedButton();

        void SetBackground(LobbyCollectiblesButtonBackground background);

    }
}
