/*
 * Keeps the footer busy while this slot's respin feature or mystery minigame runs by overriding
 * the base reactions to reel stop and decelerate events. Two flags hold those states. Respin start
 * and replaced icons set the feature flag, and respin end clears it. The minigame events set and
 * clear the minigame flag.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using Slots.Common;
using Events = ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197FooterComponent : FooterWithGameStateMachine<Slot144Footer>,
        IListener<Slot197Events.MysteryMiniGameReceived>,
        IListener<Slot197Events.MysteryMiniGameEnded>,
        IListener<Slot197Events.IconsReplaced>,
        IListener<Events.RespinEvents.Start>,
        IListener<Events.RespinEvents.End>
    {
        private bool _isFeatureActive;
        private bool _isMiniGameActive;

        public void Handle(Events.RespinEvents.Start message)
        {
            _isFeatureActive = true;
        }

        public void Handle(Events.RespinEvents.End message)
        {
            _isFeatureActive = false;
        }

        public override void Handle(Events.ReelsEvents.Stop message)
        {
            // While either flag is set, a reel stop leaves the footer in busy spin and skips the
            // base handling.
            if (_isFeatureActive || _isMiniGameActive)
            {
                _footer.ToBusySpin();

                return;
            }

            base.Handle(message);
        }
        
        public override void Handle(Events.ReelsEvents.Decelerate message)
        {
            // Only the feature flag is checked here, so while only the minigame runs, deceleration
            // still goes to the base handling.
            if (_isFeatureActive)
            {
                _footer.ToBusyStop();

                return;
            }
            
            base.Handle(message);
        }

        public void Handle(Slot197Events.MysteryMiniGameReceived message)
        {
            _isMiniGameActive = true;
            _footer.ToBusySpin();
        }
        
        public void Handle(Slot197Events.MysteryMiniGameEnded message)
        {
            _isMiniGameActive = false;

            // A respin that is still running keeps the footer busy, so idle is restored only when
            // both flags are clear.
            if (!_isFeatureActive)
                _footer.ToIdleSpin();
        }

        public void Handle(Slot197Events.IconsReplaced message)
        {
            // Replaced icons also count as the feature running, so later reel stops keep the
            // footer busy until respin end clears the flag.
            _isFeatureActive = true;
            _footer.ToBusyStop();
        }
    }
}
