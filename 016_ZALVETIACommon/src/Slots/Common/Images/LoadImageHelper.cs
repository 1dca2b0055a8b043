using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Sprite;
using Slots.Common.Models;

namespace Slots.Common.Images
{
    /// <summary>
    /// Loads images from the web into holders.
    /// </summary>
    public interface ILoadImageHelper : IDisposable
    {
        Task<bool> LoadImageAsync(ContainerNode holder, string url, bool fitToHolder = false, CancellationToken token = default);
    }

    /// <summary>
    /// Loads an image from the web and shows it in a holder: the holder gets a node with the image,
    /// scaled to the holder's size where asked. Keeps the nodes it made, so that Unload takes them
    /// all away again.
    /// </summary>
    public class LoadImageHelper : ILoadImageHelper
    {
        private readonly WebImageLoader _loader;
        private readonly List<SpriteReferenceNode> _images = new List<SpriteReferenceNode>();
        private bool _disposed;

        public LoadImageHelper(WebImageLoader loader)
        {
            _loader = loader;
        }

        /// <summary>
        /// Names the helper's owner in the log.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// True once the image shows in the holder; false where it could not be loaded, the token
        /// was cancelled or the helper disposed meanwhile.
        /// </summary>
        public async Task<bool> LoadImageAsync(ContainerNode holder, string url, bool fitToHolder = false, CancellationToken token = default)
        {
            if (_disposed || holder == null || string.IsNullOrEmpty(url))
            {
                return false;
            }
            SpriteFrameSheet sheet = await _loader.LoadAsSpriteFrameSheet(url, true, token);
            if (sheet == null || token.IsCancellationRequested || _disposed || holder.IsDisposed)
            {
                return false;
            }
            var shown = new TaskCompletionSource<bool>();
            holder.Game.Platform.GameThreadEnvironment.MarshalAsync(() =>
            {
                if (token.IsCancellationRequested || _disposed || holder.IsDisposed)
                {
                    shown.SetResult(false);
                    return;
                }
                var image = new SpriteReferenceNode(holder.Game) { SpriteFrameSheetReference = sheet };
                if (fitToHolder && sheet.Texture != null && sheet.Texture.Width > 0 && sheet.Texture.Height > 0
                    && holder.BoundingRect.Width > 0 && holder.BoundingRect.Height > 0)
                {
                    float scale = Math.Min((float)holder.BoundingRect.Width / sheet.Texture.Width,
                        (float)holder.BoundingRect.Height / sheet.Texture.Height);
                    image.TransformModel.Scale = new Vector2D(scale, scale);
                }
                holder.AddChild(image);
                _images.Add(image);
                shown.SetResult(true);
            });
            return await shown.Task;
        }

        /// <summary>
        /// Takes the images this helper showed out of their holders.
        /// </summary>
        public void Unload()
        {
            foreach (SpriteReferenceNode image in _images)
            {
                if (!image.IsDisposed)
                {
                    (image.Parent as ContainerNode)?.RemoveChild(image, Evtero.Components.ComponentRemoveMode.Dispose);
                }
            }
            _images.Clear();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Unload();
        }
    }
}
