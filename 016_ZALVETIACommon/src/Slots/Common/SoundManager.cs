using System.Collections.Generic;
using Evtero;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Scene.V3.Widgets;
using Slots.Common.DeviceInfo;

namespace Slots.Common
{
    /// <summary>
    /// The lobby's sounds: the click that subscribed buttons make, played unless the user turned sounds off
    /// or the host turned the click off.
    /// </summary>
    public class SoundManager
    {
        public const string ButtonClickSound = "Sounds/button_click";

        /// <summary>Set by the host at start: false lets the buttons click.</summary>
        public static bool DisableClickSound { get; set; }

        private readonly Game _game;
        private readonly IContentManager _contentManager;
        private readonly UserSettings _userSettings;
        private readonly Dictionary<AbstractButtonNode, System.Action> _subscriptions = new Dictionary<AbstractButtonNode, System.Action>();
        private SoundPlayer _clickPlayer;

        public SoundManager(Game game, IContentManager contentManager, UserSettings userSettings)
        {
            _game = game;
            _contentManager = contentManager;
            _userSettings = userSettings;
        }

        /// <summary>Each button clicks when it is clicked, once however often it is subscribed.</summary>
        public void Subscribe(params AbstractButtonNode[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button == null || _subscriptions.ContainsKey(button))
                {
                    continue;
                }
                System.Action handler = PlayButtonClick;
                _subscriptions.Add(button, handler);
                button.Clicked += handler;
            }
        }

        public void Unsubscribe(params AbstractButtonNode[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button != null && _subscriptions.TryGetValue(button, out var handler))
                {
                    button.Clicked -= handler;
                    _subscriptions.Remove(button);
                }
            }
        }

        public void PlayButtonClick()
        {
            if (DisableClickSound || (_userSettings != null && !_userSettings.SoundsEnabled))
            {
                return;
            }
            if (_clickPlayer == null)
            {
                _clickPlayer = new SoundPlayer(_game.AudioSupport, _game.Platform.GameThreadEnvironment)
                {
                    SoundResource = _contentManager.Load<SoundResource>(ButtonClickSound)
                };
            }
            _clickPlayer.Stop();
            _clickPlayer.Play();
        }
    }
}
