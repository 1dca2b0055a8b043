/*
 * Reports one named social jackpot's pool as a panel item's data. The jackpot name is fixed at
 * construction, and the amount comes from the given data provider.
 */
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data
{
    /// <summary>A panel item whose amount is its social jackpot's pool.</summary>
    public class SocialJackpotElementDataCalculator : IJackpotElementDataCalculator
    {
        private readonly ISocialJackpotDataProvider _dataProvider;

        public SocialJackpotElementDataCalculator(NamedJackpot type, ISocialJackpotDataProvider dataProvider)
        {
            Type = type;
            _dataProvider = dataProvider;
        }

        public NamedJackpot Type { get; }

        /// <summary>
        /// Asks the provider on each call and wraps the value in a new item, so no amount is cached
        /// between calls.
        /// </summary>
        public JackpotItemData GetData() => new JackpotItemData(_dataProvider.GetValue(Type));
    }
}
