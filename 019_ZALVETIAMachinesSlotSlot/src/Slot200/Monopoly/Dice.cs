/*
 * Plays a dice roll on a scene node. Drop posts "roll" to the roll node and a value event to its
 * "dice" child, then returns a task that ends after a fixed 4.4-second wait.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    using System.Threading.Tasks;
    using Evtero.Ext;
    using Evtero.Scene.V3;

    public class Dice
    {
        private const int AnimationDelay = 4400;

        private readonly AbstractNode _diceRoll;

        private readonly AbstractNode _dice;

        public Dice(AbstractNode diceRoll)
        {
            this._diceRoll = diceRoll;
            this._dice = diceRoll.FindById<AbstractNode>("dice");
        }

        public Task Drop(int value)
        {
            this._diceRoll.PostStateMachineEvent("roll");
            // The value is passed straight into the event name, so Drop(5) posts "dice_5".
            this._dice.PostStateMachineEvent($"dice_{value}");

            // The task ends on this timer, not when the animation finishes.
            return Task.Delay(AnimationDelay);
        }
    }
}
