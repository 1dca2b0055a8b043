using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive
{
    /// <summary>
    /// Slot311's puzzle progressive: the pieces gathered over its puzzles as the answers tell them (Current: the milestone
    /// <see cref="MilestoneKey"/>'s total, an invented key, kept where an answer tells none; the start's before any spin) and
    /// as its popups last showed them (Previous, from the start's). Its popups write both.
    /// </summary>
    public class Slot311ProgressiveProvider
    {
        public const string MilestoneKey = "Puzzle";

        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private Slot424MaasSpinModel _told;
        private ProgressiveState _current;
        private ProgressiveState _previous;

        public Slot311ProgressiveProvider(IResponseProvider<Slot424MaasSpinModel> spinModel, IResponseProvider<Slot424MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _startModel = startModel;
        }

        public ProgressiveState Current
        {
            get
            {
                _current ??= new ProgressiveState { currentProgress = Total(_startModel.Current?.MilestonesModel) ?? 0 };
                var spin = _spinModel.Current;
                if (spin != _told)
                {
                    _told = spin;
                    _current.currentProgress = Total(spin?.MilestonesModel) ?? _current.currentProgress;
                }
                return _current;
            }
        }

        public ProgressiveState Previous =>
            _previous ??= new ProgressiveState { currentProgress = Total(_startModel.Current?.MilestonesModel) ?? 0 };

        private static int? Total(MilestonesModel milestones)
        {
            return milestones?.Milestones != null && milestones.Milestones.TryGetValue(MilestoneKey, out var milestone) ? milestone.Total : null;
        }
    }
}
