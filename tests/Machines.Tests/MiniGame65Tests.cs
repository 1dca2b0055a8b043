using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Minigame;

namespace Machines.Tests
{
    public class MiniGame65Tests : CheckedHosts
    {
        /// <summary>
        /// Two rounds of buttons that send their index: three gates, then twelve guards, named from
        /// their templates.
        /// </summary>
        private const string Config =
            "<MiniGame name=\"gates\"><Rounds>" +
            "<Round name=\"gates\" scene=\"bonus/gates.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"gate_{0}\" count=\"3\"/></Component></Components></Round>" +
            "<Round name=\"guards\" scene=\"bonus/guards.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"guard_{0}\" count=\"12\"/></Component></Components></Round>" +
            "</Rounds></MiniGame>";

        [Fact]
        public void AGatesPickOpensTheGuardsRound()
        {
            using var host = new MiniGameHost();
            host.WritePackage(65, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = Config,
                ["bonus/gates.object"] = "button gate_0\nbutton gate_1\nbutton gate_2",
                ["bonus/guards.object"] = string.Join("\n", Enumerable.Range(0, 12).Select(i => $"button guard_{i}"))
            });
            host.OpenBonusAsync(65, picks: 3).Wait();

            var game = new MiniGame65(host.GameService, new MinigameStartParams { SubGameId = 65, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            host.Game.AddChild(game.Scene);
            game.Start();

            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            host.Click(Round, "gate_1");
            // The gate's answer ends its round with the player's end-of-round result and opens the guards.
            host.RunUntil(() => Round()?.FindByUniqueId("guard_0", '.') != null, "the guards' round opens");
            // The game is disposed here, before the using declaration disposes the host.
            game.Dispose();
        }
    }
}
