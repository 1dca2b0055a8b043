using System.Collections.Generic;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>
    /// Base of the bonuses: holds what a bonus's popups are made with (the game, its resources, the ui
    /// factory, the scene version) and the scatter request that sends the player's picks to the server,
    /// all taken from the machine environment on Initialize.
    /// </summary>
    public abstract class SlotBonus : ISlotBonus
    {
        protected readonly IEventAggregator _eventAggregator;
        protected Game _game;

        protected SlotBonus(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public List<int> BonusIds { get; protected set; } = new List<int>();

        protected IResourceFactory ResourceFactory { get; private set; }

        protected IUiControlFactory UiControlFactory { get; private set; }

        protected IScatterGameRequestor MinigameRequestor { get; private set; }

        protected SceneVersion SceneVersion { get; private set; }

        /// <summary>Adds a mini game id that starts this bonus.</summary>
        public SlotBonus WithBonusId(int bonusId)
        {
            BonusIds.Add(bonusId);
            return this;
        }

        /// <summary>Adds the mini game ids that start this bonus.</summary>
        public SlotBonus WithIds(IEnumerable<int> bonusIds)
        {
            BonusIds.AddRange(bonusIds);
            return this;
        }

        public virtual void Initialize(MachineEnvironment machineEnvironment)
        {
            _game = machineEnvironment.Game;
            ResourceFactory = machineEnvironment.ResourceFactory;
            UiControlFactory = machineEnvironment.UiFactory;
            SceneVersion = machineEnvironment.SlotParams.SceneVersion;
            MinigameRequestor = new ScatterGameRequestor(machineEnvironment.DoScatterRequestAsync);
        }

        public abstract Task<SlotBonusResult> Run(SpinResult spinResult);

        /// <summary>A bonus holding nothing of the machine beside its environment's parts lets go of nothing.</summary>
        public virtual void Unload()
        {
        }
    }

    /// <summary>A bonus that plays nothing: for panels whose filling starts no game of their own.</summary>
    public class NullSlotBonus : SlotBonus
    {
        public NullSlotBonus() : base(null)
        {
        }

        public override void Initialize(MachineEnvironment machineEnvironment)
        {
        }

        public override Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            return Task.FromResult(new SlotBonusResult());
        }
    }
}
