/*
 * Auto-spin listener that hands its constructor arguments straight to
 * AutoSpinGameLogicComponentListener. It overrides both animation hooks with empty bodies, so this
 * component creates neither an auto-spin nor a regular-spin animation. The second constructor also
 * passes the facelift checker, game session and stage holder through to the base.
 */
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class AutoSpinAnimationComponent : AutoSpinGameLogicComponentListener
    {
        public AutoSpinAnimationComponent(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public AutoSpinAnimationComponent(FooterComponent footerComponent, IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession, IStageHolder stageHolder)
            : base(footerComponent, faceliftFeatureChecker, gameSession, stageHolder)
        {
        }

        protected override void CreateAutoSpinAnimation()
        {
        }

        protected override void CreateRegularSpinAnimation()
        {
        }
    }
}
