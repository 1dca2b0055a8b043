using RemoteResources;

namespace Slots.Common.RemoteResource.Machines.Model
{
    /// <summary>
    /// One file of a machine's download, in the bundle of the machine's game sub type id; it is
    /// downloaded once the stored bytes reach its known size.
    /// </summary>
    public class RemoteMachineResource : IDownloadable<int>, ICanClone<RemoteMachineResource>
    {
        public int BundleId { get; set; }

        public string Url { get; set; }

        public string FileName { get; set; }

        public int Size { get; set; }

        public int Offset { get; set; }

        public bool IsDownloaded => Size > 0 && Offset >= Size;

        public RemoteMachineResource Clone()
        {
            return (RemoteMachineResource)MemberwiseClone();
        }
    }
}
