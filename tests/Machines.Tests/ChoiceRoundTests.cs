/*
 * Plays minigame 39 end to end against a test host. The host writes a package with a two-round
 * config and text scenes, then opens a bonus with three picks and reads the server's prize values.
 * The test creates and starts the game, then clicks through the intro to pick the middle cat. It
 * waits until that cat's state machine reaches "win", and checks that the balance rose by that
 * cat's prize while the other cats stay idle.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Minigame;

namespace Machines.Tests
{
    public class ChoiceRoundTests : CheckedHosts
    {
        /// <summary>
        /// Two rounds: the intro's single "start" button sends GoToNextRound, and the cats round's
        /// three buttons cat_0 to cat_2 send their index. Its BestChoice block fires the "win"
        /// event on whichever element was selected.
        /// </summary>
        private const string Config =
            "<MiniGame name=\"cats\"><Rounds>" +
            "<Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\"><Template value=\"start\" count=\"1\"/></Component></Components></Round>" +
            "<Round name=\"cats\" scene=\"bonus/cats.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"cat_{0}\" count=\"3\"/></Component></Components>" +
            "<Execute><BestChoice><ComponentAction elementId=\"{currentSelectedId}\" eventId=\"win\"/></BestChoice></Execute></Round>" +
            "</Rounds></MiniGame>";

        [Fact]
        public void AChoiceRoundSendsThePickAndRevealsThePickedItem()
        {
            using var host = new MiniGameHost();
            host.WritePackage(39, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = Config,
                ["bonus/intro.object"] = "button start",
                ["bonus/cats.object"] = "button cat_0 win\nbutton cat_1 win\nbutton cat_2 win"
            });
            host.OpenBonusAsync(39, picks: 3).Wait();
            // These prize values are indexed the same way as the buttons, which the balance check
            // relies on.
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 39, BonusAction.Start).Result.values;
            // Balance is taken before any pick, so the later difference is the prize alone.
            var balance = host.Server.Balance;

            var game = new MiniGame39(host.GameService, new MinigameStartParams { SubGameId = 39, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            host.Game.AddChild(game.Scene);
            game.Start();

            // The round on show is read as the scene's last child, so it is looked up again after
            // each click rather than held.
            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            host.Click(Round, "start");
            host.Click(Round, "cat_1");
            // A control's state is the id of its first active state, or null if none is active.
            string State(string id) => ((ControlNode)Round().FindByUniqueId(id, '.')).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            host.RunUntil(() => State("cat_1") == "win", "the picked cat is revealed");

            // Picking cat_1 sent index 1, so the gain must equal prizes[1].
            Assert.Equal(prizes[1], host.Server.Balance - balance);
            Assert.Equal("idle", State("cat_0"));
            Assert.Equal("idle", State("cat_2"));
            game.Dispose();
        }
    }
}
