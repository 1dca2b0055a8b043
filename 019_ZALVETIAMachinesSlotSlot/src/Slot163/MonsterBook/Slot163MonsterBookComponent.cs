/*
 * Connects the monster book market to the slot scene. It binds the book button, tutorial arrow and
 * gem counter, and opens the book popup when the button is clicked. The popup is a
 * Slot163MonsterBookPopup fed with the start-game response, environment, request helper, config
 * and current gem count. On top of the base subscriptions it hooks OnStopEntering onto the Stop
 * state's Entering event. The button shows "up2" when the gems are enough to buy a card, otherwise
 * "up".
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.SlotMarket;
using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.MonsterBook
{
    internal class Slot163MonsterBookComponent : BaseSlotMarketComponent
    {
        private readonly Slot163Config _config;
        
        public Slot163MonsterBookComponent(ISlotMarketRequestHelper requestHelper, Slot163Config config) : base(requestHelper)
        {
            _config = config;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Stop.Entering += OnStopEntering;
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can run when no state machine is set, so the handler is removed only if
            // one exists; base cleanup always runs last.
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.Entering -= OnStopEntering;
            }
            base.Unsubscribe();
        }

        public override void SetUIElements()
        {
            MarketButton = MachineEnvironment.SlotScene.FindById("btn_book");
            MarketButton.SubscribeOnClicked(() =>
            {
                ShowMonsterBookPopup();
            });
            Tutorial = MachineEnvironment.SlotScene.FindById("tutorial_arrow");
            GemsText = MachineEnvironment.SlotScene.FindById("gems_count");
        }

        protected override async Task<ISlotMarketPopup> CreateMonsterBookPopup(StartGameResponse startGame)
        {
            // The popup must be created and initialized before PostInitialize gives it the game
            // data.
            var popup = await MachineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<Slot163MonsterBookPopup>();
            popup.PostInitialize(startGame, MachineEnvironment, RequestHelper, _config, GemsCount);
            return popup;
        }
        
        protected override void UpdateBookButton()
        {
            MarketButton.PostStateMachineEvent(RequestHelper.IsEnoughGemsToBuyCard(GemsCount) ? "up2" : "up");
        }
    }
}
