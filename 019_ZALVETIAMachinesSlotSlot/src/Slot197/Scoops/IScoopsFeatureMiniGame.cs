/*
 * Receives scoops feature messages through four handlers: started, updated and finished take a
 * Slot197ScoopsFeatureMessage, and the multiplier update takes its own message type.
 */
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame.Messages;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Scoops
{
    public interface IScoopsFeatureMiniGame
    {
        void OnScoopsFeatureStarted(Slot197ScoopsFeatureMessage message);
        void OnScoopsFeatureMultiplierUpdated(Slot197ScoopsFeatureMultiplierUpdatedMessage message);
        void OnScoopsFeatureUpdated(Slot197ScoopsFeatureMessage message);
        void OnScoopsFeatureFinished(Slot197ScoopsFeatureMessage message);
    }
}
