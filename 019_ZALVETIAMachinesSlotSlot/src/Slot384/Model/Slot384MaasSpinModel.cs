using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Model
{
    /// <summary>
    /// Slot384's spin as its route providers read it from the server's answer and its response provider hands it on
    /// as the slot's spin response: 424's spin model (its builder module is 424's, whose conditions and workers read
    /// that model) with what 384's answers add.
    /// </summary>
    public class Slot384MaasSpinModel : Slot424MaasSpinModel
    {
        /// <summary>
        /// The free spins' mode the answer chose, -1 where it chose none.
        /// </summary>
        public int FreeSpinMode { get; set; }

        /// <summary>
        /// The pick bonus's data as the server sends it (the bonus board reads it).
        /// </summary>
        public JObject PickBonusData { get; set; }

        public IDictionary<string, MilestoneUpdateDto> Milestones { get; set; }
    }
}
