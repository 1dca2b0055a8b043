namespace ZALVETIA.Machines
{
    /// <summary>
    /// The state of a bonus game as the server reports it in a bonus level response
    /// (BonusLevelResponse.GetBonusState); the mini games compare it to the names their server
    /// state uses.
    /// </summary>
    public enum BonusState
    {
        Bonus,
        BonusEventSmall,
        BonusFail,
        BonusGameInProgress,
        BonusPrizeDistribution,
        Closed,
        Complete,
        Completed,
        END,
        End,
        EndUserInteraction,
        ExtraPicked,
        FINAL_LEVEL_COMPLETED,
        Finish,
        Finished,
        Free,
        GAME,
        GameCompleted,
        GameOver,
        InProgress,
        LevelFinished,
        Lose,
        NailsBonus,
        Play,
        RESTORED,
        Recover,
        Restore,
        StageWheel,
        Starting,
        Success,
        ToBeFinished,
        Wait,
        Win
    }
}
