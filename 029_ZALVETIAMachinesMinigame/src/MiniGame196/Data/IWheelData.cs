/*
 * Describes one wheel: its id and info, per-sector lists of indexes, prize types, values, strings
 * and states, a bonus scene path and a scene component.
 */
using System.Collections.Generic;
using Evtero.Components;
using Slots.Common.API.Model.Machine;
namespace ZALVETIA.Machines.Minigame.MiniGame196.Data
{
    public interface IWheelData
    {
        int WheelId { get; }
        WheelInfo WheelInfo { get; }
        List<int> WheelSectorIndexes { get; }
        List<BonusPrizeType> WheelSectorTypes { get; }
        List<double> WheelSectorValues { get; }
        List<string> WheelSectorStrings { get; }
        List<string> WheelSectorStates { get; }

        string MappedBonusScenePath { get; }
        /// <summary>
        /// This is the only settable member; every other property here is read-only.
        /// </summary>
        GameComponent WheelScene { get; set; }
    }
}
