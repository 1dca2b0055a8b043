/*
 * Int index conversions between reels, engine indexes and response reel indexes.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot141.Engine
{
    public interface IEngineHelper
    {
        int GetEngineIndex(int reel);
        int GetReelIndex(int reel);
        int GetResponseReelIndex(int engineIndex, int reelIndex);
    }
}
