/*
 * Keeps lobby icon controls for each game sub-type id and keeps their overlays in step with
 * download, jackpot, challenge and purchase updates. CreateIcon builds a control through
 * GetMachineIcon and CreateIconControl, applies overlays from the game info and the current
 * DownloadingState, then registers it in _iconsMap and in the reverse map _iconsGameSubTypeIdMap;
 * DestroyIcon undoes both. Download events arrive through the event aggregator and, apart from
 * progress, are moved to the game thread before they change the per-id DownloadingState. Icons
 * created later read that state, so they start out matching icons that already exist. The listener
 * is registered in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ContentSystem;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using RemoteResources;
using Slots.Common;
using Slots.Common.API.Model;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Config;
using Slots.Common.Events;
using Slots.Common.Images;
using Slots.Common.RemoteResource.Machines;
using Slots.Common.RemoteResource.Machines.Model;
using Slots.Common.Screen;
using Slots.Common.Utils;
using SceneObject = Evtero.Scene.V3.AbstractNode;
using ILobbyIconUiControl = ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems.ILobbyIconUiControl;
using ILobbyLockOverlayUiControl = ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems.ILobbyLockOverlayUiControl;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items.TallMachineIcons;
using XLog;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    public class GameIconFactory : IGameIconFactory,
        IDisposable,
        IListener<MachineDownloadStartEvent>, 
        IListener<MachineDownloadProgressEvent>,
        IListener<MachineDownloadFinishEvent>,
        IListener<MachineDownloadResetEvent>,
        IListener<MachineDownloadShowIconEvent>,
        IListener<MachineDownloadHideIconEvent>,
        IListener<MachinePurchasedEvent>
    {
        /// <summary>
        /// Every icon registered by CreateIcon for a game sub-type id, in creation order. Lists are
        /// created lazily by GetIcons and are emptied by DestroyIcon but never removed.
        /// </summary>
        private readonly Dictionary<int, List<IconWithLocation>> _iconsMap = new Dictionary<int, List<IconWithLocation>>();
        /// <summary>
        /// Reverse lookup that lets DestroyIcon find an icon's id from the control alone.
        /// </summary>
        private readonly Dictionary<ILobbyIconUiControl, int> _iconsGameSubTypeIdMap = new Dictionary<ILobbyIconUiControl, int>();
        /// <summary>
        /// Download flags, progress and bars for each id. Entries are created lazily by
        /// GetDownloadingState and cleared all at once by a reset event.
        /// </summary>
        private readonly Dictionary<int, DownloadingState> _downloadingStates = new Dictionary<int, DownloadingState>();
        private readonly IPluginsManager _pluginsManager;
        private readonly SoundManager _soundManager;
        private readonly IDispatcher _dispatcher;
        private readonly RemoteResourceBundleRepository<int, RemoteMachineResource> _remoteResourceBundleRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly GameIconRemoteController _remoteController;
        private readonly IUiControlFactory _uiControlFactory;
        private readonly IGameIconUiControlFactory _gameIconUiControlFactory;
        private readonly IContentProvider _contentProvider;
        /// <summary>
        /// One lock overlay, created from the first icon passed to ShowLockedAnimation and reused
        /// for every later icon until Dispose.
        /// </summary>
        private ILobbyLockOverlayUiControl _lockOverlayUiControl;

        public GameIconFactory(IPluginsManager pluginsManager,
            SoundManager soundManager,
            IDispatcher dispatcher,
            RemoteResourceBundleRepository<int, RemoteMachineResource> remoteResourceBundleRepository,
            IEventAggregator eventAggregator,
            GameIconRemoteController remoteController,
            IUiControlFactory uiControlFactory,
            IGameIconUiControlFactory gameIconUiControlFactory,
            IContentProvider contentProvider)
        {
            _pluginsManager = pluginsManager;
            _soundManager = soundManager;
            _dispatcher = dispatcher;
            _remoteResourceBundleRepository = remoteResourceBundleRepository;
            _eventAggregator = eventAggregator;
            _remoteController = remoteController;
            _uiControlFactory = uiControlFactory;
            this._gameIconUiControlFactory = gameIconUiControlFactory;
            this._contentProvider = contentProvider;
            // From here until Dispose removes it, this instance receives all the machine download
            // and purchase events it implements.
            _eventAggregator.AddListener(this);
        }

        private ILobbyLockOverlayUiControl InitIconOverlayFactories(ILobbyIconUiControl iconItem)
        {
            return iconItem.CreateLockTitleOverlay();
        }

        /// <summary>
        /// The current progress is read from the resource repository, so a bar created partway
        /// through a download starts at the real value instead of zero.
        /// </summary>
        private void CreateProgressBar(ILobbyIconUiControl iconItem, DownloadingState state, int gameSubTypeId)
        {
            iconItem.CreateProgressBar(state, _remoteResourceBundleRepository.GetProgress(gameSubTypeId));
        }
        /// <summary>
        /// Get-or-create: an unknown id gets an empty list that is stored, so callers can iterate
        /// or append without null checks. Even read-only callers such as AddJackpotIconOverlay
        /// leave an entry behind.
        /// </summary>
        private List<IconWithLocation> GetIcons(int gameSubTypeId)
        {
            List<IconWithLocation> list;
            if (_iconsMap.TryGetValue(gameSubTypeId, out list))
            {
                return list;
            }
            list = new List<IconWithLocation>();
            _iconsMap[gameSubTypeId] = list;
            return list;
        }
        /// <summary>
        /// Same get-or-create pattern as GetIcons. A new state starts with Downloading and ShowIcon
        /// false and an empty ProgressBars list.
        /// </summary>
        private DownloadingState GetDownloadingState(int gameSubTypeId)
        {
            DownloadingState state;
            if (_downloadingStates.TryGetValue(gameSubTypeId, out state))
            {
                return state;
            }
            state = new DownloadingState
            {
                ProgressBars = new List<ProgressBarEntity>()
            };
            _downloadingStates[gameSubTypeId] = state;
            return state;
        }
        public void StartDownloading(int[] gameSubTypeIds)
        {
            foreach (int gameSubTypeId in gameSubTypeIds)
            {
                StartDownloading(gameSubTypeId);
            }
        }
        /// <summary>
        /// A second start for an id that is already downloading returns early. The flag is set
        /// before the lock check, so locked games still count as downloading for CreateIcon and
        /// FinishDownloading, but their icons get no bars.
        /// </summary>
        public void StartDownloading(int gameSubTypeId)
        {
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            if (state.Downloading)
            {
                return;
            }
            state.Downloading = true;
            if (_pluginsManager.IsLocked(gameSubTypeId))
            {
                return;
            }
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                CreateProgressBar(iconWithLocation.IconItem, state, gameSubTypeId);
            }
        }
        public void FinishDownloading(int[] gameSubTypeIds)
        {
            foreach (int gameSubTypeId in gameSubTypeIds)
            {
                FinishDownloading(gameSubTypeId);
            }
        }
        /// <summary>
        /// Does nothing unless Downloading is set, so an unmatched finish is ignored. It disposes
        /// the children of every bar container and empties the list, while the state entry and its
        /// Progress value remain.
        /// </summary>
        public void FinishDownloading(int gameSubTypeId)
        {
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            if (!state.Downloading)
            {
                return;
            }
            state.Downloading = false;
            foreach (ProgressBarEntity progressBarEntity in state.ProgressBars)
            {
                progressBarEntity.Container.RemoveAllChildren(ComponentRemoveMode.Dispose);
            }
            state.ProgressBars.Clear();
        }
        private void AddDownloadIconOverlay(int[] gameSubTypeIds)
        {
            foreach (int gameSubTypeId in gameSubTypeIds)
            {
                AddDownloadIconOverlay(gameSubTypeId);
            }
        }
        /// <summary>
        /// Skipped while a download is running or bars exist, so the download badge and the
        /// progress bars are never added together. ShowIcon is set first, which makes repeat calls
        /// no-ops. Force-locked icons never get the badge.
        /// </summary>
        private void AddDownloadIconOverlay(int gameSubTypeId)
        {
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            if (state.ShowIcon || state.Downloading || state.ProgressBars.Any())
            {
                return;
            }
            state.ShowIcon = true;
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                if (iconWithLocation.ForceLocked)
                {
                    continue;
                }
                iconWithLocation.IconItem.AddOverlay(IconOverlay.DownloadIcon);
            }
        }
        private void RemoveDownloadIconOverlay(int[] gameSubTypeIds)
        {
            foreach (int gameSubTypeId in gameSubTypeIds)
            {
                RemoveDownloadIconOverlay(gameSubTypeId);
            }
        }
        /// <summary>
        /// Mirror of AddDownloadIconOverlay. It only acts when ShowIcon is set, and it skips
        /// force-locked icons, which never received the badge.
        /// </summary>
        private void RemoveDownloadIconOverlay(int gameSubTypeId)
        {
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            if (state.ShowIcon == false)
            {
                return;
            }
            state.ShowIcon = false;
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                if (iconWithLocation.ForceLocked)
                {
                    continue;
                }
                iconWithLocation.IconItem.RemoveOverlay(IconOverlay.DownloadIcon);
            }
        }
        /// <summary>
        /// Only the X scale changes, so progress works as a horizontal width factor. For example,
        /// 0.25 draws the bar at a quarter of its width while its Y scale stays as it was.
        /// </summary>
        private void SetProgress(SceneObject bar, float progress)
        {
            bar.TransformModel.Scale = new Vector2D(progress, bar.TransformModel.Scale.Y);
        }
        /// <summary>
        /// Progress is stored even when no bars exist yet, then pushed to every bar currently
        /// listed in the state.
        /// </summary>
        public void SetProgress(int gameSubTypeId, float progress)
        {
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            state.Progress = progress;
            foreach (ProgressBarEntity progressBarEntity in state.ProgressBars)
            {
                SetProgress(progressBarEntity.Bar, progress);
            }
        }
        /// <summary>
        /// Built for id 0 and never registered in _iconsMap, so download, jackpot and purchase
        /// updates never reach this icon.
        /// </summary>
        public ILobbyIconUiControl CreateComingSoonIcon(LobbyIconType iconType = LobbyIconType.Normal)
        {
            var icon = GetMachineIcon(0, iconType);
            icon.AddOverlay(IconOverlay.Comingsoon);
            icon.RemoveOverlay(IconOverlay.DownloadIcon);
            icon.Button.Clicked += OnGameClicked;
            return icon;
        }
        /// <summary>
        /// The template type chooses the concrete control class, and any type not listed falls back
        /// to LobbyIconUiControl. Load runs before SetButton attaches the game control.
        /// </summary>
        private ILobbyIconUiControl CreateIconControl(LobbyIconTemplateType templateType, GameIconUiControl control, long gameSubTypeId)
        {
            BaseLobbyIconUiControl iconControl;
            switch (templateType)
            {
                case LobbyIconTemplateType.Big:
                    iconControl = _uiControlFactory.CreateAndInitialize<LobbyBigIconUiControl>();
                    break;
                
                case LobbyIconTemplateType.Inline:
                    iconControl = _uiControlFactory.CreateAndInitialize<LobbyInlineRoomIconUiControl>();
                    break;
                case LobbyIconTemplateType.Tall:
                    iconControl = _uiControlFactory.CreateAndInitialize<TallIconLobbyIconUiControl>();
                    break;
                default:
                    iconControl = _uiControlFactory.CreateAndInitialize<LobbyIconUiControl>();
                    break;
            }

            iconControl.Load();
            iconControl.SetButton(control);
            return iconControl;
        }
        public void AddJackpotIconOverlay(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.AddJackpotOverlay();
            }
        }

        public void AddJackpotMissionIconOverlay(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.AddJackpotMissionOverlay();
            }
        }

        public void RemoveJackpotIconOverlay(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.RemoveJackpotOverlay();
            }
        }

        public void RemoveJackpotMissionIconOverlay(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.RemoveJackpotMissionIconOverlay();
            }
        }

        public void UpdateJackpotIconOverlay(int gameSubTypeId, string poolString)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.JackpotUpdate(poolString);
            }
        }

        public void AddChallengeIconOverlay(int gameSubTypeId, ChallengeType type)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.AddChallengeOverlay(type);
            }
        }

        /// <summary>
        /// Starts the badge load on every registered icon at once and returns a single task that
        /// completes when all of them have. With no icons the task is already complete.
        /// </summary>
        public Task AddSpecialIconOverlayAsync(int gameSubTypeId, IconOverlay iconOverlay)
        {
            var icons = GetIcons(gameSubTypeId);
            var badgeIconsTasks = new List<Task>();

            foreach (var iconWithLocation in icons)
            {
                badgeIconsTasks.Add(iconWithLocation.IconItem.AddCollectiblesBadgeOverlay(iconOverlay));
            }

            return Task.WhenAll(badgeIconsTasks);
        }

        public void RemoveChallengeIconOverlay(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                iconWithLocation.IconItem.RemoveOverlay(IconOverlay.Challenge);
            }
        }

        public void LoadBatch()
        {
            _remoteController.LoadMachineIconsBatch();
        }

        public void LoadFeaturedMachineIcon(ContainerNode holder, long assetId)
        {
            _remoteController.LoadFeaturedMachineIcon(holder, assetId);
        }

        public void LoadFeaturedBatch()
        {
             _remoteController.LoadFeaturedMachineIconsBatch();
        }

        /// <summary>
        /// An assetId of 0 counts as no remote asset, so that sub-type is not handed to the remote
        /// controller.
        /// </summary>
        public void AddMachineIconsAssetsIds(IEnumerable<GameSubType> gameSubTypes)
        {
            foreach (GameSubType gameSubType in gameSubTypes)
            {
                if (gameSubType.assetId != 0L)
                {
                    _remoteController.AddMachineIconAssetId(gameSubType.gameSubTypeId, gameSubType.assetId);
                }
            }
        }
        /// <summary>
        /// For non-tall types, the local factory is tried first, keyed by the icon type string and
        /// the id, then the remote controller; if both give nothing, the result is null. Tall icons
        /// skip the lookup entirely, so CreateIconControl receives a null control.
        /// </summary>
        public ILobbyIconUiControl GetMachineIcon(int gameSubTypeId, LobbyIconType iconType, bool withBatching = false)
        {
            GameIconUiControl control = null;

            if (iconType != LobbyIconType.Tall)
            {
	            control = (_gameIconUiControlFactory.TryCreateAndInitialize<GameIconUiControl>(iconType.String(), gameSubTypeId) ??
	                       _remoteController.GetMachineIcon(gameSubTypeId, withBatching));
	            if (control == null)
	            {
		            return null;
	            }
			}
	        

            var iconTemplateType = LobbyIconTemplateAttribute.GetTemplateType(iconType);
            return CreateIconControl(iconTemplateType, control, gameSubTypeId);
        }

        /// <summary>
        /// Returns null, and registers nothing, when the game info is unknown or no control can be
        /// built. Steps run in this order: overlays from the game flags, the click sound, overlays
        /// from the download state, then registration.
        /// </summary>
        public ILobbyIconUiControl CreateIcon(int gameSubTypeId,
            GameIconLocation gameIconLocation,
            bool forceLocked,
            bool addOverlays = true,
            LobbyIconType iconType = LobbyIconType.Normal,
            bool withBatching = false)
        {
            GameSubType gameInfo = _pluginsManager.GetGameInfo(gameSubTypeId);
            if (gameInfo == null)
            {
                return null;
            }
            ILobbyIconUiControl iconItem = GetMachineIcon(gameSubTypeId, iconType,withBatching);
            if (iconItem == null)
            {
                return null;
            }
            if (addOverlays)
            {
                AddIconOverlays(iconItem, gameInfo, forceLocked);
            }
            iconItem.Button.Clicked += OnGameClicked;
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            // A bar is only added to a new icon while a download is in progress and the game is
            // unlocked, which is the same rule StartDownloading uses.
            if (addOverlays && (state.Downloading && _pluginsManager.IsLocked(gameSubTypeId) == false))
            {
                CreateProgressBar(iconItem, state, gameSubTypeId);
            }
            // Carries the current ShowIcon state over to the new icon, leaving out force-locked
            // and locked games.
            if (addOverlays && state.ShowIcon && !forceLocked && _pluginsManager.IsLocked(gameSubTypeId) == false)
            {
                iconItem.AddOverlay(IconOverlay.DownloadIcon);
            }
            List<IconWithLocation> iconsWithLocation = GetIcons(gameSubTypeId);
            // The indexer overwrites any earlier entry for the same control instead of throwing.
            _iconsGameSubTypeIdMap[iconItem] = gameSubTypeId;
            iconsWithLocation.Add(new IconWithLocation
            {
                IconItem = iconItem,
                Location = gameIconLocation,
                ForceLocked = forceLocked,
                IconType = iconType
            });
            return iconItem;
        }
        /// <summary>
        /// Controls that were never registered are ignored. The progress bar entry at the same list
        /// index as the icon is removed when that index exists, then the node is detached and
        /// disposed.
        /// </summary>
        public void DestroyIcon(ILobbyIconUiControl iconItem)
        {
            int gameSubTypeId;
            if (_iconsGameSubTypeIdMap.TryGetValue(iconItem, out gameSubTypeId) == false)
            {
                return;
            }
            _iconsGameSubTypeIdMap.Remove(iconItem);
            List<IconWithLocation> icons = GetIcons(gameSubTypeId);
            IconWithLocation icon = icons.Find(i => i.IconItem == iconItem);
            int index = icons.IndexOf(icon);
            icons.RemoveAt(index);
            DownloadingState state = GetDownloadingState(gameSubTypeId);
            if (index < state.ProgressBars.Count)
            {
                state.ProgressBars.RemoveAt(index);
            }
            iconItem.Node.RemoveFromParentAndDispose();
        }
        /// <summary>
        /// gameIndex is used as the key into the icon map, so the icon must have been registered
        /// under that id or nothing is shown. The level text is formatted with the invariant
        /// culture, for example 7 becomes "7".
        /// </summary>
        public void ShowLockedAnimation(ILobbyIconUiControl iconItem, int gameIndex, int level)
        {
            if (this._lockOverlayUiControl == null)
            {
                this._lockOverlayUiControl = InitIconOverlayFactories(iconItem);
            }
            GetIcons(gameIndex).FirstOrDefault(i => i.IconItem == iconItem)
                ?.IconItem.AddLockAnimation(_lockOverlayUiControl, level.ToString(CultureInfo.InvariantCulture));
        }
        public void HideLockedAnimation()
        {
            this._lockOverlayUiControl?.Hide();
        }

        /// <summary>
        /// Releases the shared lock overlay, stops receiving events and disposes the remote
        /// controller.
        /// </summary>
        public void Dispose()
        {
            _lockOverlayUiControl?.Dispose();
            _eventAggregator.RemoveListener(this);
            _remoteController.Dispose();
        }

        /// <summary>
        /// Overlays come from the game's flags. An upcoming game is made golden, marked coming
        /// soon, loses the download badge, and gets neither the Featured nor the lock overlay. The
        /// lock overlay shows levelTypeId as invariant text.
        /// </summary>
        private void AddIconOverlays(ILobbyIconUiControl iconItem, GameSubType gameInfo, bool forceLocked)
        {
            if (gameInfo.newGame)
            {
                iconItem.AddOverlay(IconOverlay.New);
            }
            if (gameInfo.maintenanceMode)
            {
                iconItem.AddOverlay(IconOverlay.Maintenance);
            }
            if (gameInfo.featureGame && gameInfo.upcomming == false)
            {
                iconItem.AddOverlay(IconOverlay.Featured);
            }
            if (gameInfo.vipEnabled)
            {
                iconItem.AddOverlay(IconOverlay.Elite);
            }
            if (gameInfo.additionalFeatureEnabled)
            {
                iconItem.AddOverlay(IconOverlay.Puzzle);
            }
            if (gameInfo.upcomming)
            {
                iconItem.MakeGolden();
                iconItem.AddOverlay(IconOverlay.Comingsoon);
                iconItem.RemoveOverlay(IconOverlay.DownloadIcon);
            }
            if ((_pluginsManager.IsLocked(gameInfo) || forceLocked) && !gameInfo.upcomming)
            {
                iconItem.AddLockOverlay(gameInfo.levelTypeId.ToString(CultureInfo.InvariantCulture));
            }
        }
        private void OnGameClicked()
        {
            _soundManager.PlayButtonClick();
        }
        /// <summary>
        /// After a purchase, only the PayToUnlock overlay is removed; force-locked icons are left
        /// as they are.
        /// </summary>
        private void UpdatePurchasedMachine(int gameSubTypeId)
        {
            foreach (IconWithLocation iconWithLocation in GetIcons(gameSubTypeId))
            {
                if (iconWithLocation.ForceLocked)
                {
                    continue;
                }
                iconWithLocation.IconItem.RemoveOverlay(IconOverlay.PayToUnlock);
            }
        }

        #region Events
        /// <summary>
        /// Start, finish, reset, badge and purchase handlers all hand their work to the game thread
        /// through the dispatcher.
        /// </summary>
        public void Handle(MachineDownloadStartEvent message)
        {
            _dispatcher.ToGameThreadAsync(() => StartDownloading(message.GameIds));
        }
        /// <summary>
        /// Progress is applied right away on the thread that raised the event, without the
        /// dispatcher, and the reported value is narrowed to float.
        /// </summary>
        public void Handle(MachineDownloadProgressEvent message)
        {
            SetProgress(message.GameId, (float) message.Progress);
        }
        public void Handle(MachineDownloadFinishEvent message)
        {
            _dispatcher.ToGameThreadAsync(() => FinishDownloading(message.GameIds));
        }
        public void Handle(MachineDownloadResetEvent message)
        {
            // Removes existing bars, then drops all states without touching badges; later calls
            // recreate empty states lazily.
            _dispatcher.ToGameThreadAsync(() =>
            {
                foreach (DownloadingState state in _downloadingStates.Values)
                {
                    foreach (ProgressBarEntity progressBarEntity in state.ProgressBars)
                    {
                        progressBarEntity.Container.RemoveAllChildren(ComponentRemoveMode.Dispose);
                    }
                }
                _downloadingStates.Clear();
            });
        }
        public void Handle(MachineDownloadShowIconEvent message)
        {
            _dispatcher.ToGameThreadAsync(() => AddDownloadIconOverlay(message.GameIds));
        }
        public void Handle(MachineDownloadHideIconEvent message)
        {
            _dispatcher.ToGameThreadAsync(() => RemoveDownloadIconOverlay(message.GameIds));
        }
        public void Handle(MachinePurchasedEvent message)
        {
            _dispatcher.ToGameThreadAsync(() => UpdatePurchasedMachine(message.GameSubTypeId));
        }

        #endregion
    }
    /// <summary>
    /// Registration record that pairs a control with the options it was created with. ForceLocked
    /// makes the badge and purchase updates skip the icon.
    /// </summary>
    class IconWithLocation
    {
        public ILobbyIconUiControl IconItem;
        public GameIconLocation Location;
        public bool ForceLocked;
        public LobbyIconType IconType;
    }
}
