/*
 * Decides which reel engines join the progressive free-spins feature, using the first active game
 * zone of the spin response.
 */
using ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
  internal class Slot153ProgressiveStateHelper : Slot119ProgressiveStateHelper
  {
    /// <summary>
    /// Overrides the base class's progressive state id with 3.
    /// </summary>
    protected override int ProgressiveStateId => 3;

    public override bool IsProgressiveEngineActive(SpinResponse current, int reelEngineIndex)
    {
      if (current.ActiveGameZones == null || current.ActiveGameZones.Count == 0)
      {
        return false;
      }

      // Only the first zone counts. Money1 and unknown zones allow engines 0 to 4, Money2 allows 0
      // to 6 and Money3 allows every engine. For example, under Money2 engine 6 is active and
      // engine 7 is not, and with null or empty zones no engine is active.
      switch (current.ActiveGameZones[0])
      {
        case GameZones.FreeSpinCasinoMoney1:
            return reelEngineIndex < 5;
        case GameZones.FreeSpinCasinoMoney2:
            return reelEngineIndex < 7;
        case GameZones.FreeSpinCasinoMoney3:
            return true;
        default:
            return reelEngineIndex < 5;
      }
    }
  }
}
