/*
 * Registers the Slot424 dynamic reel engine services in Autofac, each as one instance per lifetime
 * scope. The config maps twenty reel engine ids to DynamicReelIndex pairs, together with two
 * delays. The processor gets the ISlotActionProvider that is registered under the name
 * "StartRegularSpin".
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines
{
    public class Slot424DynamicReelEngineModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Ids 0 to 19 come in blocks of four: id = first * 4 + (6 - second), so id 9 is
            // DynamicReelIndex(2, 5). The processor waits PrevReelsDisableDelay between starting
            // the new engines and stopping the old ones.
            builder.Register(c => new DynamicReelEnginesConfig()
            {
                DynamicReelEngineIndexByReelId = new Dictionary<int, DynamicReelIndex>()
                {
                    { 0, new DynamicReelIndex(0, 6) },
                    { 1, new DynamicReelIndex(0, 5) },
                    { 2, new DynamicReelIndex(0, 4) },
                    { 3, new DynamicReelIndex(0, 3) },

                    { 4, new DynamicReelIndex(1, 6) },
                    { 5, new DynamicReelIndex(1, 5) },
                    { 6, new DynamicReelIndex(1, 4) },
                    { 7, new DynamicReelIndex(1, 3) },

                    { 8, new DynamicReelIndex(2, 6) },
                    { 9, new DynamicReelIndex(2, 5) },
                    { 10, new DynamicReelIndex(2, 4) },
                    { 11, new DynamicReelIndex(2, 3) },

                    { 12, new DynamicReelIndex(3, 6) },
                    { 13, new DynamicReelIndex(3, 5) },
                    { 14, new DynamicReelIndex(3, 4) },
                    { 15, new DynamicReelIndex(3, 3) },

                    { 16, new DynamicReelIndex(4, 6) },
                    { 17, new DynamicReelIndex(4, 5) },
                    { 18, new DynamicReelIndex(4, 4) },
                    { 19, new DynamicReelIndex(4, 3) }, 
                },
                SingleReelStopDelay = 200,
                PrevReelsDisableDelay = 50,
            })
            .InstancePerLifetimeScope();

            // It is registered as its concrete type. The provider reads
            // ReelIdByDynamicReelEngineIndex from it to turn index pairs from a response back into
            // engine ids.
            builder.RegisterType<DynamicReelEnginesConfigController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424DynamicReelEnginesProvider>().As<IDynamicReelEnginesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424DynamicReelEnginesProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("StartRegularSpin"))
                .InstancePerLifetimeScope();
        }
    }
}
