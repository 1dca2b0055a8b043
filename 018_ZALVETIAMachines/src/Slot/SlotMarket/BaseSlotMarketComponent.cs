using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.SlotMarket
{
    /// <summary>
    /// A slot's market (a book of cards bought with gems): its button opens the machine's popup on the game's fresh
    /// state, over the game until the popup closes; the gems are the responses' additional items, shown after each
    /// spin and after the popup. The tutorial arrow shows while the server's tutorial is on, until the button is used.
    /// </summary>
    public abstract class BaseSlotMarketComponent : SlotComponent
    {
        protected readonly ISlotMarketRequestHelper RequestHelper;
        protected GameComponent MarketButton;
        protected GameComponent Tutorial;
        protected GameComponent GemsText;
        protected int GemsCount;

        protected BaseSlotMarketComponent(ISlotMarketRequestHelper requestHelper)
        {
            RequestHelper = requestHelper;
        }

        public override void Initialize()
        {
            base.Initialize();
            SetUIElements();
            var startGame = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse;
            SetGemsCount(startGame.GetAdditionalItemsFeature());
            if (startGame.IsTutorialActive && RequestHelper.IsEnoughGemsToBuyCard(GemsCount))
                Tutorial?.PostStateMachineEvent("show");
        }

        /// <summary>Finds the market's button (subscribing it), tutorial arrow and gems' text in the slot's scene.</summary>
        public abstract void SetUIElements();

        protected abstract Task<ISlotMarketPopup> CreateMonsterBookPopup(StartGameResponse startGame);

        /// <summary>The button's state for the gems held.</summary>
        protected abstract void UpdateBookButton();

        /// <summary>A spin's end: its response tells the gems held.</summary>
        protected virtual void OnStopEntering()
        {
            if (CurrentResponse != null)
                SetGemsCount(CurrentResponse.GetAdditionalItemsFeature());
        }

        protected void SetGemsCount(int gemsCount)
        {
            GemsCount = gemsCount;
            if (GemsText != null)
                GemsText.GetFormattedTextLine().Text = gemsCount.ToCommaSeparatedString();
            UpdateBookButton();
        }

        protected async void ShowMonsterBookPopup()
        {
            MarketButton.SetIsTouchable(false);
            Tutorial?.PostStateMachineEvent("hide");
            try
            {
                var startGame = await RequestHelper.GetStartGameResponseAsync();
                if (startGame == null)
                    return;
                var popup = await CreateMonsterBookPopup(startGame);
                if (popup.GameScene is IContentViewWithResult<Unit> view)
                    view.OnClosed += _ => popup.ShowCompletionSource.TrySetResult(true);
                MachineEnvironment.EventAggregator.SendMessage(
                    new SlotEvents.ShowNormalEvent(popup.GameScene, popup.ShowCompletionSource, true));
                await popup.ShowCompletionSource.Task;
                SetGemsCount(popup.LastCollectResponse?.gemsCount ?? GemsCount);
                (popup as System.IDisposable)?.Dispose();
            }
            finally
            {
                MarketButton.SetIsTouchable(true);
            }
        }
    }
}
