/*
 * Plays a SoundResource through a SoundPlayer, loading it by SoundName from the content manager
 * during initialization. A null or empty name leaves the player's resource unset. The synchronous
 * path runs the base initialization first and then loads. The asynchronous path loads first and
 * then awaits the base, so the resource is in place before the base's async initialization runs.
 */
using System;
using System.Threading.Tasks;
using Evtero.AudioPlayers;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Models;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class SoundNode : SoundPlayerNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string SoundName;

        public SoundNode(Game game, IContentManager contentManager, ComponentLifeMode mode)
            : base(game, new SoundPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment), mode)
        {
            ContentManager = contentManager;
        }

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // The default is null, so a node with no assigned name loads nothing.
            map.Register<SoundNode, string>(nameof(SoundName), (o, v) => o.SoundName = v, o => o.SoundName, null);

            return SoundPlayerNode.RegisterProperties(map);
        }

        public SoundPlayer SoundPlayer
        {
            // This yields null only if Player is not a SoundPlayer, and the constructor always
            // passes one.
            get => Player as SoundPlayer;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (string.IsNullOrEmpty(SoundName) == false)
                SoundPlayer.SoundResource = ContentManager.Load<SoundResource>(SoundName);
        }

        protected override async Task OnInitializeAsync()
        {
            if (string.IsNullOrEmpty(SoundName) == false)
                SoundPlayer.SoundResource = await ContentManager.LoadAsync<SoundResource>(SoundName);

            await base.OnInitializeAsync();
        }
    }
}
