/*
 * Icon state wrapping a BoostDuration; Accept passes itself to the visitor's matching Visit
 * overload.
 */
using ZALVETIA.Common.UI.Model.BoostMode.Model;
using Slots.Common.API.Model.BoostMode;

namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class BoostDurationBenefitIconState : BenefitIconStateBase
    {
        public BoostDuration BoostDuration { get; set; }

        /// <summary>
        /// Casts the numeric BoostDurationId straight to EnergyBoostType, and throws if
        /// BoostDuration is null.
        /// </summary>
        public EnergyBoostType BoostDurationType => (EnergyBoostType) BoostDuration.BoostDurationId;

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
