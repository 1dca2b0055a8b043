/*
 * Declares settable milestone data, a float callback for reward text, and a container used as the
 * sparkles destination.
 */
using System;
using ZALVETIA.Common.UI.Model.Maze;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Maze
{
    public interface IMazeMilestoneUpdater
    {
        MazeMilestoneVo MilestoneData { get; set; }
        Action<float> UpdateTextReward { get; set; }
        ContainerNode SparklesDestination { get; set; }
    }
}
