/*
 * Public fields for one resource's download state flags and its size, without logic.
 */
namespace RemoteResources
{
    public class RemoteResourceStatus
    {
        public bool IsDownloading;
        public bool IsInQueue;
        public bool IsDownloaded;
        public bool HasUpdate;
        public bool IsPending;
        public bool IsDelayed;
        public int Size;
    }
}
