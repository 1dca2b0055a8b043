namespace ZALVETIA.Machines.Slot.SlotCommon.Slot94
{
    /// <summary>
    /// The cell and animation an icon activator last started (reel, row, icon and animation number), as the
    /// anticipating icon activators of machines 94 and 122 keep it to stop that animation before they start another.
    /// </summary>
    public interface IReelActivatorParameters
    {
        int ReelNumber { get; }

        int IconPosition { get; }

        int IconIndex { get; }

        int AnimationNumber { get; }
    }

    /// <inheritdoc />
    public class ReelActivatorParameters : IReelActivatorParameters
    {
        public ReelActivatorParameters(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            ReelNumber = reelNumber;
            IconPosition = iconPosition;
            IconIndex = iconIndex;
            AnimationNumber = animationNumber;
        }

        public int ReelNumber { get; }

        public int IconPosition { get; }

        public int IconIndex { get; }

        public int AnimationNumber { get; }
    }
}
