/*
 * Icon state holding a lottery ticket Package and a ticket name; Accept passes itself to the
 * visitor's matching Visit overload.
 */
using ZALVETIA.Common.UI.Model.BenefitIcons.IconStateModels;
using Slots.Common.API.Model.LotteryTickets;

namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class TicketBenefitIconState : BenefitIconStateBase
    {
        public Package TicketInfo { get; set; }
        public string TicketName { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
