namespace Slots.Common.Events
{
    /// <summary>
    /// Machines' downloads started.
    /// </summary>
    public class MachineDownloadStartEvent
    {
        public MachineDownloadStartEvent(params int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; }
    }

    /// <summary>
    /// A machine's download got further (Progress 0..1).
    /// </summary>
    public class MachineDownloadProgressEvent
    {
        public MachineDownloadProgressEvent(int gameId, double progress)
        {
            GameId = gameId;
            Progress = progress;
        }

        public int GameId { get; }

        public double Progress { get; }
    }

    /// <summary>
    /// Machines' downloads finished.
    /// </summary>
    public class MachineDownloadFinishEvent
    {
        public MachineDownloadFinishEvent(params int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; }
    }

    /// <summary>
    /// Every download state is forgotten (the downloads were reset).
    /// </summary>
    public class MachineDownloadResetEvent
    {
    }

    /// <summary>
    /// Machines that can be downloaded: their icons show the download badge.
    /// </summary>
    public class MachineDownloadShowIconEvent
    {
        public MachineDownloadShowIconEvent(params int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; }
    }

    /// <summary>
    /// Machines whose icons no longer show the download badge.
    /// </summary>
    public class MachineDownloadHideIconEvent
    {
        public MachineDownloadHideIconEvent(params int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; }
    }

    /// <summary>
    /// The user bought a machine.
    /// </summary>
    public class MachinePurchasedEvent
    {
        public MachinePurchasedEvent(int gameSubTypeId)
        {
            GameSubTypeId = gameSubTypeId;
        }

        public int GameSubTypeId { get; }
    }
}
