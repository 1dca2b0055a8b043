/*
 * Binds each pick item to the scene component with id "item_" plus its index, touchable only while
 * the item is unselected, and routes its clicks to ProcessButtonClick.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    public class MiniGame190 : MiniGame190<MiniGame190PickItem, BonusLevelResponse<Slot190BonusPrizeMessage>>
    {
        public MiniGame190(
            IGameService gameService,
            MinigameStartParams startParams,
            SlotsGame game
        ) : base(gameService, startParams, game)
        {
        }

        protected override void InitializeItem(MiniGame190PickItem item)
        {
            item.Button = this.Scene.FindById<GameComponent>($"item_{item.ItemIndex}");
            // An item that is already selected, such as ItemIndex 3, leaves "item_3" untouchable
            // so it can't be picked twice.
            item.Button.SetIsTouchable(!item.IsSelected);
            item.Button.SubscribeOnClicked(() => ProcessButtonClick(item));
        }
    }
}
