using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// The machine's bowls by their names: what is asked of a bowl by name goes to that bowl (an unknown
    /// name throws).
    /// </summary>
    public class BowlAggregationController
    {
        private readonly IDictionary<string, SlotBowlController> _bowls;

        public BowlAggregationController(params SlotBowlController[] bowls)
        {
            _bowls = bowls.ToDictionary(b => b.Name);
        }

        public void SetState(string bowlName, int state) => _bowls[bowlName].SetState(state);

        public void Default(string bowlName) => _bowls[bowlName].Default();

        public void Win(string bowlName) => _bowls[bowlName].Win();

        public Task WinAsync(string bowlName, CancellationToken token) => _bowls[bowlName].WinAsync(token);

        public AbstractIntervalAction GetHitAction(string bowlName) => _bowls[bowlName].GetHitAction();
    }
}
