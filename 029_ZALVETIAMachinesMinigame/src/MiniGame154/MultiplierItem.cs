/*
 * Holds a multiplier value; activation animates this item's scene and, when one is set, returns
 * the previous item's scene to its default state.
 */
using ZALVETIA.Machines.Minigame;
using Evtero.Components;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame.MiniGame154
{
    public class MultiplierItem : IMinigameItem
    {
        public GameComponent PreviousScene { private get; set; }
        public int Value { get; set; }
        public GameComponent Scene { get; set; }

        public MultiplierItem(int value)
        {
            Value = value;
        }

        public void Activate()
        {
            Scene.PostStateMachineEvent("anim");
            // The null check lets an item with no predecessor skip the reset.
            PreviousScene?.PostStateMachineEvent("default");
        }
    }
}
