using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    /// <summary>
    /// 107's footer: its free spins left and their total win also show in the two texts of the game's scene that its
    /// footer component hands it (as the overlay panel's footer shows them).
    /// </summary>
    internal class CheeseBurgerFooter : SpinStopFooter
    {
        private GameComponent _freeSpinsNumber;
        private GameComponent _freeSpinsWin;

        public CheeseBurgerFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        public void SetFreeSpinsText(BitmapTextSceneObject freeSpinsNumber, BitmapTextSceneObject freeSpinsWin)
        {
            _freeSpinsNumber = freeSpinsNumber;
            _freeSpinsWin = freeSpinsWin;
        }

        public override void SetFreeSpinsCounter(int freeSpinsLeft)
        {
            base.SetFreeSpinsCounter(freeSpinsLeft);
            _freeSpinsNumber?.ChangeText(freeSpinsLeft);
        }

        public override void SetWin(long win, double freeSpinsWin = 0)
        {
            base.SetWin(win, freeSpinsWin);
            if (IsFreeSpins)
            {
                _freeSpinsWin?.ChangeText(freeSpinsWin);
            }
        }
    }
}
