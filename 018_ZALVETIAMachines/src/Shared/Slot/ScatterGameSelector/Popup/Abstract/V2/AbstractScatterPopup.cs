/*
 * Base class for the scatter minigame popups. The constructor loads the popup scene, and
 * Initialize wires a start button and a set number of pick buttons found by name. Picking a button
 * disables all of the buttons, awaits the scatter request for that index, and turns the reply into
 * a GameSelected with a feature type and a win value. A null reply raises Finished at once.
 * Otherwise this class raises Finished only when the start button is clicked, so Initialize must
 * run before any clicks.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2
{
    internal abstract class AbstractScatterPopup : IScatterPopup
    {
        protected const int ShowUnselectedItemDuration = 3000;
        protected const int ShowSelectedItemDuration = 2000;

        protected readonly ScatterGameRequestAsync _scatterGameRequest;

        protected readonly long _totalBet;

        protected readonly GameComponent[] _buttons;

        protected GameComponent _startButton;

        protected GameSelected _gameSelected;

        protected readonly ScatterPopupConfigurationDto _initDto;

        public GameComponent Scene { get; }

        public bool IsShowFromCenter { get; }

        /// <summary>
        /// Defaults to a no-op, so Finished can be invoked before anyone subscribes. A handler
        /// added with += joins the no-op in the same chain.
        /// </summary>
        public Action<GameSelected> Finished { get; set; } = _ => { };

        protected AbstractScatterPopup(ScatterGameRequestAsync scatterGameRequest, IResourceFactory resourceFactory,  long totalBet,
            ScatterPopupConfigurationDto initDto, SceneVersion sceneVersion)
        {
            _scatterGameRequest = scatterGameRequest;
            _totalBet = totalBet;

            // The array is sized from ButtonCount, but its entries stay null until Initialize
            // fills them.
            _buttons = new GameComponent[initDto.ButtonCount];

            IsShowFromCenter = initDto.IsShowFromCenter;

            _initDto = initDto;

            // The scene is loaded here, so Scene is usable before Initialize runs.
            Scene = Utils.Load(resourceFactory, this._initDto.ScenePath, sceneVersion);
        }

        public virtual void Initialize()
        {
            _startButton = Scene.BfSearch<GameComponent>(_initDto.StartButtonNamePattern);

            for (var i = 0; i < _buttons.Length; i++)
            {
                // Copying i gives each lambda its own value. A for-loop variable is shared by
                // every closure, so with 3 buttons each click would otherwise pass 3.
                var index = i;

                // The index is put into ButtonNamePattern through string.Format. Every index from
                // 0 to ButtonCount-1 must find a button, because the result is used without a null
                // check.
                var button = Scene.BfSearch<GameComponent>( string.Format(_initDto.ButtonNamePattern, i) );
                
                button.SubscribeOnClicked(() => OnButtonSelected(index));

                _buttons[i] = button;
            }

            // The start button is optional. Without it, this class raises Finished only through
            // the empty-response path.
            if (_startButton != null)
            {
                _startButton.SubscribeOnClicked(OnStartButtonClicked);
            }
        }

        protected virtual void OnStartButtonClicked()
        {
            Finished(_gameSelected);
        }

        protected virtual async Task OnButtonSelected(int index)
        {
            // All buttons are disabled before the request is awaited, so a second click cannot
            // start a second request. This class never enables them again.
            foreach (var button in _buttons)
            {
                button.SetButtonsTouchability(false);
            }
            
            var response = await _scatterGameRequest(index);

            if (response is null)
            {
                OnEmptyResponse();
                return;
            }

            // This must come before ParseResponse, which reads SelectedInfo from this object.
            _gameSelected = new GameSelected(response.ScatterInfos, index);
            
            ParseResponse(response);
        }

        protected virtual void OnEmptyResponse()
        {
            _gameSelected = new GameSelected();

            Finished(_gameSelected);
        }
        
        protected virtual void ParseResponse(ScatterResponse response)
        {

            // The checks run in a fixed order: Bonus first, then free spins, then respins, then
            // coins. For free spins and respins TotalWin holds a spin count. For coins it is
            // BetMultiplier × total bet, for example 5 × 100 = 500.
            if (_gameSelected.SelectedInfo.Bonus)
            {
                _gameSelected.Type = FeaturedType.Bonus;
            }

            else if (_gameSelected.SelectedInfo.FreeSpinCount > 0)
            {
                _gameSelected.Type = FeaturedType.FreeSpins;
                _gameSelected.TotalWin = _gameSelected.SelectedInfo.FreeSpinCount;
            }
            
            else if(_gameSelected.SelectedInfo.ReSpinCount > 0)
            {
                _gameSelected.Type = FeaturedType.Respins;
                _gameSelected.TotalWin = _gameSelected.SelectedInfo.ReSpinCount;
            }

            else
            {
                _gameSelected.Type = FeaturedType.Coins;
                _gameSelected.TotalWin = _gameSelected.SelectedInfo.BetMultiplier * _totalBet;
            }
        }
    }
}
