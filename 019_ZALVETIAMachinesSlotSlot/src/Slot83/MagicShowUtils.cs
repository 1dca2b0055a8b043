/*
 * Single shared state object for the Slot83 respin feature, returned by Create and built on first
 * use. It holds a cloning flag, a TwinkAction whose Skip is the inverse of TwinkAnimationPlayed,
 * and a stored recovery respin response. Clear resets the flag and sets Skip but leaves the
 * recovery response.
 */
using System.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowUtils
    {
        public bool IsRunCloning = false;

        private static MagicShowUtils _instance;

        public WaitAction TwinkAction { get; }
        public SpinResponse RecoveryReSpin { get; private set; }

        public bool TwinkAnimationPlayed
        {
            set => TwinkAction.Skip = !value;
        }

        private MagicShowUtils()
        {
            
            TwinkAction = new WaitAction();
        }

        public static MagicShowUtils Create()
        {
            return _instance ?? (_instance = new MagicShowUtils());
        }

        public void SetRecoveryReSpin(SpinResponse response)
        {
            RecoveryReSpin = response;
        }

        public void ResetRecoveryReSpin()
        {
            RecoveryReSpin = null;
        }
        
        public static bool IsNeedRunCloning(SpinResponse current)
        {
            // True when reel 2 of the response shows icon 15; the response must have at least
            // three reels.
            return current.ViewReels[2].Any(t => t == 15);
        }

        public void Clear()
        {
            IsRunCloning = false;
            TwinkAction.Skip = true;
        }
    }
}
