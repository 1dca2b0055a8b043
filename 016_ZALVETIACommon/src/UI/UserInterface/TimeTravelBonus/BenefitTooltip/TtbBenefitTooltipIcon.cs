using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.TimeTravelBonus.BenefitTooltip
{
    /// <summary>
    /// The nodes of one icon slot of a tooltip line, so that a caller fills the slot without
    /// knowing the scene's ids.
    /// </summary>
    public class TtbBenefitTooltipIcon
    {
        public ControlNode MainIconNode { get; set; }

        public ContainerNode IconHolder { get; set; }

        public ControlNode ChestStarsNode { get; set; }

        public ControlNode BoxRarityNode { get; set; }

        public BitmapTextNode CardCountTextNode { get; set; }

        public BitmapTextNode SpTextNode { get; set; }

        public BitmapTextNode TicketAmountTextNode { get; set; }

        public BitmapTextNode TicketValueTextNode { get; set; }

        public BitmapTextNode BoostDurationTextNode { get; set; }

        public BitmapTextNode ExtraPicksTextNode { get; set; }

        public BitmapTextNode ExtraKeysTextNode { get; set; }

        public BitmapTextNode SkipMissionCardTextNode { get; set; }

        public ContainerNode PegasusTooltipHolder { get; set; }

        public BitmapTextNode BarAmountTextNode { get; set; }
    }
}
