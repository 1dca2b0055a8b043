using System;
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UserInterface.GameIconFactory;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory
{
    /// <summary>
    /// The icons of machines that have a remote icon (an asset id in the games info): each is the
    /// default icon, whose picture the loading controller downloads; batched icons and the featured
    /// machines' icons wait for their batch's load.
    /// </summary>
    public class GameIconRemoteController : IDisposable
    {
        private readonly IUiControlFactory _uiControlFactory;
        private readonly GameIconLoadingController _loadingController;
        private readonly Dictionary<int, long> _assetIds = new Dictionary<int, long>();
        private readonly List<KeyValuePair<GameIconUiControl, int>> _batch = new List<KeyValuePair<GameIconUiControl, int>>();
        private readonly List<KeyValuePair<GameIconUiControl, int>> _featuredBatch = new List<KeyValuePair<GameIconUiControl, int>>();

        public GameIconRemoteController(IUiControlFactory uiControlFactory, GameIconLoadingController loadingController)
        {
            _uiControlFactory = uiControlFactory;
            _loadingController = loadingController;
        }

        public void AddMachineIconAssetId(int gameSubTypeId, long assetId)
        {
            _assetIds[gameSubTypeId] = assetId;
        }

        /// <summary>
        /// Null for a machine with no remote icon.
        /// </summary>
        public GameIconUiControl GetMachineIcon(int gameSubTypeId, bool withBatching)
        {
            if (!_assetIds.ContainsKey(gameSubTypeId))
            {
                return null;
            }
            var icon = CreateDefaultIcon();
            if (withBatching)
            {
                _batch.Add(new KeyValuePair<GameIconUiControl, int>(icon, gameSubTypeId));
            }
            else
            {
                _loadingController.DownloadMachineIcon(icon.Button, gameSubTypeId);
            }
            return icon;
        }

        public void LoadMachineIconsBatch()
        {
            Load(_batch);
        }

        /// <summary>
        /// The featured machine's icon (the machine of the asset id) goes into the holder; its
        /// picture comes with the featured batch. Nothing is shown for an asset id no machine has.
        /// </summary>
        public void LoadFeaturedMachineIcon(ContainerNode holder, long assetId)
        {
            foreach (var pair in _assetIds)
            {
                if (pair.Value == assetId)
                {
                    var icon = CreateDefaultIcon();
                    holder.AddChild(icon);
                    _featuredBatch.Add(new KeyValuePair<GameIconUiControl, int>(icon, pair.Key));
                    return;
                }
            }
        }

        public void LoadFeaturedMachineIconsBatch()
        {
            Load(_featuredBatch);
        }

        private GameIconUiControl CreateDefaultIcon()
        {
            return _uiControlFactory.CreateAndInitialize<GameIconUiControl>(LobbyIconType.Normal.String(), string.Empty);
        }

        private void Load(List<KeyValuePair<GameIconUiControl, int>> batch)
        {
            foreach (var pair in batch)
            {
                _loadingController.DownloadMachineIcon(pair.Key.Button, pair.Value);
            }
            batch.Clear();
        }

        public void Dispose()
        {
            _batch.Clear();
            _featuredBatch.Clear();
            _loadingController.Dispose();
        }
    }
}
