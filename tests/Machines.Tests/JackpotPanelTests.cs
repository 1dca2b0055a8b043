using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Evtero.Components;
using Evtero.Scene.V3;
using Slots.Common;
using ZALVETIA.Machines.Core.Conditions;
using ConditionProvider = ZALVETIA.Machines.Shared.Slot.Common.ConditionProvider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame;

namespace Machines.Tests
{
    /// <summary>
    /// A MAAS machine's jackpot panel (its common module): each jackpot's element in the panel's node shows the bet times
    /// the multiplier the start gives the jackpot's id.
    /// </summary>
    public class JackpotPanelTests
    {
        [Fact]
        public void Slot421sPanelShowsEachJackpotAsTheBetTimesTheStartsMultiplierOfItsId()
        {
            using var host = new MiniGameHost();
            var start = new Slot421StartGameResponseProvider(new GameSession(), new JackpotFeatureProvider()).ConvertObject(new Slot421MaasStartGameModel
            {
                Bets = new List<long> { 100, 200 },
                LastBet = 200,
                Jackpots = new MaasJackpots { Jackpots = { ["5"] = 50, ["2"] = 1000 } },
            });
            var starts = new DefaultStartGameResponseProvider();
            starts.PushNext(start, null);
            IConditionProvider conditions = new ConditionProvider();
            conditions.RegisterCondition("IsFreeSpinsEnd", new FuncCondition(() => false));
            var scene = new ContainerNode(host.Game) { Id = "root" };
            var panel = new ContainerNode(host.Game) { Id = "jp_panel" };
            var texts = new[] { "mini", "grand" }.Select(name => new BitmapTextNode(host.Game, null) { Id = "jackpot_" + name }).ToList();
            scene.AddChild(panel);
            texts.ForEach(panel.AddChild);
            var builder = new ContainerBuilder();
            builder.RegisterModule<JackpotPanelCommonModule>();
            builder.RegisterInstance(starts).As<IStartGameResponseProvider>();
            builder.RegisterInstance(conditions);
            builder.RegisterInstance(new Bet()).As<ISlot421BetProvider>();
            builder.RegisterInstance(new Scene { SlotScene = scene }).As<ISlotSceneProvider>();
            builder.RegisterInstance(new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int> { [NamedJackpot.Mini] = 5, [NamedJackpot.Grand] = 2 } })
                .As<IJackpotTypeToIdMappingConfig>();
            builder.RegisterInstance(new JackpotPanelNodesCommonStructureConfig
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                    { ["Default"] = new JackpotPanelStructureSubConfig { RootJackpotPanel = "jp_panel", JackpotElementPattern = "jackpot_{0}" } },
            }).As<IJackpotPanelNodesCommonStructureConfig>();
            foreach (var type in new[] { NamedJackpot.Mini, NamedJackpot.Grand })
            {
                builder.RegisterType<Slot421JackpotElementDataCalculator>().WithParameter(new TypedParameter(typeof(NamedJackpot), type))
                    .As<IJackpotElementDataCalculator>();
            }
            using var container = builder.Build();

            container.Resolve<IJackpotPanelController>().Update();

            Assert.Equal(new[] { "10,000", "200,000" }, texts.Select(text => text.TextRenderer.Text));
        }

        private sealed class Scene : ISlotSceneProvider
        {
            public GameComponent SlotScene { get; set; }

            public GameComponent SoundScene { get; set; }
        }

        private sealed class Bet : ISlot421BetProvider
        {
            public event Action<long> OnBetChanged;

            public long GetBetValue() => 200;
        }
    }
}
