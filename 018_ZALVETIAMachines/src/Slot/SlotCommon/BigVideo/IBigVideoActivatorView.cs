/*
 * Starts, stops and times a video keyed by reel, icon position and scene path, and unloads its
 * scene.
 */
namespace ZALVETIA.Machines.Slot.SlotCommon.BigVideo
{
    public interface IBigVideoActivatorView
    {
        void Start(int reelNum, int iconPosition, string scenePath);
        float AnimationDuration(int reelNum, int iconPosition, string scenePath);
        void Stop();
        void UnLoadVideoScene();
    }
}
