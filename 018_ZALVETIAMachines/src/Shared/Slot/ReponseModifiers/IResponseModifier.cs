namespace ZALVETIA.Machines.Shared.Slot.ReponseModifiers
{
    /// <summary>
    /// Rewrites a machine's spin response as it arrives, before the state machine or the reels take it; it is
    /// given the response before it as well.
    /// </summary>
    public interface IResponseModifier<in TResponse>
    {
        void Modify(TResponse response, TResponse previousResponse);
    }
}
