using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Progress
{
    /// <summary>A spin's progress, by its key (a machine's bowl, pot or meter).</summary>
    public class MaasProgressUpdateModel
    {
        public IDictionary<string, MaasProgressItemUpdateModel> Items { get; set; } = new Dictionary<string, MaasProgressItemUpdateModel>();
    }
}
