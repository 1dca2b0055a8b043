namespace MinigameEngine.Infrastructure.Messaging
{
    /// <summary>
    /// Member names, misspellings included, are part of the contract.
    /// </summary>
    public enum MessageResult
    {
        StartAnimation,
        FinishAniamtion,
        Any,
        None,
        Win,
        Lose,
        BigWin,
        Start,
        Finish,
        Restore,
        InitRound,
        Custom,
        Add,
        Remove,
        StartMiniGame
    }

    public interface IMessageCore
    {
        bool IsRestore { get; set; }
        MessageResult Result { get; set; }
        string Name { get; set; }
        bool Force { get; set; }
    }

}
