using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// Where a machine's download stands: running or not, how far (0..1), whether its icons show
    /// the download badge, and the progress bars shown on its icons.
    /// </summary>
    public class DownloadingState
    {
        public bool Downloading { get; set; }

        public float Progress { get; set; }

        public bool ShowIcon { get; set; }

        public List<ProgressBarEntity> ProgressBars { get; set; } = new List<ProgressBarEntity>();
    }
}
