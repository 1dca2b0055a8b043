/*
 * Adjusts the footer for this slot using the game's slot state listener, fetched on load. On reel
 * acceleration the shown win is reset only outside free spins, while the busy-spin and
 * acceleration calls always run. On reel stop the base footer handling runs only when a spin
 * result exists and no expanded wild sits on a win line.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {

    public class Slot111FooterComponent : FooterComponent {

        private SlotStateListener _slotStateListener;

        public override void Load(LoadContext context) {
            base.Load(context);
            _slotStateListener = (context.GameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>).SlotStateListener;
        }

        public override void Handle(Events.ReelsEvents.Accelerate message) {
            if (!_slotStateListener.IsFreeSpins) {
                _footer.ResetWin();
            }
            _footer.ToBusySpin();
            _footer.OnReelsAccelerate();
        }

        public override void Handle(Events.ReelsEvents.Stop message) {
            if (SpinResult != null && !Slot111Helper.IsExpandedWildOnWinLines(SpinResult.winLines, SpinResult.viewReels)) {
                base.Handle(message);
            }
        }

    }

}
