/*
 * Shows the wheel screen right at initialization, after base initialization, when a bonus wheel is
 * being recovered; it uses the super-wheel variant when the super-wheel recovery condition holds.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.UI;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel
{
    public class Slot450WheelShowComponent : SlotComponent
    {
        private readonly Slot450WheelScreenUiControl _wheelScreenUiController;
        private readonly ICondition _isBonusWheelRecovery;
        private readonly ICondition _isSuperWheelRecovery;

        public Slot450WheelShowComponent(Slot450WheelScreenUiControl wheelScreenUiController,
            IConditionProvider conditionProvider)
        {
            _wheelScreenUiController = wheelScreenUiController;
            // Both conditions are looked up once by name here and evaluated later in
            // InitializeAsync.
            _isBonusWheelRecovery = conditionProvider.GetCondition<ICondition>("IsBonusWheelRecovery");
            _isSuperWheelRecovery = conditionProvider.GetCondition<ICondition>("IsSuperWheelRecovery");
        }

        public override async Task InitializeAsync(CancellationToken token)
        {
            await base.InitializeAsync(token);

            // Pairs with ProcessBonusAsync, which skips ShowWheelAsync when isRecovery is true.
            if (_isBonusWheelRecovery.IsSatisfied())
                _wheelScreenUiController.ShowWheel(_isSuperWheelRecovery.IsSatisfied());
        }
    }
}
