using System.Linq;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// The machine's bowls (by the names it gives) on their milestones: each bowl shows the state its
    /// milestone reached, moved on where the last route moved it; a bowl can be filled up or emptied, and the
    /// scatters' hit plays on the bowls the last route moved on.
    /// </summary>
    public class BowlsController
    {
        private readonly BowlConfiguration _configuration;
        private readonly SlotBowlDataProvider _dataProvider;
        private readonly BowlAggregationController _aggregationController;
        private readonly string[] _bowlNames;

        public BowlsController(BowlConfiguration configuration, SlotBowlDataProvider dataProvider,
            BowlAggregationController aggregationController, params string[] bowlNames)
        {
            _configuration = configuration;
            _dataProvider = dataProvider;
            _aggregationController = aggregationController;
            _bowlNames = bowlNames;
        }

        /// <summary>Every bowl shows its milestone's state (as the game starts).</summary>
        public void SetProgress()
        {
            foreach (var bowlName in _bowlNames)
            {
                SetProgress(bowlName);
            }
        }

        public void SetProgress(string bowlName)
        {
            _aggregationController.SetState(bowlName, _dataProvider.GetMilestoneState(bowlName));
        }

        public void UpdateIfNeeded()
        {
            foreach (var bowlName in _bowlNames.Where(_dataProvider.ShouldUpdateProgress))
            {
                SetProgress(bowlName);
            }
        }

        public void SetToMaxState(string bowlName)
        {
            _aggregationController.SetState(bowlName, _configuration.MaxState);
        }

        public void Reset(string bowlName)
        {
            _aggregationController.SetState(bowlName, 0);
        }

        public AbstractIntervalAction GetHitAction()
        {
            var hits = _bowlNames.Where(_dataProvider.ShouldUpdateProgress).Select(_aggregationController.GetHitAction).ToArray();
            return hits.Length > 0 ? new ParallelInterval(hits) : new EmptyIntervalAction(0);
        }
    }
}
