using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero.Media;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using StandIns;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace Machines.Tests
{
    public class BonusGameHostTests : CheckedHosts
    {
        /// <summary>
        /// Slot45's bonus spin opens MiniGame45 on the game: the player backs out of it, or plays its intro's choice (the answer's icons
        /// at the pick its lives) and its arena's steps to the server's win, whose popup its collect closes, the win paid once; the host takes
        /// it away and the slot goes on to idle. Left under way, it is restored as the machine starts.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(true, true)] // left under way before its last step: restored as the machine starts, its steps replayed (its lives FAILS at NUMBER_OF_ROOM), then its last
        [InlineData(true, false, true)] // its first step lost (the stand-in's BonusFailPicks, its answer's value 0, BonusPickValueTold): nothing paid, then the rest stepped
        public async Task A_machines_bonus_spin_opens_its_mini_game_on_the_game_and_the_slot_goes_on_once_it_closes(bool plays, bool restored = false, bool lost = false)
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 45);
            // No free spins: a random spin's scatters would win them beside the bonus, and the slot would go on to them, not to idle.
            server.Configuration(45).ScattersForFreeSpins = int.MaxValue;
            // (a restored bonus: its spin, its choice of the most lives and its steps but the last before the player left, its win paid
            // whole as it ends, as its game pays it; twelve choices, so that one holds two lives at least)
            var (balance, stepsPlayed) = (server.Balance, 0);
            // (a lost step: the second pick's, the first step's, its own prize told, 0; each room three lives, so that steps are won after it)
            if (lost)
                (server.Configuration(45).BonusFailPicks, server.Configuration(45).BonusPickValueTold, server.Configuration(45).BonusRoomPicksExact) = (new List<int> { 2 }, true, true);
            if (restored)
            {
                (server.Configuration(45).BonusPicksRestored, server.Configuration(45).BonusLevelsRestored, server.Configuration(45).BonusPrizes) = (true, true, 12);
                await SlotRangeFactoryTests.PlayedSpinsAsync(server, 45, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                balance = server.Balance;
                var played = new GameService(server.Url, () => new HttpClient());
                var lives = (await played.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, 45, Slots.Common.Plugin.Model.BonusAction.Start)).icons;
                await played.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(lives.IndexOf(lives.Max()), 45);
                for (; stepsPlayed < lives.Max() - 1; stepsPlayed++)
                    await played.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(stepsPlayed, 45);
            }
            var aggregator = new EventAggregator();
            var files = new Dictionary<string, string>
            {
                // (its wilds' objects, which a line won with a wild, as the restored spin's may show at the start, looks up)
                ["slot/wild.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"control icon_{icon} wild0 wild1 wild2 cycle")),
            };
            // The program's machines' module registers the mini games with the game and the services they take; its bonus's config and
            // scenes are the shipped package's.
            BonusGameHost bonusHost = null;
            var game = await SlotFactoryTests.StartAsync(host, server, 45, typeof(Slot45Builder), aggregator, files, builder =>
            {
                builder.RegisterModule<MiniGamesModule>();
                builder.RegisterInstance(host.Game);
                builder.RegisterInstance(host.Requests);
                builder.RegisterInstance(aggregator).As<IEventAggregator>();
                builder.RegisterInstance(new GameService(server.Url, () => new HttpClient())).As<IGameService>();
                builder.RegisterBuildCallback(container => bonusHost = container.Resolve<BonusGameHost>());
            }, shipped: MiniGameHost.Shipped("game45", "bonus/"));

            // The test build's cheat that a tap on the fourth reel sets: the server answers a bonus.
            if (!restored)
            {
                ((MachineEnvironment)game.ReelsGame.GameEnvironment).CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            }
            ContainerNode Round() => (ContainerNode)((ContainerNode)bonusHost?.MiniGame?.Scene)?.Children.LastOrDefault();
            host.RunUntil(() => bonusHost.MiniGame is MiniGame45 && Round() != null, "the bonus opens the machine's mini game");
            var miniGame = bonusHost.MiniGame;
            host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the mini game is on the game");
            Assert.True(ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Bonus));

            if (plays)
            {
                if (!restored)
                {
                    balance = server.Balance;
                    host.Click(Round, "choice_1");
                }
                host.RunUntil(() => Round()?.BfSearch<AbstractNode>("item_0") != null, "its arena shows");
                // (Its steps until the server's game is won, as its state tells; a restore's played before.)
                var (service, steps) = (new GameService(server.Url, () => new HttpClient()), stepsPlayed);
                while (!service.StateAsync(45).Result.bonusGameCompleted)
                {
                    var (before, answered) = (server.Balance, host.Answered);
                    host.Click(Round, $"item_{steps++}");
                    // (the lost step answered, paying nothing)
                    host.RunUntil(() => (lost && steps == 1 ? host.Answered > answered : server.Balance > before) || host.LoggedErrors.Count > 0, "the step is paid");
                    Assert.Empty(host.LoggedErrors);
                }
                Assert.InRange(steps, stepsPlayed + 1, 3);
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the slot goes on");
                Assert.True(server.Balance > balance);
                Assert.Equal(server.Balance, ((MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
                Assert.Empty(host.LoggedErrors);
                return;
            }
            // The player backs out of the game: the host takes it away and the slot goes on.
            host.OnGameThread(() => miniGame.OnNavigateBack());
            host.RunUntil(() => bonusHost.MiniGame == null && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the slot goes on");
            Assert.False(host.Game.HasComponent(miniGame.Scene));
        }

        [Fact]
        public async Task An_older_video_slots_bonus_opens_its_older_mini_game_and_the_slot_hears_it_finished()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, 18);
            server.Configuration(18).BonusPicks = 1;
            server.Configuration(18).BonusFinishedState = "CLOSED";
            // (no free spins: a random scatter's would hold the bonus, not what this checks)
            server.Configuration(18).ScattersForFreeSpins = int.MaxValue;
            // The machine's package holds the slot's and its mini game's scenes (one loading screen, V1, for both).
            VideoSlotPluginTests.WritePackages(host, server, 18, SmartMiniGameTests.Package(), SmartMiniGameTests.Config);
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var (bonusHost, aggregator, _, container) = Hosted(host, new GameService(server.Url, () => new HttpClient()), builder =>
            {
                // The older video slots registered by their own type, as the program's machines' module registers them.
                builder.RegisterType<VideoSlotPlugin>().ExternallyOwned();
                builder.RegisterInstance(new UserSettings(new SmartMiniGameTests.Settings()));
                builder.RegisterInstance(new GameSession { SessionInfo = new SessionInfo() });
            });
            using var _ = container;
            var plugin = container.Resolve<VideoSlotPlugin>(new TypedParameter(typeof(int), 18), new TypedParameter(typeof(bool), false),
                new TypedParameter(typeof(IUiControlFactory), new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, "game18"))));
            var finished = new Finished();
            aggregator.AddListener(finished);
            plugin.CreateLoadingScreen();
            host.Load(() => plugin.CreateAsync(new ContainerNode(host.Game), new Evtero.Size(0, 0), new PluginFeatures { IsAutoSpinEnabled = true }, CancellationToken.None, host.Requests, null, aggregator), "the plug-in is made");
            host.OnGameThread(plugin.Start);

            // A test build's cheat asks the server for a bonus on the next spin.
            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => bonusHost.MiniGame is MiniGame18 && host.Game.HasComponent(bonusHost.MiniGame.Scene), "the bonus opens the machine's mini game on the game");
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            SmartMiniGameTests.Tap(host, scene, "item1");
            host.RunUntil(() => scene.FindById<SceneObject>("back.button") != null, "the win is shown");
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            // (Its own bonus's notice, OnBonus, opens nothing: the host logged no error.)
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // left under way after its choice: its restore popup's play opens it, the choice replayed (USER_CHOISE_IN_NEW_LEWEL of RESTORE_ICONS), then its shots
        public async Task An_older_video_slot_named_after_its_number_opens_its_mini_game_named_so_which_plays_to_its_win(bool restored)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, 56);
            // (its choice of shots a room of one or two, each shot its coins, the last one's answer its end)
            (server.Configuration(56).BonusRoomPicks, server.Configuration(56).BonusRoomEndsOnItsPicks, server.Configuration(56).BonusFinishedState) = (2, true, "GameOver");
            // (no free spins: a random scatter's would hold the bonus, not what this checks)
            server.Configuration(56).ScattersForFreeSpins = int.MaxValue;
            server.Configuration(56).BonusPicksRestored = restored;
            // The machine's package holds the slot's scenes and its mini game's rounds (V3, as its game reads them): its intro, its choice of
            // shots, its shots (the puck's shot a button) and its win popup.
            static string Round(string name, string button, int count, string value) => $"<Round name=\"{name}\" scene=\"bonus/{name}.object\"" + (value == "FinishGame" ? " type=\"Popup\" isFinalRound=\"true\"" : "")
                + $"><Components><Component type=\"ButtonSet\" sendValue=\"{value}\"><Template value=\"{button}\" count=\"{count}\"/></Component></Components></Round>";
            // (a restored bonus: its spin and choice before the player left, offered in the restore popup)
            var files = new Dictionary<string, string>();
            var balance = server.Balance;
            if (restored)
            {
                files["BonusRecovery.object"] = "button PlayBtn\ntext BtnName @PlayBtn\ntext TitleText\ntext line0\ntext line1\nbutton CloseBtn";
                await SlotRangeFactoryTests.PlayedSpinsAsync(server, 56, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                balance = server.Balance;
                await new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, 56);
            }
            VideoSlotPluginTests.WritePackages(host, server, 56, new Dictionary<string, string>(files)
            {
                ["bonus/config.xml"] = "<MiniGame name=\"hockey\"><Rounds>" + Round("intro", "start", 1, "GoToNextRound") + Round("choice", "item_{0}", 3, "Index")
                    + Round("shots", "shot_{0}", 1, "Index").Replace("</Round>", "<Execute><BonusPickResult><ComponentAction elementId=\"puck\" eventId=\"moving\"/></BonusPickResult></Execute></Round>")
                    + Round("win", "collect", 1, "FinishGame") + "</Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                ["bonus/choice.object"] = "button item_0\nbutton item_1\nbutton item_2",
                // (its puck's trajectory, which plays on as the game waits for the shot)
                ["bonus/shots.object"] = "button shot_0\ncontrol puck moving^",
                ["bonus/win.object"] = "button collect",
            });
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

                // Its video slot by its own type, as the program's machines' module registers it (VideoSlot56Hockey, found by its number).
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot56Hockey), 56);
            using var _ = container;

            // Its bonus opens its mini game, MiniGame56Hockey (named after the machine's number, as its slot is), on the game: past its
            // intro, its choice gives the answer's shots, each shot paid, the last one's answer opening its win popup, whose collect closes
            // it: the host pays the win once and the slot hears its bonus finished.
            if (restored)
                RestorePopupPlayed(host, plugin);
            else
            {
                aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            }
            host.RunUntil(() => bonusHost.MiniGame is MiniGame56Hockey && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0,
                "the bonus opens the machine's mini game on the game");
            Assert.Empty(host.LoggedErrors);
            var miniGame = bonusHost.MiniGame;
            ContainerNode Shown() => (ContainerNode)((miniGame.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode ?? (ContainerNode)miniGame.Scene).Children.LastOrDefault();
            if (!restored)
            {
                host.Click(Shown, "start");
                balance = server.Balance;
                host.Click(Shown, "item_1");
            }
            // (Shot until the server's game is over, as its state tells.)
            var (service, shots) = (new GameService(server.Url, () => new HttpClient()), 0);
            host.RunUntil(() => Shown()?.BfSearch<AbstractNode>("shot_0") != null, "its shots show");
            while (!service.StateAsync(56).Result.bonusGameCompleted)
            {
                var before = server.Balance;
                host.Click(Shown, "shot_0");
                host.RunUntil(() => server.Balance > before || host.LoggedErrors.Count > 0, "the shot is paid");
                Assert.Empty(host.LoggedErrors);
                shots++;
            }
            host.RunUntil(() => Shown()?.BfSearch<AbstractNode>("collect") != null || host.LoggedErrors.Count > 0, "the win shows");
            Assert.Empty(host.LoggedErrors);
            Assert.InRange(shots, 1, 2);
            var won = server.Balance - balance;
            host.Click(Shown, "collect");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(miniGame.Scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// VideoSlot9's bonus opens MiniGame9 (V1) through the host: past its intro, its lobby's second pick (its multiplier the answer's
        /// icon, the room's picks) opens its thimbles, whose cups' picks (the room's prizes their colours) are each answered to the server's
        /// end, which pays its win; the win popup tells it, which the host pays once; its back button closes it and the slot hears it finished.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // left under way after its thimbles' room and a cup: restored in that room (NUMBER_OF_ROOM, MULTIPLIERS), asked for again, its cup replayed, then the rest
        [InlineData(false, 2)] // its swords' room: each sword's prize (its amount) flies to the box of that value, the last answer's 18 icons ending it
        [InlineData(false, 0)] // its rabbits' room: three hats of one rabbit (its icons the hats picked, a pair bordered), the third's every hat's prize ending it
        public async Task VideoSlot9s_bonus_plays_its_lobby_and_its_thimbles_to_its_win(bool restored, int room = 1)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            await using var server = await GameServer.StartAsync(0, 9);
            var configuration = server.Configuration(9);
            // (the server's own bonus of 9's, each room three picks of a kind; restored: its room's picks told as 9's restore reads them, its room asked for again)
            configuration.ScattersForFreeSpins = int.MaxValue;
            // Its bonus's files as the app ships them in its packages (its intro, lobby, rooms and wins, their tweens, sprites and
            // particles; its loading scene; the common map's thimbles and colours).
            var files = ShippedPackage("game9").Where(file => file.Key.StartsWith("bonus/") || file.Key == "loading/scene.object").ToDictionary(file => file.Key, file => file.Value);
            var balance = server.Balance;
            var earlier = 0L;
            if (restored)
            {
                files["BonusRecovery.object"] = "button PlayBtn\ntext BtnName @PlayBtn\ntext TitleText\ntext line0\ntext line1\nbutton CloseBtn";
                await SlotRangeFactoryTests.PlayedSpinsAsync(server, 9, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                balance = server.Balance;
                var service = new GameService(server.Url, () => new HttpClient());
                await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, 9);
                earlier = (await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, 9)).amount;
            }
            VideoSlotPluginTests.WritePackages(host, server, 9, files, new Dictionary<string, string> { ["slot/map.xml"] = ShippedPackage("game9_common")["slot/map.xml"] });
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot9), 9);
            using var _ = container;

            if (restored)
                RestorePopupPlayed(host, plugin);
            else
            {
                aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            }
            host.RunUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame9.MiniGame.MiniGame9 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0,
                "the bonus opens the machine's mini game on the game");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            var multiplier = "x" + configuration.BonusRoomPicks;
            if (!restored)
            {
                balance = server.Balance;
                Press(host, scene, "start.button");
                Press(host, scene, $"{room + 1}.button");
                // (its multiplier, the room's picks, shown on the item picked)
                host.RunUntil(() => scene.FindById<BitmapTextSceneObject>($"{room + 1}selected.text")?.TextRenderer.Text != null || host.LoggedErrors.Count > 0, "the lobby's pick shows its multiplier");
                multiplier = scene.FindById<BitmapTextSceneObject>($"{room + 1}selected.text").TextRenderer.Text;
            }
            else
            {
                // (the cup picked before replayed in its room, its prize over the multiplier)
                host.RunUntil(() => ((SceneObject)bonusHost.MiniGame.Scene).FindById<BitmapTextSceneObject>("cup1.text")?.TextRenderer.Text == (earlier / configuration.BonusRoomPicks).ToString("N0")
                    || host.LoggedErrors.Count > 0, "the restore's cup is replayed");
                Assert.Empty(host.LoggedErrors);
                scene = (SceneObject)bonusHost.MiniGame.Scene;
            }
            // The cups' picks, each answered, until the win shows.
            var cups = restored ? 1 : 0;
            // (as many as the room's picks, its multiplier: the swords left stay touchable till the end shows)
            while (scene.FindById<SceneObject>("back.button") == null && cups < int.Parse(multiplier[1..]))
            {
                Evtero.Scene.V1.Widgets.Button cup = null;
                host.RunUntil(() => (cup = Enumerable.Range(1, room == 1 ? 3 : 18).Select(item => scene.FindById<Evtero.Scene.V1.Widgets.Button>(room switch { 0 => $"hat{item}.button", 1 => $"cup{item}.button", _ => $"btn{item}" }))
                    .FirstOrDefault(button => button?.IsTouchable == true && button.Active)) != null
                    || scene.FindById<SceneObject>("back.button") != null || host.LoggedErrors.Count > 0, "a cup can be picked or the win shows");
                Assert.Empty(host.LoggedErrors);
                if (cup == null)
                    break;
                var touch = At(cup);
                // (a sword picked as its touch ends)
                host.OnGameThread(() => { cup.SendEvent(new Evtero.Events.TouchEvent(touch)); if (room != 1) cup.SendEvent(new Evtero.Events.UpEvent(touch, touch)); });
                // (its answer heard: its cup shows its prize over the multiplier; a sword taken from the picks)
                var prize = room == 2 ? null : scene.FindById<BitmapTextSceneObject>(cup.Id.Replace("button", "text"));
                var text = prize?.TextRenderer.Text;
                host.RunUntil(() => (prize == null ? !cup.IsTouchable : prize.TextRenderer.Text != text) || host.LoggedErrors.Count > 0, cup.Id + " is answered");
                Assert.Empty(host.LoggedErrors);
                cups++;
            }
            Assert.Equal("x" + cups, multiplier);
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// An older video slot's bonus opens the mini game of its machine's folder (named after no number) on the game; past its intro,
        /// its picks reveal their prizes to its win popup, whose back button closes it: the host pays the win once and the slot hears its
        /// bonus finished.
        /// </summary>
        [Theory]
        [InlineData(30)] // MiniGame30's Waikiki tiki: each pick reveals the character whose prize is the answer's amount, the server's last ends it
        [InlineData(35)] // MiniGameWild70s: each pick reveals the answer's symbol (the stand-in's one item, a wild, counted in every prize), its third ends it
        [InlineData(30, true)] // left under way after its second character's pick: its restore popup's play opens it, its prizes RESTORE_ICONS, that pick replayed, then the rest picked
        [InlineData(35, true)] // left under way after its first pick: its restore popup's play opens it, that pick's symbol replayed (RESTORE_ICONS, RESTORE_CHOISES), then the rest picked
        [InlineData(28, true)] // left under way after its first row's pick: restored, its rows climbed KEYPOSITION, their picks RESTORE_ICONS, that pick replayed, then the rest climbed
        [InlineData(28)] // MiniGame28's tower: each pick's row of cells the answer's values (none a fall here), three rows a round, the seventh climbed its jackpot
        [InlineData(28, false, true)] // its last row's first pick a fall (the stand-in's BonusFailPicks): its fall's scene and video played, its row open again, then its jackpot climbed
        [InlineData(28, false, true, true)] // that fall its last pick, the server's end: no video, its row revealed and its popup, the climbs before it paid
        [InlineData(23, true)] // left under way after its second item's pick: restored, its safes RESTORE_ICONS, that pick replayed on the safe of its amount, then the rest picked
        [InlineData(23)] // MiniGame23's safes: each pick reveals the safe whose value (the four prizes, sorted) is the answer's amount, the server's last opens its safe
        public async Task An_older_video_slots_bonus_opens_the_mini_game_of_its_machines_folder_and_plays_it_to_its_win(int machine, bool restored = false, bool fall = false, bool fallEnds = false)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            // (30's three characters' prizes, three picks, each told by its prize; 35's collect of one item, revealed a third time)
            (configuration.BonusPicks, configuration.BonusPrizes, configuration.BonusAmountPerPick) = (machine == 28 ? 7 : 3, machine switch { 23 => 4, 28 => 8, _ => 3 }, true);
            // (28's fall: its seventh pick's cell, a pick more)
            if (fall)
                (configuration.BonusFailPicks, configuration.BonusPicks) = (new List<int> { 7 }, fallEnds ? 7 : 8);
            if (machine == 35)
                configuration.BonusCollectItems = new List<int> { 0 };
            // (its server names the bonus's end CLOSED, as the smart games read it)
            configuration.BonusFinishedState = "CLOSED";
            // (23's safes each of a prize of its own, as its picks find theirs by it: of two equal, the second's hit would light the first, not end the game)
            configuration.BonusPrizesDistinct = machine == 23;
            // (23's new game told by its start's icons, none as no pick was made)
            configuration.BonusPicksRestored = restored && machine != 28 || machine == 23;
            // (28's: the rows climbed, each its cells and picks)
            configuration.BonusRowsRestored = restored && machine == 28;
            // (no free spins: a random scatter's would hold the bonus, not what this checks)
            configuration.ScattersForFreeSpins = int.MaxValue;
            // The machine's package holds the slot's scenes and its mini game's round (three items; 23's four, 28's three rows of five), its config the common one.
            var round = "bonus/round/";
            // (35's border, its symbols' particles' targets, their icons, dimmed icons and particles)
            var symbols = new[] { "Bump", "Wild", "Pease", "Smile", "Star", "Lips" };
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                // (23's four items, an amount behind each: its safes' values, as its end tells them)
                [round + "scene.object"] = SmartMiniGameTests.Scene(Enumerable.Range(0, configuration.BonusPrizes).Select(item => SmartMiniGameTests.Object(round, "button", $"item{item}", "item"))
                    .Concat(Enumerable.Range(0, 3).Select(prize => SmartMiniGameTests.Object(round, "text", $"prize{prize}")))
                    .Concat(machine == 35 ? symbols.Where(symbol => symbol != "Wild").Select(symbol => SmartMiniGameTests.Object(round, "sceneObject", symbol + "_ph0"))
                        .Append(SmartMiniGameTests.Object(round, "sceneObject", "border", "border")) : [])
                    // (23's safes, their values' texts and its robber)
                    .Concat(machine == 23 ? Enumerable.Range(0, 4).SelectMany(safe => new[] { SmartMiniGameTests.Object(round, "sceneObject", $"safe_{safe}", "safe"), Text($"safe_{safe}_text") })
                        .Append(SmartMiniGameTests.Object(round, "sceneObject", "robber", "robber")) : []).ToArray()),
                [round + "safe.json"] = SmartMiniGameTests.StateMachine("light", "light_end"),
                // (its robber's loop: only its anim plays an action, as its static and empty ones, sharing it, would end it again as they are left)
                [round + "robber.json"] = SmartMiniGameTests.StateMachine("anim", "static", "empty").Replace("\"onEnter\": \"wait\", ", "").Replace("\"anim\": {", "\"anim\": {\"onEnter\": \"wait\", "),
                [round + "item.json"] = SmartMiniGameTests.StateMachine(Enumerable.Range(0, 4).Select(safe => $"dim_{safe}").Prepend("static").ToArray()),
                [round + "border.json"] = SmartMiniGameTests.StateMachine("default", "item0", "item1", "item2"),
                [round + "actions.json"] = SmartMiniGameTests.Actions,
                // (its intro, over the round, with its play button)
                ["bonus/intro/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/intro/", "button", "playBtn", "play")),
                ["bonus/intro/play.json"] = SmartMiniGameTests.StateMachine("anim"),
                ["bonus/intro/actions.json"] = SmartMiniGameTests.Actions,
                // (its picks' executor: a pick's step, the game's last its dynamic actions; its win popup)
                ["bonus/round1/configStates.xml"] = "<root>" + string.Concat(new[] { "Selection", "Bump" }.Select(step => $"<linkedState Name=\"{step}\"><paralleldata><data type=\"EmptyAction\" duration=\"50\"/></paralleldata></linkedState>"))
                    + (machine == 23 ? string.Concat(new[] { "SelectionRun", "SelectionRunFinished" }.Select(step => $"<linkedState Name=\"{step}\">"
                        + string.Concat(new[] { "ActionItemSelectionPlay", "ActionItemRun" }.Concat(step == "SelectionRun" ? [] : ["ActionFinishedPlay"])
                            .Select(action => $"<paralleldata><data type=\"DynamicAction\" name=\"{action}\"/></paralleldata>")) + "</linkedState>"))
                    : machine == 35 ? "<linkedState Name=\"Final\"><paralleldata><data type=\"DynamicAction\" name=\"DimIcons\"/></paralleldata></linkedState>"
                        : "<linkedState Name=\"SelectionFinished\"><paralleldata><data type=\"DynamicAction\" name=\"LastSelectAction\"/></paralleldata>"
                        + "<paralleldata><data type=\"DynamicAction\" name=\"PlayFinishSound\"/></paralleldata></linkedState>") + "</root>",
                ["bonus/win/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/win/", "button", "back.button"), Text("totalwin.text")),
                ["bonus/win/actions.json"] = SmartMiniGameTests.Actions,
            };
            // (28's tower: its three rows of five cells, its eight floors' prizes, its rounds and its jackpot's scene; its steps, the executor's)
            if (machine == 28)
            {
                static string Holding(string parent, IEnumerable<string> children) => parent[..^1] + $", \"children\": [{string.Join(", ", children)}]}}";
                files[round + "scene.object"] = SmartMiniGameTests.Scene(Enumerable.Range(0, 3).Select(row => Holding(SmartMiniGameTests.Object(round, "sceneObject", $"line{row}", "line"),
                        Enumerable.Range(0, 5).Select(cell => SmartMiniGameTests.Object(round, "button", $"item{cell}", "item"))))
                    .Concat(Enumerable.Range(1, 8).Select(floor => Holding(SmartMiniGameTests.Object(round, "sceneObject", $"floor{floor}_result"), [Text($"floor{floor}_text")])))
                    .Append(SmartMiniGameTests.Object(round, "sceneObject", "rounds", "rounds")).Append(SmartMiniGameTests.Object(round, "sceneObject", "dollarsl_placeholder"))
                    .Append(SmartMiniGameTests.Object(round, "sceneObject", "video_placeholder")).ToArray());
                // (its fall's scene, its video and a cell's explosion)
                host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                files[round + "scene1.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"bonus/round/actions.json\", \"statemachine\": \"bonus/round/fall.json\"}}";
                files[round + "fall.json"] = SmartMiniGameTests.StateMachine("anim", "default");
                files[round + "video_bonus_Magoo_skip.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
                files[round + "scene3.object"] = SmartMiniGameTests.Scene();
                files[round + "line.json"] = SmartMiniGameTests.StateMachine("show");
                files[round + "rounds.json"] = SmartMiniGameTests.StateMachine("round1", "round2", "round3");
                files[round + "item.json"] = SmartMiniGameTests.StateMachine("win", "lose", "win_dim", "lose_dim");
                files[round + "scene2.object"] = SmartMiniGameTests.Scene();
                files["bonus/round1/configStates.xml"] = "<root>" + string.Concat(new[] { ("StartGame", "helicopterAction"), ("GotoItemWin", "ItemSelectedAction"), ("GotoNextRow", "blockMoveAction"),
                    ("GotoNextLevel", "helicopterAction"), ("GotoJackpot", "showJackPotScene"), ("RecoveryInit", null), ("GotoItemLose", "ItemSelectedAction"), ("FallDown", "FallDownAction"), ("FromLoseItem", null) }.Select(step => $"<linkedState Name=\"{step.Item1}\"><paralleldata><data type=\"EmptyAction\" duration=\"50\"/></paralleldata>"
                    + (step.Item2 == null ? "" : $"<paralleldata><data type=\"DynamicAction\" name=\"{step.Item2}\"/></paralleldata>") + "</linkedState>")) + "</root>";
            }
            // (35's slot's executor, which its random wilds' flip, not played here, reads; its stacked wild, over a reel the random reels fill with wilds)
            if (machine == 35)
            {
                files["slot/stateMachineExecutor.xml"] = "<Execute/>";
                host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.ISceneV2ResourceProvider), new Evtero.Media.SceneV2ResourceProvider());
                files["slot_addition/stackedwild.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot_addition/actions.json\", \"statemachine\": \"slot_addition/states.json\"}}";
                files["slot_addition/actions.json"] = SmartMiniGameTests.Actions;
                files["slot_addition/states.json"] = SmartMiniGameTests.StateMachine("anim");
            }
            // (a restored bonus: its spin and first pick before the player left, offered in the restore popup)
            var balance = server.Balance;
            if (restored)
            {
                files["BonusRecovery.object"] = "button PlayBtn\ntext BtnName @PlayBtn\ntext TitleText\ntext line0\ntext line1\nbutton CloseBtn";
                await SlotRangeFactoryTests.PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                balance = server.Balance;
                await new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, machine);
            }
            foreach (var symbol in machine == 35 ? symbols : [])
            {
                files[round + symbol + ".object"] = files[round + symbol + "_dim.object"] = files[round + symbol + "_part.object"] = SmartMiniGameTests.Scene();
            }
            VideoSlotPluginTests.WritePackages(host, server, machine, files, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = $"<bonus><round><item name=\"ItemsCount\" value=\"{(machine == 28 ? 15 : configuration.BonusPrizes)}\"/><item name=\"ItemPattern\" value=\"item{{0}}\"/>"
                    + "<item name=\"PicksAvailable\" value=\"3\"/><item name=\"PrizeTextPattern\" value=\"prize{0}\"/>"
                    // (28's executor's parameters: a pick's won or lost, its cells' states (won, fallen, and dimmed so), a row's, a level's and its jackpot's climb)
                    + (machine == 28 ? string.Concat(Enumerable.Range(0, 7).Select(context => "<ExecutorParameters>" + (context == 2 ? "<state win=\"win\" extraLose=\"lose\" winDim=\"win_dim\" loseDim=\"lose_dim\"/>" : "") + "</ExecutorParameters>")) : "")
                    + "</round></bonus>"
            }, placeholders: new[] { "scatter.placeholder" });
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var slot = machine == 35 ? typeof(ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot.VideoSlot35)
                : machine == 23 ? typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot23) : machine == 28 ? typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot28) : typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot30);
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, slot, machine);
            using var _ = container;

            if (restored)
                RestorePopupPlayed(host, plugin);
            else
            {
                aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            }
            host.RunUntil(() => bonusHost.MiniGame?.GetType().Namespace == $"ZALVETIA.Machines.Minigame.MiniGame{machine}.MiniGame" && host.Game.HasComponent(bonusHost.MiniGame.Scene)
                || host.LoggedErrors.Count > 0, "the bonus opens the machine's mini game on the game");
            Assert.Empty(host.LoggedErrors);
            var miniGame = bonusHost.MiniGame;
            var scene = (SceneObject)miniGame.Scene;
            if (!restored)
            {
                SmartMiniGameTests.Tap(host, scene, "playBtn");
                balance = server.Balance;
            }
            else if (machine == 28)
            {
                // (28's first row's pick replayed, its other cells dimmed as its climb ends)
                host.RunUntil(() => scene.FindById<SceneObject>("line0").FindById<SceneObject>("item0").StateMachine.GetActiveStates().FirstOrDefault()?.Id == "win_dim"
                    || host.LoggedErrors.Count > 0, "the restore's replay ends");
            }
            else
            {
                // (the pick replayed stays its character's, locked, as the others open; 35's gives its place to its symbol's icon)
                host.RunUntil(() => scene.FindById<SceneObject>("item0").IsTouchable || host.LoggedErrors.Count > 0, "the restore's replay ends");
                Assert.False(scene.FindById<SceneObject>("item1")?.IsTouchable ?? false);
            }
            // (28's climb: a round's picks each a cell of the row above the last, the next one its cells dimmed as it ends, by the round a cell
            // further right, the one before it picked in the round before)
            foreach (var (row, cell) in machine == 28 ? Enumerable.Range(0, 7).Select(pick => (pick % 3, 1 + pick / 3)).Skip(restored ? 1 : 0) : [])
            {
                var line = scene.FindById<SceneObject>($"line{row}");
                // (the fall: its row's last cell, its row open again once its video ends, the cell fallen)
                if (fall && (row, cell) == (0, 3))
                    SmartMiniGameTests.Tap(host, line, "item4");
                if (fallEnds && (row, cell) == (0, 3))
                    break;
                SmartMiniGameTests.Tap(host, line, $"item{cell}");
                host.RunUntil(() => line.FindById<SceneObject>($"item{cell - 1}").StateMachine.GetActiveStates().FirstOrDefault()?.Id == "win_dim" || host.LoggedErrors.Count > 0, "its row's climb ends");
                if (fall && (row, cell) == (0, 3))
                    Assert.Equal("lose", line.FindById<SceneObject>("item4").StateMachine.GetActiveStates().FirstOrDefault()?.Id);
            }
            foreach (var item in machine == 28 ? [] : restored ? new[] { 0, 2 } : new[] { 0, 1, 2 })
                SmartMiniGameTests.Tap(host, scene, $"item{item}");
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            // (28's jackpot's scene shown where it was climbed, none where its last pick fell)
            if (machine == 28)
                Assert.Equal(!fallEnds, scene.FindById<SceneObject>("dollarsl_placeholder").Children.Any());
            var won = server.Balance - balance;
            Assert.True(won > 0);
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(miniGame.Scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// VideoSlot41's bowling (MiniGame41, V3), opened by its bonus through the host: its intro's start (the game's first selection)
        /// opens its first roll; each of its five rolls a lane picked, its pins the answer's icons at the pick (the stand-in's prizes, one to
        /// ten: ten a strike), each paid, the next roll opened on its multiplier; the server's end on the fifth opens its win popup, whose
        /// collect closes it, the win paid once, the slot hearing its bonus finished.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its first ball in the gutter (every lane of nothing, the stand-in's BonusFailItems, the server's end on it): its popup, nothing won
        public async Task VideoSlot41s_bowling_bonus_rolls_its_five_balls_to_its_win(bool gutter)
        {
            const int machine = 41;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            (configuration.BonusPicks, configuration.BonusPrizes, configuration.BonusFinishedState, configuration.ScattersForFreeSpins) = (5, 5, "Finish", int.MaxValue);
            configuration.BonusFailItems = gutter ? 5 : 0;
            const string roll = "<Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"lane_{0}\" count=\"5\"/></Component></Components>"
                + "<Execute><Win><ComponentAction elementId=\"pins\" eventId=\"down\"/></Win><ShowPopup><ComponentAction elementId=\"pins\" eventId=\"gutter\"/></ShowPopup></Execute>";
            VideoSlotPluginTests.WritePackages(host, server, machine, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"bowling\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"start\" count=\"1\"/></Component></Components></Round>" + string.Concat(Enumerable.Range(1, 5).Select(ball => $"<Round name=\"roll{ball}\" scene=\"bonus/roll{ball}.object\">{roll}</Round>"))
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/>"
                    + "</Component></Components></Round></Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                ["bonus/win.object"] = "button collect",
            }.Concat(Enumerable.Range(1, 5).ToDictionary(ball => $"bonus/roll{ball}.object", _ => string.Join("\n", Enumerable.Range(0, 5).Select(lane => $"button lane_{lane}")) + "\ncontrol pins down gutter"))
                .ToDictionary(file => file.Key, file => file.Value), placeholders: new[] { "scatter.placeholder" });
            host.Game.MediaProviders.AddProvider(typeof(ISceneV2ResourceProvider), new SceneV2ResourceProvider());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot41), machine);
            using var _ = container;
            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);

            // (its rounds in its scene object's node: an older video slot's game, made with the older scenes)
            ContainerNode Round() => (ContainerNode)((bonusHost.MiniGame?.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode)?.Children.LastOrDefault();
            host.RunUntil(() => bonusHost.MiniGame is MiniGame41 && Round()?.BfSearch<AbstractNode>("start") != null || host.LoggedErrors.Count > 0, "the bonus opens its bowling");
            Assert.Empty(host.LoggedErrors);
            var balance = server.Balance;
            host.Click(Round, "start");
            ContainerNode rolled = null;
            for (var ball = 0; ball < (gutter ? 1 : 5); ball++)
            {
                host.RunUntil(() => Round() != rolled && Round()?.BfSearch<AbstractNode>($"lane_{ball}") != null || host.LoggedErrors.Count > 0, $"roll {ball + 1} opens");
                Assert.Empty(host.LoggedErrors);
                rolled = Round();
                var before = server.Balance;
                host.Click(Round, $"lane_{ball}");
                host.RunUntil(() => (gutter || server.Balance > before) && rolled.BfSearch<ControlNode>("pins").StateMachine.GetActiveStates().First().Id == (gutter ? "gutter" : "down")
                    || host.LoggedErrors.Count > 0, "the roll is played");
            }
            host.RunUntil(() => Round()?.BfSearch<AbstractNode>("collect") != null || host.LoggedErrors.Count > 0, "its win popup shows");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.True(won > 0 != gutter);
            host.Click(Round, "collect");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.Equal(won == 0 ? new long[0] : new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// VideoSlot43's beach (MiniGame43, V3), opened by its bonus through the host: past its intro, each of its picks, a coin, a bone or
        /// maracas (the stand-in's item kinds, told as the answer's last zIcons while the game is open, every item's as its values at its end:
        /// BonusKindsTold), is thrown to its side and paid, its man going home after it; the server's end (its Bonus state) on the third opens
        /// its win popup, whose collect closes it, the win paid once, the slot hearing its bonus finished.
        /// </summary>
        [Fact]
        public async Task VideoSlot43s_bonus_throws_its_picks_to_its_win()
        {
            const int machine = 43;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            (configuration.BonusPicks, configuration.BonusPrizes, configuration.ScattersForFreeSpins) = (3, 20, int.MaxValue);
            (configuration.BonusItemKinds, configuration.BonusKindsTold) = (new List<int> { 0, 1, 2 }, true);
            (configuration.BonusPlayingState, configuration.BonusFinishedState) = ("BonusGameInProgress", "Bonus");
            VideoSlotPluginTests.WritePackages(host, server, machine, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"beach\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\">"
                    + "<Template value=\"start\" count=\"1\"/></Component></Components></Round><Round name=\"beach\" scene=\"bonus/beach.object\"><Components>"
                    + "<Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"20\"/></Component></Components><Execute>"
                    + string.Concat(new[] { ("BonusOver", "coin"), ("BonusLoose", "bone"), ("BonusWin", "maracas"), ("GoToHome", "home") }.Select(step => $"<{step.Item1}>"
                        + $"<ComponentAction elementId=\"{(step.Item2 == "home" ? "man" : "kind")}\" eventId=\"{step.Item2}\"/></{step.Item1}>"))
                    + "</Execute></Round><Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                ["bonus/beach.object"] = string.Join("\n", Enumerable.Range(0, 20).Select(item => $"button item_{item}")) + "\ncontrol kind coin^ bone^ maracas^\ncontrol man home^",
                ["bonus/win.object"] = "button collect",
            });
            host.Game.MediaProviders.AddProvider(typeof(ISceneV2ResourceProvider), new SceneV2ResourceProvider());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot43), machine);
            using var _ = container;
            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);

            // (its rounds in its scene object's node: an older video slot's game, made with the older scenes)
            ContainerNode Round() => (ContainerNode)((bonusHost.MiniGame?.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode)?.Children.LastOrDefault();
            host.RunUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame43.MiniGame43 && Round()?.BfSearch<AbstractNode>("start") != null || host.LoggedErrors.Count > 0, "the bonus opens its beach");
            Assert.Empty(host.LoggedErrors);
            var balance = server.Balance;
            host.Click(Round, "start");
            host.RunUntil(() => Round()?.BfSearch<AbstractNode>("item_0") != null || host.LoggedErrors.Count > 0, "its beach shows");
            var beach = Round();
            // (each throw and each walk home counted as its state is entered)
            var (thrown, home) = (0, 0);
            foreach (var kind in new[] { "coin", "bone", "maracas" })
                beach.BfSearch<ControlNode>("kind").StateMachine.FindStateById<Evtero.Fsm.AbstractState>(kind).Entered += () => thrown++;
            beach.BfSearch<ControlNode>("man").StateMachine.FindStateById<Evtero.Fsm.AbstractState>("home").Entered += () => home++;
            foreach (var (item, pick) in new[] { 3, 12, 7 }.Select((item, pick) => (item, pick + 1)))
            {
                var before = server.Balance;
                host.Click(() => beach, $"item_{item}");
                host.RunUntil(() => server.Balance > before && thrown == pick || host.LoggedErrors.Count > 0, "the pick is thrown and paid");
                Assert.Empty(host.LoggedErrors);
                if (pick < 3)
                    host.RunUntil(() => home == pick, "its man goes home");
            }
            host.RunUntil(() => Round()?.BfSearch<AbstractNode>("collect") != null || host.LoggedErrors.Count > 0, "its win popup shows");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.True(won > 0);
            host.Click(Round, "collect");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.Equal(new[] { won }, paid);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// VideoSlot36's five rounds of picks (MiniGame36, V3), opened by its bonus through the host: past its intro, rounds of five, five,
        /// four, three and one pick, each pick paid, a round's last revealing the rest and opening the next; the server's end on the fifth
        /// round's pick opens its win popup, whose start step plays (its config's first, which the game reorders as it loads), its collect closing it, the win
        /// paid once, the slot hearing its bonus finished.
        /// </summary>
        [Fact]
        public async Task VideoSlot36s_bonus_plays_its_five_rounds_of_picks_to_its_win()
        {
            const int machine = 36;
            int[] picks = [5, 5, 4, 3, 1];
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            (configuration.BonusPicks, configuration.BonusPrizes, configuration.ScattersForFreeSpins) = (picks.Sum(), picks.Sum(), int.MaxValue);
            const string round = "<Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"18\"/></Component></Components>"
                + "<Execute><Final><ComponentAction elementId=\"rest\" eventId=\"revealed\"/></Final></Execute>";
            var files = Enumerable.Range(1, 5).ToDictionary(pick => $"bonus/round{pick}.object", _ => string.Join("\n", Enumerable.Range(0, 18).Select(item => $"button item_{item}")) + "\ncontrol rest revealed");
            files["bonus/config.xml"] = "<MiniGame name=\"fantom\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\">"
                + "<Template value=\"start\" count=\"1\"/></Component></Components></Round>" + string.Concat(Enumerable.Range(1, 5).Select(pick => $"<Round name=\"round{pick}\" scene=\"bonus/round{pick}.object\">{round}</Round>"))
                + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/>"
                + "</Component></Components><Execute><linkedState name=\"StartAnimation\"><paralleldata><data type=\"ComponentAction\" elementId=\"fantom\" eventId=\"shown\"/>"
                + "<data type=\"ComponentAction\" elementId=\"total\" eventId=\"shown\"/></paralleldata></linkedState></Execute></Round></Rounds></MiniGame>";
            (files["bonus/intro.object"], files["bonus/win.object"]) = ("button start", "button collect\ncontrol fantom shown\ncontrol total shown");
            VideoSlotPluginTests.WritePackages(host, server, machine, files);
            host.Game.Render();
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot36), machine);
            using var _ = container;
            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);

            // (its rounds in its scene object's node: an older video slot's game, made with the older scenes)
            ContainerNode Round() => (ContainerNode)((bonusHost.MiniGame?.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode)?.Children.LastOrDefault();
            host.RunUntil(() => bonusHost.MiniGame is MiniGame36 && Round()?.BfSearch<AbstractNode>("start") != null || host.LoggedErrors.Count > 0, "the bonus opens its rounds' intro");
            Assert.Empty(host.LoggedErrors);
            var balance = server.Balance;
            host.Click(Round, "start");
            var (item, shown) = (0, (ContainerNode)null);
            foreach (var count in picks)
            {
                host.RunUntil(() => Round() != shown && Round()?.BfSearch<AbstractNode>("item_0") != null || host.LoggedErrors.Count > 0, "its next round opens");
                shown = Round();
                for (var pick = 0; pick < count; pick++)
                {
                    var before = server.Balance;
                    host.Click(Round, $"item_{item++}");
                    host.RunUntil(() => server.Balance > before || host.LoggedErrors.Count > 0, "the pick is paid");
                    Assert.Empty(host.LoggedErrors);
                }
                // (a round's last pick reveals the rest, the fifth's none)
                if (count > 1)
                    host.RunUntil(() => shown.BfSearch<ControlNode>("rest").StateMachine.GetActiveStates().First().Id == "revealed", "its round's last pick reveals the rest");
            }
            host.RunUntil(() => Round()?.BfSearch<ControlNode>("total")?.StateMachine.GetActiveStates().First().Id == "shown" || host.LoggedErrors.Count > 0, "its win popup plays its finish");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.True(won > 0);
            host.Click(Round, "collect");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.Equal(new[] { won }, paid);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>Plays the restore popup that a video slot shows as it starts with its bonus left under way.</summary>
        private static void RestorePopupPlayed(MiniGameHost host, VideoSlotPlugin plugin)
        {
            Evtero.Scene.V3.Widgets.ButtonNode Play() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(
                (SceneObject)plugin.Scene, "PlayBtn") as Evtero.Scene.V3.Widgets.ButtonNode;
            host.RunUntil(() => Play() != null || host.LoggedErrors.Count > 0, "the restore popup shows");
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(Play().DoClick);
        }

        [Fact]
        public void The_cards_games_bonus_opens_it_and_the_player_takes_a_seat_and_plays_its_rounds_to_its_finish()
        {
            using var host = new MiniGameHost();
            // What the device's host gives the older (V1) games: its sprite sheets' reader, its pictures (blank) and its videos (the engine's Bink decoders, on the stand-in library).
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            host.WritePackage(7, CardsGamePackage());
            host.WritePackage("game7_common", new Dictionary<string, string>());
            host.OpenBonusAsync(7, picks: 5).Wait();
            // (its five rounds' picks, its seats' prizes one a seat, each a different one: their places; its end named CLOSED)
            (host.Server.Configuration(7).BonusPrizes, host.Server.Configuration(7).BonusPrizesDistinct, host.Server.Configuration(7).BonusFinishedState) = (6, true, "CLOSED");
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var balance = host.Server.Balance;

            var (bonusHost, aggregator, paid, container) = Hosted(host, register: builder =>
            {
                // The player's picture, as the program's machines' module registers it.
                builder.RegisterType<UserAvatarLoader>().As<IUserAvatarLoader>();
                var session = new GameSession { SessionInfo = new SessionInfo() };
                session.UserInfo.FirstName = "Alexandrina";
                builder.RegisterInstance(session);
            });
            using var _ = container;

            // The machine asks for its bonus: the cards game opens on the game.
            // (the slot waits on its bonus as a machine does: its awaiter held until the host is done with it)
            var bonus = new ReelsEngine.Awaiter<bool>(true);
            bonus.AddRef();
            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(bonus, new MinigameStartParams { SubGameId = 7 })));
            host.RunUntil(() => bonusHost.MiniGame is MiniGame7 && host.Game.HasComponent(bonusHost.MiniGame.Scene), "the bonus opens the cards game on the game");
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            Press(host, scene, "start.button");

            // The player takes the third seat: their short name and picture (none given: the no-avatar sprite) show there, and the server answers.
            Press(host, scene, "player3.button");
            Assert.Equal("Alexandr.", scene.FindById<BitmapTextSceneObject>("name3.text").TextRenderer.Text);
            Assert.False(((SpriteSceneObject)Assert.Single(scene.FindById<SceneObject>("user3.placeholder").Children)).SpriteRenderer.SpriteFrameSheet.IsDisposed);
            host.RunUntil(() => host.Server.Balance > balance, "the seat is answered");

            // Its rounds: each shows its places and wins (the answer's icons, a seat's each), then its next round, one seat fewer, where the
            // player takes the seat of the highest prize (told by the server's start) and wins its round; the fifth's win its fireworks.
            var prizes = host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, 7, Slots.Common.Plugin.Model.BonusAction.Start).Result.icons;
            var seats = new[] { new[] { 0, 1, 2, 3, 5 }, new[] { 0, 2, 3, 5 }, new[] { 1, 3, 5 }, new[] { 1, 4 } };
            for (var round = 2; round <= 5; round++)
            {
                var next = scene.FindById<Evtero.Scene.V1.Widgets.Button>("next.button");
                host.RunUntil(() => next.Visible || host.LoggedErrors.Count > 0, "the next round can be played");
                Assert.Empty(host.LoggedErrors);
                Press(host, scene, "next.button");
                host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("round.text").TextRenderer.Text == round.ToString(), "round " + round + " shows");
                var inPlay = seats[round - 2];
                var seat = inPlay[Enumerable.Range(0, inPlay.Length).OrderByDescending(selection => prizes[selection]).First()] + 1;
                var before = host.Server.Balance;
                Press(host, scene, $"player{seat}.button");
                host.RunUntil(() => scene.FindById<SceneObject>($"youwin{seat}.textsprite").Visible || host.LoggedErrors.Count > 0, "round " + round + " is won");
                Assert.Empty(host.LoggedErrors);
                Assert.Equal((host.Server.Balance - before).ToString("N0"), scene.FindById<BitmapTextSceneObject>($"win{seat}.text").TextRenderer.Text);
            }
            Assert.All(Enumerable.Range(1, 3), i => Assert.Single(scene.FindById<SceneObject>($"fireworks{i}.placeholder").Children));

            // The server's end closes it to its win screen (its total the server's); its back button closes the game, which pays it once.
            host.RunUntil(() => scene.FindById<SceneObject>("back.button") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = host.Server.Balance - balance;
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && bonus.Task.IsCompleted, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// The cards game restored after its fourth round (the server's start tells the rounds played and the last pick): no intro, its
        /// fourth round's table with the player on the seat picked (the third of its three, the table's sixth) and its result shown again;
        /// its fifth round lost (the seat of the lower prize) closes it to its losing screen, which tells the round reached and the
        /// server's total, paid once as its back button closes it.
        /// </summary>
        [Fact]
        public void The_cards_game_restored_after_its_fourth_round_shows_its_pick_and_its_lost_fifth_round_closes_it_to_its_losing_screen()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            host.WritePackage(7, CardsGamePackage());
            host.WritePackage("game7_common", new Dictionary<string, string>());
            host.OpenBonusAsync(7, picks: 5).Wait();
            var configuration = host.Server.Configuration(7);
            (configuration.BonusPrizes, configuration.BonusPrizesDistinct, configuration.BonusLastPickRestored, configuration.BonusFinishedState) = (6, true, true, "CLOSED");
            // Its first four rounds played before the restore: the first seat of each, then the third of the fourth round's three.
            var played = new[] { 0, 0, 0, 2 }.Select(selection => host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(selection, 7).Result).ToList();
            var prizes = played[3].icons;
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var (bonusHost, aggregator, paid, container) = Hosted(host, register: builder =>
            {
                builder.RegisterType<UserAvatarLoader>().As<IUserAvatarLoader>();
                var session = new GameSession { SessionInfo = new SessionInfo() };
                session.UserInfo.FirstName = "Alexandrina";
                builder.RegisterInstance(session);
            });
            using var _ = container;

            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = 7, IsRestored = true, StartRound = 4 })));
            host.RunUntil(() => bonusHost.MiniGame is MiniGame7 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0, "the restored game opens");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            Assert.Null(scene.FindById<SceneObject>("start.button"));
            Assert.Equal("4", scene.FindById<BitmapTextSceneObject>("round.text").TextRenderer.Text);
            Assert.Equal(new[] { false, true, false, true, false, true }, Enumerable.Range(1, 6).Select(seat => scene.FindById<SceneObject>($"player{seat}.button").Visible));
            Assert.Equal("Alexandr.", scene.FindById<BitmapTextSceneObject>("name6.text").TextRenderer.Text);
            // Its result shown again: the seat's place (a plate), its win where it is not the last, and the total so far.
            host.RunUntil(() => scene.FindById<SceneObject>("place6.placeholder").Children.Count > 0 || host.LoggedErrors.Count > 0, "the restored pick's result shows");
            Assert.Empty(host.LoggedErrors);
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("total.text").TextRenderer.Text == played.Sum(pick => pick.levelAmount).ToString("N0"), "the total shows");
            var lastPlace = prizes[2] < prizes[0] && prizes[2] < prizes[1];
            Assert.Equal(lastPlace, scene.FindById<SceneObject>("nowin6.textsprite").Visible);
            Assert.Equal(!lastPlace, scene.FindById<SceneObject>("youwin6.textsprite").Visible);

            // Its fifth round: two seats; the player takes the lower prize's and loses it.
            var next = scene.FindById<Evtero.Scene.V1.Widgets.Button>("next.button");
            host.RunUntil(() => next.Visible || host.LoggedErrors.Count > 0, "the next round can be played");
            Press(host, scene, "next.button");
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("round.text").TextRenderer.Text == "5", "round 5 shows");
            Assert.Equal(new[] { false, true, false, false, true, false }, Enumerable.Range(1, 6).Select(seat => scene.FindById<SceneObject>($"player{seat}.button").Visible));
            var seat = prizes[0] < prizes[1] ? 2 : 5;
            Press(host, scene, $"player{seat}.button");
            host.RunUntil(() => scene.FindById<SceneObject>("back.button") != null || host.LoggedErrors.Count > 0, "the losing screen shows");
            Assert.Empty(host.LoggedErrors);
            Assert.True(scene.FindById<SceneObject>($"nowin{seat}.textsprite").Visible);
            Assert.Empty(scene.FindById<SceneObject>("fireworks1.placeholder").Children);
            var losing = scene.FindById<SceneObject>("back.button").Parent;
            var won = played.Sum(pick => pick.levelAmount) + System.Math.Min(prizes[0], prizes[1]);
            Assert.Equal("5", losing.FindById<BitmapTextSceneObject>("round.text").TextRenderer.Text);
            Assert.Equal(won.ToString("N0"), losing.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            Assert.Equal(new[] { (long)won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// 33's bonus opens MiniGame33's jewels (on 018's fluent engine): the hero picked, each of its four levels' jewels (the answer's
        /// values, one a jewel, none a fake here) revealed, its beast hidden and its gate opened, the hero run on to the next, then the idols, whose
        /// rain ends it on its win popup, the win paid once as its back button closes it, the host taking it away.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // left under way after its first level's pick: restored, its hero (ITEM_COLOR) and that level (RESTORE_ICONS, RESTORE_CHOISES) replayed, then the rest picked
        [InlineData(false, true)] // its blue level's pick a fake (the stand-in's BonusFailPicks, its third pick): its gate and snake attack, the hero runs out, its win so far shown
        public void The_jewels_bonus_plays_its_hero_its_four_levels_and_its_idols_to_its_win(bool restored, bool fake = false)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            const string Round = "bonus/round1/";
            static string Jewels(string pattern, string machine) => string.Join(", ", Enumerable.Range(0, 6).Select(item => SmartMiniGameTests.Object(Round, "button", string.Format(pattern, item), machine)));
            // (its sounds: a tenth of a second of silence, a WAV whose bytes are all below 128)
            var sound = "RIFF" + (char)116 + "\0\0\0WAVEfmt " + (char)16 + "\0\0\0" + (char)1 + "\0" + (char)1 + "\0@\u001f\0\0@\u001f\0\0" + (char)1 + "\0" + (char)8 + "\0data" + (char)80 + "\0\0\0" + new string('\0', 80);
            var files = new[] { "select a charachter", "item_big_win_01", "bonus_congrats_pop_up", "bonus_game_music_loop_1", "bonus_game_music_loop_final_stage", "bonus_game_over_pop_up_loop_sound",
                "bonus_game_welcome", "bonus_gorilla_attacking", "bonus_item_lose", "bonus_item_win_2", "special-item win", "bonus_man_with_wheep", "bonus_moving_door", "bonus_snake_attack",
                "bonus_snakego_back", "bonus_tiger_go_back" }.ToDictionary(name => $"bonus/{name}.ogg", _ => sound);
            files["loading/scene.object"] = SmartMiniGameTests.Scene();
            // (its heroes' choice; its underworld: its texts, the items' animation, its beasts, gates and shadows, each level's jewels and
            // their places, its idols; its heroes and rain, added over it)
            files["bonus/round0/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/round0/", "button", "item_0", "hero"), SmartMiniGameTests.Object("bonus/round0/", "button", "item_1", "hero"));
            files["bonus/round0/actions.json"] = SmartMiniGameTests.Actions;
            files["bonus/round0/hero.json"] = SmartMiniGameTests.StateMachine("up");
            files[Round + "scene.object"] = SmartMiniGameTests.Scene(new[] { Text("total_win"), Text("level_info_1"), Text("level_info_2"), SmartMiniGameTests.Object(Round, "sceneObject", "item_anim", "anim") }
                .Concat(new[] { "tiger", "snake", "spider", "gorilla" }.Concat(Enumerable.Range(0, 4).Select(gate => $"gate_{gate}")).Select(beast => SmartMiniGameTests.Object(Round, "sceneObject", beast, "beast")))
                .Concat(Enumerable.Range(1, 4).Select(shadow => SmartMiniGameTests.Object(Round, "sceneObject", $"shadow_{shadow}", "shadow")))
                .Concat(new[] { "green", "blue", "purple", "red" }.SelectMany(color => new[] { Jewels($"Item_{color}_{{0}}", "jewel"), Jewels($"Item_{color}_place_{{0}}", "jewel").Replace("button", "sceneObject") }))
                .Append(Jewels("totem_{0}", "jewel")).ToArray());
            files[Round + "heros"] = "{" + string.Join(", ", new[] { "man_main", "girl_main" }.Select(hero => $"\"{hero}\": " + SmartMiniGameTests.Object(Round, "sceneObject", hero, "hero"))) + "}";
            files[Round + "rain"] = "{\"rain\": " + SmartMiniGameTests.Object(Round, "sceneObject", "rain", "rain") + "}";
            files[Round + "anim.json"] = SmartMiniGameTests.StateMachine("run", "default");
            files[Round + "beast.json"] = SmartMiniGameTests.StateMachine("hide", "attack", "default");
            files[Round + "shadow.json"] = SmartMiniGameTests.StateMachine("open");
            files[Round + "jewel.json"] = SmartMiniGameTests.StateMachine(new[] { "val", "gold", "collect" }.SelectMany(state => new[] { state, state + "_selected" }).Append("up").ToArray());
            files[Round + "hero.json"] = SmartMiniGameTests.StateMachine(Enumerable.Range(1, 4).Select(round => $"round{round}_run_in").Concat(Enumerable.Range(2, 3).Select(round => $"round{round}_run_out")).Append("default").ToArray());
            files[Round + "rain.json"] = SmartMiniGameTests.StateMachine("win", "default");
            files[Round + "actions.json"] = SmartMiniGameTests.Actions;
            files["bonus/win/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/win/", "button", "back.button"), Text("totalwin.text"));
            files["bonus/win/actions.json"] = SmartMiniGameTests.Actions;
            host.WritePackage(33, files);
            host.WritePackage("game33_common", new Dictionary<string, string> { ["bonus/config.xml"] = "<bonus><round1/></bonus>" });
            // (its hero's pick, then a pick of each level's six jewels (a prize each of the six picks), then of the idols: the last one's answer its end)
            host.OpenBonusAsync(33, picks: fake ? 3 : 6).Wait();
            (host.Server.Configuration(33).BonusFinishedState, host.Server.Configuration(33).BonusJewelsRestored) = ("CLOSED", restored);
            // (a fake's game of three picks still of six jewels a level)
            (host.Server.Configuration(33).BonusFailPicks, host.Server.Configuration(33).BonusPrizes) = (fake ? [3] : [], 6);
            var balance = host.Server.Balance;
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var (bonusHost, aggregator, paid, container) = Hosted(host, register: builder => builder.RegisterInstance(new GameSession { SessionInfo = new SessionInfo() }));
            using var _ = container;
            // (the boy, 1, and the first level's first jewel picked before the player left)
            foreach (var pick in restored ? new[] { 1, 0 } : [])
                host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(pick, 33).Wait();
            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = 33, IsRestored = restored })));
            host.RunUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame33.MiniGame33 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0, "the bonus opens the jewels");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            if (!restored)
                SmartMiniGameTests.Tap(host, scene, "item_1");
            foreach (var jewel in new[] { "Item_green_0", "Item_blue_1", "Item_purple_2", "Item_red_0", "totem_1" }.Skip(restored ? 1 : 0).Take(fake ? 2 : 5))
                SmartMiniGameTests.Tap(host, scene, jewel);
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = host.Server.Balance - balance;
            Assert.True(won > 0);
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            // (a fake's snake released)
            Assert.Equal(fake ? "attack" : "hide", scene.FindById<SceneObject>("snake").StateMachine.GetActiveStates().First().Id);
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            Assert.False(host.Game.HasComponent(scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its first pick a fail (the stand-in's BonusFailPicks: the answer's first icon 0, this pick's amount): its first heart, then its last pick
        [InlineData(false, true)] // its package's map names its photos' one appear tween (slot/map.xml's appearAnimation), in place of its fogging, text and appear tweens
        public void The_photo_games_reveal_ends_with_the_game_when_the_player_leaves_during_it(bool fail, bool mapped = false)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            var package = PhotoGamePackage();
            if (mapped)
            {
                package["bonus/round0/photo.tween"] = package["bonus/round0/appear.tween"];
                foreach (var tween in new[] { "fogging", "text", "appear" })
                    package.Remove($"bonus/round0/{tween}.tween");
                package["slot/map.xml"] = "<map><scatter><item name=\"appearAnimation\" value=\"bonus/round0/photo.tween\"/></scatter></map>";
            }
            host.WritePackage(8, package);
            host.WritePackage("game8_common", new Dictionary<string, string>());
            // (its one pick the last: its server names the bonus's end CLOSED, as the smart games read it)
            host.OpenBonusAsync(8, picks: fail ? 2 : 1).Wait();
            (host.Server.Configuration(8).BonusFinishedState, host.Server.Configuration(8).BonusFailPicks) = ("CLOSED", fail ? [1] : []);
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var (bonusHost, aggregator, _, container) = Hosted(host, register: builder => builder.RegisterInstance(new GameSession { SessionInfo = new SessionInfo() }));
            using var _ = container;

            // The bonus opens the photo game on its photos (the server's bonus tells its prizes) under its intro; past it, the last
            // pick's photo reveals its prize.
            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = 8 })));
            host.RunUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame8.MiniGame.MiniGame8 && host.Game.HasComponent(bonusHost.MiniGame.Scene), "the bonus opens the photo game");
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            var photo = scene.FindById<Evtero.Scene.V1.Widgets.Button>(fail ? "foto2.button" : "foto1.button");
            Press(host, scene, "start.button");
            if (fail)
            {
                Press(host, scene, "foto1.button");
                host.RunUntil(() => scene.FindById<SceneObject>("heart1.placeholder").Children.Any() || host.LoggedErrors.Count > 0, "the fail shows its heart");
            }
            Press(host, scene, photo.Id);
            host.RunUntil(() => !photo.Visible, "the picked photo reveals its prize");

            // The player leaves while it reveals: the game closes, and its reveal ends with it (the rest of the photos, which it would
            // reveal next, are gone with its scene).
            host.OnGameThread(() => bonusHost.MiniGame.OnNavigateBack());
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            var frames = 0;
            host.RunUntil(() => ++frames > 120, "the reveal's time has passed");
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// An older game of a lobby and its rooms (older scenes), opened by its machine's bonus: the lobby's pick names the room (the
        /// server's room picks), the room's round plays its picks to the server's end, each paid, and the win popup tells the bonus's win,
        /// which the host pays; its back button closes it.
        /// </summary>
        [Theory]
        [InlineData(19, "item")] // the hunter's round (its fails allowed, the room's picks), on its own scene: the items not picked revealed at its end
        [InlineData(40, "btn")] // the falling presents (the room's gifts), on the lobby's scene, which the lobby's executor hands it
        [InlineData(34, "item")] // the cats (the mice they let go, the room's fails), each win played by its executor, the items not picked dimmed at its end
        [InlineData(32, "item")] // the room's scene of its own (the room's picks, counted down), each win played by its executor, the items not picked revealed at its end
        [InlineData(22, "item")] // 32's rooms, its lobby with no executor of its own (its picked state), its rooms' scenes in its first round's folder
        [InlineData(16, "item")] // the middle room (the lobby's second item): its picks (the room's picks) each rank the room's prizes, shown and flipped back
        [InlineData(16, "button", 0)] // the first room: each throw of its dice (its button) wins its paytable's entry of their faces' sum
        [InlineData(16, "item", 2)] // the last room: each pick of a place, then its button, spins its paytable's wheel to the answer's prize
        [InlineData(31, "item")] // no lobby: past its intro, one round whose picks (its first the lobby's tap) climb its ladder's steps, the last step won showing its winner's scene
        [InlineData(34, "item", 1, true)] // the cats' first pick a fail (each item one, the stand-in's BonusFailItems), the room's one allowed: its mouse flies, the game ends winning nothing
        [InlineData(34, "item", 1, false, true)] // left under way after its room and first cat: restored with no lobby, that cat replayed (its FAILS at NUMBER_OF_ROOM), then the rest picked
        [InlineData(34, "item", 1, false, true, 0)] // left under way after its room alone: restored with no lobby, its room's cats (its FAILS at NUMBER_OF_ROOM), picked to its end
        [InlineData(34, "item", 1, true, true)] // so restored, a cat that won replayed, the others fails: the next pick the room's one fail, its mouse flown to its place, the game's end
        [InlineData(40, "btn", 1, false, true)] // left under way after its room and a present: restored on its round's own scene, no lobby, its presents left falling, picked to its end
        [InlineData(40, "btn", 1, false, true, 0)] // left under way after its room alone: restored in its lobby, that room's pick replayed, its presents falling, picked to its end
        [InlineData(31, "item", 1, false, true, 0)] // left under way after its first pick: restored with no intro, that pick's step replayed (its icons, additionalIcons), then the rest climbed
        [InlineData(31, "item", 1, true)] // its first pick a miss (each item one, the server's end on it): a girl jailed as its star flies, the ladder not climbed, the game ends winning nothing
        public void An_older_bonus_plays_its_lobby_and_the_picked_rooms_round_to_its_win(int machine, string pick, int room = 1, bool lost = false, bool restored = false, int made = 1)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            var (files, config) = RoomsGamePackage(machine);
            host.WritePackage(machine, files);
            host.WritePackage($"game{machine}_common", new Dictionary<string, string> { ["bonus/config.xml"] = config });
            host.OpenBonusAsync(machine, picks: machine == 31 ? 3 : 1).Wait();
            // Its three rooms, each its picks (19's hunter's fails allowed, 40's gifts), their prizes three.
            var configuration = host.Server.Configuration(machine);
            (configuration.BonusRoomPicks, configuration.BonusPrizes, configuration.BonusFinishedState) = (machine is 40 or 32 or 22 or 16 ? 2 : machine == 31 ? 0 : 1, 3, "CLOSED");
            // (19's items' prizes told as its end reveals them: a start that tells them is a bonus under way; 40's and 32's rooms end on their picks)
            // (16's start tells no prizes, its room's pick the room's; its first and last rooms' button throws two dice, the room's prizes one a sum)
            (configuration.BonusRevealedAtEnd, configuration.BonusRoomEndsOnItsPicks, configuration.BonusRoomPrizesOnItsPick) = (machine is 19 or 16, machine is 40 or 32 or 22 or 16, machine == 16);
            configuration.BonusRoomDice = machine == 16 && room != 1 ? 2 : 0;
            // (40's room left with a present to play after one: its two picks each room's, not drawn)
            configuration.BonusRoomPicksExact = machine == 40 && restored && made > 0;
            (configuration.BonusFailItems, configuration.BonusPicksRestored, configuration.BonusPickValueTold) = (lost ? restored ? 2 : 3 : 0, restored, lost);
            configuration.BonusStepsRestored = machine == 31;
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var balance = host.Server.Balance;

            var (bonusHost, aggregator, paid, container) = Hosted(host);
            using var _ = container;

            // (a restored bonus: its room (one of the most picks) and its first item (one that wins), where made, picked before the player left)
            var earlier = -1;
            if (restored)
            {
                var rooms = host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start).Result.values;
                // (31's, no room, its first pick: the lobby's tap's item)
                host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(machine == 31 ? room : rooms.IndexOf(rooms.Max()), machine).Wait();
                earlier = made == 0 ? -1 : host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start).Result.zIcons.FindIndex(prize => prize.value > 0);
                if (made > 0)
                    host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(earlier, machine).Wait();
            }
            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = machine, IsRestored = restored })));
            host.RunUntil(() => bonusHost.MiniGame?.GetType().Name == $"MiniGame{machine}" && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0,
                "the bonus opens the machine's mini game");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            // (31's intro popup first: its play button)
            if (machine == 31 && !restored)
                SmartMiniGameTests.Tap(host, scene, "playBtn");
            if (!restored)
                SmartMiniGameTests.Tap(host, scene, $"item{room}");
            // The room's picks, each once it can be touched (40's presents as they fall), until the win shows.
            Evtero.Scene.V2.Widgets.Button target = null;
            var picked = new List<string>();
            // (16's room takes its next pick once all its items are back up, each touchable as its own flip ends: one tapped before the
            // others are up leaves them touchable as that pick goes, and its last pick's answer finds them so)
            bool Next() => (target = scene.FindByType<Evtero.Scene.V2.Widgets.Button>().FirstOrDefault(button => button.Id.StartsWith(pick) && button.Visible
                && button.IsTouchable && button != scene.FindById<SceneObject>($"item{room}") && (machine != 16 || button.Parent.Children.OfType<Evtero.Scene.V2.Widgets.Button>().All(item => item.IsTouchable || !item.Id.StartsWith(pick))))) != null;
            static string State(SceneObject item) => item.StateMachine?.GetActiveStates().FirstOrDefault()?.Id;
            // (31's lost: its first pick, the lobby's tap, a miss that ends it)
            while (scene.FindById<SceneObject>("back.button") == null && !(machine == 31 && lost))
            {
                host.RunUntil(() => Next() || scene.FindById<SceneObject>("back.button") != null || host.LoggedErrors.Count > 0, "a pick can be made or the win shows");
                Assert.Empty(host.LoggedErrors);
                if (target == null)
                    break;
                // (16's wheel: a place picked, then its button)
                if (room == 2)
                {
                    SmartMiniGameTests.Tap(host, scene, target.Id);
                    target = scene.FindById<Evtero.Scene.V2.Widgets.Button>("button0");
                }
                var (before, state) = (host.Server.Balance, State(target));
                picked.Add(target.Id);
                SmartMiniGameTests.Tap(host, target.Parent, target.Id);
                // (paid, and its answer heard: the picked item plays it, where it has states)
                host.RunUntil(() => (lost || host.Server.Balance > before) && (target.StateMachine == null || State(target) != state) || host.LoggedErrors.Count > 0, target.Id + " is paid");
                Assert.Empty(host.LoggedErrors);
            }
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            // (34's fails: each cat picked lost, those not picked dimmed as fails; its restore: the cat picked before won, replayed)
            if (machine == 31 && lost)
                Assert.Equal("girl1", State(scene.FindById<SceneObject>("girls")));
            else if (machine == 34 && (lost || restored))
                Assert.Equal(Enumerable.Range(0, 3).Select(item => item == earlier ? "win" : ((picked.Contains($"item{item}") ? "" : "dim_") + (lost ? "lose" : "win")).Replace("dim_win", "dim")),
                    Enumerable.Range(0, 3).Select(item => State(scene.FindByType<SceneObject>().Last(found => found.Id == $"item{item}"))));
            var won = host.Server.Balance - balance;
            Assert.True(won > 0 != (lost && !restored));
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            Assert.Equal(won == 0 ? new long[0] : new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// An older video slot (its type, registered as the program's machines' module registers it) made and started on the host,
        /// its bonuses played through the host; the slot's bonus-finished notices counted.
        /// </summary>
        private static (BonusGameHost Host, IEventAggregator Aggregator, List<long> Paid, IContainer Container, VideoSlotPlugin Plugin, Finished Finished)
            StartedVideoSlot(MiniGameHost host, GameServer server, System.Type slot, int machine)
        {
            var (bonusHost, aggregator, paid, container) = Hosted(host, new GameService(server.Url, () => new HttpClient()), builder =>
            {
                builder.RegisterType(slot).ExternallyOwned();
                builder.RegisterInstance(new UserSettings(new SmartMiniGameTests.Settings()));
                builder.RegisterInstance(new GameSession { SessionInfo = new SessionInfo() });
            });
            var plugin = (VideoSlotPlugin)container.Resolve(slot, new TypedParameter(typeof(IUiControlFactory),
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"))));
            var finished = new Finished();
            aggregator.AddListener(finished);
            plugin.CreateLoadingScreen();
            host.Load(() => plugin.CreateAsync(new ContainerNode(host.Game), new Evtero.Size(0, 0), new PluginFeatures { IsAutoSpinEnabled = true }, CancellationToken.None, host.Requests, null, aggregator), "the plug-in is made");
            host.OnGameThread(plugin.Start);
            return (bonusHost, aggregator, paid, container, plugin, finished);
        }

        /// <summary>The program's mini games' module and the host of their bonuses, on the test's game and server (or the service given),
        /// with what the test registers beside them; what the host pays.</summary>
        private static (BonusGameHost Host, IEventAggregator Aggregator, List<long> Paid, IContainer Container) Hosted(MiniGameHost host,
            IGameService service = null, System.Action<ContainerBuilder> register = null)
        {
            var aggregator = new EventAggregator();
            var builder = new ContainerBuilder();
            builder.RegisterModule<MiniGamesModule>();
            builder.RegisterInstance(host.Game);
            builder.RegisterInstance(host.Requests);
            builder.RegisterInstance(aggregator).As<IEventAggregator>();
            builder.RegisterInstance(service ?? host.GameService);
            builder.RegisterInstance(new VideoSlotPluginTests.Host(host.Game)).As<IDispatcher>();
            register?.Invoke(builder);
            var container = builder.Build();
            var paid = new List<long>();
            aggregator.AddListener(new Paid(paid));
            return (container.Resolve<BonusGameHost>(), aggregator, paid, container);
        }

        private const string Round = "bonus/round/";

        private static string Text(string id) => $"{{\"type\": \"text\", \"properties\": {{\"Id\": \"{id}\"}}}}";

        private static string Root(string machine, params string[] children) => $"{{\"root\": {{\"type\": \"scene\", \"animation\": \"{Round}actions.json\", "
            + $"\"statemachine\": \"{Round}{machine}.json\", \"children\": [{string.Join(", ", children)}]}}}}";

        /// <summary>
        /// The lobby-and-rooms games' packages (V2 scenes, blank placeholders with the nodes their code looks up; each state a short step)
        /// and their configs: the lobby's three items (their picked and other states); 19's hunter's round (its items, the state its
        /// picks play, the hunter's levels, its fails' counter: f{max}_{fails}); 40's presents (their boxes' falls) and their prizes,
        /// on the lobby's scene, which its executor's CreateRound hands them; 32's rooms (their items' wins); 31's one round (its intro, its
        /// ladder's steps, its executor's contexts); 16's middle room (its items' rank states) and its first and last rooms (their dice or places, button, coins left and paytable); the win popup. Names no file gives invented.
        /// </summary>
        private static (Dictionary<string, string> Files, string Config) RoomsGamePackage(int machine)
        {
            const string Win = "bonus/win/";
            static IEnumerable<string> Items(string folder) => Enumerable.Range(0, 3).Select(item => SmartMiniGameTests.Object(folder, "button", $"item{item}", "item"));
            const string Lobby = "<intro><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                + "<win><state state=\"picked\" value=\"0\"/></win><lose><state state=\"other\" value=\"0\"/></lose></intro>";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                [Round + "actions.json"] = SmartMiniGameTests.Actions,
                [Win + "scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object(Win, "button", "back.button"), Text("totalwin.text"), Text("formula.text")),
                [Win + "actions.json"] = SmartMiniGameTests.Actions,
            };
            if (machine is 19 or 32 or 22 or 16)
            {
                // (its lobby a scene of its own)
                const string Intro = "bonus/intro/";
                files[Intro + "scene.object"] = SmartMiniGameTests.Scene(Items(Intro).ToArray());
                files[Intro + "item.json"] = SmartMiniGameTests.StateMachine("picked", "other");
                files[Intro + "actions.json"] = SmartMiniGameTests.Actions;
            }
            if (machine == 34)
            {
                // (its lobby one of six scenes, drawn at random)
                foreach (var lobby in Enumerable.Range(0, 6))
                    files[$"bonus/round0/scene_{lobby}.object"] = SmartMiniGameTests.Scene(Items("bonus/round0/").Append(SmartMiniGameTests.Object("bonus/round0/", "sceneObject", "fakeAnim", "fake")).ToArray());
                files["bonus/round0/item.json"] = SmartMiniGameTests.StateMachine("picked", "other");
                files["bonus/round0/fake.json"] = SmartMiniGameTests.StateMachine("win", "lose");
                files["bonus/round0/actions.json"] = SmartMiniGameTests.Actions;
                const string Cats = "bonus/round1/";
                // (its mouse, flying from a failed cat's placeholder to the fails' placeholder of the room's one fail)
                files[Cats + "scene.object"] = SmartMiniGameTests.Scene(Items(Cats).Append(Text("totalwin_txt")).Concat(new[] { "mouse", "m1_0" }.Concat(Enumerable.Range(0, 3)
                    .Select(item => $"item{item}_placeholder")).Select(id => SmartMiniGameTests.Object(Cats, "sceneObject", id))).ToArray());
                files[Cats + "item.json"] = SmartMiniGameTests.StateMachine("up", "win", "lose", "dim", "dim_lose");
                files[Cats + "actions.json"] = SmartMiniGameTests.Actions;
                // (its executor: a win's item goes to its win state, a fail's to its lose state)
                files[Cats + "configStates.xml"] = "<root><linkedState Name=\"Win\"><paralleldata><data eventId=\"{1}\" elementId=\"{0}\"/></paralleldata></linkedState>"
                    + "<linkedState Name=\"Lose\"><paralleldata><data eventId=\"{1}\" elementId=\"{0}\"/></paralleldata><paralleldata><data type=\"DynamicAction\" name=\"flying_mouse\"/></paralleldata></linkedState></root>";
                return (files, "<bonus>" + Lobby.Replace("intro>", "round0>") + "<round1><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                    + "<ExecutorParameters stateContainer=\"Win\"><p win=\"item{0}\"/><p win=\"win\"/><p/><p/></ExecutorParameters>"
                    + "<ExecutorParameters stateContainer=\"Lose\"><p lose=\"item{0}\"/><p lose=\"lose\"/><p lose=\"m{0}\"/></ExecutorParameters></round1></bonus>");
            }
            if (machine == 16)
            {
                // (its middle room: its items (their ranks' states, their places' and wins' texts), its coins left, shine, paytable and payment's ranks)
                const string Room = "bonus/round2/";
                static string Item(int item) => SmartMiniGameTests.Object(Room, "button", $"item{item}", "item")[..^1] + $", \"children\": [{Text("place_result")}, {Text("win_result")}]}}";
                files[Room + "scene.object"] = SmartMiniGameTests.Scene(Enumerable.Range(0, 3).Select(Item).Concat(new[] { "coins_all", "shine_ways", "paytable" }
                    .Select(id => SmartMiniGameTests.Object(Room, "sceneObject", id, id))).Append(Text("win.text")).Append("{\"type\": \"sceneObject\", \"properties\": {\"Id\": \"payment\"}, \"children\": ["
                    + string.Join(", ", Enumerable.Range(1, 3).Select(rank => Text($"res_{rank}"))) + "]}").ToArray());
                var ranks = Enumerable.Range(1, 3).Select(rank => "_" + rank).ToArray();
                // (each of its items' states plays an action of its own: it chains its states on their actions' ends)
                var states = ranks.Select(rank => "win" + rank).Concat(ranks.Select(rank => "lose" + rank)).Concat(new[] { "result_shine", "show_result_win", "show_result_lose", "back", "up" }).ToArray();
                static string Own(params string[] states) => states.Prepend("idle").Aggregate(SmartMiniGameTests.StateMachine(states), (json, state) => json.Replace($"\"{state}\": {{\"type\": \"state\", \"onEnter\": \"wait\"", $"\"{state}\": {{\"type\": \"state\", \"onEnter\": \"{state}\""));
                static string Actions(IEnumerable<string> states) => "{" + string.Join(", ", states.Prepend("idle").Prepend("wait").Distinct().Select(action => SmartMiniGameTests.Actions[1..^1].Replace("\"wait\"", $"\"{action}\""))) + "}";
                files[Room + "item.json"] = Own(states);
                files[Room + "coins_all.json"] = SmartMiniGameTests.StateMachine("coins_1", "coins_2", "coins_3");
                files[Room + "shine_ways.json"] = SmartMiniGameTests.StateMachine("shine_0", "shine_1", "shine_2", "default");
                files[Room + "paytable.json"] = SmartMiniGameTests.StateMachine(ranks.Select(rank => "win" + rank).ToArray());
                files[Room + "actions.json"] = Actions(states);
                // (its first and last rooms: the dice, whose faces' sum picks their paytable's entry, and the places about its paytable's wheel; each
                // room its button, its coins left, its paytable (its entries' texts) and its states, each state its own action)
                var rooms = "";
                foreach (var (round, items, item, itemStates, paytable) in new[] { ("round1", 2, "dice", new[] { "roll" }.Concat(Enumerable.Range(1, 6).Select(face => $"face{face}")).ToArray(),
                    new[] { "default" }.Concat(Enumerable.Range(2, 11).Select(sum => $"sum{sum}")).ToArray()), ("round3", 3, "item", new[] { "up", "pick", "win" },
                    new[] { "acceleration", "roll" }.Concat(Enumerable.Range(0, 11).Select(entry => $"p{entry}")).ToArray()) })
                {
                    var folder = $"bonus/{round}/";
                    var entries = paytable.Where(state => state.Any(char.IsDigit)).ToArray();
                    files[folder + "scene.object"] = SmartMiniGameTests.Scene(Enumerable.Range(0, items).Select(i => SmartMiniGameTests.Object(folder, item == "dice" ? "sceneObject" : "button", $"{item}{i}", item))
                        .Append(SmartMiniGameTests.Object(folder, "button", "button0", "button")).Append(Text("win.text"))
                        .Append(SmartMiniGameTests.Object(folder, "sceneObject", "coins", "coins")[..^1] + $", \"children\": [{string.Join(", ", Enumerable.Range(0, 3).Select(coin => SmartMiniGameTests.Object(folder, "sceneObject", $"coin{coin}")))}]}}")
                        .Append(SmartMiniGameTests.Object(folder, "sceneObject", "paytable", "paytable")[..^1] + $", \"children\": [{string.Join(", ", entries.Append("winBig").Select(Text))}]}}").ToArray());
                    var coins = new[] { "coins_1", "coins_2", "coins_3" };
                    (files[folder + item + ".json"], files[folder + "button.json"], files[folder + "coins.json"], files[folder + "paytable.json"]) = (Own(itemStates), Own("up", "dis"), Own(coins), Own(paytable));
                    files[folder + "actions.json"] = Actions(itemStates.Concat(paytable).Concat(coins).Append("up").Append("dis"));
                    rooms += $"<{round}><item name=\"ItemsCount\" value=\"{items}\"/><item name=\"ItemPattern\" value=\"{item}{{0}}\"/><item name=\"WinPattern\" value=\"win.text\"/>"
                        + "<item name=\"ServerItemPattern\" value=\"button{0}\"/><item name=\"ServerItemCount\" value=\"1\"/><item name=\"LeftObjectContainerPattern\" value=\"coins\"/>"
                        + "<item name=\"LeftObjectPattern\" value=\"coin{0}\"/><item name=\"ItemSelectedAnimationPattern\" value=\"coins_{0}\"/>"
                        + (item == "dice" ? "<item name=\"ServerState\" value=\"roll\"/><win>" + string.Concat(Enumerable.Range(1, 6).Select(face => $"<state state=\"face{face}\" value=\"{face}\"/>")) + "</win>"
                            : "<default><state state=\"pick\" value=\"0\"/></default><win><state state=\"win\" value=\"0\"/></win>")
                        + "<paytable stateContainer=\"paytable\" textContainer=\"paytable\">" + string.Concat(entries.Select(entry => $"<state state=\"{entry}\" value=\"0\"/>")) + $"</paytable></{round}>";
                }
                return (files, "<bonus>" + Lobby + rooms + "<round2><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                    + "<item name=\"PrizePattern\" value=\"paytable\"/><item name=\"WinPattern\" value=\"win.text\"/>"
                    + "<win>" + string.Concat(ranks.Select(rank => $"<state state=\"win{rank}\" value=\"0\"/>")) + "</win>"
                    + "<lose>" + string.Concat(ranks.Select(rank => $"<state state=\"lose{rank}\" value=\"0\"/>")) + "</lose></round2></bonus>");
            }
            if (machine is 32 or 22)
            {
                // (its loading screen's scene a V2 one; its lobby's pick and the room's wins played by their executor; each room its own scene,
                // 22's in its first round's folder, its loading screen V1)
                var rooms = machine == 22 ? "bonus/round1/" : Round;
                if (machine == 32)
                    files["loading/scene.object"] = SmartMiniGameTests.Scene();
                foreach (var room in Enumerable.Range(1, 3))
                    files[$"{rooms}scene{room}.object"] = SmartMiniGameTests.Scene(Items(rooms).Append(SmartMiniGameTests.Object(rooms, "sceneObject", "character")).ToArray());
                files[rooms + "actions.json"] = SmartMiniGameTests.Actions;
                files[rooms + "item.json"] = SmartMiniGameTests.StateMachine("win", "result_win_dim", "result_pick_dim");
                files["bonus/rounds/configStates.xml"] = "<root><linkedState Name=\"GotoNextRound\"><paralleldata><data eventId=\"{0}\" elementId=\"{1}\"/></paralleldata></linkedState>"
                    + "<linkedState Name=\"Win\"><paralleldata><data eventId=\"{1}\" elementId=\"{0}\"/></paralleldata></linkedState></root>";
                return (files, "<bonus>" + Lobby + "<round1><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                    + "<ExecutorParameters stateContainer=\"Win\"><p win=\"item{0}\"/><p win=\"win\"/></ExecutorParameters></round1></bonus>");
            }
            if (machine == 31)
            {
                // (its loading screen's scene a V2 one; its intro's play button and popup; its round's items, its ladder's three steps, its coin, star and
                // girls' jail; its executor's contexts: a win (the item and its step go to win), a miss, the start; its winner's scene)
                const string Bandits = "bonus/round1/";
                files["loading/scene.object"] = SmartMiniGameTests.Scene();
                files["bonus/intro/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/intro/", "button", "playBtn"), SmartMiniGameTests.Object("bonus/intro/", "sceneObject", "popup", "popup"));
                files["bonus/intro/popup.json"] = SmartMiniGameTests.StateMachine("anim");
                files["bonus/intro/actions.json"] = SmartMiniGameTests.Actions;
                files[Bandits + "scene.object"] = SmartMiniGameTests.Scene(Items(Bandits).Concat(Enumerable.Range(0, 3).Select(step => SmartMiniGameTests.Object(Bandits, "sceneObject", $"stepItem{step}", "step")))
                    .Concat(new[] { "coin", "star", "starPlaceholder" }.Select(id => SmartMiniGameTests.Object(Bandits, "sceneObject", id))).Append(SmartMiniGameTests.Object(Bandits, "sceneObject", "girls", "girls")).ToArray());
                files[Bandits + "item.json"] = SmartMiniGameTests.StateMachine("win");
                files[Bandits + "step.json"] = SmartMiniGameTests.StateMachine("win", "after_win");
                files[Bandits + "girls.json"] = SmartMiniGameTests.StateMachine("girl1", "girl2", "girl3");
                files[Bandits + "actions.json"] = SmartMiniGameTests.Actions;
                files[Bandits + "coinsScene.object"] = SmartMiniGameTests.Scene();
                files[Bandits + "configStates.xml"] = "<root><linkedState Name=\"Win\"><paralleldata><data eventId=\"{3}\" elementId=\"{0}\"/><data eventId=\"{3}\" elementId=\"{2}\"/></paralleldata></linkedState>"
                    + "<linkedState Name=\"Lose\"><paralleldata><data eventId=\"{1}\" elementId=\"girls\"/></paralleldata><paralleldata><data type=\"DynamicAction\" name=\"flying_star\"/></paralleldata></linkedState></root>";
                return (files, "<bonus><round1><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                    + "<ExecutorParameters stateContainer=\"Win\"><p win=\"item{0}\"/><p/><p win=\"stepItem{0}\"/><p win=\"win\"/></ExecutorParameters>"
                    + "<ExecutorParameters stateContainer=\"Lose\"><p/><p lose=\"girl{0}\"/></ExecutorParameters><ExecutorParameters stateContainer=\"Start\"/></round1></bonus>");
            }
            if (machine == 19)
            {
                files[Round + "scene.object"] = SmartMiniGameTests.Scene(Items(Round).Concat(new[] { "after_pick", "lovec", "fails" }
                    .Select(id => SmartMiniGameTests.Object(Round, "sceneObject", id, id))).ToArray());
                files[Round + "item.json"] = SmartMiniGameTests.StateMachine("win", "lose", "win_dim", "lose_dim");
                files[Round + "after_pick.json"] = SmartMiniGameTests.StateMachine("default", "win", "lose");
                files[Round + "lovec.json"] = SmartMiniGameTests.StateMachine("lvl1", "lvl2", "lvl3", "win");
                files[Round + "fails.json"] = SmartMiniGameTests.StateMachine("f1_0", "f1_1");
                return (files, "<bonus>" + Lobby + "<round><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/>"
                    + "<item name=\"FailPattern\" value=\"fails\"/><item name=\"FailStatePattern\" value=\"f{0}_{1}\"/><win><state state=\"win\" value=\"0\"/></win>"
                    + "<lose><state state=\"lose\" value=\"0\"/></lose></round></bonus>");
            }
            files[Round + "scene.object"] = SmartMiniGameTests.Scene(Items(Round).Append(Text("gifts_text")).Append(Text("win.text")).ToArray());
            files[Round + "item.json"] = SmartMiniGameTests.StateMachine("picked", "other");
            // (its restore's own scene, with no lobby)
            files[Round + "scene_recovery.object"] = SmartMiniGameTests.Scene(Text("gifts_text"), Text("win.text"));
            files[Round + "present.object"] = Root("falling", SmartMiniGameTests.Object(Round, "button", "btn"), SmartMiniGameTests.Object(Round, "sceneObject", "present_box", "present"));
            files[Round + "present.json"] = SmartMiniGameTests.StateMachine(Enumerable.Range(0, 6).Select(present => "present_" + present).Append("default").ToArray());
            files[Round + "falling.json"] = SmartMiniGameTests.StateMachine("fall");
            files[Round + "result.object"] = Root("result", Text("prize"));
            files[Round + "result.json"] = SmartMiniGameTests.StateMachine("anim", "static");
            files["bonus/round1/configStates.xml"] = "<root><linkedState Name=\"GotoNextRound\"><paralleldata><data eventId=\"{0}\" elementId=\"{1}\"/></paralleldata>"
                + "<paralleldata><data type=\"DynamicAction\" name=\"CreateRound\"/></paralleldata></linkedState></root>";
            // (its lobby's restore reads the room picked under the name its config gives: invented)
            return (files, "<bonus>" + Lobby.Replace("<win>", "<item name=\"ItemSelectionPattern\" value=\"USER_CHOISE_IN_NEW_LEWEL\"/><win>") + "<round><item name=\"WinPattern\" value=\"win.text\"/></round></bonus>");
        }

        /// <summary>
        /// MiniGame17's five rounds (the professor's), opened by its machine's bonus: past its intro's play button, each round's one pick
        /// is paid, its result shown and the items not picked revealed, and the next round's scene comes in on its transition; the fifth
        /// round's pick plays its finale first; the win popup tells the bonus's win, which the host pays once; its back button closes it.
        /// </summary>
        [Fact]
        public void The_professors_bonus_plays_its_five_rounds_to_its_win()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.WritePackage(17, ProfessorsPackage());
            host.WritePackage("game17_common", new Dictionary<string, string> { ["bonus/config.xml"] = "<bonus><intro><item name=\"ItemsCount\" value=\"3\"/>"
                + "<item name=\"ItemPattern\" value=\"btn{0}\"/><item name=\"PrizeTextPattern\" value=\"prize{0}\"/></intro></bonus>" });
            host.OpenBonusAsync(17, picks: 5).Wait();
            host.Server.Configuration(17).BonusFinishedState = "CLOSED";
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var balance = host.Server.Balance;
            var (bonusHost, aggregator, paid, container) = Hosted(host);
            using var _ = container;

            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = 17 })));
            host.RunUntil(() => bonusHost.MiniGame is MiniGame17 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0, "the bonus opens the professor's game");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            SmartMiniGameTests.Tap(host, scene, "playBtn");
            foreach (var round in Enumerable.Range(0, 5))
            {
                // (one item a round, once the round before has gone: its scene and the next one's hold the same items)
                host.RunUntil(() => scene.FindAllById<SceneObject>("btn0").Count == 1, "round " + (round + 1) + " is in");
                var before = host.Server.Balance;
                SmartMiniGameTests.Tap(host, scene, "btn" + round % 3);
                host.RunUntil(() => host.Server.Balance > before || host.LoggedErrors.Count > 0, "round " + (round + 1) + "'s pick is paid");
            }
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("win_text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = host.Server.Balance - balance;
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("win_text").TextRenderer.Text);
            SmartMiniGameTests.Tap(host, scene, "backBtn");
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// MiniGame17's package (V2 scenes, blank placeholders with the nodes its code looks up; each state a short step): its intro's
        /// play button; its info panel (the round's level, the total, the pick's result won or lost, the items not picked revealed); its
        /// rounds' scenes, each three items and their transitions, the professor going to the item picked, the fifth's finale in his
        /// place, a pick's win or loss; its win popup. Names no file gives invented.
        /// </summary>
        private static Dictionary<string, string> ProfessorsPackage()
        {
            static string Holding(string node, string child) => node.Insert(node.Length - 1, $", \"children\": [{child}]");
            static string Steps(params string[] states) => SmartMiniGameTests.StateMachine(states).Replace("\"onEnter\": \"wait\"", "\"onEnter\": \"step\"");
            var items = Enumerable.Range(0, 3).Select(item => SmartMiniGameTests.Object(Round, "button", $"btn{item}", "item")).ToArray();
            var picks = new[] { "win", "lose" }.SelectMany(result => Enumerable.Range(0, 3).Select(item => result + item)).ToArray();
            var transitions = Enumerable.Range(0, 3).SelectMany(item => new[] { "transition" + item, "appearance" + item }).ToArray();
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                ["bonus/intro/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/intro/", "button", "playBtn")),
                // (the rounds' scenes play "step", which holds none of their nodes' own actions: a scene's state plays its nodes' actions of that name too)
                [Round + "actions.json"] = "{\"step\": " + SmartMiniGameTests.Actions[9..^1] + ", " + SmartMiniGameTests.Actions[1..],
                [Round + "scenInfo.object"] = SmartMiniGameTests.Scene(new[] { SmartMiniGameTests.Object(Round, "sceneObject", "InfoPanel", "info"), Text("total_win"),
                    Holding(SmartMiniGameTests.Object(Round, "sceneObject", "WinLevelAnim", "result"), Text("winText")), SmartMiniGameTests.Object(Round, "sceneObject", "loose_anim", "result"),
                    SmartMiniGameTests.Object(Round, "sceneObject", "DimmedText", "dimmed") }
                    .Concat(Enumerable.Range(0, 3).Select(item => Holding(SmartMiniGameTests.Object(Round, "sceneObject", $"dimmedResult{item}", "reveal"), Text("dimmedWinText")))).ToArray()),
                [Round + "info.json"] = SmartMiniGameTests.StateMachine(Enumerable.Range(0, 5).Select(level => "level" + level).ToArray()),
                [Round + "result.json"] = SmartMiniGameTests.StateMachine("clean", "start", "start_level5"),
                [Round + "dimmed.json"] = SmartMiniGameTests.StateMachine("hide", "level0", "level4"),
                [Round + "reveal.json"] = SmartMiniGameTests.StateMachine("hide", "win", "lose"),
                [Round + "item.json"] = SmartMiniGameTests.StateMachine("dim"),
                [Round + "professor.json"] = SmartMiniGameTests.StateMachine("goItem0", "goItem1", "goItem2"),
                [Round + "level.json"] = Steps(transitions),
                // (the fifth round's picks play the finale's action of their name)
                [Round + "finale.json"] = picks.Aggregate(Steps(transitions.Concat(picks).ToArray()),
                    (machine, pick) => machine.Replace($"\"{pick}\": {{\"type\": \"state\", \"onEnter\": \"step\"", $"\"{pick}\": {{\"type\": \"state\", \"onEnter\": \"{pick}\"")),
                [Round + "finale.actions.json"] = "{" + string.Join(", ", picks.Select(pick => $"\"{pick}\": " + SmartMiniGameTests.Actions[9..^1])) + "}",
                [Round + "scenLevel4.object"] = Root("finale", items.Append(SmartMiniGameTests.Object(Round + "finale.", "sceneObject", "finale")).ToArray()),
                ["bonus/win/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/win/", "button", "backBtn"), Text("win_text"), Text("win_formula_text"),
                    SmartMiniGameTests.Object("bonus/win/", "sceneObject", "page", "page")),
                ["bonus/win/page.json"] = SmartMiniGameTests.StateMachine("win", "lose"),
                ["bonus/win/actions.json"] = SmartMiniGameTests.Actions,
            };
            foreach (var level in Enumerable.Range(0, 4))
                files[$"{Round}scenLevel{level}.object"] = Root("level", items.Append(SmartMiniGameTests.Object(Round, "sceneObject", "Professor", "professor")).ToArray());
            return files;
        }

        /// <summary>
        /// MiniGame3's UFOs (V1), opened by its machine's bonus: past its intro's start button, three of its nine ships picked one at a
        /// time, each paid and exploded with its prize shown; no fuel ship is hit, so as the last is paid one of the others is shown the
        /// fuel ship as they fly away with their prizes; the win popup tells the bonus's win, which the host pays once.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // left under way at a start, its fifth ship picked before: restored, with no intro, its pick replayed, then the rest picked
        [InlineData(false, true)] // its first pick the fuel ship (its answer's zIcons): its two neighbours destroyed with it, their prizes paid with its own
        public void The_ufos_bonus_plays_its_three_picks_to_its_win(bool restored, bool fuel = false)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            host.WritePackage(3, UfosPackage());
            host.WritePackage("game3_common", new Dictionary<string, string>());
            host.OpenBonusAsync(3, picks: 3).Wait();
            // (a prize for each ship; no pick hits the fuel ship, whose neighbours the answer would tell as zIcons)
            (host.Server.Configuration(3).BonusPrizes, host.Server.Configuration(3).BonusZIconsUntold, host.Server.Configuration(3).BonusFinishedState, host.Server.Configuration(3).BonusPicksRestored) = (9, true, "CLOSED", restored);
            host.Server.Configuration(3).BonusFuelShip = fuel ? 2 : 0;
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();
            var balance = host.Server.Balance;
            var (bonusHost, aggregator, paid, container) = Hosted(host);
            using var _ = container;

            var earlier = restored ? host.GameService.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(4, 3).Result.levelAmount : 0;

            host.OnGameThread(() => aggregator.SendMessage(new SlotEvents.OnBonus(new ReelsEngine.Awaiter<bool>(true), new MinigameStartParams { SubGameId = 3, IsRestored = restored })));
            host.RunUntil(() => bonusHost.MiniGame is MiniGame3 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0, "the bonus opens the UFOs");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            if (restored)
            {
                var replayed = scene.FindById<BitmapTextSceneObject>("ufo5selected.text");
                host.RunUntil(() => replayed.TextRenderer.Text != null && replayed.Visible || host.LoggedErrors.Count > 0, "the earlier pick is replayed");
                Assert.Equal(earlier.ToString("N0"), replayed.TextRenderer.Text);
            }
            else
            {
                Press(host, scene, "start.button");
            }
            foreach (var ship in restored ? new[] { 1, 9 } : new[] { 1, 5, 9 })
            {
                var before = host.Server.Balance;
                var ufo = scene.FindById<SceneObject>($"ufo{ship}.video");
                var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Evtero.Point(0, 0), 0);
                host.OnGameThread(() => ufo.SendEvent(new Evtero.Events.UpEvent(touch, touch)));
                // (its prize shown as its explosion ends)
                var prize = scene.FindById<BitmapTextSceneObject>($"ufo{ship}selected.text");
                // (the fuel ship's neighbours, the next ships on its row, their prizes shown as they explode)
                var neighbours = Enumerable.Range(ship + 1, fuel && ship == 1 ? 2 : 0).Select(other => scene.FindById<BitmapTextSceneObject>($"ufo{other}selected.text")).ToList();
                host.RunUntil(() => host.Server.Balance > before && prize.TextRenderer.Text != null && prize.Visible && neighbours.All(other => other.TextRenderer.Text != null)
                    || host.LoggedErrors.Count > 0, $"ship {ship} is paid and shown");
                Assert.Equal(host.Server.Balance - before, neighbours.Append(prize).Sum(text => long.Parse(text.TextRenderer.Text, System.Globalization.NumberStyles.Number)));
            }
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = host.Server.Balance - balance;
            Assert.Equal("$" + won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            // (the others flown away, each with its prize, one of them the fuel ship, where none was hit)
            Assert.Equal(fuel ? 0 : 1, Enumerable.Range(1, 9).Count(other => scene.FindById<SceneObject>($"ufo{other}fuel.textsprite").Visible));
            Assert.Equal(fuel, scene.FindById<SceneObject>("ufo1fuelselected.textsprite").Visible);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null, "the game closes");
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
        }

        /// <summary>
        /// MiniGame3's package: its loading screen, its intro, its board (V1 scenes: the objects it looks up; its nine ships, their shots
        /// and explosions, each a blank video), its win popup, its tweens (a short visible step each) and its videos (a Bink header: two
        /// 8x8 frames at 10 a second).
        /// </summary>
        private static Dictionary<string, string> UfosPackage()
        {
            static string Scene(IEnumerable<string> objects) => "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", objects) + "}}";
            static string Object(string id, string type = "placeholder", string more = "") => $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}{more}}}";
            const string Board = "bonus/round/", Video = Board + "blank.bik";
            // (its ships on a row, each the next's neighbour)
            static string Ship(int ship) => Object($"ufo{ship}.video", "video", $", \"video\": \"{Video}\", \"position\": {{\"x\": {ship * 100}, \"y\": 0}}");
            var board = new List<string> { Object("container"), Object("win.text", "text"), Object("text.text", "text"), Object("ufopicks.text", "text"), Object("text.textsprite") };
            board.AddRange(Enumerable.Range(1, 3).Select(text => Object($"text{text}.textsprite")));
            board.AddRange(Enumerable.Range(1, 9).SelectMany(ship => new[] { "ufoshot{0}.video", "explosion{0}.video" }.Select(id => Object(string.Format(id, ship), "video", $", \"video\": \"{Video}\"")).Prepend(Ship(ship))
                .Concat(new[] { Object($"ufo{ship}.text", "text"), Object($"ufo{ship}selected.text", "text"), Object($"ufo{ship}fuel.textsprite"), Object($"ufo{ship}fuelselected.textsprite") })));
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = Scene(new string[0]),
                ["bonus/intro/scene.object"] = Scene(new[] { Object("start.button", "button"), Object("number.text", "text") }),
                [Board + "scene.object"] = Scene(board),
                [Board + "win/scene.object"] = Scene(new[] { Object("back.button", "button"), Object("totalwin.text", "text"), Object("formula.text", "text") }),
            };
            foreach (var video in new[] { Video, Board + "movie.bik", Board + "ufo_explosion.bik", Board + "ufo_explosion_fuel.bik" })
                files[video] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
            foreach (var tween in Enumerable.Range(1, 9).Select(ship => $"ufo{ship}").Append("selection"))
            {
                files[$"{Board}{tween}.tween"] = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"step\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.05, \"value\": true}]}}}}";
            }
            return files;
        }

        /// <summary>
        /// VideoSlot6's bonus opens MiniGame6 (V1) through the host: past its intro (its video, then its start button), each of its four
        /// rounds' key picked (the stand-in's first place, its zIcons' first), its answer telling the round's board, the others revealed,
        /// the key flown to the door, whose video opens the next round; the fourth's answer closes it on its popup (the lose one: the stand-in
        /// tells no finish type), whose back button closes it: the host pays the win once and the slot hears its bonus finished.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // left under way after its first round: restored, that round's pick and board replayed (bonusLevel, values, RESTORE_ICONS), then the rest
        public async Task The_keys_bonus_plays_its_four_rounds_door_by_door_to_its_win(bool restored)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            await using var server = await GameServer.StartAsync(0, 6);
            // (a pick a round, each answer telling the board of the fourth round's ten places; the fourth closes it)
            (server.Configuration(6).BonusPicks, server.Configuration(6).BonusPrizes, server.Configuration(6).BonusFinishedState) = (4, 10, "CLOSED");
            // (no free spins: a random scatter's would hold the bonus, not what this checks)
            server.Configuration(6).ScattersForFreeSpins = int.MaxValue;
            server.Configuration(6).BonusRoundRestored = restored;
            var files = KeysPackage();
            var balance = server.Balance;
            if (restored)
            {
                files["BonusRecovery.object"] = "button PlayBtn\ntext BtnName @PlayBtn\ntext TitleText\ntext line0\ntext line1\nbutton CloseBtn";
                await SlotRangeFactoryTests.PlayedSpinsAsync(server, 6, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                balance = server.Balance;
                await new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, 6);
            }
            VideoSlotPluginTests.WritePackages(host, server, 6, files);
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var slot = typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot6);
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, slot, 6);
            using var _ = container;

            if (restored)
                RestorePopupPlayed(host, plugin);
            else
            {
                aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            }
            host.RunUntil(() => bonusHost.MiniGame is MiniGame6 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0, "the bonus opens the machine's mini game on the game");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            if (!restored)
            {
                balance = server.Balance;
                Press(host, scene, "start.button");
            }
            else
            {
                // (the first round's pick, its second place, and its board replayed)
                host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("pic2selected.text")?.Visible == true || host.LoggedErrors.Count > 0, "the restore's replay shows its pick");
                Assert.Equal((server.Balance - balance).ToString("N0"), scene.FindById<BitmapTextSceneObject>("pic2selected.text").TextRenderer.Text);
            }
            foreach (var round in Enumerable.Range(restored ? 2 : 1, restored ? 3 : 4))
            {
                var before = server.Balance;
                // (the round's scene, the one before gone once its door opened)
                host.RunUntil(() => scene.FindById<SceneObject>("round" + round) != null && scene.FindById<SceneObject>("round" + (round - 1)) == null || host.LoggedErrors.Count > 0, $"round {round} shows");
                Press(host, scene, "button1.button");
                var prize = scene.FindById<BitmapTextSceneObject>("pic1selected.text");
                host.RunUntil(() => server.Balance > before && prize.TextRenderer.Text != null && prize.Visible || host.LoggedErrors.Count > 0, $"round {round}'s key is paid and shown");
                Assert.Empty(host.LoggedErrors);
                Assert.Equal((server.Balance - before).ToString("N0"), prize.TextRenderer.Text);
            }
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the win is shown");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            Assert.Equal(new[] { won }, paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// MiniGame6's package: its loading screen, its intro, its four rounds (V1 scenes: the objects it looks up, in their container;
        /// eight places in the first two, ten in the others, each its button, pulse video, picture, video holder and texts) and its
        /// popup, its tweens (a short visible step each) and its videos (a Bink header: two 8x8 frames at 10 a second).
        /// </summary>
        private static Dictionary<string, string> KeysPackage()
        {
            static string Scene(IEnumerable<string> objects) => "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", objects) + "}}";
            static string Object(string id, string type = "placeholder", string more = "", string parent = "container") =>
                $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"{parent}\", \"size\": {{\"w\": 100, \"h\": 100}}{more}}}";
            const string Video = "bonus/all_rounds/blank.bik";
            static string Clip(string id) => Object(id, "video", $", \"video\": \"{Video}\"");
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = Scene(new string[0]),
                ["bonus/intro/scene.object"] = Scene(new[] { Object("start.button", "button", parent: "root") }),
                ["bonus/lose/scene.object"] = Scene(new[] { Object("back.button", "button", parent: "root"), Object("totalwin.text", "text", parent: "root"), Object("formula.text", "text", parent: "root") }),
            };
            var tween = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"step\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.05, \"value\": true}]}}}}";
            var clips = new List<string> { Video, "bonus/intro/movie.bik", "bonus/all_rounds/spark.bik", "bonus/all_rounds/key.bik", "bonus/all_rounds/door.bik" };
            foreach (var round in Enumerable.Range(1, 4))
            {
                var path = $"bonus/round{round}/";
                var objects = new List<string> { Object("container", parent: "root"), Object("round" + round, parent: "root"), Object("door.sprite", parent: "root"), Object("door.placeholder", parent: "root"),
                    Object("win.text", "text"), Object("picks.text", "text"), Object("bg.sprite") };
                objects.AddRange(new[] { "pickanbbject", "keeppicking", "foundkey", "keyunlocks" }.Select(text => Object(text + ".textsprite")));
                foreach (var place in Enumerable.Range(1, round < 3 ? 8 : 10))
                {
                    objects.AddRange(new[] { Object($"button{place}.button", "button"), Clip($"button{place}.video"), Object($"pic{place}.placeholder"),
                        Object($"pic{place}selected.text", "text"), Object($"pic{place}.text", "text") });
                    // (the third round's third and sixth pictures are videos)
                    objects.Add(round == 3 && (place == 3 || place == 6) ? Clip($"pic{place}.video") : Object($"pic{place}.sprite"));
                    clips.Add($"{path}video{place}.bik");
                    files[$"{path}pic{place}.tween"] = tween;
                }
                if (round == 4)
                    objects.Add(Clip("sky.video"));
                files[path + "scene.object"] = Scene(objects);
                foreach (var name in new[] { "appear", "dim", "transition_disappear" })
                    files[$"{path}{name}.tween"] = tween;
                // (the key shown where it stood, not picked: a restore's reveal)
                files[path + "blank.png"] = "";
                files[path + "_i_iconkey.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, \"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
            }
            foreach (var clip in clips)
                files[clip] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
            return files;
        }

        /// <summary>
        /// VideoSlot14's bonus opens its older MiniGame14 (V1) through the host: its lobby's first door opens its first sub-game (the
        /// pink-o-meter's doors), past its intro's video; its first door fails (the answer's values[0], 0), the server closing the bonus,
        /// the fail played to its strike, the doors revealed, then its popup, whose back button closes it: nothing won, the slot hears
        /// its bonus finished.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its two doors each win a division of its meter (values[0] 1), the server's end on the second: its prizes' label climbed, the win paid
        [InlineData(false, true)] // its lobby's second room locked (bonusLobbyInfo: its progress short of its term): its lock's touch shows the steps to go and its level
        [InlineData(false, false, 3)] // its third room, the panther's dress-up: past its start button, three drawers of one pack, the third's answer every drawer's (12), dressing it
        [InlineData(false, false, 2)] // its second room, the fences: past its intro, five rounds, each a fence painted whose answer's icons (each fence's) reveal the rest, the fifth ending it
        public async Task VideoSlot14s_bonus_opens_its_lobby_and_its_first_doors_whose_fail_ends_it(bool wins, bool locked = false, int room = 1)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.IImageProvider), new BlankPictures());
            await using var server = await GameServer.StartAsync(0, 14);
            // (the sub-game's eleven prizes, each door of nothing: a fail, which ends it)
            (server.Configuration(14).BonusPrizes, server.Configuration(14).BonusFailItems, server.Configuration(14).BonusFinishedState) = (11, 11, "CLOSED");
            // (or each door a win, two picks)
            if (wins)
                (server.Configuration(14).BonusFailItems, server.Configuration(14).BonusPicks, server.Configuration(14).BonusPickDivisions) = (0, 2, true);
            server.Configuration(14).ScattersForFreeSpins = int.MaxValue;
            // (its rooms: the first open, the second five steps to go of 7, the third from level 9)
            if (locked)
                server.Configuration(14).BonusLobbyInfo = [(0, 0, 2), (0, 7, 0), (9, 0, 0)];
            // (or its third room's four packs, each drawer's prize its pack's; three picks of the first pack, its end telling every drawer's)
            // (or its second room's five fences a round, none a fail, five rounds)
            if (room == 2)
                (server.Configuration(14).BonusFailItems, server.Configuration(14).BonusPicks, server.Configuration(14).BonusChoicesMade) = (0, 5, true);
            if (room == 3)
                (server.Configuration(14).BonusPrizes, server.Configuration(14).BonusPrizesDistinct, server.Configuration(14).BonusFailItems, server.Configuration(14).BonusPicks,
                    server.Configuration(14).BonusMatchThree, server.Configuration(14).BonusEndIcons, server.Configuration(14).BonusAmountPerPick) = (4, true, 0, 3, true, 12, true);
            // (its slot's anticipation lights, their frames' holders and the free spins' frames)
            VideoSlotPluginTests.WritePackages(host, server, 14, DoorsPackage(), PanthersSounds(), placeholders: Enumerable.Range(1, 5).Select(reel => $"frame{reel}.placeholder").Concat(new[] { "framefree1.sprite", "framefree2.sprite" }));
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var slot = typeof(ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.VideoSlot14);
            var (bonusHost, aggregator, paid, container, plugin, finished) = StartedVideoSlot(host, server, slot, 14);
            using var _ = container;

            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame14.MiniGame.MiniGame14 && host.Game.HasComponent(bonusHost.MiniGame.Scene) || host.LoggedErrors.Count > 0,
                "the bonus opens the machine's older mini game on the game");
            Assert.Empty(host.LoggedErrors);
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            if (locked)
            {
                // (its second and third rooms' buttons off, a lock over each, whose touch shows its tooltip: the steps to go, the level it opens from)
                Assert.Equal(new[] { true, false, false }, Enumerable.Range(1, 3).Select(room => scene.FindById<Evtero.Scene.V1.Widgets.Button>($"button{room}.button").Enable));
                var lockButton = scene.FindById<SceneObject>("container").Children.OfType<Evtero.Scene.V1.Widgets.Button>().First();
                var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Evtero.Point(0, 0), 0);
                host.OnGameThread(() => lockButton.SendEvent(new Evtero.Events.TouchEvent(touch)));
                host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("steps.text").TextRenderer.Text != null || host.LoggedErrors.Count > 0, "its lock's tooltip shows");
                Assert.Empty(host.LoggedErrors);
                Assert.Equal(("5", "0"), (scene.FindById<BitmapTextSceneObject>("steps.text").TextRenderer.Text, scene.FindById<BitmapTextSceneObject>("need.text").TextRenderer.Text));
            }
            var balance = server.Balance;
            if (room == 2)
            {
                // (past its intro, each round's first fence painted, its answer revealing the others' prizes, the next round opening; the fifth's its popup)
                Press(host, scene, "button2.button");
                foreach (var round in Enumerable.Range(1, 5))
                {
                    var before = server.Balance;
                    // (its round's scene in its holder)
                    host.RunUntil(() => scene.FindById<SceneObject>("scene.placeholder")?.FindById<SceneObject>($"botton{round}1.button")?.IsTouchable == true || host.LoggedErrors.Count > 0, $"round {round} opens");
                    Assert.Empty(host.LoggedErrors);
                    Press(host, scene.FindById<SceneObject>("scene.placeholder"), $"botton{round}1.button");
                    host.RunUntil(() => server.Balance > before && scene.FindById<BitmapTextSceneObject>("icon2.text").Visible || host.LoggedErrors.Count > 0, $"round {round}'s fence is paid and the others revealed");
                }
                host.RunUntil(() => scene.FindById<SceneObject>("man2.placeholder") != null || host.LoggedErrors.Count > 0, "the popup shows");
                Assert.Empty(host.LoggedErrors);
                Assert.Equal((server.Balance - balance).ToString("N0"), scene.FindByType<BitmapTextSceneObject>().Last(text => text.Id == "totalwin.text").TextRenderer.Text);
            }
            if (room == 3)
            {
                // (its drawers, each of the first pack, picked past its start button; the third's answer dresses the panther, then its popup)
                Press(host, scene, "button3.button");
                Press(host, scene, "start.button");
                foreach (var drawer in Enumerable.Range(1, 3))
                {
                    var before = server.Balance;
                    Press(host, scene.FindById<SceneObject>($"button{drawer}.placeholder"), $"button{drawer}.button");
                    host.RunUntil(() => server.Balance > before || host.LoggedErrors.Count > 0, $"drawer {drawer} is paid");
                }
                host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the popup shows");
                Assert.Empty(host.LoggedErrors);
                Assert.Equal((server.Balance - balance).ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
                // (its dressed panther the first pack's, the others hidden on its popup)
                Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(1, 4).Select(pack => scene.FindByType<SceneObject>().Last(found => found.Id == $"panther{pack}.sprite").Visible));
            }
            if (room != 1)
            {
                Press(host, scene, "back.button");
                host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
                Assert.Equal(new[] { server.Balance - balance }, paid);
                Assert.Empty(host.LoggedErrors);
                host.OnGameThread(plugin.Stop);
                host.OnGameThread(plugin.Destroy);
                return;
            }
            Press(host, scene, "button1.button");
            host.RunUntil(() => scene.FindById<SceneObject>("pinkometer.placeholder") != null || host.LoggedErrors.Count > 0, "its first sub-game opens");
            // (its doors open to picks as its intro's video ends)
            host.RunUntil(() => !scene.Children.OfType<Evtero.Scene.V1.VideoSceneObject>().Any(video => video.Visible) || host.LoggedErrors.Count > 0, "its intro ends");
            balance = server.Balance;
            // (a door of each holder, the first, then the second, each win climbing the meter a division: its next prize's label lit)
            foreach (var door in Enumerable.Range(1, wins ? 2 : 1))
            {
                Press(host, scene.FindById<SceneObject>($"door{door}.placeholder"), "door.button");
                if (wins)
                    host.RunUntil(() => scene.FindById<SceneObject>($"win{door + 1}selected.text").Visible || host.LoggedErrors.Count > 0, $"door {door}'s win climbs the meter");
            }
            host.RunUntil(() => scene.FindById<BitmapTextSceneObject>("totalwin.text") != null || host.LoggedErrors.Count > 0, "the popup shows");
            Assert.Empty(host.LoggedErrors);
            var won = server.Balance - balance;
            Assert.Equal(wins, won > 0);
            Assert.Equal(won.ToString("N0"), scene.FindById<BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            Assert.False(scene.FindById<SceneObject>("win2selected.text").Visible);
            Press(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            Assert.Equal(wins ? new[] { won } : [], paid);
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// MiniGame14's (V1) package: its loading screen, its lobby, its first sub-game's doors (a door scene in each door's holder),
        /// its popup (V1 scenes: the objects they look up), its strike's sprite, its tweens and its videos (a Bink header each).
        /// </summary>
        /// <summary>MiniGame14's common package's sounds of its panther's dress-up (its dressing's, which it plays one after the other): a tenth of a second of silence each.</summary>
        private static Dictionary<string, string> PanthersSounds()
        {
            var sound = "RIFF" + (char)116 + "\0\0\0WAVEfmt " + (char)16 + "\0\0\0" + (char)1 + "\0" + (char)1 + "\0@\u001f\0\0@\u001f\0\0" + (char)1 + "\0" + (char)8 + "\0data" + (char)80 + "\0\0\0" + new string('\0', 80);
            var names = Enumerable.Range(1, 4).Select(pack => $"DressUp_{pack}").Append("tornado").ToList();
            return names.ToDictionary(name => name, _ => sound).Append(KeyValuePair.Create("bonus/round3/sounds.xml", "<sounds>" + string.Concat(names.Select(name => $"<effect name=\"{name}\"/>")) + "</sounds>"))
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        private static Dictionary<string, string> DoorsPackage()
        {
            static string Scene(IEnumerable<string> objects) => "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", objects) + "}}";
            static string Object(string id, string type = "placeholder", string parent = "root", string more = "") =>
                $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"{parent}\", \"size\": {{\"w\": 100, \"h\": 100}}{more}}}";
            const string Round = "bonus/subgame1/round/", Videos = Round + "videos/";
            var lobby = new List<string> { Object("container") };
            lobby.AddRange(new[] { "arr1.sprite", "stepsneed.sprite", "stepsneed.textsprite", "opendoors.textsprite", "paint.textsprite", "winin.textsprite",
                "pickyellow.textsprite", "pickyellow.sprite", "pickpink.textsprite", "pickpink.sprite" }.Select(id => Object(id)));
            lobby.AddRange(Enumerable.Range(1, 6).Select(door => Object($"button{door}.button", "button")));
            // (its locked rooms' tooltip: its holders, steps to go and level)
            lobby.AddRange(Enumerable.Range(1, 3).Select(room => Object($"tooltip{room}.placeholder")).Append(Object("steps.text", "text")).Append(Object("need.text", "text")));
            var round = new List<string> { Object("container"), Object("pinkometer.placeholder") };
            round.AddRange(Enumerable.Range(1, 15).SelectMany(door => new[] { Object($"door{door}.placeholder"), Object($"door{door}.textsprite") }));
            round.AddRange(Enumerable.Range(1, 11).SelectMany(prize => new[] { Object($"win{prize}.text", "text"), Object($"win{prize}selected.text", "text") }));
            round.AddRange(Enumerable.Range(1, 3).SelectMany(strike => new[] { Object($"x{strike}.placeholder"), Object($"xvideo{strike}.placeholder") }));
            var states = new[] { "up", "down", "off", "offdown" };
            var door = new List<string> { Object("door.button", "stackedButton", more: ", \"enabledId\": \"up\", \"pressedEnabledId\": \"down\", \"disabledId\": \"off\", \"pressedDisabledId\": \"offdown\""),
                Object("x.placeholder") };
            door.AddRange(states.Select(state => Object(state, parent: "door.button")));
            door.AddRange(Enumerable.Range(1, 7).Select(character => Object($"pic{character}.placeholder")));
            var tween = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"step\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.05, \"value\": true}]}}}}";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = Scene(new string[0]),
                ["bonus/lobby/scene.object"] = Scene(lobby),
                ["bonus/lobby/pick_pink.tween"] = tween,
                ["bonus/lobby/pick_yellow.tween"] = tween,
                [Round + "scene.object"] = Scene(round),
                [Round + "door/scene.object"] = Scene(door),
                [Round + "dim_character.tween"] = tween,
                [Round + "dim_door.tween"] = tween,
                [Round + "blank.png"] = "",
                [Round + "_i_x1.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, \"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}",
                ["slot/shine1.tween"] = tween,
                ["slot/shine2.tween"] = tween,
                ["slot/blank.png"] = "",
                ["bonus/popups/scene.object"] = Scene(new[] { "back.button", "totalwin.text", "formula.text", "man1.placeholder", "panther1.placeholder", "man2.placeholder", "panther2.placeholder" }
                    .Select(id => Object(id, id.Split('.')[1] == "placeholder" ? "placeholder" : id.Split('.')[1]))),
            };
            foreach (var frame in new[] { 1, 2, 5 })
                for (var light = 1; light <= 8; light++)
                    files[$"slot/_i_frame{frame}{light}.spr"] = files[Round + "_i_x1.spr"];
            // (its third room, the panther's dress-up: its twelve drawers' holders (each a drawer of its masks' scene: its button, holder and a
            // holder an item of each pack), texts and dark holders, its panther's holder, dressed panthers, lights, items and their holders; its
            // start, its popup (a panther a pack), its tweens, its sprites (an item of each pack's: shelf, icon, light, bright, dress, dark) and videos)
            const string Panthers = "bonus/subgame3/round/";
            var items = Enumerable.Range(1, 4).SelectMany(pack => Enumerable.Range(1, 3).Select(item => $"{pack}{item}")).ToList();
            files[Panthers + "scene.object"] = Scene(new[] { Object("container"), Object("pinkpanther.placeholder") }
                .Concat(Enumerable.Range(1, 12).SelectMany(drawer => new[] { Object($"button{drawer}.placeholder"), Object($"center{drawer}.text", "text"), Object($"dark{drawer}.placeholder") }))
                .Concat(Enumerable.Range(1, 4).SelectMany(pack => new[] { Object($"pantherdressed{pack}.sprite"), Object($"light{pack}.sprite") }))
                .Concat(items.SelectMany(item => new[] { Object($"panther{item}.sprite"), Object($"panther{item}.placeholder"), Object($"bright{item}.placeholder") })));
            files[Panthers + "masks/scene.object"] = Scene(new[] { Object("button.button", "stackedButton", more: ", \"enabledId\": \"up\", \"pressedEnabledId\": \"down\", \"disabledId\": \"off\", \"pressedDisabledId\": \"offdown\""),
                Object("drawer.placeholder") }.Concat(states.Select(state => Object(state, parent: "button.button"))).Concat(items.Select(item => Object($"icon{item}.placeholder"))));
            files["bonus/subgame3/start/scene.object"] = Scene(new[] { Object("start.button", "button") });
            files["bonus/subgame3/win/scene.object"] = Scene(new[] { Object("back.button", "button"), Object("totalwin.text", "text"), Object("formula.text", "text") }
                .Concat(Enumerable.Range(1, 4).Select(pack => Object($"panther{pack}.sprite"))));
            foreach (var name in new[] { "fly", "fadein", "highlight", "icon", "text_fly", "bonus_mannequin", "mg3_brightness" })
                files[$"{Panthers}{name}.tween"] = tween;
            files[Panthers + "blank.png"] = "";
            foreach (var sprite in Enumerable.Range(1, 4).Select(pack => $"shelf{pack}").Concat(items.SelectMany(item => new[] { "icon", "lighticon", "bright", "panther", "dark" }.Select(kind => kind + item))))
                files[$"{Panthers}_i_{sprite}.spr"] = files[Round + "_i_x1.spr"];
            // (its second room, the fences: its common scene (its panther, its holders, texts a fence and a round, the fails' eyes), its rounds' fences
            // (each its button and holder; the first round's arrows), its eye, its tweens and its videos: its panther's, each fence's painting)
            const string Fences = "bonus/subgame2/common/";
            files[Fences + "scene.object"] = Scene(new[] { Object("panther_idle.video", "video", more: $", \"video\": \"{Fences}panther_idle.bik\""), Object("panteraidle.placeholder"),
                Object("scene.placeholder"), Object("totalwin.text", "text") }.Concat(Enumerable.Range(1, 5).SelectMany(fence => new[] { Object($"icon{fence}.text", "text"),
                Object($"icon{fence}selected.text", "text"), Object($"round{fence}.textsprite"), Object($"collect{fence}.textsprite"), Object($"collectselected{fence}.textsprite"), Object($"eye{fence}.placeholder") })));
            foreach (var fencesRound in Enumerable.Range(1, 5))
                files[$"bonus/subgame2/round{fencesRound}/scene.object"] = Scene(Enumerable.Range(1, 5).SelectMany(fence => new[] { Object($"botton{fencesRound}{fence}.button", "stackedButton",
                    more: string.Concat(states.Zip(["enabledId", "pressedEnabledId", "disabledId", "pressedDisabledId"], (state, kind) => $", \"{kind}\": \"{state}{fence}\""))), Object($"botton{fencesRound}{fence}.placeholder") }
                    .Concat(states.Select(state => Object(state + fence, parent: $"botton{fencesRound}{fence}.button"))).Concat(fencesRound == 1 ? [Object($"arrow{fence}.video")] : [])));
            files[Fences + "highlight_selections.tween"] = tween;
            files[Fences + "blank.png"] = "";
            files[Fences + "_i_eye.spr"] = files[Round + "_i_x1.spr"];
            foreach (var video in new[] { "panther_idle", "videos/panther_start", "videos/white_man", "videos/intro", "videos/arrow", "videos/panther_idle_2", "videos/win_popup_man", "videos/win_popup_panther" }
                .Concat(Enumerable.Range(1, 5).SelectMany(fence => new[] { $"videos/panther_walk_{fence}", $"videos/panther_paint_{fence}" }.Concat(Enumerable.Range(0, 5).Select(fencesRound => $"videos/fence_{fencesRound}_{fence}")))))
                files[$"{Fences}{video}.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
            foreach (var video in new[] { "drawer", "puff" }.Concat(Enumerable.Range(0, 5).Select(dress => $"videos/DressUp_{dress}")))
                files[$"{Panthers}{video}.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
            foreach (var video in new[] { "intro", "pinkometer", "fail_show", "fail_spin", "fail_end", "win_popup_man", "win_popup_panther", "panther_win_1", "panther_win_2",
                "panther_win_3", "white_man", "red_man", "blue_man", "detective" })
                files[$"{Videos}{video}.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));
            return files;
        }

        private sealed class Paid(List<long> paid) : IListener<SlotEvents.UpdateUserBalance>
        {
            public void Handle(SlotEvents.UpdateUserBalance message) => paid.Add(message.Count);
        }

        /// <summary>
        /// MiniGame8's package: its loading screen, its intro, its lobby of three choices and its board of fifteen photos (V1 scenes:
        /// the objects it looks up), blank sprites for its photos and hearts, and its tweens (a visible step of half a second each).
        /// </summary>
        private static Dictionary<string, string> PhotoGamePackage()
        {
            static string Scene(IEnumerable<string> objects) => "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", objects) + "}}";
            static string Object(string id, string type = "placeholder") => $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}";
            var board = new List<string> { Object("totalwin.text", "text") };
            board.AddRange(Enumerable.Range(1, 3).Select(label => Object($"{label}.textsprite")));
            board.AddRange(Enumerable.Range(1, 5).Select(heart => Object($"heart{heart}.placeholder")));
            board.AddRange(Enumerable.Range(1, 15).SelectMany(photo => new[] { Object($"foto{photo}.button", "button"), Object($"foto{photo}.placeholder"),
                Object($"foto{photo}fail.textsprite"), Object($"foto{photo}failselected.textsprite"), Object($"foto{photo}.text", "text"), Object($"foto{photo}selected.text", "text") }));
            const string Round = "bonus/round0/";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = Scene(new string[0]),
                ["bonus/intro/scene.object"] = Scene(new[] { Object("start.button", "button") }),
                ["bonus/lobby/scene.object"] = Scene(new[] { Object("container") }.Concat(Enumerable.Range(1, 3).Select(choice => Object($"{choice}.button", "button")))),
                [Round + "scene.object"] = Scene(board),
                [Round + "blank.png"] = "",
            };
            foreach (var sprite in Enumerable.Range(1, 16).Select(photo => photo.ToString()).Append("heart"))
            {
                files[$"{Round}_i_{sprite}.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                    + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
            }
            foreach (var tween in new[] { "fogging", "text", "appear", "appearBW" })
            {
                files[$"{Round}{tween}.tween"] = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"step\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.5, \"value\": true}]}}}}";
            }
            return files;
        }

        /// <summary>A package's files as the app ships it (stubs/PlaceholderArt's machines.txt, made by its tool as the app's build makes it).</summary>
        private static Dictionary<string, string> ShippedPackage(string name)
        {
            return MiniGameHost.Shipped(name, "").ToDictionary(file => file.Key, file => System.Text.Encoding.UTF8.GetString(file.Value));
        }

        /// <summary>A touch at the middle of the button's touch area, where a finger lands on it.</summary>
        private static Evtero.Input.Touch At(SceneObject button)
        {
            var at = button.TransformModel.WorldTransform.Position;
            var area = button.TouchableArea;
            return new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Evtero.Point((int)at.X + area.X + area.Width / 2, (int)at.Y + area.Y + area.Height / 2), 0);
        }

        /// <summary>A press and its release on the button once it can be touched (the device's touch lands on it).</summary>
        private static void Press(MiniGameHost host, SceneObject scene, string id)
        {
            Evtero.Scene.V1.Widgets.Button button = null;
            host.RunUntil(() => (button = scene.FindById<Evtero.Scene.V1.Widgets.Button>(id)) != null && button.IsTouchable && button.Enable, id + " can be touched");
            var touch = At(button);
            host.OnGameThread(() =>
            {
                button.SendEvent(new Evtero.Events.TouchEvent(touch));
                button.SendEvent(new Evtero.Events.UpEvent(touch, touch));
            });
        }

        /// <summary>
        /// MiniGame7's package: its loading screen, its intro and its table (V1 scenes: the objects it looks up), blank
        /// sprites for its cards, seats and places, its tweens (a short visible step each) and its intro's video (a Bink
        /// header: two 8x8 frames at 10 a second).
        /// </summary>
        private static Dictionary<string, string> CardsGamePackage()
        {
            static string Scene(IEnumerable<string> objects) => "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", objects) + "}}";
            static string Object(string id, string type = "placeholder", string parent = "root", string more = "") =>
                $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"{parent}\", \"size\": {{\"w\": 100, \"h\": 100}}{more}}}";
            var table = new List<string> { Object("container"), Object("round.text", "text"), Object("total.text", "text"), Object("next.button", "button") };
            table.AddRange(Enumerable.Range(1, 3).Select(i => Object($"fireworks{i}.placeholder", parent: "container")));
            table.AddRange(new[] { "next.textsprite", "running.placeholder", "choose.sprite", "choose.textsprite", "money.sprite" }.Select(id => Object(id)));
            table.AddRange(Enumerable.Range(2, 4).Select(round => Object($"{round}roundline.textsprite")));
            table.AddRange(Enumerable.Range(1, 17).SelectMany(card => new[] { Object($"glow{card}.sprite"), Object($"cart{card}.placeholder") }));
            foreach (var seat in Enumerable.Range(1, 6))
            {
                // A seat's button shows one child a state: up, pressed, disabled, pressed and disabled.
                var states = new[] { "up", "down", "off", "offdown" }.Select(state => state + seat).ToArray();
                table.Add(Object($"player{seat}.button", "stackedButton", more: $", \"enabledId\": \"{states[0]}\", \"pressedEnabledId\": \"{states[1]}\", \"disabledId\": \"{states[2]}\", \"pressedDisabledId\": \"{states[3]}\""));
                table.AddRange(states.Select(state => Object(state, parent: $"player{seat}.button")));
                table.AddRange(new[] { "win", "comb", "suit", "name" }.Select(text => Object($"{text}{seat}.text", "text")));
                table.AddRange(new[] { "win", "youwin", "lose", "nowin", "sithere" }.Select(sprite => Object($"{sprite}{seat}.textsprite")));
                table.AddRange(new[] { "place", "user" }.Select(holder => Object($"{holder}{seat}.placeholder")));
            }
            const string Round = "bonus/round/";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = Scene(new string[0]),
                ["bonus/intro/scene.object"] = Scene(new[] { Object("start.button", "button") }),
                [Round + "scene.object"] = Scene(table),
                [Round + "blank.png"] = "",
                [Round + "movie1.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0")),
                [Round + "win/scene.object"] = Scene(new[] { Object("back.button", "button"), Object("totalwin.text", "text"), Object("formula.text", "text") }),
                [Round + "lose/scene.object"] = Scene(new[] { Object("back.button", "button"), Object("totalwin.text", "text"), Object("formula.text", "text"), Object("round.text", "text") }),
            };
            files[Round + "movie2.bik"] = files[Round + "movie1.bik"];
            // Its fifth round's fireworks: particle emitters (each element their reader looks up) on a blank texture.
            var emitter = "<particleEmitterConfig><texture name=\"blank.png\"/><maxParticles value=\"4\"/><particleLifeSpan value=\"0.1\"/><duration value=\"-1\"/>"
                + string.Concat(new[] { "sourcePosition", "sourcePositionVariance", "gravity" }.Select(name => $"<{name} x=\"0\" y=\"0\"/>"))
                + string.Concat(new[] { "startColor", "startColorVariance", "finishColor", "finishColorVariance" }.Select(name => $"<{name} red=\"1\" green=\"1\" blue=\"1\" alpha=\"1\"/>"))
                + string.Concat(new[] { "speed", "speedVariance", "particleLifespanVariance", "angle", "angleVariance", "radialAcceleration", "tangentialAcceleration", "radialAccelVariance",
                    "tangentialAccelVariance", "startParticleSize", "startParticleSizeVariance", "finishParticleSize", "FinishParticleSizeVariance", "rotationStart", "rotationStartVariance",
                    "rotationEnd", "rotationEndVariance", "blendFuncSource", "blendFuncDestination" }.Select(name => $"<{name} value=\"{(name.StartsWith("blend") ? 1 : 0)}\"/>")) + "</particleEmitterConfig>";
            foreach (var i in Enumerable.Range(1, 3))
            {
                // (its texture's name taken under the emitter's path, as the content manager combines them)
                (files[$"{Round}fireorks{i}.pex"], files[$"{Round}fireorks{i}.pex/blank.png"]) = (emitter, "");
            }
            var ranks = Enumerable.Range(2, 9).Select(rank => rank.ToString()).Concat(new[] { "j", "q", "k", "a" });
            var sprites = new[] { "noavatar", "shirt", "win", "last", "lose" }.Concat(Enumerable.Range(1, 5).SelectMany(i => new[] { "user" + i, "place" + i }))
                .Concat(new[] { "t", "p", "b", "ch" }.SelectMany(suit => ranks.Select(rank => suit + rank)));
            foreach (var sprite in sprites)
            {
                files[$"{Round}_i_{sprite}.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                    + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
            }
            foreach (var tween in new[] { "card_appear", "card_back_rotate", "card_rotate", "card_slide", "card_highlight", "appear", "disappear", "infopanel_appear", "infotext_running", "highlight_selections" })
            {
                files[$"{Round}{tween}.tween"] = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"step\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.05, \"value\": true}]}}}}";
            }
            return files;
        }

        /// <summary>The device's pictures, blank: any picture decodes as an 8x8 one.</summary>
        internal sealed class BlankPictures : Evtero.Media.IImageProvider
        {
            public Evtero.Images.Image Decode(Stream stream, Evtero.Images.ImageOption option) => Decode(stream);

            public Task<Evtero.Images.Image> DecodeAsync(Stream stream, Evtero.Images.ImageOption option) => Task.FromResult(Decode(stream));

            public Evtero.Images.Image Decode(Stream stream) => new Evtero.Images.BitmapImage(Evtero.Graphics.SurfaceFormat.Rgba8888, 8, 8, true);

            public Task<Evtero.Images.Image> DecodeAsync(Stream stream) => Task.FromResult(Decode(stream));

            public bool CanEncode(Evtero.Images.BitmapImage image, Evtero.Media.ImageFormat format) => false;

            public void Encode(Stream st, Evtero.Images.BitmapImage bitmapImage, Evtero.Media.ImageFormat format) => throw new System.NotSupportedException();

            public Task EncodeAsync(Stream st, Evtero.Images.BitmapImage bitmapImage, Evtero.Media.ImageFormat format) => throw new System.NotSupportedException();
        }

        private sealed class Finished : IListener<SlotEvents.BonusFinished>
        {
            public int Count { get; private set; }

            public void Handle(SlotEvents.BonusFinished message) => Count++;
        }
    }
}
