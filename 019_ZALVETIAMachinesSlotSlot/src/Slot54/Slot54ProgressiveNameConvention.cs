/*
 * Supplies fixed scene-node and state names for IProgressiveNameConvention, covering the progress
 * bar and its sizes, prize labels, the spin feedback object and the promotion object with its
 * states.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot54
{
    internal class Slot54ProgressiveNameConvention: IProgressiveNameConvention
    {
        public string ProgressHolder => "progress_bar_holder";
        public string ProgressBar => "progress";
        public string ProgressSize => "progressSize";
        public string EndProgress => "endProgressHolder";
        public string CurrentProgress => "currentProgress";
        public string PrizeCoins => "prizeCoins";
        public string PrizeKeys => "prizeKey";
        public string SpinFeedBack => "Coin";
        public string SpinFeedBackState => "anim";
        public string PromotionObject => "Moon";
        public string PromotionState => "MoonJump";
        public string PromotionStateReset => "Show";
        public string FlyingObjState => "sound";
        public string WinState => "";
    }
}
