namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// A multi-engine slot's parameters with one engine kept to animate over the others (-1: none): its index.
    /// </summary>
    public abstract class MultiEngineWithAnimEngineSlotParams : MultiEngineSlotParams
    {
        protected MultiEngineWithAnimEngineSlotParams(int animEngineIndex, int reelCount, int lineCount)
            : base(reelCount, lineCount)
        {
            AnimEngineIndex = animEngineIndex;
        }

        public int AnimEngineIndex { get; }
    }
}
