using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Progress;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression
{
    /// <summary>
    /// An answer's progressions block: the progress of the bets it tells, each its bet's value, the progress made and
    /// the bar's size (376's progress by bet reads them; the field's name is invented: no file gives it).
    /// </summary>
    public class ProgressStateDto
    {
        public List<ProgressByBetItemModel> Items { get; set; }
    }
}
