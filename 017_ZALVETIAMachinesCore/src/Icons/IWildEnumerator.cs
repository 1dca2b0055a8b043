/*
 * Declares the wild size and lookups of icon position and icon index, the latter over visible
 * reels.
 */
namespace ZALVETIA.Machines.Core.Icons
{
    public interface IWildEnumerator
    {
        int WildSize { get; }

        int GetIconPosition(int lineIndex, int wildCount);

        int GetIconIndex(int icon, int reelIndex, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels);
    }
}
