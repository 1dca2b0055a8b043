using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Jackpot
{
    /// <summary>
    /// A jackpot mini game's wheel: each sector shows won or lost for the jackpot the wheel stops
    /// at, then the wheel spins through its start state to its stop state.
    /// </summary>
    public abstract class JackpotWheel : UiControl
    {
        protected JackpotWheel(AbstractNode root)
            : base(root)
        {
        }

        /// <summary>
        /// The node whose state machine plays the wheel.
        /// </summary>
        protected abstract ControlNode WheelContentSceneObject { get; }

        protected abstract string WheelInitStateName { get; }

        protected abstract string WheelStartStateName { get; }

        protected abstract string WheelEndStateName { get; }

        /// <summary>
        /// Sets every sector of the wheel for the jackpot won (InitializeSector for each).
        /// </summary>
        protected abstract void InitializeWheelSectors(string jackpotName);

        /// <summary>
        /// Puts the wheel in its first state with its sectors set for the jackpot won.
        /// </summary>
        public void Initialize(string jackpotName)
        {
            WheelContentSceneObject.PostStateMachineEvent(WheelInitStateName);
            InitializeWheelSectors(jackpotName);
        }

        /// <summary>
        /// Spins the wheel; the task ends once it has stopped.
        /// </summary>
        public async Task SpinAsync(CancellationToken token = default)
        {
            await WheelContentSceneObject.PostStateMachineEventAsync(WheelStartStateName, token);
            await WheelContentSceneObject.PostStateMachineEventAsync(WheelEndStateName, token);
        }

        /// <summary>
        /// A sector wins where its id names the jackpot won ("major" and "major_1" both name
        /// "major"), and loses otherwise.
        /// </summary>
        protected void InitializeSector(string jackpotName, ContainerNode sector, Action lose, Action win)
        {
            string id = sector?.Id ?? string.Empty;
            int suffix = id.LastIndexOf('_');
            if (suffix > 0 && int.TryParse(id.Substring(suffix + 1), out _))
            {
                id = id.Substring(0, suffix);
            }
            if (string.Equals(id, jackpotName, StringComparison.OrdinalIgnoreCase))
            {
                win();
            }
            else
            {
                lose();
            }
        }
    }
}
