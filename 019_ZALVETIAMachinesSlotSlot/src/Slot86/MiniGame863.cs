/*
 * Specializes the base minigame with six items, its own config file, a key count read from the
 * remaining picks, unformatted values, and a finish message whose total is the rounded amount
 * times the response multiplier, shown as a formula.
 */
using ZALVETIA.Machines.Minigame;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using XLog;
using ZALVETIA.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
    public class MiniGame863 : MiniGame861 {
        public MiniGame863(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameService, startParams, game) {
            _totalWin = 1;
        }

        protected override int GetItemsCount() {
            return 6;
        }

        protected override string GetConfigFileName() {
            return "progressive/config3.xml";
        }

        protected override int GetKeysCount() {
            // Reports the remaining picks as the key count, read fresh on each call.
            return _picksLeft;
        }

        protected override object GetFormattedValue(double value) {
            // Returns the raw double, so item values get no separators or other formatting.
            return value;
        }
        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null) {
            IRoundMessage finalMessage = base.GetFinishMessage(response, formula);
            // The amount is rounded before multiplying, so 12.6 with multiplier 3 gives 13 X 3 =
            // 39, and totalWin is set to 39.
            var amount = System.Math.Round((double)response.amount);
            var total = amount * response.multiplayer;
            var str = string.Format("{0} X {1} = {2}", StringFormater.StringSeparatedByCommaFromNumber(amount),
                                                        StringFormater.StringSeparatedByCommaFromNumber(response.multiplayer),
                                                        StringFormater.StringSeparatedByCommaFromNumber(total));
            // Both values are set after the base message is built, so they carry the multiplied
            // total.
            finalMessage.SetValue("totalWin", total);
            finalMessage.SetValue("formula", str);
            return finalMessage;
        }
    }
}
