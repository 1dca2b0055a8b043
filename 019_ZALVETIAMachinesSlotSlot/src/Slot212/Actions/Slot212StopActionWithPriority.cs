/*
 * Reel stop action in which chosen priority reels stop first, each with its own anticipation
 * effect. GetReelsStopAction builds one sequence: the stop sound, then all priority reels in
 * parallel, then a fixed pause, then every other reel in index order. Each priority reel starts
 * its anticipator, waits, stops with no extra delay, waits again and then stops the anticipator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot212.Actions;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

[SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Reviewed. Suppression is OK in this case because this field will be disposed inside of the BaseAction.Clear().")]
internal class Slot212StopActionWithPriority : SequentialAnticipatedSlotStopAction
{
    private const int PriorityReelsDelay = 1000;
    private const int FakeIconId = 99;

    private readonly IList<int> _priorityReelIndexes;

    internal Slot212StopActionWithPriority(
        ReelEngine engine,
        List<List<int>> viewReels,
        ISpinConfig spinConfig,
        IAnticipationConfig anticipationConfig,
        IReelSoundModel sounds,
        IReelAnimationActivator anticipatorActivator,
        IList<int> priorityReelIndexes)
        : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator) =>
        _priorityReelIndexes = priorityReelIndexes;

    [Pure]
    protected override AbstractIntervalAction GetReelsStopAction()
    {
        // The 1000 ms pause after the priority group is added even when the priority list is
        // empty.
        var resultList = new List<AbstractIntervalAction>
        {
            new ReelStopSoundAction(Engine, Sounds.GetStopReelSound()),
            CreatePriorityReelsStopAction(),
            new EmptyIntervalAction(PriorityReelsDelay),
        };

        // Each non-priority reel is followed by its own disable-anticipator action, so a reel's
        // anticipation ends only after that reel stops.
        for (var i = 0; i < Engine.ReelConfig.ReelCount; ++i)
        {
            if (_priorityReelIndexes.Contains(i))
            {
                continue;
            }

            var reelStopParams = ReelStopParamsList[i];
            resultList.Add(CreateReelStopAction(i, reelStopParams));
            resultList.Add(reelStopParams.DisableAnticipatorAction);
        }

        return new SequenceInterval(resultList);
    }

    [Pure]
    private AbstractIntervalAction CreatePriorityReelsStopAction()
    {
        var priorityReelsActions = new List<AbstractIntervalAction>();

        foreach (var reelIndex in _priorityReelIndexes)
        {
            var reelStopParams = ReelStopParamsList[reelIndex];
            // This sets Delay on the shared entry in ReelStopParamsList. The reel then stops as
            // soon as the preceding 1000 ms wait ends.
            reelStopParams.Delay = 0;

            // Each priority reel takes at least 2000 ms plus its stop time. Running them in
            // parallel makes the whole group last about as long as the slowest reel.
            priorityReelsActions.Add(new SequenceInterval([
                new FuncIntervalAction(
                    () => AnticipatorActivators.Start(reelIndex, 0, FakeIconId, 0),
                    doActionOnEnd: true),
                new EmptyIntervalAction(PriorityReelsDelay),
                CreateReelStopAction(reelIndex, reelStopParams),
                new EmptyIntervalAction(PriorityReelsDelay),
                new FuncIntervalAction(
                    () => AnticipatorActivators.Stop(reelIndex, 0, FakeIconId, 0),
                    doActionOnEnd: true),
            ]));
        }

        return new ParallelInterval(priorityReelsActions);
    }
}
