/*
 * Builds a type-keyed registry of media providers. For each of six provider interfaces it asks the
 * platform first and falls back to a built-in default when the platform returns null. Each entry
 * is a closure over one instance, so every lookup of a type returns the same object, and
 * AddProvider can later add new types or replace existing ones. Lookups for unregistered types
 * return null.
 */
using Evtero.Images;
using Evtero.Platform;
using Evtero.Video;
using System;
using System.Collections.Generic;

namespace Evtero.Media {
    public class DefaultMediaProviders : MediaProviders {
        private readonly IPlatform _platform;
        private readonly Dictionary<Type, Func<Object>> _providersFuncs;

        public DefaultMediaProviders(IPlatform platform) {
            // Must be set first, because every GetPlatformProvider call below reads it.
            this._platform = platform;
            var imageProvider = this.GetPlatformProvider<IImageProvider>();
            if (imageProvider == null) {
                // The default image provider gets a null conversion table.
                imageProvider = new DefaultImageProvider(platform.GraphicsDevice, null);
            }
            var audioDecoderprovider = this.GetPlatformProvider<IAudioDecoderProvider>();
            if (audioDecoderprovider == null) {
                // This number and the one given to the video decoder default are the IO and Bink
                // buffer sizes their constructors take.
                audioDecoderprovider = new DefaultAudioDecoderProvider(2048);
            }
            var videoPlayerProvider = this.GetPlatformProvider<IVideoPlayerProvider>();
            if (videoPlayerProvider == null) {
                videoPlayerProvider = new DefaultVideoPlayerProvider();
            }
            var videoPlayerDataSourceProvider = this.GetPlatformProvider<IVideoPlayerDataSourceProvider>();
            if (videoPlayerDataSourceProvider == null) {
                videoPlayerDataSourceProvider = new DefaultVideoPlayerDataSourceProvider();
            }
            var videoDecoderProvider = this.GetPlatformProvider<IVideoDecoderProvider>();
            if (videoDecoderProvider == null) {
                videoDecoderProvider = new DefaultVideoDecoderProvider(5120);
            }
            var fontProvider = this.GetPlatformProvider<ITtfProvider>();
            if (fontProvider == null) {
                fontProvider = new DefaultTtfProvider();
            }
            this._providersFuncs = new Dictionary<Type, Func<object>> {
                {typeof(IImageProvider), ()=>imageProvider},
                {typeof(IAudioDecoderProvider), ()=>audioDecoderprovider},

                {typeof(IVideoPlayerProvider), ()=>videoPlayerProvider},
                {typeof(IVideoPlayerDataSourceProvider), ()=>videoPlayerDataSourceProvider},
                {typeof(IVideoDecoderProvider), ()=>videoDecoderProvider},
                {typeof(ITtfProvider), ()=>fontProvider},
            };
        }

        /// <summary>
        /// A null from the platform casts to null and triggers the fallback; an object of the wrong
        /// type throws InvalidCastException.
        /// </summary>
        private T GetPlatformProvider<T>() => (T)this._platform.GetMediaProvider(typeof(T));

        protected override object GetproviderByType(Type type) {
            this._providersFuncs.TryGetValue(type, out var func);
            if (func == null) {
                return null;
            }
            return func();
        }

        public override void AddProvider(Type type, object provider) {
            // Overwrites any earlier entry for the type, including the defaults set up in the
            // constructor.
            this._providersFuncs[type] = () => provider;
        }
    }
}
