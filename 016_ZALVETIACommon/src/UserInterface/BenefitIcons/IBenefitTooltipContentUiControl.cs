/*
 * Declares a disposable tooltip content control with a separate Init overload for each benefit
 * icon state type.
 */
using System;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.UserInterface.BenefitIcons
{
    public interface IBenefitTooltipContentUiControl : IDisposable
    {
        /// <summary>
        /// C# chooses the overload at compile time from the argument's declared type, so a variable
        /// declared as TicketBenefitIconState binds to the ticket overload.
        /// </summary>
        void Init(CollectiblesBenefitIconState iconState);
        void Init(DralevoBenefitIconState iconState);
        void Init(HpBenefitIconState iconState);
        void Init(MgapBenefitIconState iconState);
        void Init(TicketBenefitIconState iconState);
        void Init(BoostBenefitIconState iconState);
        void Init(BoostDurationBenefitIconState iconState);
        void Init(ExtraPicksBenefitIconState iconState);
		void Init(ExtraWheelsBenefitIconState iconState);
        void Init(SkipMIssionCardBenefitIconState iconState);
    }
}
