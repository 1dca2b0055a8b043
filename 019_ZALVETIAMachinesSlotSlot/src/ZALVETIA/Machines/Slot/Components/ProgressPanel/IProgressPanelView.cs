using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>A progress panel's scene: the bar, its prize and the icons that fly into it.</summary>
    public interface IProgressPanelView
    {
        /// <summary>Finds the panel's nodes in the game's scene.</summary>
        void Initialize(ProgressPanelViewParameters parameters);

        /// <summary>Shows the bar at a value of its size and the prize pool, without animation.</summary>
        void InitProgress(int value, int size, double coins);

        /// <summary>Moves the bar to a value, the given icons flying into it; ends once shown.</summary>
        Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons);

        /// <summary>Shows the panel as active (false: locked, as in free spins).</summary>
        void SetActive(bool isEnable);

        /// <summary>Ends the running animations at once.</summary>
        void Skip();
    }

    /// <summary>What a progress panel's view is initialized with.</summary>
    public class ProgressPanelViewParameters
    {
        public ProgressPanelViewParameters(MachineEnvironment machineEnvironment)
        {
            MachineEnvironment = machineEnvironment;
        }

        public MachineEnvironment MachineEnvironment { get; }

        /// <summary>The game's scene that holds the panel.</summary>
        public GameComponent GameScene => MachineEnvironment.GameScene;

        public IFramePulse FramePulse => MachineEnvironment.Game.FramePulse;
    }
}
