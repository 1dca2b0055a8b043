/*
 * Declares a disposable factory that builds and destroys lobby game icons keyed by game subtype
 * id. It adds, removes and updates overlays for jackpots, jackpot missions, challenges and special
 * icons. Icon creation can opt into batching. AddMachineIconsAssetsIds registers the subtypes
 * whose assets are needed, and LoadBatch and LoadFeaturedBatch form the batch-loading path. The
 * locked animation is shown for a given icon, index and level, and is hidden with no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.LobbyService.Games;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    public interface IGameIconFactory : IDisposable
    {
        /// <summary>
        /// GetMachineIcon and CreateIcon both default to a normal icon type without batching;
        /// CreateIcon also adds overlays unless addOverlays is false.
        /// </summary>
        ILobbyIconUiControl GetMachineIcon(int gameSubTypeId, LobbyIconType iconType = LobbyIconType.Normal, bool withBatching = false);

        ILobbyIconUiControl CreateIcon(int gameSubTypeId, GameIconLocation gameIconLocation, bool forceLocked, bool addOverlays = true, LobbyIconType iconType = LobbyIconType.Normal, bool withBatching = false);

        ILobbyIconUiControl CreateComingSoonIcon(LobbyIconType iconType = LobbyIconType.Normal);

        void DestroyIcon(ILobbyIconUiControl iconItem);

        void ShowLockedAnimation(ILobbyIconUiControl iconItem, int gameIndex, int level);

        void HideLockedAnimation();

        void AddJackpotIconOverlay(int gameSubTypeId);

        void AddJackpotMissionIconOverlay(int gameSubTypeId);

        void RemoveJackpotIconOverlay(int gameSubTypeId);

        void RemoveJackpotMissionIconOverlay(int gameSubTypeId);

        /// <summary>
        /// poolString arrives already formatted as text, so the factory receives no numeric pool
        /// value.
        /// </summary>
        void UpdateJackpotIconOverlay(int gameSubTypeId, string poolString);

        void AddChallengeIconOverlay(int gameSubTypeId, ChallengeType type);

        /// <summary>
        /// Only the special overlay call returns a Task, so callers await it to observe its
        /// completion or failure.
        /// </summary>
        Task AddSpecialIconOverlayAsync(int gameSubTypeId, IconOverlay iconOverlay);

        void RemoveChallengeIconOverlay(int gameSubTypeId);

        void LoadBatch();

        void AddMachineIconsAssetsIds(IEnumerable<GameSubType> gameSubTypes);

        void LoadFeaturedMachineIcon(ContainerNode holder, long assetId);

        void LoadFeaturedBatch();
    }
}
