/*
 * Scene object that plays a named sound through a StreamingPlayer. On initialisation it opens the
 * content stream for SoundName, asks the game's audio decoder provider for a decoder over that
 * stream, and gives the decoder to the player. On deinitialisation it disposes that decoder, which
 * is kept in a private field between the two calls.
 */
using Evtero.AudioPlayers;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Media;

namespace Evtero.Scene.V2
{
    public class StreamingSceneObject : SoundPlayerSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string SoundName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<StreamingSceneObject, string>("SoundName",
                (o, v) => o.SoundName = v,
                o => o.SoundName);

            return SoundPlayerSceneObject.RegisterProperties(map);
        }

        public StreamingSceneObject(Game game, IContentManager contentManager, ComponentLifeMode mode = ComponentLifeMode.Default)
            : base(game, new StreamingPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment, 3, 48000), mode)
        {
            this.ContentManager = contentManager;
        }

        /// <summary>
        /// Uses an as-cast, so the result is null if the base player is not a StreamingPlayer.
        /// </summary>
        public StreamingPlayer StreamingPlayer => this.Player as StreamingPlayer;

        private IAudioDecoder _decoder = null;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if(!string.IsNullOrEmpty(this.SoundName))
            {
                var stream = this.ContentManager.OpenStream(this.SoundName);
                // If the stream cannot be opened, no decoder is requested and the player is left
                // untouched.
                if(stream != null)
                {
                    var provider = this.Game.MediaProviders.GetProvider<IAudioDecoderProvider>();
                    this._decoder = provider.GetAudioDecoder(stream);

                    // When no decoder is returned, the stream is disposed here and the player's
                    // Decoder is set to null.
                    if(this._decoder == null)
                        stream.Dispose();
                    
                    this.StreamingPlayer.Decoder = this._decoder;
                }
            }
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Only a decoder created during initialisation is disposed. Nothing is disposed when
            // no sound name was set or when the stream could not be opened.
            if(this._decoder != null)
                this._decoder.Dispose();
        }
    }
}
