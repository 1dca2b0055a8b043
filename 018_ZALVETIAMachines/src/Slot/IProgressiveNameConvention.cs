namespace ZALVETIA.Machines.Slot
{
    /// <summary>The ids of a progressive's parts in the slot scene and the states it plays them in.</summary>
    public interface IProgressiveNameConvention
    {
        string ProgressHolder { get; }

        string ProgressBar { get; }

        string ProgressSize { get; }

        string EndProgress { get; }

        string CurrentProgress { get; }

        string PrizeCoins { get; }

        string PrizeKeys { get; }

        string SpinFeedBack { get; }

        string SpinFeedBackState { get; }

        string PromotionObject { get; }

        string PromotionState { get; }

        string PromotionStateReset { get; }

        string FlyingObjState { get; }

        string WinState { get; }
    }
}
