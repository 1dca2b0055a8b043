using System;
using System.Collections.Generic;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Events;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UI.UserInterface.LobbyCustomization;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UserInterface.Plugin;

namespace ZALVETIA.Common.UserInterface.Lobby
{
    /// <summary>
    /// The lobby's controller: it lists the machines of the games info in the lobby's all-slots
    /// row, and opens a machine in the plugin screen when its icon is clicked (as the lobby
    /// screen's GameClicked tells) or a message asks for it (OpenMachineEvent, from a challenge's
    /// mission). A machine that is not available or still locked stays closed (a locked one's icon plays the
    /// lock title over it, GameIconFactory.ShowLockedAnimation). The plugin screen's
    /// back (it stands on the navigation stack while a machine is open, as a full screen does)
    /// and the lobby button take the player back to the lobby: while a machine is open, the lobby's
    /// screen stands over the plugin screen with its lobby button alone shown (its intro played as the
    /// machine opens, its outro as it closes); the rest of it is hidden, as a view context hides under
    /// the screen it shows: it takes no touch and is not updated.
    /// </summary>
    public class LobbyController : IListener<OpenMachineEvent>, IDisposable
    {
        private const string MachinePrefix = "Game";

        private readonly LobbyV2UiControl _lobby;
        private readonly IPluginsManager _pluginsManager;
        private readonly IGameIconFactory _gameIconFactory;
        private readonly PluginScreen _pluginScreen;
        private readonly Func<GameSubType, IPlugin> _createMachine;
        private readonly IEventAggregator _eventAggregator;
        private readonly List<ILobbyIconUiControl> _icons = new List<ILobbyIconUiControl>();

        /// <param name="createMachine">Builds the machine of a game (the machines' slot game factory).</param>
        public LobbyController(LobbyV2UiControl lobby, IPluginsManager pluginsManager, IGameIconFactory gameIconFactory,
            PluginScreen pluginScreen, Func<GameSubType, IPlugin> createMachine, IEventAggregator eventAggregator)
        {
            _lobby = lobby;
            _pluginsManager = pluginsManager;
            _gameIconFactory = gameIconFactory;
            _pluginScreen = pluginScreen;
            _createMachine = createMachine;
            _eventAggregator = eventAggregator;
            _pluginScreen.HandleBack = CloseMachine;
            _lobby.BackToLobby += CloseMachine;
            _eventAggregator.AddListener(this);
        }

        /// <summary>The machine open in the plugin screen; null in the lobby.</summary>
        public IPlugin OpenedMachine { get; private set; }

        /// <summary>
        /// Puts an icon of each machine of the games info that has one in the all-slots row, each
        /// in its Game{id} holder after the one before, and sizes the rows to them.
        /// </summary>
        public void ShowMachines()
        {
            float x = 0;
            foreach (GameSubType game in _pluginsManager.Games)
            {
                ILobbyIconUiControl icon = _gameIconFactory.CreateIcon(game.gameSubTypeId, default, false, withBatching: true);
                if (icon == null)
                {
                    continue;
                }
                int gameSubTypeId = game.gameSubTypeId;
                icon.Button.Clicked += () =>
                {
                    // An icon that shows the lock plays the lock title over it, with the level that unlocks its machine.
                    if (!game.upcomming && _pluginsManager.IsLocked(game))
                    {
                        _gameIconFactory.ShowLockedAnimation(icon, gameSubTypeId, game.levelTypeId);
                        return;
                    }
                    OnGameClicked(gameSubTypeId, default);
                };
                var holder = new ContainerNode(_lobby.Game) { Id = MachinePrefix + gameSubTypeId };
                holder.AddChild(icon.Node);
                holder.TransformModel.Position = new Evtero.Vector2D(x, 0);
                holder.CalculateBounds(BoundsCalculateOption.None);
                x += holder.BoundingRect.Width;
                _lobby.AllSlotsHolder.AddChild(holder);
                _icons.Add(icon);
            }
            _gameIconFactory.LoadBatch();
            _lobby.CalculateScrollAreas();
            _lobby.CalculatePositions();
        }

        /// <summary>A machine's icon was clicked in the lobby.</summary>
        public void OnGameClicked(int gameSubTypeId, GameIconLocation location)
        {
            OpenMachine(gameSubTypeId);
        }

        public void Handle(OpenMachineEvent message)
        {
            OpenMachine(message.GameSubTypeId);
        }

        /// <summary>
        /// Opens the machine in the plugin screen, in place of one already open; false where the
        /// games info names no such machine, or it is not available or locked.
        /// </summary>
        public bool OpenMachine(int gameSubTypeId)
        {
            GameSubType game = _pluginsManager.GetGameInfo(gameSubTypeId);
            if (game == null || !_pluginsManager.IsAvailable(game) || _pluginsManager.IsLocked(game))
            {
                return false;
            }
            CloseMachine();
            OpenedMachine = _createMachine(game);
            _pluginScreen.Initialize(OpenedMachine, null);
            ShowLobbyButtonAlone(true);
            _lobby.DrawOrder = _pluginScreen.SceneObject.DrawOrder + 1;
            _lobby.LobbyBtnStates_Intro();
            Static.NavigationStack.RegisterView(_pluginScreen, NavigationMode.Forced);
            return true;
        }

        /// <summary>Takes the open machine off the plugin screen, back to the lobby.</summary>
        public void CloseMachine()
        {
            if (OpenedMachine == null)
            {
                return;
            }
            _pluginScreen.Deinitialize();
            _lobby.LobbyBtnStates_Outro();
            ShowLobbyButtonAlone(false);
            Static.NavigationStack.UnregisterView(_pluginScreen);
            (OpenedMachine as IDisposable)?.Dispose();
            OpenedMachine = null;
        }

        /// <summary>Hides the lobby's screen but for the node that holds its lobby button, or shows it whole again.</summary>
        private void ShowLobbyButtonAlone(bool alone)
        {
            foreach (AbstractNode node in _lobby.SceneObject.Children)
            {
                node.Hidden = alone && node.FindById("LobbyBtn") == null;
            }
        }

        public void Dispose()
        {
            CloseMachine();
            _eventAggregator.RemoveListener(this);
            _lobby.BackToLobby -= CloseMachine;
            foreach (ILobbyIconUiControl icon in _icons)
            {
                _gameIconFactory.DestroyIcon(icon);
            }
            _icons.Clear();
        }
    }
}
