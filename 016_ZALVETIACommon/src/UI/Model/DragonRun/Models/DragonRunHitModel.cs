/*
 * Copies the StepsBack, UsedShields and Hits counts of a Dragon Run hit response into a settable
 * model, unchanged.
 */
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunHitModel
    {
        public int StepsBack { get; set; }

        public int UsedShields { get; set; }

        public int Hits { get; set; }

        public DragonRunHitModel(DragonRunHitResponse response)
        {
            StepsBack = response.StepsBack;
            UsedShields = response.UsedShields;
            Hits = response.Hits;
        }
    }
}
