namespace ZALVETIA.Machines.Core.ReelNetAPI.Model
{
    /// <summary>
    /// The flows a MAAS machine's spin response says run beside the spin: the level's experience and
    /// the extra win.
    /// </summary>
    public class AsyncFlowModel
    {
        public bool LevelExperience { get; set; }

        public bool ExtraWin { get; set; }
    }
}
