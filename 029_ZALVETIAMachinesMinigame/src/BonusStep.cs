namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The rounds of a two-step bonus (as the mini game 85 goes to them): the round whose buttons the player picks
    /// on, which the bonus starts in and a restore returns to, then the finish round.
    /// </summary>
    public static class BonusStep
    {
        public const int ButtonsReady = 0;

        public const int FinishBonus = 1;
    }
}
