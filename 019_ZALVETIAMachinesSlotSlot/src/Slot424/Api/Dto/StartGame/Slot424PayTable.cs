/*
 * Scatter pay table: a list of icon id and value entries.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame
{
    public class Slot424PayTable
    {
        public List<Slot424MaasPayTableItem> ScatIcons { get; set; }
    }
}
