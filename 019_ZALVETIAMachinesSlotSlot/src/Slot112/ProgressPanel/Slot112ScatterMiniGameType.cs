namespace ZALVETIA.Machines.Slot.Slot.Slot112.ProgressPanel
{
    /// <summary>
    /// Machine 112's scatter mini games, by the mini game id the server gives a spin's result; no file names one, so
    /// none is named here.
    /// </summary>
    public enum Slot112ScatterMiniGameType
    {
    }
}
