/*
 * Supplies fixed object ids and state names for the progressive feature through
 * IProgressiveNameConvention. Every property returns a literal and there is no state, so any two
 * instances behave the same.
 */
using Evtero.Utils;
using System.Xml.Serialization;
using ZALVETIA.Machines.Slot.SlotCommon;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68ProgressiveNameConvention : IProgressiveNameConvention
    {
        /// <summary>
        /// Each getter returns a new reference to the same literal on every call, so callers may
        /// cache the value freely.
        /// </summary>
        public string ProgressHolder
        {
            get { return "progress_bar_holder"; }
        }

        public string ProgressBar
        {
            get { return "ladder_0"; }
        }

        public string ProgressSize
        {
            get { return "progressSize"; }
        }

        public string EndProgress
        {
            get { return "box_pb"; }
        }

        public string CurrentProgress
        {
            get { return "currentProgress"; }
        }

        public string PrizeCoins
        {
            get { return "prizeCoins"; }
        }

        public string PrizeKeys
        {
            get { return "prizeKey"; }
        }

        /// <summary>
        /// SpinFeedBack and SpinFeedBackState are separate properties; nothing in this class ties
        /// one value to the other.
        /// </summary>
        public string SpinFeedBack
        {
            get { return "Coin"; }
        }

        public string SpinFeedBackState
        {
            get { return "anim"; }
        }

        public string PromotionObject
        {
            get { return "character"; }
        }

        public string PromotionState
        {
            get { return "even_step"; }
        }

        public string PromotionStateReset
        {
            get { return ""; }
        }

        public string FlyingObjState
        {
            get { return "star"; }
        }

        public string WinState
        {
            get { return "win"; }
        }
    }
}
