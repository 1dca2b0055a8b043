using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Progress
{
    /// <summary>One progress's checkpoints: those the spin passed and all those passed after it.</summary>
    public class MaasProgressItemUpdateModel
    {
        public List<float> CheckPointsDelta { get; set; } = new List<float>();

        public List<float> CheckPointsTotal { get; set; } = new List<float>();
    }
}
