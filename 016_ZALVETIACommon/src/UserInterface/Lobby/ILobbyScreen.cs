/*
 * Declares the lobby screen contract. It is initialized asynchronously with a scene items factory
 * and optional jackpot sticker controller and special banners, then driven each frame through
 * Update. Callers switch rooms, scroll, change music and update contests. The screen reports game
 * taps and long taps, each with a subtype id and icon location, along with room, challenge,
 * contest and back requests, through events. Downloads are tracked for arrays of subtype ids, from
 * start through per-game progress to finish, with icon overlays added and removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Rooms;
using ZALVETIA.Common.UI.Model.Rooms;
using ZALVETIA.Common.UI.UserInterface.Jackpot;
using ZALVETIA.Common.UI.UserInterface.Lobby;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Contests;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.API.Model.Rooms;

namespace ZALVETIA.Common.UserInterface.Lobby
{
    public interface ILobbyScreen : IBackgroundSound
    {
        void AddDownloadIconOverlay(int[] gameSubTypeIds);

        void ClearContests();

        void DisplayLevelLimitationForGoldenRoom(int i);

        /// <summary>
        /// Entering and exiting rooms use transitions by default; passing false switches without
        /// them.
        /// </summary>
        void EnterToRoom(RoomName roomName, bool usingTransitions = true);

        void ExitFromRoom(bool usingTransitions = true);

        bool FeaturedMachineSupported { get; }

        bool TallIconSupported { get; }

        bool EliteMachineSupported { get; }

        void FinishDownloading(int[] gameSubTypeIds);

        event Action<int, GameIconLocation> GameClicked;

        event Action<int, GameIconLocation> GameLongTap;

        event Action GoldenRoomClicked;

        event Action<RoomName> XmasRoomClicked;

        event Action<RoomName> OpenNewXmasRoomClicked;

        event Action<RoomName> OpenOldXmasRoomClicked;

        event Action OpenXmasChallengeCenterClicked;

        event Action CurrentRoomChanged;

        event Action OpenContestItem;

        event Action OpenInfinityChallengeMap;

        /// <summary>
        /// Init returns a Task, so callers await it. The jackpot controller and banner list may be
        /// omitted and then default to null.
        /// </summary>
        Task Init(ILobbySceneItemsFactory lobbySceneItemsFactory, IJackpotStickerIconsController jackpotIconsStickerController = null, IList<AbstractNode> specialBanners = null);

        RoomName CurrentRoom { get; }

        /// <summary>
        /// OnBackRequested is a Func event returning bool. With several handlers attached, a plain
        /// invoke yields only the last handler's result.
        /// </summary>
        event Func<bool> OnBackRequested;

        void RemoveDownloadIconOverlay(int[] gameSubTypeIds);

        void Reset();
 
        float ScrollOffset { get; set; }

        void ScrollToContests(bool withAnimation);

        void SetProgress(int gameSubTypeId, float progress);

        void StartDownloading(int[] gameSubTypeIds);

        void Update(GameTime time);

        /// <summary>
        /// Contest updates are asynchronous and take the full contest list together with the
        /// standalone flag.
        /// </summary>
        Task UpdateContestsAsync(List<ContestUserListResponse> contests, bool isStandalone);

        ContainerNode JackpotWinnersBgHolder { get; }

        ContainerNode McaHolder { get; }

        ContainerNode AdvertisingHolder { get; }

        IRoomsManager RoomsManager { get; }

        LobbyRoom GetRoomByRoomName(RoomName roomName);

        /// <summary>
        /// ScrollToGame takes both the subtype and the room name to locate the game.
        /// </summary>
        void ScrollToGame(GameSubType gameSubType, RoomName roomName);

        void ChangeMusic(SoundNode music);
    }
}
