using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup
{
    /// <summary>
    /// The pick popup on the V3 scene form, a control over its scene's nodes: a picked button asks
    /// the server for its item and animates, the final animation reveals the prizes, and the start
    /// button hands the choice on through Finished. Its scene is the machine's scatter popup, as the V3 scatter popups
    /// of the other machines name it.
    /// </summary>
    [SlotResource("slot/popups/scatter/scene.object")]
    public class ScatterGameSelectorPopup : UiControl, IScatterPopup
    {
        private ScatterGameRequestAsync _scatterGameRequest;

        private long _totalBet;

        protected AbstractNode[] Buttons { get; private set; } = new AbstractNode[0];

        protected AbstractNode StartButton { get; private set; }

        protected int SelectedButtonId { get; private set; }

        protected GameSelected GameSelected { get; private set; }

        public GameComponent Scene => this;

        public bool IsShowFromCenter { get; private set; }

        public Action<GameSelected> Finished { get; set; } = _ => { };

        public ScatterGameSelectorPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Finds the buttons the configuration names (its pattern with the index) and the start
        /// button, and keeps the server request and the total bet that the picks use.
        /// </summary>
        public virtual void PostInitialize(ScatterGameRequestAsync scatterGameRequest, long totalBet, ScatterPopupConfigurationDto configuration)
        {
            _scatterGameRequest = scatterGameRequest;
            _totalBet = totalBet;
            IsShowFromCenter = configuration.IsShowFromCenter;
            Buttons = new AbstractNode[configuration.ButtonCount];
            for (var i = 0; i < Buttons.Length; i++)
            {
                var index = i;
                Buttons[i] = _sceneObject.BfSearch<AbstractNode>(string.Format(configuration.ButtonNamePattern, i));
                Buttons[i].SubscribeOnClicked(async () => await OnButtonSelected(index));
            }
            StartButton = _sceneObject.BfSearch<AbstractNode>(configuration.StartButtonNamePattern);
            StartButton?.SubscribeOnClicked(() => Finished(GameSelected));
        }

        /// <summary>
        /// Buttons stop taking touches, the server gives the picked item (none ends the popup at
        /// once), then the picked button animates and the final animation runs.
        /// </summary>
        protected virtual async Task OnButtonSelected(int index)
        {
            foreach (var button in Buttons)
            {
                button.SetButtonsTouchability(false);
            }
            var response = await _scatterGameRequest(index);
            if (response is null)
            {
                GameSelected = new GameSelected();
                Finished(GameSelected);
                return;
            }
            SelectedButtonId = index;
            GameSelected = new GameSelected(response.ScatterInfos, index);
            ParseResponse(GameSelected);
            await AnimateSelectedButton();
            ShowFinalAnimation(GameSelected);
        }

        /// <summary>The picked button's own animation.</summary>
        protected virtual Task AnimateSelectedButton()
        {
            return Buttons[SelectedButtonId].PostStateMachineEventAsync("win");
        }

        /// <summary>Shows the start button; machines reveal their prizes first.</summary>
        public virtual void ShowFinalAnimation(GameSelected gameSelected)
        {
            StartButton?.PostStateMachineEvent("show");
        }

        /// <summary>Bonus, then free spins, then respins; else coins: the bet multiplier times the total bet.</summary>
        private void ParseResponse(GameSelected gameSelected)
        {
            var info = gameSelected.SelectedInfo;
            if (info.Bonus)
            {
                gameSelected.Type = FeaturedType.Bonus;
            }
            else if (info.FreeSpinCount > 0)
            {
                gameSelected.Type = FeaturedType.FreeSpins;
                gameSelected.TotalWin = info.FreeSpinCount;
            }
            else if (info.ReSpinCount > 0)
            {
                gameSelected.Type = FeaturedType.Respins;
                gameSelected.TotalWin = info.ReSpinCount;
            }
            else
            {
                gameSelected.Type = FeaturedType.Coins;
                gameSelected.TotalWin = info.BetMultiplier * _totalBet;
            }
        }
    }
}
