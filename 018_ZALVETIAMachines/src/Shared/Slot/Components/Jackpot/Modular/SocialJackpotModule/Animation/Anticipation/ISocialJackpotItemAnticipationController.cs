namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation
{
    /// <summary>Turns the social jackpot item's anticipation on or off.</summary>
    public interface ISocialJackpotItemAnticipationController
    {
        void Enable();

        void Disable();
    }
}
