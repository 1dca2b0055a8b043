/*
 * Downloads lobby icon images one at a time for buttons. DownloadMachineIcon builds the URL from
 * the configured path, queues the request, shows the button's loader and starts the queue.
 * ProcessDownloadQueue drains the queue in order and awaits each load; a flag keeps a single loop
 * running, so items queued during an await are handled by the loop already in progress. A
 * successful load removes the placeholder and the loader, while a failed one leaves both in place.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Config;
using Slots.Common.Images;
using XLog;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// One queued request. SkipDownload is set by SkipIconDownloading and makes the loop drop the
    /// item without loading it.
    /// </summary>
    class IconDownloadItem
    {
        public ButtonNode Button;
        public int GameSubTypeId;
        public string Url;
        public bool SkipDownload;
    }

    public class GameIconLoadingController : System.IDisposable
	{
		private readonly LoadImageHelper _loadImageHelper;
		private readonly string _iconDownloadUrl;
		private readonly long _iconDownloadUrlCid;

	    private readonly Queue<IconDownloadItem> _iconDownloadingQueue = new Queue<IconDownloadItem>();
	    private bool _isQueueProcessing;

		private const string ShowState = "show";
		private const string DefaultIconHolderName = "DefaultSpr";
		private const string LoadedIconHolderName = "IconSpr";
		private const string LoaderHolderName = "Loader";

        private static readonly Logger Log = LogManager.Default.GetLogger("GameIconLoadingController");

        public GameIconLoadingController(LoadImageHelper loadImageHelper, DynamicConfig dynamicConfig)
	    {
	        _loadImageHelper = loadImageHelper;
	        _loadImageHelper.Tag = "GameIconLoadingController";

	        // resources_base_url is preferred, and base_path is read only when that value is
	        // missing.
	        string baseUrl = dynamicConfig.GetValueSafe<string>("servers:resources_base_url") ??
	                         dynamicConfig.GetValue<string>("servers:base_path");
	        string iconPath = dynamicConfig.GetValueSafe<string>("download_lobby_icons:icons_path");

	        _iconDownloadUrl = baseUrl + iconPath;
	        // Cache id that fills the first placeholder of the icon URL.
	        _iconDownloadUrlCid = dynamicConfig.GetValueSafe<long>("download_lobby_icons_cids:icons_cid");

	        Log.Info($"Initialized with path: {_iconDownloadUrl} and cache id: {_iconDownloadUrlCid}");
	    }

        public void DownloadMachineIcon(ButtonNode button, int gameSubTypeId)
	    {
            // The configured URL is a format string: {0} receives the cache id and {1} the game
            // sub-type id.
            string iconImageUrl = string.Format(_iconDownloadUrl, _iconDownloadUrlCid, gameSubTypeId);
            EnqueueIconToDownload(button, gameSubTypeId, iconImageUrl);
	        StartIconLoadingAnimation(button);
            ProcessDownloadQueue();
	    }

	    /// <summary>
	    /// Affects only items still waiting in the queue; a download that has already been dequeued
	    /// keeps running.
	    /// </summary>
	    public void SkipIconDownloading(ButtonNode icon)
	    {
	        var iconDownloadItem = _iconDownloadingQueue.FirstOrDefault(x => x.Button == icon);
	        if (iconDownloadItem != null)
	        {
	            iconDownloadItem.SkipDownload = true;
	        }
	    }

	    private void EnqueueIconToDownload(ButtonNode button, int gameSubTypeId, string url)
        {
            _iconDownloadingQueue.Enqueue(new IconDownloadItem { Button = button, GameSubTypeId = gameSubTypeId, Url = url });
	    }

        /// <summary>
        /// The flag makes repeat calls return at once while a loop is draining the queue. Because
        /// the method is async void, callers continue without waiting for any download.
        /// </summary>
        private async void ProcessDownloadQueue()
	    {
	        if (_isQueueProcessing)
	        {
	            return;
	        }

            _isQueueProcessing = true;
	        while (_iconDownloadingQueue.Count > 0)
            {
                IconDownloadItem item = _iconDownloadingQueue.Dequeue();
                if (item.SkipDownload)
	            {
	                continue;
	            }
                Log.Info("Start downloading icon for machine #" + item.GameSubTypeId);

	            ContainerNode iconHolder = item.Button.FindById<ContainerNode>(LoadedIconHolderName);
                // Each load is awaited before the next item is dequeued, so downloads run strictly
                // one after another.
                bool downloadingResult = await _loadImageHelper.LoadImageAsync(iconHolder, item.Url);
                if (downloadingResult)
                {
                    StopIconLoadingAnimation(item.Button);
                }
                Log.Info((downloadingResult ? "Icon has been downloaded #" : "Unable to download icon #") + item.GameSubTypeId);
            }
            _isQueueProcessing = false;
	    }

        private void StartIconLoadingAnimation(ButtonNode button)
	    {
	        var loader = button.FindById<ContainerNode>(LoaderHolderName);
            loader.PostStateMachineEvent(ShowState);
	    }

        /// <summary>
        /// The button can be disposed while its download is in flight, so the check keeps a
        /// finished load from touching a disposed node.
        /// </summary>
        private void StopIconLoadingAnimation(ButtonNode button)
	    {
	        if (button.IsDisposed)
	        {
	            return;
	        }
	        var defaultIcon = button.FindById<ContainerNode>(DefaultIconHolderName);
	        var loader = button.FindById<ContainerNode>(LoaderHolderName);
            (defaultIcon.Parent as ContainerNode)?.RemoveChild(defaultIcon, ComponentRemoveMode.Dispose);
            (loader.Parent as ContainerNode)?.RemoveChild(loader, ComponentRemoveMode.Dispose);
        }

	    public void Unload()
	    {
	        _loadImageHelper.Unload();
	    }

	    public void Dispose()
	    {
	        _loadImageHelper.Dispose();
	    }
	}
}
