/*
 * Builds a dependency-injection container around slot 424's bowl module, with hand-fed start and
 * spin response providers, an empty scene and a manual frame pulse. It then drives one start, one
 * spin and one reset through those providers. After each step it reads bowl states and progress
 * flags from the bowl data provider, and the hit animation from the bowls controller.
 */
using System.Collections.Generic;
using Autofac;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;

namespace Machines.Tests
{
    /// <summary>
    /// 424's bowls as its bowl module registers them: a bowl's state is how many of its milestone's steps (the start's)
    /// its total reached (the last spin's, else the start's), the scatters hit only the bowls the spin moved on, and a
    /// bowl's milestone starts over once reset.
    /// </summary>
    public class BowlProgressionTests
    {
        [Fact]
        public void A_bowl_stands_at_the_steps_its_milestone_reached_and_only_the_bowls_a_spin_moved_on_are_hit()
        {
            // Writable providers let the test push each server response by hand, so every
            // assertion sees exactly the model pushed just before it.
            var start = new WritableResponseProvider<Slot424MaasStartGameModel>();
            var spin = new WritableResponseProvider<Slot424MaasSpinModel>();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Slot424BowlModule>();
            builder.RegisterInstance(start).As<IResponseProvider<IStartMilestoneModelProvider>>();
            builder.RegisterInstance(spin).As<IResponseProvider<IMilestoneModelProvider>>();
            // The scene provider hands back null scenes, so nothing here depends on a loaded slot
            // scene.
            builder.RegisterInstance(new NoScene()).As<ISlotSceneProvider>();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>();
            using var container = builder.Build();
            var data = container.Resolve<SlotBowlDataProvider>();
            var bowls = container.Resolve<BowlsController>();

            start.PushNext(new Slot424MaasStartGameModel
            {
                MilestonesConfigurationModel = new MilestonesConfigurationModel
                {
                    MilestonesConfiguration = { ["InstantWinBowl"] = new List<int> { 10, 20, 30 }, ["ResSpinBowl"] = new List<int> { 5 } }
                },
                MilestonesModel = new MilestonesModel { Milestones = { ["InstantWinBowl"] = new MilestoneModel { Total = 12 } } }
            });
            // Steps are 10, 20 and 30 and the total is 12, so only the first step is reached: 12 ≥
            // 10 but 12 < 20, giving 1.
            Assert.Equal(1, data.GetMilestoneState("InstantWinBowl"));
            // The start model has no milestone for this bowl, so with one step of 5 it stands at
            // 0.
            Assert.Equal(0, data.GetMilestoneState("ResSpinBowl"));
            // No spin has been pushed yet, so no bowl moved and the hit is an empty action.
            Assert.IsType<EmptyIntervalAction>(bowls.GetHitAction());

            spin.PushNext(new Slot424MaasSpinModel
            {
                MilestonesModel = new MilestonesModel { Milestones = { ["InstantWinBowl"] = new MilestoneModel { Total = 25 }, ["ResSpinBowl"] = new MilestoneModel { Total = 5 } } },
                MilestonesUpdateModel = new MilestonesUpdateModel { MilestonesUpdate = { ["InstantWinBowl"] = new MilestoneUpdateModel { Added = 13, Total = 25 } } }
            });
            // The spin's total of 25 now decides the state: 25 ≥ 20 but 25 < 30, giving 2.
            Assert.Equal(2, data.GetMilestoneState("InstantWinBowl"));
            Assert.Equal(1, data.GetMilestoneState("ResSpinBowl"));
            // Only InstantWinBowl has an update entry (Added 13), so only it is flagged.
            // ResSpinBowl reached its step through the total alone.
            Assert.True(data.ShouldUpdateProgress("InstantWinBowl"));
            Assert.False(data.ShouldUpdateProgress("ResSpinBowl"));
            // One moved bowl yields one child in the parallel hit.
            var hit = Assert.IsType<ParallelInterval>(bowls.GetHitAction());
            Assert.IsType<FuncIntervalAction>(Assert.Single(hit.ChildActions));

            // After the reset the bowl reads 0 although the spin model still holds a total of 25.
            data.ResetMilestonesModel("InstantWinBowl");
            Assert.Equal(0, data.GetMilestoneState("InstantWinBowl"));
        }

        private sealed class NoScene : ISlotSceneProvider
        {
            public GameComponent SlotScene => null;

            public GameComponent SoundScene => null;
        }
    }
}
