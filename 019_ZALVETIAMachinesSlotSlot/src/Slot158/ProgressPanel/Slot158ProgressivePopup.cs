/*
 * Scatter-style selection popup for the Slot158 progressive bonus. It reads the server's
 * ScatterResponse into a feature type and a win amount. A manual button choice plays the "up",
 * "dim" and "win" states and then raises Finished. DoInitialSelect picks choice 0 without those
 * animations, shows the win in the "pay_text" object and makes the start button untouchable once
 * Finished fires.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
    using ZALVETIA.Machines.Slot.ScatterGameSelector;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Scene.V2;
    using Evtero.Utils;

    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common.Machines;

    using ContentSystem.Scenes;

    internal class Slot158ProgressivePopup : AbstractScatterPopup
    {
        /// <summary>
        /// This is the button index that DoInitialSelect selects automatically.
        /// </summary>
        private const int ChoiceIndex = 0;
        private const string PayTextObjectId = "pay_text";

        private BitmapTextSceneObject _payText;
        private bool _isInitialSelectInvoked;

        public Slot158ProgressivePopup(
            ScatterGameRequestAsync scatterGameRequest,
            IResourceFactory resourceFactory,
            ScatterPopupConfigurationDto scatterPopupConfigurationDto,
            SceneVersion version
        )
            : base(scatterGameRequest, resourceFactory, 0L, scatterPopupConfigurationDto, version)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // The pay text is found by a breadth-first search of the scene under the id
            // "pay_text".
            _payText = Scene.BfSearch<BitmapTextSceneObject>(PayTextObjectId);
        }

        protected override async void OnStartButtonClicked()
        {
            await _startButton.PostStateMachineEventAsync("win");
            base.OnStartButtonClicked();
        }

        public async Task DoInitialSelect()
        {
            // The flag is set before the selection, so the OnButtonSelected override skips its
            // button animations and does not raise Finished.
            _isInitialSelectInvoked = true;
            await OnButtonSelected(ChoiceIndex);
            SetWinText();
            // Each call adds another handler. The start button stays touchable until Finished is
            // raised.
            Finished += gameSelected => ((SceneObject) _startButton).IsTouchable = false;
        }

        private void SetWinText()
        {
            _payText.TextRenderer.Text = _gameSelected.TotalWin.ToCommaSeparatedString();
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            // Only a manual selection plays the animation sequence and raises Finished here.
            if (!_isInitialSelectInvoked)
            {
                // The chosen button's "up" state is awaited, while the other buttons are dimmed
                // without waiting.
                await _buttons[index].PostStateMachineEventAsync("up");
                foreach (GameComponent otherButton in _buttons.Except(new GameComponent[] { _buttons[index] }).ToArray())
                {
                    (otherButton as SceneObject).PostStateMachineEvent("dim");
                }
                await _buttons[index].PostStateMachineEventAsync("win");
                Finished(_gameSelected);
            }
        }

        protected override void ParseResponse(ScatterResponse response)
        {
            // The Bonus flag takes priority. A choice with no bonus and no free spins is treated
            // as a coin prize.
            if (_gameSelected.SelectedInfo.Bonus)
            {
                _gameSelected.Type = FeaturedType.Bonus;
            }
            else if (_gameSelected.SelectedInfo.FreeSpinCount > 0)
            {
                _gameSelected.Type = FeaturedType.FreeSpin;
                // A free-spin choice carries the progressive prize as its win, and a coin choice
                // carries the response's TotalWin.
                _gameSelected.TotalWin = response.ProgressivePrize;
            }
            else
            {
                _gameSelected.Type = FeaturedType.Coins;
                _gameSelected.TotalWin = response.TotalWin;
            }
        }
    }
}
