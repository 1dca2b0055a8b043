/*
 * Maps a free-spins mode id to the bowl colours it covers and drives BowlAggregationController for
 * them. Three lookup tables built in the constructor hold the same seven ids: 0, 1 and 2 each name
 * one colour, 3 to 5 name a pair and 6 names all three. Award and Default make the synchronous Win
 * or Default call for each colour in turn, while AwardAsync starts WinAsync for every colour at
 * once and waits for all. An id outside 0 to 6 does nothing, and AwardAsync then returns a
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Bowls
{
    public class Slot451BowlAnimationController
    {
        /// <summary>
        /// Shared by every table entry; each colour string is passed to it unchanged as the scatter
        /// config.
        /// </summary>
        private readonly BowlAggregationController _bowlAggregationController;
        /// <summary>
        /// Keyed by free-spins mode id; the three tables list the same ids, so Award, Default and
        /// AwardAsync agree on which colours a mode covers.
        /// </summary>
        private readonly IDictionary<int, Action> _awardActions;
        private readonly IDictionary<int, Action> _defaultActions;
        private readonly IDictionary<int, Func<CancellationToken, Task>> _awardActionsAsync;

        public Slot451BowlAnimationController(BowlAggregationController bowlAggregationController)
        {
            _bowlAggregationController = bowlAggregationController;
            _awardActions = InitializeAwardActions();
            _defaultActions = InitializeDefaultActions();
            _awardActionsAsync = InitializeAwardActionsAsync();
        }

        public void Award(int freeSpinsModeId)
        {
            // Unknown mode ids are ignored without error; mode 7, for example, leaves every bowl
            // untouched.
            if (_awardActions.TryGetValue(freeSpinsModeId, out var action))
            {
                action();
            }
        }

        public void Default(int freeSpinsModeId)
        {
            if (_defaultActions.TryGetValue(freeSpinsModeId, out var action))
            {
                action();
            }
        }

        public Task AwardAsync(int freeSpinsModeId, CancellationToken token)
        {
            if (_awardActionsAsync.TryGetValue(freeSpinsModeId, out var action))
            {
                // The action's task is returned unawaited, so the caller sees its completion,
                // failure or cancellation.
                return action(token);
            }

            return Task.CompletedTask;
        }

        private IDictionary<int, Action> InitializeAwardActions()
        {
            // Ids 1 and 2 map to yellow and red, listed out of numeric order; mode 4, for example,
            // awards blue and then red.
            return new Dictionary<int, Action>
            {
                { 0, () => AwardSingleBowl("blue") },
                { 2, () => AwardSingleBowl("red") },
                { 1, () => AwardSingleBowl("yellow") },
                { 3, () => AwardMultipleBowls("blue", "yellow") },
                { 4, () => AwardMultipleBowls("blue", "red") },
                { 5, () => AwardMultipleBowls("red", "yellow") },
                { 6, () => AwardMultipleBowls("blue", "red", "yellow") },
            };
        }
        private IDictionary<int, Action> InitializeDefaultActions()
        {
            // Mirrors the award table id for id, calling Default instead of Win.
            return new Dictionary<int, Action>
            {
                { 0, () => DefaultSingleBowl("blue") },
                { 2, () => DefaultSingleBowl("red") },
                { 1, () => DefaultSingleBowl("yellow") },
                { 3, () => DefaultMultipleBowls("blue", "yellow") },
                { 4, () => DefaultMultipleBowls("blue", "red") },
                { 5, () => DefaultMultipleBowls("red", "yellow") },
                { 6, () => DefaultMultipleBowls("blue", "red", "yellow") },
            };
        }
        private IDictionary<int, Func<CancellationToken, Task>> InitializeAwardActionsAsync()
        {
            // Same id map as the synchronous table; multi-colour entries pass the token first
            // because a params array must be the last parameter.
            return new Dictionary<int, Func<CancellationToken, Task>>
            {
                { 0, (token) => AwardSingleBowlAsync("blue", token) },
                { 2, (token) => AwardSingleBowlAsync("red", token) },
                { 1, (token) => AwardSingleBowlAsync("yellow", token) },
                { 3, (token) => AwardMultipleBowlsAsync(token, "blue", "yellow") },
                { 4, (token) => AwardMultipleBowlsAsync(token, "blue", "red") },
                { 5, (token) => AwardMultipleBowlsAsync(token, "red", "yellow") },
                { 6, (token) => AwardMultipleBowlsAsync(token, "blue", "red", "yellow") },
            };
        }
        private void AwardSingleBowl(string scatterConfig)
        {
            _bowlAggregationController.Win(scatterConfig);
        }
        private Task AwardSingleBowlAsync(string scatterConfig, CancellationToken token)
        {
            return _bowlAggregationController.WinAsync(scatterConfig, token);
        }
        /// <summary>
        /// Colours are handled in the order given, each Win call returning before the next starts.
        /// </summary>
        private void AwardMultipleBowls(params string[] scatterConfigs)
        {
            foreach (var config in scatterConfigs)
            {
                AwardSingleBowl(config);
            }
        }
        private Task AwardMultipleBowlsAsync(CancellationToken token, params string[] scatterConfigs)
        {
            // Every WinAsync call is started before any is waited on, so the colours' wins run
            // concurrently.
            var tasks = new List<Task>();
            foreach (var config in scatterConfigs)
            {
                tasks.Add(AwardSingleBowlAsync(config, token));
            }
            // Task.WhenAll completes only once every colour's task has; for mode 6 that means all
            // three. The token is applied again to the combined task through WithCancellation.
            return Task.WhenAll(tasks).WithCancellation(token);
        }

        private void DefaultSingleBowl(string scatterConfig)
        {
            _bowlAggregationController.Default(scatterConfig);
        }
        /// <summary>
        /// Default calls run one after another in the order given.
        /// </summary>
        private void DefaultMultipleBowls(params string[] scatterConfigs)
        {
            foreach (var config in scatterConfigs)
            {
                DefaultSingleBowl(config);
            }
        }
    }
}
