/*
 * Builds wheel models from the response, each with its wedges sorted by WedgeId, plus a plain
 * holder that pairs a wedge's id and value with its shield icon control.
 */
using Slots.Common.API.Model.DragonRun.DTO;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunWheelInfo
    {
        public DragonRunWheelType WheelType { get; set; }

        public IEnumerable<DragonRunWheelWedgeData> Wedges { get; set; }

        public DragonRunWheelInfo(DragonRunWheelInfoResponse response)
        {
            // Paid wheels map to Extra and all others to Normal.
            WheelType = response.PaidWheel
                ? DragonRunWheelType.Extra
                : DragonRunWheelType.Normal;
            // The query is deferred: every enumeration rebuilds the wedge objects from
            // response.Wedges and sorts them again, and because OrderBy is stable, equal ids keep
            // their response order.
            Wedges = from x in response.Wedges
                     select new DragonRunWheelWedgeData(x) into x
                     orderby x.WedgeId
                     select x;
        }
    }

    public class DragonRunWheelWedgeData
    {
        public int WedgeId { get; set; }

        public int WedgeValue { get; set; }

        public bool HasShield { get; set; }

        public DragonRunWheelWedgeData(DragonRunWheelWedgeResponse response)
        {
            WedgeId = response.WedgeId;
            WedgeValue = response.WedgeValue;
            HasShield = response.HasShield;
        }
    }

    /// <summary>
    /// Has no constructor, so all three properties stay unset until assigned.
    /// </summary>
    public class WheelWedgeUiControlDataModel
    {
        public int WedgeId { get; set; }

        public int WedgeValue { get; set; }

        public DragonRunWheelShieldItemUiControl WedgeRewardIconUiControl { get; set; }
    }
}
