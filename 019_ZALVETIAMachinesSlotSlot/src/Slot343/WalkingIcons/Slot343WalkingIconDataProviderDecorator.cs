/*
 * Picks the walking-icon source on each call. The random Slot261 provider is used when the
 * IsScatter or OnStartCondition condition holds. Otherwise the positions come from the current
 * spin response. Both conditions are looked up by name once, in the constructor.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot261.WalkingIcons;
using ZALVETIA.Machines.Shared.Slot.WalkingIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.WalkingIcons
{
    public class Slot343WalkingIconDataProviderDecorator: IWalkingIconsDataProvider
    {
        private readonly Slot261RandomWalkingIconsDataProvider _scatterDataProvider;
        private readonly Slot343SpinResponseWalkingIconsDataProvider _regularDataProvider;
        private readonly ICondition _isScatter;
        private readonly ICondition _isOnStart;

        public Slot343WalkingIconDataProviderDecorator(
            Slot261RandomWalkingIconsDataProvider scatterDataProvider,
            Slot343SpinResponseWalkingIconsDataProvider regularDataProvider,
            IConditionProvider conditionProvider)
        {
            _scatterDataProvider = scatterDataProvider;
            _regularDataProvider = regularDataProvider;
            _isScatter = conditionProvider.GetCondition<ICondition>("IsScatter");
            _isOnStart = conditionProvider.GetCondition<ICondition>("OnStartCondition");
        }

        public IList<IconIndex> GetData()
        {
            // The combined condition is checked on every call, so the source can change between
            // calls as the conditions change.
            return _isScatter.Or(_isOnStart).IsSatisfied()
                ? _scatterDataProvider.GetData()
                : _regularDataProvider.GetData();
        }
    }
}
