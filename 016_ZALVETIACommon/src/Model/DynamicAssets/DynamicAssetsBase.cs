using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Newtonsoft.Json;
using Slots.Common.API;
using Slots.Common.Models;
using Evtero.Scene.V3;
using Evtero.Ext;

namespace ZALVETIA.Common.Model.DynamicAssets
{
    /// <summary>
    /// The server-configured assets of one screen: PreloadAsync fetches the values of every name
    /// the screen lists (GetAllAssetNames); images, texts and settings are then read by name.
    /// </summary>
    public abstract class DynamicAssetsBase
    {
        private readonly Game _game;
        private readonly IDynamicAssetsService _assetsService;
        private IDictionary<string, string> _values = new Dictionary<string, string>();

        protected DynamicAssetsBase(Game game, IDynamicAssetsService assetsService)
        {
            _game = game;
            _assetsService = assetsService;
        }

        /// <summary>
        /// The names of the assets the screen uses.
        /// </summary>
        protected abstract string[] GetAllAssetNames();

        public async Task PreloadAsync(int assetsId)
        {
            IDictionary<string, string> values = await _assetsService.GetAssetsAsync(assetsId, GetAllAssetNames());
            _values = values ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// A new node showing the image the asset names (it is downloaded as the node is made);
        /// null where the asset is not configured.
        /// </summary>
        protected WebImageNode GetAssetV3(string name)
        {
            string url = GetTextAsset(name);
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            return new WebImageNode(_game, _assetsService.ImageLoader, true) { Url = url };
        }

        /// <summary>
        /// The asset's text; null where it is not configured.
        /// </summary>
        protected string GetTextAsset(string name)
        {
            return _values.TryGetValue(name, out string value) ? value : null;
        }

        /// <summary>
        /// The asset's value read as JSON into T; T's default where it is not configured.
        /// </summary>
        protected Task<T> GetObjectAssetAsync<T>(string name)
        {
            string value = GetTextAsset(name);
            return Task.FromResult(string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value));
        }

        /// <summary>
        /// The asset's image as the holder's only child; an asset that is not configured (null)
        /// leaves the holder as the scene lays it out.
        /// </summary>
        public void SetSingleChild(AbstractNode asset, ContainerNode holder)
        {
            if (asset == null || holder == null)
            {
                return;
            }
            holder.SetSingleChild(asset);
        }
    }
}
