using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// A footer whose free spins also show on a panel over the game's scene: its free spins left and its
    /// free spins' total win, in the two texts named on construction, found in the game's scene once loaded.
    /// </summary>
    public class FooterWithOverlayPanel : SpinStopFooter
    {
        private readonly string _freeSpinsTextId;
        private readonly string _totalWinTextId;
        private GameComponent _freeSpinsText;
        private GameComponent _totalWinText;

        public FooterWithOverlayPanel(bool autoSpinEnabled, IEventAggregator eventAggregator, string freeSpinsTextId,
            string totalWinTextId)
            : base(autoSpinEnabled, eventAggregator)
        {
            _freeSpinsTextId = freeSpinsTextId;
            _totalWinTextId = totalWinTextId;
        }

        /// <summary>Finds the panel's texts in the game's scene.</summary>
        public void Initialize(GameComponent scene)
        {
            _freeSpinsText = scene.BfSearch<GameComponent>(_freeSpinsTextId);
            _totalWinText = scene.BfSearch<GameComponent>(_totalWinTextId);
        }

        public override void SetFreeSpinsCounter(int freeSpinsLeft)
        {
            base.SetFreeSpinsCounter(freeSpinsLeft);
            _freeSpinsText?.ChangeText(freeSpinsLeft);
        }

        public override void SetWin(long win, double freeSpinsWin = 0)
        {
            base.SetWin(win, freeSpinsWin);
            if (IsFreeSpins)
            {
                _totalWinText?.ChangeText(freeSpinsWin);
            }
        }
    }
}
