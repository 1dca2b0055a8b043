/*
 * Copies the shield Balance and its Cap from the response; nothing here keeps Balance at or below
 * Cap.
 */
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunShieldBalanceModel
    {
        public long Balance { get; set; }

        public long Cap { get; set; }

        public DragonRunShieldBalanceModel(DragonRunShieldBalanceResponse response)
        {
            Balance = response.Balance;
            Cap = response.Cap;
        }
    }
}
