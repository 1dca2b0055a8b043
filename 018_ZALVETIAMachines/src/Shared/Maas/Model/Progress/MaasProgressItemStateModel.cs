using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Progress
{
    /// <summary>One progress's checkpoints passed so far.</summary>
    public class MaasProgressItemStateModel
    {
        public List<float> PassedCheckPoints { get; set; } = new List<float>();
    }
}
