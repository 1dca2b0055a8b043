using System.Collections.Generic;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model with its winning lines.
    /// </summary>
    public interface IWinLinesResponse
    {
        List<Line> WinLines { get; }
    }
}
