/*
 * Fixed respins settings: game stage numbers, icon ids and game zones as constant properties, plus
 * a stage-to-icon mapping built from them.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot199
{
    using System.Collections.Generic;

    public class Slot199RespinsConfig
    {
        public Slot199RespinsConfig()
        {
            // Keys are the game stages 0 to 4; stages 0 and 1 both map to RegularRespinIconId
            // (12), and stages 2, 3 and 4 map to icons 13, 14 and 15.
            RespinModeColorIconsReplaceMapping = new Dictionary<int, int>()
            {
                {0, RegularRespinIconId},
                {1, RegularRespinIconId},
                {2, UpdateFirstIconId},
                {3, UpdateSecondIconId},
                {4, UpdateThirdIconId}
            };
        }

        public int DefaultRegularGameStage => 0;

        public int DefaultRespinsColorGameStage => 1;

        public int FirstUpdateColorGameStage => 2;

        public int SecondUpdateColorGameStage => 3;

        public int ThirdUpdateColorGameStage => 4;

        /// <summary>
        /// A public mutable field, unlike the constant properties around it.
        /// </summary>
        public int CardStaticIconId = 30;

        /// <summary>
        /// Stays null until a caller sets it.
        /// </summary>
        public IList<int> RespinsEngineIndexes { get; set; }

        public IReadOnlyDictionary<int, int> RespinModeColorIconsReplaceMapping { get; set; }

        public int UpdateIconLineId => 16;

        public int UpdateIconColorId => 17;

        public int WheelIconId => 19;

        public int RegularIconId => 3;

        public int RegularRespinIconId => 12;

        public int UpdateFirstIconId => 13;

        public int UpdateSecondIconId => 14;

        public int UpdateThirdIconId => 15;

        public int EmptyIconId => 18;

        public int AdditionalLineIndex => 4;

        public int RegularActiveGameZone => 0;

        public int AdditionalLineFirstGameZone => 1;

        public int AdditionalLineSecondGameZone => 2;
    }
}
