/*
 * Footer variant that re-pivots its win text once after construction and exposes it as
 * TotalWinCenter for digit animations; its idle stop shows the stop state with controls disabled.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillFooter : FooterWithoutLines
    {
        public KingOfGrillFooter(bool autoSpinEnabled, IEventAggregator eventAggregator) : base(autoSpinEnabled, eventAggregator)
        {
        }

        public override void PostConstruction(ISlotFooter scene)
        {
            base.PostConstruction(scene);

            // Half the text's bounding size, e.g. a 200 by 40 rect gives (100, 20); the same
            // vector goes to both Position and Origin so the two stay in step.
            var v = new Vector2D(SlotFooter.WinText.BoundingRect.Width * 0.5f, SlotFooter.WinText.BoundingRect.Height * 0.5f);
            SlotFooter.WinText.TransformModel.Position = SlotFooter.WinText.TransformModel.Position + v;
            SlotFooter.WinText.TransformModel.Origin = SlotFooter.WinText.TransformModel.Origin + v;
        }

        public BitmapTextNode TotalWinCenter
        {
            get { return SlotFooter.WinText; }
        }

        public override void ToIdleStop()
        {
            _isSpin = false;
            ShowStop(true);
            EnableControls(false);
        }
    }
}
