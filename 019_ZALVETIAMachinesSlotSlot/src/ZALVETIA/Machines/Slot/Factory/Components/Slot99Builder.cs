using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot99;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for the Slot99 game: a free-fall slot (as 93's builder makes its own) on the free-fall reels, icon model
    /// and action plans, whose state machine asks for each fall and shows a spin that awards free spins with its
    /// scatters changed (<see cref="ChangeIcons"/>).
    /// </summary>
    public class Slot99Builder : CommonGameStateMachineBuilder
    {
        /// <summary>The scatter, which awards the free spins (1, as 93's constants name its scatter: invented for 99).</summary>
        public const int ScatterIcon = 1;

        /// <summary>The scatter as the free spins it awarded show it (invented).</summary>
        public const int FreeSpinsScatterIcon = 13;

        /// <summary>The view of a spin that awards free spins: its scatters shown as the free spins' scatter.</summary>
        public static void ChangeIcons(List<List<int>> viewReels)
        {
            foreach (var row in viewReels)
            {
                for (var i = 0; i < row.Count; i++)
                {
                    if (row[i] == ScatterIcon)
                    {
                        row[i] = FreeSpinsScatterIcon;
                    }
                }
            }
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FreeFallFooterComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot99IconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot99FreeFallGameStateMachineComponent());
        }

        // No spin animations: its free-fall reels game plays its spins, wins and falls (as 93's).
        protected override void BuildSpinAnimationComponents()
        {
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame,
            GameSession gameSession)
        {
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator),
                startGame);
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent<FreeFallReelsEngine>(false));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot99FreeFallActionPlanBuilderComponent());
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
