using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V3
{
    /// <summary>
    /// The pick popup on the V3 scene form, a control over its scene's nodes, as its V2 namesake: the buttons the
    /// configuration names and the start button found, a picked button asks the server for its item (none ends the
    /// popup at once) and the item's prize is read; machines animate the pick and hand the choice on.
    /// </summary>
    public abstract class AbstractScatterPopup : UiControl, IScatterPopup
    {
        private ScatterGameRequestAsync _scatterGameRequest;

        protected AbstractScatterPopup(ContainerNode node) : base(node)
        {
        }

        protected AbstractNode[] Buttons { get; private set; } = new AbstractNode[0];

        protected AbstractNode StartButton { get; private set; }

        protected int SelectedButtonId { get; private set; }

        protected GameSelected GameSelected { get; set; }

        /// <summary>The total bet a prize in coins is counted on.</summary>
        protected long TotalBet { get; private set; }

        public GameComponent Scene => this;

        public bool IsShowFromCenter { get; private set; }

        public Action<GameSelected> Finished { get; set; } = _ => { };

        /// <summary>Keeps the total bet and finds the buttons and the start button.</summary>
        public virtual void PostInitialize(ScatterGameRequestAsync scatterGameRequest, long totalBet, ScatterPopupConfigurationDto configuration)
        {
            TotalBet = totalBet;
            PostInitialize(scatterGameRequest, configuration);
        }

        /// <summary>
        /// Finds the buttons the configuration names (its pattern with the index) and the start button, and keeps the
        /// server request that the picks use.
        /// </summary>
        public virtual void PostInitialize(ScatterGameRequestAsync scatterGameRequest, ScatterPopupConfigurationDto configuration)
        {
            _scatterGameRequest = scatterGameRequest;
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
        /// Buttons stop taking touches and the server gives the picked item: none ends the popup at once, else the
        /// item's prize is read.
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
                OnEmptyResponse();
                return;
            }
            SelectedButtonId = index;
            GameSelected = new GameSelected(response.ScatterInfos, index);
            ParseResponse(response);
        }

        /// <summary>No item from the server: the popup ends at once with no pick.</summary>
        protected virtual void OnEmptyResponse()
        {
            GameSelected = new GameSelected();
            Finished(GameSelected);
        }

        /// <summary>Bonus, then free spins, then respins; else coins: the bet multiplier times the total bet.</summary>
        protected virtual void ParseResponse(ScatterResponse response)
        {
            var gameSelected = GameSelected;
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
                gameSelected.TotalWin = info.BetMultiplier * TotalBet;
            }
        }
    }
}
