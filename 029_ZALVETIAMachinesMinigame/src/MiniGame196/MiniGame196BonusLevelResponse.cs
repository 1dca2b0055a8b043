using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame196
{
    /// <summary>The answer of the 196 bonus (its wheel and its picks game read the common level fields).</summary>
    public class MiniGame196BonusLevelResponse : BonusLevelResponse
    {
    }
}
