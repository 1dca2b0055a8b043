/*
 * Implicit values run from Opening at 0 to BallsBalanceTooLow at 4; the trailing comma adds no
 * member.
 */
namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public enum PrizeGamePopupType
    {
        Opening,
        RewardPickedPrize,
        FinalGame,
        BigPrizeReward,
        BallsBalanceTooLow,
    }
}
