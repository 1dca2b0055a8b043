/*
 * Downloads an image by address, reads it into a sprite frame sheet through the game's image
 * provider, and, when asked, caches sheets by address. The lock guards only the cache lookup and
 * the store, never the download. So two loads of one address may run at once, and the later one to
 * finish drops its own sheet for the cached one. The cache holds its own reference on each sheet,
 * which Dispose gives back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Media;
using Evtero.Sprite;
using Evtero.Utils;

namespace Slots.Common.Models
{
    /// <summary>
    /// Downloads images from the web and makes sprite frame sheets of them (through the game's image
    /// provider). Sheets are cached by address; a failed download gives null.
    /// </summary>
    public class WebImageLoader : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly Game _game;
        private readonly Dictionary<string, SpriteFrameSheet> _cache = new Dictionary<string, SpriteFrameSheet>();
        private readonly object _sync = new object();

        public WebImageLoader(Game game)
        {
            _game = game;
        }

        public Task<SpriteFrameSheet> LoadAsSpriteFrameSheet(string url)
        {
            // Uses the cache and cannot be canceled.
            return LoadAsSpriteFrameSheet(url, true, CancellationToken.None);
        }

        public async Task<SpriteFrameSheet> LoadAsSpriteFrameSheet(string url, bool useCache, CancellationToken token)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (useCache)
            {
                lock (_sync)
                {
                    if (_cache.TryGetValue(url, out SpriteFrameSheet cached))
                    {
                        return cached;
                    }
                }
            }
            SpriteFrameSheet sheet;
            try
            {
                byte[] data = await Http.GetByteArrayAsync(url, token);
                using (var stream = new MemoryStream(data))
                {
                    IImageProvider provider = _game.MediaProviders.GetProvider<IImageProvider>();
                    sheet = await SpriteFrameSheetReader.ReadTextureAsync(stream, provider, _game.Platform, url);
                }
            }
            catch (HttpRequestException)
            {
                // A failed request gives null, just as an empty address does.
                return null;
            }
            if (sheet != null && useCache)
            {
                lock (_sync)
                {
                    // Checks again under the lock, because another load of the same address may
                    // have stored a sheet during this download; keeping the first one means every
                    // caller gets the same cached sheet.
                    if (_cache.TryGetValue(url, out SpriteFrameSheet other))
                    {
                        sheet.Dispose();
                        return other;
                    }
                    // This is the cache's own reference, balanced by Release in Dispose.
                    sheet.AddReference();
                    _cache[url] = sheet;
                }
            }
            return sheet;
        }

        /// <summary>
        /// Gives back the cached sheets; nodes that still show one keep it.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                foreach (SpriteFrameSheet sheet in _cache.Values)
                {
                    sheet.Release();
                }
                _cache.Clear();
            }
        }
    }
}
