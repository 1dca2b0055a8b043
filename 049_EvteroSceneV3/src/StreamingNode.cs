/*
 * Plays audio decoded from a content stream instead of a preloaded resource. During initialization
 * it opens the stream named by SoundName. It then asks the game's IAudioDecoderProvider for a
 * decoder and assigns that decoder to the StreamingPlayer. On deinitialization the decoder is
 * disposed after the base has stopped playback. Sync and async paths differ only in how the stream
 * is opened and in whether the base runs before or after.
 */
using System;
using System.Threading.Tasks;
using Evtero.AudioPlayers;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Media;
using Evtero.Models;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class StreamingNode : SoundPlayerNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private IAudioDecoder _decoder;

        public readonly IContentManager ContentManager;

        public string SoundName;

        public StreamingNode(Game game, IContentManager contentManager, ComponentLifeMode mode)
            : base(game, new StreamingPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment, 3, 48000), mode)
        {
            ContentManager = contentManager;
        }

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<StreamingNode, string>(nameof(SoundName), (o, v) => o.SoundName = v, o => o.SoundName, null);

            return SoundPlayerNode.RegisterProperties(map);
        }

        public StreamingPlayer StreamingPlayer
        {
            get => Player as StreamingPlayer;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (string.IsNullOrEmpty(SoundName) == false)
            {
                // A null stream skips the decoder step, leaving both _decoder and the player's
                // decoder unchanged.
                var stream = ContentManager.OpenStream(SoundName);

                if (stream != null)
                {
                    var provider = Game.MediaProviders.GetProvider<IAudioDecoderProvider>();

                    _decoder = provider.GetAudioDecoder(stream);

                    // When no decoder is produced, the stream is disposed here. The null decoder
                    // is still assigned to the player.
                    if (_decoder == null)
                        stream.Dispose();

                    StreamingPlayer.Decoder = _decoder;
                }
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (string.IsNullOrEmpty(SoundName) == false)
            {
                var stream = await ContentManager.OpenStreamAsync(SoundName);

                if (stream != null)
                {
                    var provider = Game.MediaProviders.GetProvider<IAudioDecoderProvider>();

                    // Same decoder lookup and null handling as the synchronous path.
                    _decoder = provider.GetAudioDecoder(stream);

                    if (_decoder == null)
                        stream.Dispose();

                    StreamingPlayer.Decoder = _decoder;
                }
            }

            // The base async initialization runs after the decoder is assigned, the reverse of the
            // order used in OnInitialize.
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // The base deinitialization calls Stop first, so the decoder is disposed only after
            // playback has been stopped.
            if (_decoder != null)
                _decoder.Dispose();
        }
    }
}
