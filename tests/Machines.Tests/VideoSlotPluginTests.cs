using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using Evtero.Media;
using Evtero.Scene.V3;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using StandIns;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace Machines.Tests
{
    /// <summary>
    /// The older video slot: nothing in the program creates its plug-in, so the test creates it as the plugin screen's
    /// host would (the game, the game server's service, the player's settings and session, the game thread's
    /// dispatcher, the program's control factory).
    /// </summary>
    public class VideoSlotPluginTests : CheckedHosts
    {
        private const int Machine = 1;

        [Fact]
        public async Task A_video_slot_starts_spins_against_the_game_server_and_shows_its_win()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, Machine);
            // Plain spins: a random scatter's free spins would hold the auto spins (not what this checks).
            server.Configuration(Machine).ScattersForFreeSpins = int.MaxValue;
            WritePackages(host, server, Machine);

            // What the app has done before a machine opens: a frame drawn.
            host.Game.Render();
            var services = new Host(host.Game);
            var plugin = new VideoSlotPlugin(host.Game, Machine, new GameService(server.Url, () => new HttpClient()),
                new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() }, services,
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{Machine}")));
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            // The host shows a big win's popup itself.
            var bigWins = new List<ZALVETIA.Machines.ExtraWinType>();
            plugin.ExtraWinGained += (type, levels) => bigWins.Add(type);
            var events = new EventAggregator();
            Make(host, plugin, events);
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");
            var bet = plugin.Footer.TotalBet;
            Assert.True(bet > 0);

            // A test build's cheat asks the server for a line win on the next spin.
            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            // The plug-in reports the bet taken as the spin starts, then the win once the reels stop.
            host.RunUntil(() => reported.Count == 2, "the reels stop after a spin");
            var won = server.Balance - GameServer.StartingBalance + bet;
            Assert.True(won > 0);
            Assert.Equal(new[] { -bet, (double)won }, reported);
            Assert.Equal(won.ToString("N0"), plugin.Footer.SlotFooter.WinText.TextRenderer.Text);

            // Held (the engine's long touch on it), the spin button opens the auto spins' panel, and its release starts no spin
            // and leaves the panel open; a count chosen there plays that many auto spins, then the machine is idle.
            var spin = plugin.Footer.SlotFooter.SpinButton;
            host.RunUntil(() => spin.Visible && !spin.Disabled, "the machine is idle, its spin button ready again");
            spin.TouchableArea = new Rectangle(0, 0, 10, 10);
            var at = spin.TransformModel.WorldTransform.Position;
            var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Point((int)at.X + 5, (int)at.Y + 5), 0);
            var panel = plugin.Footer.SlotFooter.RootComponent.FindById<ContainerNode>("auto_spin_panel");
            host.OnGameThread(() =>
            {
                foreach (var e in new Evtero.Events.Event[] { new Evtero.Events.TouchEvent(touch), new Evtero.Events.LongTouchEvent(touch), new Evtero.Events.UpEvent(touch, touch) })
                    ((Evtero.Scene.V2.SceneObject)plugin.Scene).SendEvent(e);
            });
            Assert.True(panel.Visible);
            Assert.Equal(2, reported.Count);
            host.OnGameThread(panel.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("auto_spin_3").DoClick);
            host.RunUntil(() => reported.Count == 8 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "three auto spins are played");

            // The host pauses the plug-in on a big win and around its dialogs: the footer goes on updating while the slot's
            // scene is paused, once a frame, however often it was paused before.
            var footer = plugin.Footer.SlotFooter.SceneObject;
            var probe = new UpdateProbe(host.Game);
            host.OnGameThread(() => ((ContainerNode)footer).AddChild(probe));
            for (var pause = 0; pause < 2; pause++)
            {
                host.OnGameThread(() => plugin.Pause(true));
                probe.Updates = 0;
                host.RunUntil(() => probe.Updates > 0, "the paused footer updates");
                Assert.Equal(1, probe.Updates);
                host.OnGameThread(() => plugin.Pause(false));
            }
            // Paused again while paused (a dialog over a big win's pause): counted, the footer still updated once a frame.
            host.OnGameThread(() => { plugin.Pause(true); plugin.Pause(true); });
            probe.Updates = 0;
            host.RunUntil(() => probe.Updates > 0, "the twice paused footer updates");
            Assert.Equal(1, probe.Updates);
            host.OnGameThread(() => { plugin.Pause(false); plugin.Pause(false); });
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// A video slot whose bonus the player left under way (the start's answer tells it not completed): as it comes to idle it
        /// offers to go on with it in its restore popup (`BonusRecovery.object`, a scene of the lobby's newer form); its PLAY asks
        /// the host for the bonus, restored, and the popup closes.
        /// </summary>
        [Fact]
        public async Task A_video_slots_bonus_left_under_way_is_offered_in_its_restore_popup_whose_play_asks_for_it()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, Machine);
            server.Configuration(Machine).ScattersForFreeSpins = int.MaxValue;
            WritePackages(host, server, Machine, new Dictionary<string, string>
            {
                ["BonusRecovery.object"] = "button PlayBtn\ntext BtnName @PlayBtn\ntext TitleText\ntext line0\ntext line1\nbutton CloseBtn",
            });
            // The bonus spin, before the player left.
            await SlotRangeFactoryTests.PlayedSpinsAsync(server, Machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
            host.Game.Render();
            var plugin = new VideoSlotPlugin(host.Game, Machine, new GameService(server.Url, () => new HttpClient()),
                new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game),
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{Machine}")));
            var asked = new List<MinigameStartParams>();
            plugin.StartBonusGameRequest += (s, e) => asked.Add(e.StartParams);
            Make(host, plugin, new EventAggregator());
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);

            Evtero.Scene.V3.Widgets.ButtonNode Play() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(
                (Evtero.Scene.V2.SceneObject)plugin.Scene, "PlayBtn") as Evtero.Scene.V3.Widgets.ButtonNode;
            host.RunUntil(() => Play() != null || host.LoggedErrors.Count > 0, "the restore popup shows");
            Assert.Empty(host.LoggedErrors);
            host.OnGameThread(Play().DoClick);
            Assert.True(Assert.Single(asked).IsRestored);
            host.RunUntil(() => Play() == null, "the restore popup closes");
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// The footer's paytable button opens the video slot's paytable (`slot/paytable/scene.object`, V1, its buttons the
        /// names the plug-in gives where its config names none) on its first page; its next button turns to the second; its
        /// close button takes it off and the bet controls come back.
        /// </summary>
        [Fact]
        public async Task A_video_slots_paytable_opens_from_its_footer_turns_its_pages_and_closes_to_idle()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, Machine);
            WritePackages(host, server, Machine, new Dictionary<string, string>
            {
                ["Footer/sceneFooter.object"] = "text win_text\ntext total_bet_text\ncontrol win_holder\nbutton spin_button\nbutton stop_button\n"
                    + "button increase_button\nbutton decrease_button\nbutton paytable_button",
                ["slot/paytable/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ",
                    new[] { "page1", "page2", "back.button", "next.button", "backtogame.button" }.Select(id =>
                        $"\"{id}\": {{\"type\": \"{(id.EndsWith(".button") ? "button" : "placeholder")}\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}")) + "}}",
            });
            host.Game.Render();
            var plugin = new VideoSlotPlugin(host.Game, Machine, new GameService(server.Url, () => new HttpClient()),
                new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game),
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{Machine}")));
            Make(host, plugin, new EventAggregator());
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            host.OnGameThread(plugin.Footer.SlotFooter.PaytableButton.DoClick);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            Evtero.Scene.V2.SceneObject Find(string id) => scene.FindById<Evtero.Scene.V2.SceneObject>(id);
            Assert.True(Find("page1").Visible);
            Assert.False(Find("page2").Visible);
            Assert.True(plugin.Footer.SlotFooter.IncreaseButton.Disabled);
            Touch(host, Find("next.button"));
            Assert.False(Find("page1").Visible);
            Assert.True(Find("page2").Visible);
            Touch(host, Find("backtogame.button"));
            Assert.Null(Find("page1"));
            Assert.False(plugin.Footer.SlotFooter.IncreaseButton.Disabled);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>The machine's own plug-in where it has one, as the app's machines' module finds it by its number, made as the
        /// plugin screen's host makes it, put on the screen and started to idle; the points it reports.</summary>
        private static (VideoSlotPlugin, List<double>) Started(MiniGameHost host, GameServer server, int machine)
        {
            var (gameService, settings, session) = (new GameService(server.Url, () => new HttpClient()), new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() });
            var controls = new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"));
            var own = typeof(VideoSlotPlugin).Assembly.GetTypes().FirstOrDefault(t => t.Name == $"VideoSlot{machine}");
            var plugin = own == null ? new VideoSlotPlugin(host.Game, machine, gameService, settings, session, new Host(host.Game), controls)
                : (VideoSlotPlugin)Activator.CreateInstance(own, host.Game, gameService, settings, session, new Host(host.Game), controls);
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            Make(host, plugin, new EventAggregator());
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");
            return (plugin, reported);
        }

        /// <summary>
        /// A video slot whose package holds no precalculated lines but its lines' config (`slot/lines_config.json`, 7's and 17's `slot/lines_config35.json`: a line's
        /// number, colour and row on each reel) and its scene their ends (`linebegin{n}.placeholder`, `lineend{n}.placeholder`):
        /// it routes its lines from their ends through its cells' placeholders (020's `LinesMngr.Init`), a line button each, and a
        /// winning spin shows its win line from its begin through the cells that won to its end.
        /// </summary>
        [Theory]
        [InlineData(Machine, "slot/lines_config.json")]
        // 7 and 17: their 35 lines' config (SlotCustomLines), by their own plug-ins.
        [InlineData(7, "slot/lines_config35.json")]
        [InlineData(17, "slot/lines_config35.json")]
        public async Task A_video_slot_with_no_precalculated_lines_routes_them_through_its_cells_and_shows_a_win_on_them(int machine, string linesConfig)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            // The cheat's line (the first) bends: down to the last row on the middle reel and back up.
            configuration.Lines[0] = new[] { 0, 1, 2, 1, 0 };
            WritePackages(host, server, machine, new Dictionary<string, string>
            {
                ["slot/calculated_lines.json"] = null,
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                [linesConfig] = new JObject { ["lines"] = new JArray(configuration.Lines.Select((rows, line) =>
                    new JObject { ["number"] = line + 1, ["color"] = "ff00ff00", ["cells"] = new JArray(rows) })) }.ToString(),
            });
            host.Game.Render();
            var (service, settings, session) = (new GameService(server.Url, () => new HttpClient()), new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() });
            var controls = new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"));
            var own = typeof(VideoSlotPlugin).Assembly.GetTypes().FirstOrDefault(t => t.Name == $"VideoSlot{machine}");
            var plugin = own == null ? new VideoSlotPlugin(host.Game, machine, service, settings, session, new Host(host.Game), controls)
                : (VideoSlotPlugin)Activator.CreateInstance(own, host.Game, service, settings, session, new Host(host.Game), controls);
            var events = new EventAggregator();
            Make(host, plugin, events);
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");
            Assert.Equal(configuration.Lines.Count, ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.GetLinesCount());

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            static object Field(object of, string name) => of.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(of);
            var lines = Assert.Single(((Evtero.Scene.V2.SceneObject)plugin.Scene).FindByType<LinesSceneObject>());
            List<Vector2D> Shown() => ((List<WinLine>)Field(lines, "m_winLines")).Where(line => line.IsVisible && Field(line, "m_line") != null)
                .Select(line => (List<Vector2D>)Field(Field(line, "m_line"), "m_points")).FirstOrDefault();
            host.RunUntil(() => Shown() != null, "the win line shows");
            // From its begin (x 70 to 90) through each reel's winning cell (100 wide and high from 100, 100) to its end (x 610 to 630).
            var points = Shown();
            Assert.InRange(points[0].X, 70, 90);
            Assert.InRange(points[^1].X, 610, 630);
            float YAt(float x)
            {
                var next = points.FindIndex(p => p.X >= x);
                return points[next - 1].Y + (points[next].Y - points[next - 1].Y) * (x - points[next - 1].X) / (points[next].X - points[next - 1].X);
            }
            for (var reel = 0; reel < 5; reel++)
            {
                var (left, top) = (100 + 100 * reel, 100 + 100 * configuration.Lines[0][reel]);
                Assert.Contains(Enumerable.Range(left, 101).Select(x => YAt(x)), y => y >= top && y <= top + 100);
            }
            // The lines it would export as precalculated hold that route.
            Assert.Equal(points, JObject.Parse(ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.GetExportableLines())["lines"][0]["refractions"]
                .Select(p => new Vector2D((int)p["x"], (int)p["y"])));
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// A video slot whose settings name an anticipated icon (`anticipation`, its reels `winAnticipationIndexes_N`, the icons a
        /// win needs `anticipationMinIconCount_N`, its sprites `anticipationSprites_N` on `anticipation{reel}.placeholder`): a spin
        /// that lands it on the first two reels lights their sprites as they stop, and the third reel, which shows none, ends it:
        /// all are hidden as the machine comes to idle.
        /// </summary>
        [Theory]
        [InlineData(Machine, false)]
        // 29's stacks' anticipation (StackAnticipationItem): a reel without the icon before its last anticipated reel ends nothing, and
        // the first two reels' stacks (six icons) already reach its count, so it holds: their lights stay on at idle.
        [InlineData(29, true)]
        public async Task A_video_slots_anticipated_icon_on_its_first_reels_lights_them_until_a_reel_without_it_stops(int machine, bool held)
        {
            const int icon = 4;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(IImageProvider), new BonusGameHostTests.BlankPictures());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            for (var reel = 0; reel < configuration.Reels.Count; reel++)
                configuration.Reels[reel] = configuration.Reels[reel].ConvertAll(shown => reel < 2 ? icon : shown == icon ? icon + 1 : shown);
            var sprites = string.Join(",", Enumerable.Range(1, 5).Select(_ => "slot/anticipation.spr"));
            WritePackages(host, server, machine, new Dictionary<string, string>
            {
                ["slot/blank.png"] = "",
                ["slot/anticipation.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                    + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}",
            }, new Dictionary<string, string>
            {
                ["slot/map.xml"] = $"<map><machine><item name=\"anticipation\" value=\"{icon}\"/><item name=\"anticipationSprites_{icon}\" value=\"{sprites}\"/>"
                    + $"<item name=\"winAnticipationIndexes_{icon}\" value=\"2,3,4\"/><item name=\"anticipationMinIconCount_{icon}\" value=\"3\"/></machine></map>",
            }, Enumerable.Range(1, 5).Select(reel => $"anticipation{reel}.placeholder"));
            host.Game.Render();
            var (plugin, reported) = Started(host, server, machine);

            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            var lit = Enumerable.Range(1, 5).Select(reel => scene.FindById<Evtero.Scene.V2.SceneObject>($"anticipation{reel}.placeholder").Children.Single()).ToList();
            Assert.All(lit, sprite => Assert.False(sprite.Visible));
            var seen = new HashSet<int>();
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() =>
            {
                seen.UnionWith(Enumerable.Range(0, 5).Where(reel => lit[reel].Visible));
                return reported.Count == 2 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled;
            }, "the reels stop and the machine is idle");
            Assert.Equal(new[] { 0, 1 }, seen.OrderBy(reel => reel));
            Assert.Equal(held ? new[] { 0, 1 } : new int[0], Enumerable.Range(0, 5).Where(reel => lit[reel].Visible));
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// A line count above the player's level (the start's Line features, each unlocked at its level): its line button shows the
        /// level that unlocks it in a tooltip (`Tooltip`: the arrow sprite of the button's side, `slot/leftarrow.spr` or
        /// `rightarrow.spr`, and its font, blank ones, beside the locked lines' `slot/lock.spr`), which fades out two seconds on.
        /// </summary>
        [Fact]
        public async Task A_video_slots_line_button_of_a_locked_line_count_shows_the_level_that_unlocks_it()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(IImageProvider), new BonusGameHostTests.BlankPictures());
            await using var server = await GameServer.StartAsync(0, Machine);
            var configuration = server.Configuration(Machine);
            var lines = configuration.Lines.Count;
            configuration.LineLevels = new Dictionary<int, int> { [1] = 0, [lines] = 5 };
            var sprite = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 80, \"h\": 20}, "
                + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 80, \"h\": 20}}]}";
            WritePackages(host, server, Machine, new Dictionary<string, string>
            {
                ["slot/blank.png"] = "",
                ["slot/leftarrow.spr"] = sprite,
                ["slot/rightarrow.spr"] = sprite,
                ["slot/lock.spr"] = sprite,
                ["blank.png"] = "",
                ["TodaySHOP-Bold_1.fnt"] = "common lineHeight=8 base=8\npage id=0 file=\"blank.png\"\n"
                    + string.Concat("Unlocks atlevel0123456789 ".Distinct().Select(c => $"char id={(int)c} x=0 y=0 width=8 height=8 xoffset=0 yoffset=0 xadvance=8\n")),
            });
            host.Game.Render();
            var plugin = new VideoSlotPlugin(host.Game, Machine, new GameService(server.Url, () => new HttpClient()),
                new Slots.Common.DeviceInfo.UserSettings(new Settings()), new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game),
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{Machine}")));
            Make(host, plugin, new EventAggregator());
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            var button = scene.FindById<Evtero.Scene.V1.Widgets.Button>($"linebtn{lines}.button");
            var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Evtero.Point(0, 0), 0);
            host.OnGameThread(() =>
            {
                button.SendEvent(new Evtero.Events.TouchEvent(touch));
                button.SendEvent(new Evtero.Events.UpEvent(touch, touch));
            });
            var tooltip = Assert.Single(scene.FindByType<ZALVETIA.Machines.VideoSlot.Tooltip>());
            Assert.Equal("Unlocks at level 5", tooltip.Text);
            // Its text split into the lines its text area takes, every word kept.
            Assert.Equal("Unlocks at level 5", string.Concat(tooltip.SplitText()).Trim());
            host.RunUntil(() => !scene.FindByType<ZALVETIA.Machines.VideoSlot.Tooltip>().Any(), "the tooltip fades out");
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// A wild stacked three by three on the winning lines (the first three reels all wild) plays the stack's big video in
        /// `video03.placeholder` (29's `FoxtrotStackVideoObject`, `slot/video_big_33.bik`: three reels of icon 2; 21's
        /// `StackVideoObject`, its wild's `slot/video_big_0104.bik`); the win paid, the machine returns to idle.
        /// </summary>
        [Theory]
        [InlineData(29, "slot/video_big_33.bik")]
        // (its package without that video: its lines play without it)
        [InlineData(29, null)]
        [InlineData(21, "slot/video_big_0104.bik")]
        // 1's expanding wild (its settings' bonus `wildSquareOffset`): each wild reel's expansion from its top wild's row
        // (`slot/video_wild0.bik`) in `wild{reel}.placeholder`, the wilds on the lines on their shared video (`slot/video_wild.bik`).
        [InlineData(Machine, "slot/video_wild0.bik")]
        // 35: each reel stopped all wild shows its stacked wild (slot_addition/stackedwild.object, V2, its anim), no video.
        [InlineData(35, null)]
        public async Task A_video_slots_stacked_wilds_on_its_win_lines_play_their_big_video_and_it_returns_to_idle(int machine, string video)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            for (var reel = 0; reel < configuration.Reels.Count; reel++)
                configuration.Reels[reel] = configuration.Reels[reel].ConvertAll(shown => reel < 3 ? 2 : shown == 2 ? 1 : shown);
            configuration.Prizes[2] = new[] { 0, 0, 1, 1, 1 };
            // (21's songs, blank: no sound decodes from them; 1's expanding wild's settings)
            var common = Enumerable.Range(0, 6).ToDictionary(song => $"slot/sounds/song_{song}.ogg", song => "");
            common["slot/map.xml"] = "<map><bonus><item name=\"wildSquareOffset\" value=\"0;0\"/></bonus></map>";
            var files = video == null ? new Dictionary<string, string>() : new Dictionary<string, string> { [video] = Video, ["slot/video_wild.bik"] = Video };
            if (machine == 35)
            {
                // (its stacked wild's scene, its executor's file, its loading scene V1)
                ReadsV2Scenes(host);
                files["slot_addition/stackedwild.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot_addition/actions.json\", \"statemachine\": \"slot_addition/states.json\"}}";
                (files["slot_addition/actions.json"], files["slot_addition/states.json"]) = (SmartMiniGameTests.Actions, SmartMiniGameTests.StateMachine("anim"));
                (files["slot/stateMachineExecutor.xml"], files["loading/scene.object"]) = ("<Execute/>", "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}");
            }
            WritePackages(host, server, machine, files,
                machine == Machine ? common : common.Where(file => file.Key != "slot/map.xml").ToDictionary(file => file.Key, file => file.Value),
                Enumerable.Range(1, 5).Select(reel => $"wild{reel}.placeholder").Append("video03.placeholder"));
            host.Game.Render();
            var (plugin, reported) = Started(host, server, machine);

            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            var (played, stacked) = (false, 0);
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() =>
            {
                played |= scene.FindByType<Evtero.Scene.V1.VideoSceneObject>().Any(v => v.VideoName == video && v.VideoPlayer.PlayerState == Evtero.Video.PlayerState.Playing);
                stacked = Math.Max(stacked, scene.FindByType<Evtero.Scene.V2.SceneObject>().Count(o => o.Id == "stackedwild"));
                return reported.Count == 2 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled;
            }, "the reels stop and the machine is idle");
            Assert.Equal(video != null, played);
            Assert.Equal(machine == 35 ? 3 : 0, stacked);
            Assert.Equal(server.Balance - GameServer.StartingBalance, reported.Sum());
            Assert.True(reported[1] > 0);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// Machine 3's scatter game: the Scatter cheat's scatters ask the server for its mini game (`StartMiniGame`), whose prizes
        /// (`possibleWins`, all won: the stand-in's `ScatterPaysAll`) its popup (`slot/scatter/scene.object`, V1) tells as their sum after
        /// the scatter's show; its back button closes it, the machine idle with the prize counted.
        /// </summary>
        [Fact]
        public async Task Machine_3s_scatter_game_tells_its_prizes_sum_in_its_popup_and_returns_to_idle()
        {
            const int machine = 3;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            (configuration.FreeSpinsWon, configuration.ScatterPaysAll) = (0, true);
            configuration.Prizes[configuration.ScatterIcon] = new int[5];
            static string Item(string id, string type) => $"\"{id}\": {{\"type\": \"{type}\", \"parent\": \"root\", \"size\": {{\"w\": 10, \"h\": 10}}}}";
            WritePackages(host, server, machine, new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                ["slot/scatter/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {" + string.Join(", ", Item("won.text", "text"), Item("back.button", "button"), Item("share.checkbox", "checkbox")) + "}}",
            });
            host.Game.Render();
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var plugin = new VideoSlot3(host.Game, new GameService(server.Url, () => new HttpClient()), settings,
                new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game), new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}")));
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            var closed = new List<ZALVETIA.Machines.VideoSlot.ScatterEventArgs>();
            plugin.ScatterPopupClosed += (s, e) => closed.Add(e);
            var events = new EventAggregator();
            Make(host, plugin, events);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            Evtero.Scene.V2.BitmapTextSceneObject won = null;
            host.RunUntil(() => (won = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("won.text")) != null, "the scatter game's popup shows");
            var prize = (long)reported.Last();
            Assert.True(prize > 0);
            Assert.Equal("$" + prize.ToString("N0"), won.TextRenderer.Text);
            Assert.Equal(GameServer.StartingBalance + reported.Sum(), server.Balance);
            // (its back button released where it stands: the blank placeholder gets the touchable area its art gives it)
            var back = scene.FindById<Evtero.Scene.V2.SceneObject>("back.button");
            back.TouchableArea = new Rectangle(0, 0, 10, 10);
            var at = back.CalculateLocalToWorld(new Vector2D(5, 5));
            var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Point((int)at.X, (int)at.Y), 0);
            host.OnGameThread(() => back.SendEvent(new Evtero.Events.TouchEvent(touch)));
            host.OnGameThread(() => back.SendEvent(new Evtero.Events.UpEvent(touch, touch)));
            host.RunUntil(() => closed.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its scatter game");
            Assert.Equal(prize, closed[0].WinAmount);
            Assert.Null(scene.FindById<Evtero.Scene.V2.SceneObject>("won.text"));
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Fact]
        public async Task Machine_3s_respins_the_server_grants_show_their_background_and_play_free_to_idle()
        {
            const int machine = 3;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            // Plain spins, and three respins (random free spins) where the Respin cheat asks for them (3's touch on reel 3).
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.RandomFreeSpins = 3;
            WritePackages(host, server, machine, new Dictionary<string, string> { ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}" },
                placeholders: new[] { "respin.sprite" });
            host.Game.Render();
            // The app's start hands the player's settings to the sound managers (3's respins make one).
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var plugin = new VideoSlot3(host.Game, new GameService(server.Url, () => new HttpClient()), settings,
                new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game), new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}")));
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            var events = new EventAggregator();
            Make(host, plugin, events);
            host.OnGameThread(plugin.Start);
            var background = ((Evtero.Scene.V2.SceneObject)plugin.Scene).FindById<Evtero.Scene.V2.SceneObject>("respin.sprite");
            Assert.False(background.Visible);
            // The start's idle is entered on the next frame.
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            // The respins' background shows before they play.
            host.RunUntil(() => background.Visible, "the respins' background shows");
            // The bet, the spin's win, then each respin's win; the bet controls come back once they are played.
            host.RunUntil(() => reported.Count == 5 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the respins are played to idle");
            Assert.Equal(GameServer.StartingBalance + reported.Sum(), server.Balance);
            Assert.False(background.Visible);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Theory]
        // 26: the selectable slots' path (6's, 30's and 41's alike): no pick round, the free spins go straight on.
        [InlineData(26)]
        // 8: its respins' popup tells the spins won before they play.
        [InlineData(8)]
        // 48: its goblin falls in as they start; each draws two random wilds (13), which it blows in and which stay for those left,
        // in a second round too.
        [InlineData(48)]
        public async Task A_selectable_slots_random_free_spins_play_free_to_their_results_popup_and_idle(int machine)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            // Plain spins, and three random free spins where the Respin cheat asks for them.
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.RandomFreeSpins = 3;
            // The results popup (V2): what the free spins won, how many, its close button; read as the app's machines' module
            // has its game read the older video slots' V2 scenes.
            ReadsV2Scenes(host);
            var files = new Dictionary<string, string> { [FreeSpinsResultsPopup.SceneFile] = "{\"root\": {\"type\": \"scene\", \"children\": ["
                + string.Join(", ", new[] { "text win_text", "text spins_text", "button closeButton" }.Select(o => o.Split(' ')).Select(o => $"{{\"type\": \"{o[0]}\", \"properties\": {{\"Id\": \"{o[1]}\"}}}}")) + "]}}" };
            var common = new Dictionary<string, string>();
            if (machine == 8)
            {
                // 8's respins' popup (V1) and the animations its machine's configuration names for it (their paths invented): shown, then hidden.
                files["slot/popups/respins/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {"
                    + "\"freespins.text\": {\"type\": \"text\", \"parent\": \"root\", \"size\": {\"w\": 100, \"h\": 50}}}}";
                common["slot/map.xml"] = "<map><machine><item name=\"beforePopupAnimationAppear\" value=\"slot/popups/respins/appear.anim\"/>"
                    + "<item name=\"beforePopupAnimationHide\" value=\"slot/popups/respins/hide.anim\"/></machine></map>";
                files["slot/popups/respins/appear.anim"] = Shown("appear", true);
                files["slot/popups/respins/hide.anim"] = Shown("hide", false);
            }
            else if (machine == 48)
            {
                // Its wild (13) sticky; its goblin (V2: its states go on at once) and wilds' explosion (a video).
                (configuration.WildIcon, configuration.RandomWilds, configuration.FreeSpinsRandomWilds, configuration.StickyWildIcon) = (13, true, 2, 13);
                host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                files["slot_addition/goblin.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot_addition/actions.json\", \"statemachine\": \"slot_addition/goblin.json\"}}";
                files["slot_addition/actions.json"] = SmartMiniGameTests.Actions;
                files["slot_addition/goblin.json"] = SmartMiniGameTests.StateMachine("fall", "explosion", "wait", "disappear");
                files["slot/wildExplosion.bik"] = Video;
                // (its wild's sprite, blank)
                host.Game.MediaProviders.AddProvider(typeof(IImageProvider), new BonusGameHostTests.BlankPictures());
                files["slot/blank.png"] = "";
                files["slot/_i_15.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                    + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
            }
            WritePackages(host, server, machine, files, common, machine == 48 ? new[] { "darkscatter.placeholder" } : null);
            host.Game.Render();
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var gameService = new GameService(server.Url, () => new HttpClient());
            var session = new GameSession { SessionInfo = new SessionInfo() };
            var controls = new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"));
            SelectableVideoSlot plugin = machine == 8 ? new VideoSlot8(host.Game, gameService, settings, session, new Host(host.Game), controls)
                : machine == 48 ? new ZALVETIA.Machines.Slot.VideoSlot.VideoSlot48(host.Game, gameService, settings, session, new Host(host.Game), controls)
                : new ZALVETIA.Machines.Slot.VideoSlot.VideoSlot26(host.Game, gameService, settings, session, new Host(host.Game), controls);
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            var closed = new List<ZALVETIA.Machines.VideoSlot.FreeSpinsEventArgs>();
            plugin.FreeSpinsPopupClosed += (s, e) => closed.Add(e);
            var events = new EventAggregator();
            Make(host, plugin, events);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            if (machine == 48)
            {
                // (its goblin plays on the scene's frames)
                OnScreen(host, plugin);
            }
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            if (machine == 8)
            {
                host.RunUntil(() => scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("freespins.text")?.TextRenderer.Text == "3", "8's respins' popup tells the spins won");
            }
            // The bet, the spin's win, then each free spin's win; the results popup ends them (48's sticky wilds shown, the most seen).
            Evtero.Scene.V2.Widgets.Button close = null;
            int Wilds() => scene.FindByType<Evtero.Scene.V2.SpriteSceneObject>().Count(sprite => sprite.SpriteName == "slot/_i_15.spr" && sprite.Visible);
            var wilds = 0;
            host.RunUntil(() =>
            {
                wilds = Math.Max(wilds, Wilds());
                return reported.Count == 5 && (close = scene.FindById<Evtero.Scene.V2.Widgets.Button>("closeButton")) != null;
            }, "the free spins are played to their results popup");
            Assert.Equal(machine == 48 ? 6 : 0, wilds);
            Assert.Equal(GameServer.StartingBalance + reported.Sum(), server.Balance);
            Assert.Equal(reported.Skip(2).Sum().ToString("N0"), scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("win_text").TextRenderer.Text);
            Assert.Equal("3", scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("spins_text").TextRenderer.Text);
            host.OnGameThread(close.DoClick);
            // Closed, the machine is idle again: its bet controls back.
            host.RunUntil(() => closed.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its free spins");
            Assert.Equal((long)reported.Skip(2).Sum(), closed[0].WinAmount);
            Assert.Equal(0, Wilds());
            if (machine == 48)
            {
                // A second round's wilds stick as the first's did, on the cells the first stuck them on as on others (after a line win,
                // whose lines' show ends the first round's scatter: the random free spins showed none).
                events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => reported.Count == 7 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "a line win is shown");
                events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
                wilds = 0;
                host.RunUntil(() =>
                {
                    wilds = Math.Max(wilds, Wilds());
                    return reported.Count == 12 && scene.FindById<Evtero.Scene.V2.Widgets.Button>("closeButton") != null;
                }, "a second round of free spins is played to its results popup");
                Assert.Equal(6, wilds);
            }
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Fact]
        public async Task Machine_35s_random_wilds_flip_in_under_its_smoke_before_the_reels_stop_and_it_returns_to_idle()
        {
            const int machine = 35;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            // Plain spins, and three random wilds (35's wild, 2) where the Wild cheat asks for them.
            var configuration = server.Configuration(machine);
            configuration.ScattersForFreeSpins = int.MaxValue;
            (configuration.SurpriseWilds, configuration.WildIcon, configuration.RandomWilds) = (3, 2, true);
            // Its smoke, its moving wild's flip and stamp and its stacked wild (V2 scenes whose states go on at once), and its
            // executor's flip: the wilds' moves the plug-in hands it (its steps name no node of the smoke scene).
            const string folder = "slot_addition/";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                ["slot/stateMachineExecutor.xml"] = "<Execute><flippingWildAnim><DynamicAction name=\"WildFlippingAction\"/></flippingWildAnim></Execute>",
                [folder + "actions.json"] = SmartMiniGameTests.Actions,
                [folder + "states.json"] = SmartMiniGameTests.StateMachine("default", "empty", "right", "left", "down", "up", "anim"),
            };
            foreach (var name in new[] { "smoke", "flip", "wild", "stackedwild" })
            {
                files[folder + name + ".object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot_addition/actions.json\", \"statemachine\": \"slot_addition/states.json\"}}";
            }
            WritePackages(host, server, machine, files, placeholders: new[] { "smoke.placeholder" });
            ReadsV2Scenes(host);
            host.Game.Render();
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var plugin = new ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot.VideoSlot35(host.Game, new GameService(server.Url, () => new HttpClient()), settings,
                new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game), new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}")));
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            var events = new EventAggregator();
            Make(host, plugin, events);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            // The host puts its scene on the game (the plugin screen, initialized), where it plays its scenes' frames, and starts it.
            host.OnGameThread(() =>
            {
                host.Game.AddChild(scene);
                scene.Initialize();
            });
            host.OnGameThread(plugin.Start);
            // (its smoke's placeholder shown, as the slot's scene shows it)
            var smoke = scene.FindById<Evtero.Scene.V2.SceneObject>("smoke.placeholder");
            smoke.Visible = true;
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Wild));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            // The smoke rises and the wilds flip in before the reels stop on them; the win is shown, the bet controls back.
            host.RunUntil(() => smoke.Children.Count > 0, "the random wilds' smoke rises");
            Assert.Empty(reported.Skip(1));
            host.RunUntil(() => reported.Count == 2 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the reels stop on the wilds and the machine is idle");
            Assert.Equal(GameServer.StartingBalance + reported.Sum(), server.Balance);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Theory]
        [InlineData(true)]
        // The scatter's choice itself: the player's safe (the second) reveals every safe's free spins and multiplier, the others dim, then it opens.
        [InlineData(false)]
        public async Task Machine_18s_free_spins_show_the_safe_the_player_chose_and_play_to_idle(bool reopened)
        {
            const int machine = 18;
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            // The scatter opens its choice of three safes, each its free spins and multiplier (invented), and gives none itself.
            // No scatters on the strips: the cheat's alone (three drawn in a free spin would open the choice again).
            var configuration = server.Configuration(machine);
            configuration.FreeSpinsWon = 0;
            configuration.ScatterChoices = new List<int[]> { new[] { 2, 2 }, new[] { 3, 3 }, new[] { 4, 5 } };
            configuration.Reels = configuration.Reels.Select(strip => strip.Where(icon => icon != configuration.ScatterIcon).ToList()).ToList();
            // The player's last visit: the scatter, the second safe picked, its first free spin played.
            var service = new GameService(server.Url, () => new HttpClient());
            var bet = (await service.StartGameAsync(machine)).gameFeatures.First(f => f.type == "Bet");
            var lines = configuration.Lines.Count;
            // (the scatter in the pay table, paying nothing, and each icon before it, as the video slot draws an icon a pay table item)
            for (var icon = 0; icon <= configuration.ScatterIcon && !reopened; icon++)
                configuration.Prizes.TryAdd(icon, new int[5]);
            if (reopened)
            {
                await service.SpinAsync<Slots.Common.API.Model.Machine.SpinResult>(machine, bet.id, (long)bet.value, lines, null, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter);
                await service.BonusAsync<Slots.Common.API.Model.Machine.ScatterMiniGameMessage>(1, machine, Slots.Common.Plugin.Model.BonusAction.Bonus);
                await service.SpinAsync<Slots.Common.API.Model.Machine.SpinResult>(machine, bet.id, (long)bet.value, lines, null, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
            }

            // Its free spins' popup (V2): the safe, the panel (its texts, multiplier field, characters), the final characters,
            // the result and its button back to the game (the nodes its plug-in looks up; states that go on at once).
            const string folder = "slot/popups/freespins/";
            static string Node(string type, string id, string states = null, params string[] children) => $"{{\"type\": \"{type}\", \"animation\": \"{folder}actions.json\""
                + (states == null ? "" : $", \"statemachine\": \"{folder}{states}.json\"") + $", \"properties\": {{\"Id\": \"{id}\"}}, \"children\": [{string.Join(", ", children)}]}}";
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
                [folder + "scene.object"] = SmartMiniGameTests.Scene(Node("sceneObject", "safe_states", "safe"),
                    Node("sceneObject", "slot_area", null, Node("text", "balance_text"), Node("text", "totalwin_text"), Node("text", "win_text"),
                        Node("text", "multiplier_text"), Node("sceneObject", "field", "field"), Node("sceneObject", "characters", "characters")),
                    Node("sceneObject", "characters_final", "characters"),
                    Node("sceneObject", "result", "result", Node("text", "totalwin_text_popup"), Node("text", "freespinsWin_text_popup"), Node("text", "freespinsLose_text_popup")),
                    Node("button", "checkbox_button"), Node("text", "all_wins"), Node("button", "backtogame_button"),
                    // (its three safes, each its free spins' and multiplier's texts)
                    Node("button", "item_0", "item", Node("text", "freespins"), Node("text", "multiplier")), Node("button", "item_1", "item", Node("text", "freespins"), Node("text", "multiplier")),
                    Node("button", "item_2", "item", Node("text", "freespins"), Node("text", "multiplier"))),
                [folder + "item.json"] = SmartMiniGameTests.StateMachine("win", "dim"),
                [folder + "actions.json"] = SmartMiniGameTests.Actions,
                [folder + "safe.json"] = SmartMiniGameTests.StateMachine("safe_down", "safe_open", "safe_open_static", "safe_close", "safe_up"),
                [folder + "field.json"] = SmartMiniGameTests.StateMachine("anim", "default"),
                [folder + "characters.json"] = SmartMiniGameTests.StateMachine("item_0", "item_1", "item_2"),
                [folder + "result.json"] = SmartMiniGameTests.StateMachine("win", "lose"),
            };
            WritePackages(host, server, machine, files);
            ReadsV2Scenes(host);
            host.Game.Render();
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var plugin = new VideoSlot18(host.Game, service, settings, new GameSession { SessionInfo = new SessionInfo() }, new Host(host.Game),
                new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}")));
            var events = new EventAggregator();
            Make(host, plugin, events);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            host.OnGameThread(() =>
            {
                host.Game.AddChild(scene);
                scene.Initialize();
            });
            host.OnGameThread(plugin.Start);
            var active = (string id) => scene.FindById<Evtero.Scene.V2.SceneObject>(id).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            if (!reopened)
            {
                // The scatter opens the choice; the second safe picked reveals each safe's free spins and multiplier, and the others dim.
                var frames = 0;
                host.RunUntil(() => ++frames > 1, "the machine is idle");
                events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter));
                host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
                SmartMiniGameTests.Tap(host, scene, "item_1");
                host.RunUntil(() => active("item_0") == "dim" && active("item_2") == "dim", "the safes not picked dim");
                Assert.Equal("win", active("item_1"));
                Assert.Equal(new[] { "2 X2", "3 X3", "4 X5" }, Enumerable.Range(0, 3).Select(item => scene.FindById<Evtero.Scene.V2.SceneObject>($"item_{item}"))
                    .Select(safe => safe.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("freespins").TextRenderer.Text + " " + safe.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("multiplier").TextRenderer.Text));
            }

            // It goes on with the free spins: the popup shows the chosen safe's characters and multiplier, and they play on.
            Evtero.Scene.V2.SceneObject popup = null;
            host.RunUntil(() => (popup = scene.FindById<Evtero.Scene.V2.SceneObject>("safe_states")) != null, "the free spins' popup is restored");
            Assert.Equal("item_1", active("characters"));
            Assert.Equal("item_1", active("characters_final"));
            Assert.Equal("X3", scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("multiplier_text").TextRenderer.Text);
            // Their result once they are played; back to the game, the popup goes and the bet controls come back.
            host.RunUntil(() => active("result") != "idle", "the free spins are played to their result");
            SmartMiniGameTests.Tap(host, scene, "backtogame_button");
            host.RunUntil(() => scene.FindById<Evtero.Scene.V2.SceneObject>("safe_states") == null && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        [Theory]
        // 26: its popup V2, as its machine's settings say (scene2.0).
        [InlineData(26)]
        // 8: its popup V1 (no scene2.0 in its settings), its machine (machine.sprite) dimmed under the pick.
        [InlineData(8)]
        // 19, 22 and 23: their slots pick the first scatter themselves and play a video on each (22's then looped; 19's and 22's
        // prizes told in their font), the prizes' sum the win (the stand-in's ScatterPaysAll); 19's start video plays first.
        [InlineData(19)]
        [InlineData(22)]
        [InlineData(23)]
        // 41 and 30: their pick of a lane (a limbo) over their dim layer (their scatter placeholder's), no reveal animation.
        [InlineData(41)]
        [InlineData(30)]
        public async Task A_selectable_slots_pick_round_reveals_the_picked_prize_in_its_popup_and_returns_to_idle(int machine)
        {
            var scatter = machine switch { 19 => 1, 22 => Slot22.ScatterIconId, 23 => Slot23.ScatterIconId, _ => 0 };
            await using var round = await PickRound.StartAsync(machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter, scatter == 0 ? null : configuration =>
            {
                // (their scatter icon in the pay table, paying nothing, and each icon before it, as the video slot keeps an icon's art by its id)
                (configuration.ScatterIcon, configuration.Prizes[scatter], configuration.ScatterPaysAll) = (scatter, new int[5], true);
                for (var icon = 0; icon < scatter; icon++)
                    configuration.Prizes.TryAdd(icon, new int[5]);
            });
            var (host, scene, plugin) = (round.Host, round.Scene, round.Plugin);
            var closed = new List<ZALVETIA.Machines.VideoSlot.ScatterEventArgs>();
            plugin.ScatterPopupClosed += (s, e) => closed.Add(e);
            // Each scatter's prize revealed, the picked one's paid and told in the popup.
            Evtero.Scene.V2.BitmapTextSceneObject win = null;
            host.RunUntil(() => (win = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("totalwin.text")) != null, "the pick's popup shows");
            var prize = round.Server.Balance - round.Balance;
            Assert.True(prize > 0);
            Assert.Equal(prize, round.Reported.Last());
            Assert.Equal(prize.ToString("N0"), win.TextRenderer.Text);
            Assert.Equal(prize.ToString("N0"), plugin.Footer.SlotFooter.WinText.TextRenderer.Text);
            // (23's popup tells its win as its three scatters' multiple of the bet)
            if (machine == 23)
                Assert.StartsWith(prize.ToString("N0") + " = 6 x ", scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("formula_text").TextRenderer.Text);
            round.Back(machine == 8 ? "back.button" : "back_button");
            // Closed, the machine is idle again: its bet controls back, the prize counted.
            host.RunUntil(() => closed.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its pick");
            Assert.Equal(prize, closed[0].WinAmount);
            Assert.Equal(GameServer.StartingBalance + round.Reported.Sum(), round.Server.Balance);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>A video (a Bink header: two 8x8 frames at 10 a second).</summary>
        private static readonly string Video = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0"));

        [Fact]
        public async Task A_selectable_slots_pick_that_wins_the_bonus_game_opens_it_from_the_host_plays_its_rounds_to_its_end_and_returns_to_idle()
        {
            // The stand-in's pick wins the bonus game (the picked scatter's prize -1): its video tells it, the others show coins. The bonus
            // game opens in its ships' lobby: a ship gives its clouds' picks (1 or 2), then the dragon's cave ends it.
            await using var round = await PickRound.StartAsync(26, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter, configuration =>
            {
                configuration.ScatterPickBonus = true;
                configuration.BonusRoomPicks = 2;
                configuration.BonusFinishedState = "CLOSED";
            }, MiniGame26Scenes(), new Dictionary<string, string> { ["bonus/config.xml"] = MiniGame26Config }, hosted: true);
            var (host, plugin, bonuses) = (round.Host, round.Plugin, round.Bonuses);
            // The pick asks the host for the bonus game: MiniGame26 on the game, nothing paid by the pick, no popup.
            host.RunUntil(() => bonuses.MiniGame is ZALVETIA.Machines.Minigame.Minigame.Minigame26.MiniGame26 game && host.Game.HasComponent(game.Scene),
                "the pick opens the machine's bonus game");
            Assert.Null(round.Scene.FindById<Evtero.Scene.V2.SceneObject>("totalwin.text"));
            Assert.Equal(round.Balance, round.Server.Balance);
            var scene = (Evtero.Scene.V2.SceneObject)bonuses.MiniGame.Scene;
            // Its intro's play button, a ship.
            SmartMiniGameTests.Tap(host, scene, "playBtn");
            SmartMiniGameTests.Tap(host, scene, "ship1");
            // The clouds fly in one by one, by the game's time (the others wait off the screen in the art); each touched shows its prize,
            // until the ship's picks are made.
            host.RunUntil(() =>
            {
                var cloud = scene.FindAllById<Evtero.Scene.V2.Widgets.Button>("cloud")
                    .FirstOrDefault(button => button.IsTouchable && ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetActiveStateId(button) == "up");
                if (cloud != null)
                {
                    Touch(host, cloud);
                }
                return scene.FindById<Evtero.Scene.V2.SceneObject>("dragon") != null;
            }, "the ship's clouds are picked and the dragon's room opens");
            SmartMiniGameTests.Tap(host, scene, "cave0");
            // Its win popup tells what the bonus game won; its back button closes it, the win paid, and the machine is idle.
            Evtero.Scene.V2.BitmapTextSceneObject total = null;
            host.RunUntil(() => (total = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("totalwin.text")) != null, "the bonus game's win shows");
            var won = round.Server.Balance - round.Balance;
            Assert.True(won > 0);
            Assert.Equal(won.ToString("N0"), total.TextRenderer.Text);
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonuses.MiniGame == null && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its bonus game");
            Assert.False(host.Game.HasComponent(scene));
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>A press and its release on the button where it stands (its blank placeholder given the touchable area its art gives it).</summary>
        private static void Touch(MiniGameHost host, Evtero.Scene.V2.SceneObject button)
        {
            button.TouchableArea = new Rectangle(0, 0, 10, 10);
            var at = button.CalculateLocalToWorld(new Vector2D(5, 5));
            var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Point((int)at.X, (int)at.Y), 0);
            host.OnGameThread(() =>
            {
                button.SendEvent(new Evtero.Events.TouchEvent(touch));
                button.SendEvent(new Evtero.Events.UpEvent(touch, touch));
            });
        }

        /// <summary>
        /// MiniGame26's rounds (the machine's common package): the ships' lobby (three ships), the clouds' round (its clouds' states,
        /// the prize's placeholder in a cloud, the state a picked one takes, the win shown), the dragon's room (three caves); the ids
        /// and states that no file names invented.
        /// </summary>
        private const string MiniGame26Config = "<bonus>"
            + "<round0><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"ship{0}\"/><item name=\"WinPattern\" value=\"win.text\"/>"
            + "<win><state state=\"win\" value=\"0\"/></win></round0>"
            + "<round1><item name=\"ItemPattern\" value=\"cloud\"/><item name=\"PrizeTextPattern\" value=\"prize\"/><item name=\"WinPattern\" value=\"win.text\"/>"
            + "<item name=\"placeholderResult\" value=\"result\"/><item name=\"additionalStateName\" value=\"open\"/>"
            + "<default><state state=\"fly{0}\" value=\"0\"/></default><win><state state=\"win\" value=\"0\" sound=\"item_win\"/></win></round1>"
            + "<round2><item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"cave{0}\"/><item name=\"WinPattern\" value=\"win.text\"/>"
            + "<win><state state=\"win\" value=\"0\"/></win></round2></bonus>";

        /// <summary>
        /// MiniGame26's scenes (V2, blank placeholders with the nodes its code looks up; each state a short step): its intro, its
        /// rounds (bonus/round/{n}_Scene.object), the clouds and their prizes, its win popup; its lobbies' executor (bonus/round0/configStates.xml)
        /// puts the picked item in its state.
        /// </summary>
        private static Dictionary<string, string> MiniGame26Scenes()
        {
            static string Root(string folder, string machine, params string[] children) =>
                $"{{\"root\": {{\"type\": \"scene\", \"animation\": \"{folder}actions.json\", \"statemachine\": \"{folder}{machine}.json\", \"children\": [" + string.Join(", ", children) + "]}}";
            static string Text(string id) => $"{{\"type\": \"text\", \"properties\": {{\"Id\": \"{id}\"}}}}";
            const string Round = "bonus/round/", Cloud = "bonus/cloud/";
            var dragon = new[] { "anim", "static", "son" };
            var items = new Func<string, string[]>(pattern => Enumerable.Range(0, 3).Select(i => SmartMiniGameTests.Object(Round, "button", pattern + i, "item")).ToArray());
            return new Dictionary<string, string>
            {
                ["bonus/intro/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/intro/", "button", "playBtn"),
                    SmartMiniGameTests.Object("bonus/intro/", "sceneObject", "popup", "popup")),
                ["bonus/intro/popup.json"] = SmartMiniGameTests.StateMachine("anim"),
                ["bonus/intro/actions.json"] = SmartMiniGameTests.Actions,
                [Round + "0_Scene.object"] = Root(Round, "round", items("ship").Append(Text("win.text")).ToArray()),
                [Round + "1_Scene.object"] = Root(Round, "round", Text("win.text")),
                [Round + "2_Scene.object"] = Root(Round, "round", items("cave").Append(Text("win.text")).Append(SmartMiniGameTests.Object(Round, "sceneObject", "dragon", "dragon")).ToArray()),
                [Round + "round.json"] = SmartMiniGameTests.StateMachine("transitionState", "transitionToRound", "roundState"),
                [Round + "item.json"] = SmartMiniGameTests.StateMachine("win"),
                // (the dragon's states each their own step: its code sends it from one to the next as each ends)
                [Round + "dragon.json"] = dragon.Aggregate(SmartMiniGameTests.StateMachine(dragon), (machine, state) =>
                    machine.Replace($"\"{state}\": {{\"type\": \"state\", \"onEnter\": \"wait\"", $"\"{state}\": {{\"type\": \"state\", \"onEnter\": \"{state}\"")),
                [Round + "actions.json"] = SmartMiniGameTests.Actions.Replace("}}", "}, " + string.Join(", ", dragon
                    .Select(state => SmartMiniGameTests.Actions[1..^1].Replace("\"wait\"", $"\"{state}\""))) + "}"),
                [Cloud + "cloudScene.object"] = Root(Cloud, "cloud", SmartMiniGameTests.Object(Cloud, "button", "cloud", "button"), SmartMiniGameTests.Object(Cloud, "sceneObject", "result")),
                [Cloud + "cloud.json"] = SmartMiniGameTests.StateMachine(new[] { "default" }.Concat(Enumerable.Range(0, 6).Select(i => "fly" + i)).ToArray()),
                [Cloud + "button.json"] = SmartMiniGameTests.StateMachine("up", "open"),
                [Cloud + "kamScene.object"] = Root(Cloud, "prize", Text("prize")),
                [Cloud + "prize.json"] = SmartMiniGameTests.StateMachine("win"),
                [Cloud + "actions.json"] = SmartMiniGameTests.Actions,
                ["bonus/win/scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object("bonus/win/", "button", "back.button"), Text("totalwin.text")),
                ["bonus/win/actions.json"] = SmartMiniGameTests.Actions,
                ["bonus/round0/configStates.xml"] = "<root><linkedState Name=\"Round0Selected\"><paralleldata><data eventId=\"{0}\" elementId=\"{1}\"/></paralleldata></linkedState>"
                    + "<linkedState Name=\"Round2Selected\"><paralleldata><data eventId=\"{0}\" elementId=\"{1}\"/></paralleldata></linkedState></root>",
            };
        }

        [Theory]
        [InlineData(26)]
        // 8: its respins' popup tells the spins won before they play, as its random free spins' (V1, its animations' paths invented).
        [InlineData(8)]
        // 26 with its popup closed by the device's back, as its back button closes it.
        [InlineData(26, true)]
        public async Task A_selectable_slots_free_spins_won_beside_its_pick_play_once_its_popup_closes_to_their_results_and_idle(int machine, bool back = false)
        {
            // The FreeSpin cheat shows the free spins' icon (TouchableSlot.FreeSpinIconId, 1) beside the scatters: three free spins,
            // whose line the pick leaves out; neither icon on the reels' strips, so the free spins show none. Their intro and results
            // popups as the video slots' free spins' test writes them.
            var files = new Dictionary<string, string>
            {
                ["slot/popups/start_freespins/scene.object"] = Popup("text freespins", "button start_button"),
                [FreeSpinsResultsPopup.SceneFile] = Popup("text win_text", "text spins_text", "button closeButton"),
            };
            if (machine == 8)
            {
                files["slot/popups/respins/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {"
                    + "\"freespins.text\": {\"type\": \"text\", \"parent\": \"root\", \"size\": {\"w\": 100, \"h\": 50}}}}";
                files["slot/popups/respins/appear.anim"] = Shown("appear", true);
                files["slot/popups/respins/hide.anim"] = Shown("hide", false);
            }
            await using var round = await PickRound.StartAsync(machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin, configuration =>
            {
                configuration.FreeSpinsIcon = 1;
                configuration.FreeSpinsWon = 3;
                configuration.Reels = configuration.Reels.Select(strip => strip.Where(icon => icon != 1 && icon != 3).ToList()).ToList();
            }, files, machine == 8 ? new Dictionary<string, string> { ["slot/map.xml"] = "<map><machine><item name=\"beforePopupAnimationAppear\" "
                + "value=\"slot/popups/respins/appear.anim\"/><item name=\"beforePopupAnimationHide\" value=\"slot/popups/respins/hide.anim\"/></machine></map>" } : null);
            var (host, scene, plugin) = (round.Host, round.Scene, round.Plugin);
            var closed = new List<ZALVETIA.Machines.VideoSlot.FreeSpinsEventArgs>();
            plugin.FreeSpinsPopupClosed += (s, e) => closed.Add(e);
            host.RunUntil(() => scene.FindById<Evtero.Scene.V2.SceneObject>("totalwin.text") != null, "the pick's popup shows");
            var paid = round.Reported.Count;
            if (back)
                host.OnGameThread(() => Assert.True(plugin.OnNavigateBack()));
            else
                round.Back(machine == 8 ? "back.button" : "back_button");
            // Its popup closed, the free spins' intro tells the spins won; its start button starts them.
            Evtero.Scene.V2.Widgets.AbstractButton start = null;
            host.RunUntil(() => (start = scene.FindById<Evtero.Scene.V2.Widgets.AbstractButton>("start_button")) != null, "the free spins' intro shows");
            Assert.Equal("3", scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("freespins").TextRenderer.Text);
            host.OnGameThread(start.DoClick);
            if (machine == 8)
            {
                host.RunUntil(() => scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("freespins.text")?.TextRenderer.Text == "3", "8's respins' popup tells the spins won");
            }
            // Each free spin's win; the results popup ends them.
            Evtero.Scene.V2.Widgets.Button close = null;
            host.RunUntil(() => round.Reported.Count == paid + 3 && (close = scene.FindById<Evtero.Scene.V2.Widgets.Button>("closeButton")) != null,
                "the free spins are played to their results popup");
            Assert.Equal(GameServer.StartingBalance + round.Reported.Sum(), round.Server.Balance);
            Assert.Equal(round.Reported.Skip(paid).Sum().ToString("N0"), scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("win_text").TextRenderer.Text);
            Assert.Equal("3", scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("spins_text").TextRenderer.Text);
            host.OnGameThread(close.DoClick);
            host.RunUntil(() => closed.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its free spins");
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// A selectable slot's pick round as its tests play it: the machine's plug-in (8's or 26's) on the stand-in, whose cheat shows
        /// its scatters (3; 8's own id, 1, is its free spins' icon, which the pick leaves out) as a pick among coin prizes, no free
        /// spins; its pick's videos, its prizes' tween and its popup written; its scene on the screen as the program's machines module
        /// shows it (its pick's videos play on the scene's frames); the spin made and the second scatter touched.
        /// </summary>
        private sealed class PickRound : IAsyncDisposable
        {
            public readonly MiniGameHost Host = new MiniGameHost();
            public readonly List<double> Reported = new List<double>();
            public GameServer Server;
            public SelectableVideoSlot Plugin;
            /// <summary>The balance before the pick.</summary>
            public long Balance;

            /// <summary>The program's bonus games' host, where the plug-in is made as the app's machines' module makes it.</summary>
            public ZALVETIA.Machines.Minigame.BonusGameHost Bonuses;
            private IContainer _container;

            public Evtero.Scene.V2.SceneObject Scene => (Evtero.Scene.V2.SceneObject)Plugin.Scene;

            public static async Task<PickRound> StartAsync(int machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat cheat,
                Action<MachineConfiguration> configure = null, IDictionary<string, string> files = null, IDictionary<string, string> common = null,
                bool hosted = false)
            {
                var round = new PickRound();
                var host = round.Host;
                host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
                // Its pick's videos: the engine's Bink decoders, on the stand-in library.
                host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                host.Game.MediaProviders.AddProvider(typeof(ISceneV2ResourceProvider), new SceneV2ResourceProvider());
                Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
                round.Server = await GameServer.StartAsync(0, machine);
                // Icon 1, the free spins' (TouchableSlot.FreeSpinIconId), pays no line.
                var configuration = round.Server.Configuration(machine);
                configuration.ScatterIcon = 3;
                configuration.ScatterPicks = true;
                configuration.FreeSpinsWon = 0;
                configuration.Prizes[1] = new int[5];
                configure?.Invoke(configuration);
                // The pick's videos, its prizes' tween and its popup: the pick's win and its back button (V2 for 26, V1 for 8).
                var own = new Dictionary<string, string>(files ?? new Dictionary<string, string>())
                {
                    ["slot/scatter/scatter_choose.bik"] = Video,
                    ["slot/scatter/scatter_win.bik"] = Video,
                    ["slot/scatter/scatter_bonuswin.bik"] = Video,
                    ["slot/scatter/appear.tween"] = Shown("appear", true),
                    ["slot/scatter/scene.object"] = machine == 8
                        ? "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {\"totalwin.text\": {\"type\": \"text\", \"parent\": \"root\", \"size\": {\"w\": 100, \"h\": 50}}, "
                            + "\"back.button\": {\"type\": \"button\", \"parent\": \"root\", \"size\": {\"w\": 10, \"h\": 10}}}}"
                        : machine == 23 ? Popup("text totalwin.text", "text formula_text", "button back_button") : Popup("text totalwin.text", "button back_button"),
                };
                // (19's, 22's and 23's scatters' videos, 19's and 22's prizes' font, a blank one, as their settings name them, their loading scenes V1)
                var scatterVideos = "";
                if (machine is 19 or 22 or 23)
                {
                    scatterVideos = "<item name=\"scatter_video\" value=\"slot/scatter/scatter_win.bik\"/><item name=\"scatter_video_looped\" value=\"slot/scatter/scatter_choose.bik\"/>"
                        + "<item name=\"scatterSpinsFont\" value=\"slot/scatter/spins.fnt\"/>";
                    own["slot/scatter/spins.fnt"] = "common lineHeight=8 base=8\npage id=0 file=\"blank.png\"\n"
                        + string.Concat(",0123456789".Select(c => $"char id={(int)c} x=0 y=0 width=8 height=8 xoffset=0 yoffset=0 xadvance=8\n"));
                    own["slot/scatter/blank.png"] = "";
                    own["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}";
                    host.Game.MediaProviders.AddProvider(typeof(IImageProvider), new BonusGameHostTests.BlankPictures());
                    // (19's start video, its night and its machine's backgrounds)
                    own["slot/wolf.bik"] = Video;
                }
                WritePackages(host, round.Server, machine, own, machine == 8 ? common
                    : new Dictionary<string, string>(common ?? new Dictionary<string, string>()) { ["slot/map.xml"] = $"<map><machine><item name=\"scene2.0\" value=\"true\"/>{scatterVideos}</machine></map>" },
                    machine == 8 ? new[] { "machine.sprite" } : machine is 41 or 30 ? new[] { "scatter.placeholder" } : machine == 19 ? new[] { "machine.sprite", "machinefree.sprite", "bgnight.sprite" } : null);
                host.Game.Render();
                var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
                ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
                var gameService = new GameService(round.Server.Url, () => new HttpClient());
                var session = new GameSession { SessionInfo = new SessionInfo() };
                var controls = new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"));
                var events = new EventAggregator();
                if (hosted)
                {
                    // The app's machines' module: the mini games and their host, the older video slots by their own type.
                    var builder = new ContainerBuilder();
                    builder.RegisterModule<ZALVETIA.Machines.Minigame.MiniGamesModule>();
                    builder.RegisterType<ZALVETIA.Machines.Slot.VideoSlot.VideoSlot26>().ExternallyOwned();
                    builder.RegisterInstance(host.Game);
                    builder.RegisterInstance(host.Requests);
                    builder.RegisterInstance(events).As<IEventAggregator>();
                    builder.RegisterInstance(gameService).As<IGameService>();
                    builder.RegisterInstance(new Host(host.Game)).As<IDispatcher>();
                    builder.RegisterInstance(settings);
                    builder.RegisterInstance(session);
                    round._container = builder.Build();
                    round.Bonuses = round._container.Resolve<ZALVETIA.Machines.Minigame.BonusGameHost>();
                    round.Plugin = round._container.Resolve<ZALVETIA.Machines.Slot.VideoSlot.VideoSlot26>(new TypedParameter(typeof(IUiControlFactory), controls));
                }
                else
                {
                    // (its own plug-in, as the app's machines' module finds it by its number)
                    var plugin = typeof(VideoSlotPlugin).Assembly.GetTypes().First(t => System.Text.RegularExpressions.Regex.IsMatch(t.Name, $"^VideoSlot{machine}[A-Za-z]*$"));
                    round.Plugin = (SelectableVideoSlot)Activator.CreateInstance(plugin, host.Game, gameService, settings, session, new Host(host.Game), controls);
                }
                round.Plugin.PointsChanged += (s, e) => round.Reported.Add(e.Count);
                Make(host, round.Plugin, events);
                host.Game.AddChild(round.Scene);
                host.OnGameThread(round.Plugin.Start);
                var frames = 0;
                host.RunUntil(() => ++frames > 1, "the machine is idle");

                events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(cheat));
                host.OnGameThread(round.Plugin.Footer.SlotFooter.SpinButton.DoClick);
                // A scatter's video for each scatter shown; the player touches one (19's, 22's and 23's slots pick the first as they show them: the
                // balance is the one before).
                List<Evtero.Scene.V1.VideoSceneObject> choices = null;
                host.RunUntil(() =>
                {
                    if ((choices = round.Scene.FindByType<Evtero.Scene.V1.VideoSceneObject>().Where(video => video.IsTouchable || machine is 19 or 22 or 23).ToList()).Count >= 3)
                        return true;
                    round.Balance = round.Server.Balance;
                    return false;
                }, "the pick round shows its scatters");
                var touch = new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Evtero.Point(0, 0), 0);
                if (machine is not (19 or 22 or 23))
                    host.OnGameThread(() => choices[1].SendEvent(new Evtero.Events.TouchEvent(touch)));
                return round;
            }

            /// <summary>The popup's back button pressed where it stands (the blank placeholder gets the touchable area its art gives it in the program).</summary>
            public void Back(string id)
            {
                var back = Scene.FindById<Evtero.Scene.V2.SceneObject>(id);
                back.TouchableArea = new Rectangle(0, 0, 10, 10);
                var at = back.CalculateLocalToWorld(new Vector2D(5, 5));
                Host.OnGameThread(() => back.SendEvent(new Evtero.Events.TouchEvent(new Evtero.Input.Touch(Evtero.Input.TouchDeviceType.Touch, true, 1, new Point((int)at.X, (int)at.Y), 0))));
            }

            public async ValueTask DisposeAsync()
            {
                _container?.Dispose();
                await Server.DisposeAsync();
                Host.Dispose();
            }
        }

        /// <summary>A V1 animation of that name that shows the object (or hides it) for a tenth of a second.</summary>
        private static string Shown(string name, bool visible) => $"{{\"header\": {{\"type\": \"Animation\"}}, \"resource\": {{\"{name}\": {{\"iterations\": 1, \"visible\": {{\"frames\": "
            + $"[{{\"time\": 0, \"value\": true}}, {{\"time\": 0.1, \"value\": {(visible ? "true" : "false")}}}]}}}}}}}}";

        [Theory]
        // 1: the common plug-in's path (its scatter step shows the free spins' intro).
        [InlineData(1)]
        // 29: its own free spins' start and end (held while its stacks' video plays) and scatter step, its intro dimmed.
        [InlineData(29)]
        // 12: its own free spins' scene rises under its video; its cannons fire at its special icons (3) and make them wilds (2),
        // which the free spins after tell as won (extraIconsStatus) and land as wilds unfired at.
        [InlineData(12)]
        // 28, 33 (its line's video stopped first) and 39 (dimmed): their intro plays its popup's state (freespins) and closes at its end.
        [InlineData(28)]
        [InlineData(33)]
        [InlineData(39)]
        // 21: its intro's video across its reels plays first, then its intro, dimmed; a song a spin.
        [InlineData(21)]
        // 21's added spins: its first free spin shows the scatters again, which win three more: its video plays again, no intro.
        [InlineData(21, true)]
        // 14: its own free spins' start: its free frames flash, then they play; its results popup's two scenes (V1) play.
        [InlineData(14)]
        // 36 and 43: their own scatter step, on free spins won as a scatter of free spins, plays their intro's state (freespins).
        [InlineData(36)]
        [InlineData(43)]
        [InlineData(30)]
        // 19: its intro no popup: its night falls under its clouds, its wolf's video plays and its icons turn to its moon wolf.
        [InlineData(19)]
        // 35: its free spins' background (slot_addition/scene2.object) in its free spins' placeholder while they play, taken out at their end.
        [InlineData(35)]
        public async Task A_video_slots_scatters_win_free_spins_which_play_from_their_intro_to_their_results_popup_and_idle(int machine, bool again = false)
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, machine);
            // The Scatter cheat's scatters win three free spins, told as a scatter of free spins (no scatter game).
            var configuration = server.Configuration(machine);
            configuration.ScatterGame = false;
            configuration.FreeSpinsScatter = true;
            configuration.FreeSpinsWon = 3;
            // (five scatters, one a reel, which no free spin shows by chance to win more)
            configuration.ScattersForFreeSpins = 5;
            // (the scatter in the pay table too, paying nothing, as the video slot draws an icon a pay table item)
            configuration.Prizes[configuration.ScatterIcon] = new int[5];
            // (where they are won again: the round's first free spin shows them again, three more)
            configuration.FreeSpinsScattersAgain = again;
            var spins = again ? 6 : 3;
            ReadsV2Scenes(host);
            const string intro = "slot/popups/start_freespins/";
            var played = machine is 28 or 33 or 39 or 36 or 43 or 30;
            var files = new Dictionary<string, string>
            {
                // The intro popup: the spins won and its start button, by the ids the plug-in looks up, or, where it is played, its
                // states (a half second each, invented); the results popup, as the selectable slots' test writes it (both V2).
                [intro + "scene.object"] = played ? $"{{\"root\": {{\"type\": \"scene\", \"animation\": \"{intro}actions.json\", \"statemachine\": \"{intro}states.json\", "
                    + "\"children\": [{\"type\": \"text\", \"properties\": {\"Id\": \"freespins\"}}]}}" : Popup("text freespins", "button start_button"),
                [intro + "actions.json"] = SmartMiniGameTests.Actions.Replace("0.05", "0.5"),
                [intro + "states.json"] = "{\"mode\": \"Exclusive\", \"initial\": \"idle\", \"states\": {\"idle\": {\"type\": \"state\", \"transitions\": {\"idEvent\": ["
                    + "{\"eventId\": \"freespins\", \"target\": \"freespins\"}, {\"eventId\": \"freespins_add\", \"target\": \"freespins_add\"}]}}, "
                    + "\"freespins\": {\"type\": \"state\", \"onEnter\": \"wait\"}, \"freespins_add\": {\"type\": \"state\", \"onEnter\": \"wait\"}}}",
                [FreeSpinsResultsPopup.SceneFile] = Popup("text win_text", "text spins_text", "button closeButton")
            };
            if (machine == 12)
            {
                // Its special icon fills its first reel and shows on no other: the first free spin's three are fired at, no other.
                (configuration.WildIcon, configuration.ExtraWildIcon) = (2, 3);
                configuration.Reels[0] = Enumerable.Repeat(3, configuration.Reels[0].Count).ToList();
                foreach (var strip in configuration.Reels.Skip(1))
                    for (var i = 0; i < strip.Count; i++)
                        strip[i] = strip[i] == 3 ? 4 : strip[i];
                host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                // Its free spins' scene (V1): its size, a cannon a reel with its shot's video; their videos, the blast's.
                files["slot/free-spins/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {\"scene.object\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 1024, \"h\": 768}}"
                    + string.Concat(Enumerable.Range(0, 5).Select(reel => $", \"cannon_{reel}\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}"
                        + $", \"gun{reel}\": {{\"type\": \"video\", \"parent\": \"cannon_{reel}\", \"video\": \"slot/free-spins/gun.bik\", \"size\": {{\"w\": 100, \"h\": 100}}}}")) + "}}";
                foreach (var name in new[] { "slot/free-spins/gun.bik", "slot/free-spins/bg_up.bik", "slot/free-spins/bg_down.bik", "slot/video_15.bik" })
                    files[name] = Video;
            }
            var common = new Dictionary<string, string>();
            // (30's dim layer under its pick, made in its scatter placeholder's place)
            var placeholders = machine == 30 ? new List<string> { "scatter.placeholder" } : new List<string>();
            if (machine == 21)
            {
                // Its intro's video and the placeholder across its reels where its slot plays it; its songs, blank (no sound decodes from them).
                host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                files["slot/video_big.bik"] = Video;
                placeholders.Add("video05.placeholder");
                for (var song = 0; song <= 5; song++)
                    common[$"slot/sounds/song_{song}.ogg"] = "";
            }
            else if (machine == 19)
            {
                // Its night's clouds (V2: their state), its wolf's video and each reel's turn to its moon wolf (V2: its wolf's placeholder), its
                // night's and machine's backgrounds, its loading scene V1; its icons to its moon wolf's, 11, each a pay table item.
                host.Game.MediaProviders.AddProvider(typeof(IVideoDecoderProvider), new DefaultVideoDecoderProvider(5 * 1024));
                const string clouds = "slot/scatter/clouds/", wolf = "slot/scatter/wolf_anim/";
                (files["slot/wolf.bik"], files["loading/scene.object"]) = (Video, "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}");
                (files[clouds + "scene.object"], files[clouds + "clouds.json"]) = (SmartMiniGameTests.Scene(SmartMiniGameTests.Object(clouds, "sceneObject", "clouds_states", "clouds")), SmartMiniGameTests.StateMachine("clouds"));
                files[wolf + "scene.object"] = SmartMiniGameTests.Scene(SmartMiniGameTests.Object(wolf, "sceneObject", "wolf_placeholder"));
                (files[clouds + "actions.json"], files[wolf + "actions.json"]) = (SmartMiniGameTests.Actions, SmartMiniGameTests.Actions);
                placeholders.AddRange(new[] { "machine.sprite", "machinefree.sprite", "bgnight.sprite" });
                for (var icon = 0; icon <= 11; icon++)
                    configuration.Prizes.TryAdd(icon, new int[5]);
            }
            else if (machine == 35)
            {
                // Its free spins' background (V2) and placeholder, its executor's file, its loading scene V1; its stacked wild's scene, which a
                // reel stopped all wild by chance shows.
                (files["slot_addition/scene2.object"], files["slot/stateMachineExecutor.xml"]) = (SmartMiniGameTests.Scene(), "<Execute/>");
                files["slot_addition/stackedwild.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot_addition/actions.json\", \"statemachine\": \"slot_addition/states.json\"}}";
                (files["slot_addition/actions.json"], files["slot_addition/states.json"]) = (SmartMiniGameTests.Actions, SmartMiniGameTests.StateMachine("anim"));
                files["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}";
                placeholders.Add("freespins.placeholder");
            }
            else if (machine == 14)
            {
                // Its free frames and free look, its reels' frames where its anticipation's lights hang (their sprites and tweens blank,
                // as the app's test gives them); its results popup's two scenes (V1), an object each with an animation (invented).
                placeholders.AddRange(new[] { "framefree1.sprite", "framefree2.sprite", "machinefree.sprite" }.Concat(Enumerable.Range(1, 5).Select(reel => $"frame{reel}.placeholder")));
                host.Game.MediaProviders.AddProvider(typeof(IImageProvider), new BonusGameHostTests.BlankPictures());
                files["slot/blank.png"] = "";
                foreach (var tween in new[] { "shine1", "shine2" })
                    files[$"slot/{tween}.tween"] = Shown("shine", true);
                foreach (var frame in new[] { 1, 2, 5 })
                    for (var light = 1; light <= 8; light++)
                        files[$"slot/_i_frame{frame}{light}.spr"] = "{\"meta\": {\"image\": \"blank.png\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                            + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
                foreach (var popup in new[] { "WhiteMan", "Panther" })
                {
                    files[$"slot/popups/{popup}/Scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {\"figure\": {\"type\": \"placeholder\", \"parent\": \"root\", "
                        + $"\"size\": {{\"w\": 100, \"h\": 100}}, \"animation\": \"slot/popups/{popup}/figure.anim\"}}}}}}";
                    files[$"slot/popups/{popup}/figure.anim"] = Shown("figure", true);
                }
            }
            WritePackages(host, server, machine, files, common, placeholders);
            host.Game.Render();
            var settings = new Slots.Common.DeviceInfo.UserSettings(new Settings());
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(settings);
            var gameService = new GameService(server.Url, () => new HttpClient());
            var session = new GameSession { SessionInfo = new SessionInfo() };
            var controls = new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, $"game{machine}"));
            // The machine's own plug-in where it has one, as the app's machines' module finds it by its number.
            var own = typeof(VideoSlotPlugin).Assembly.GetTypes().FirstOrDefault(t => System.Text.RegularExpressions.Regex.IsMatch(t.Name, $"^VideoSlot{machine}[A-Za-z]*$"));
            var plugin = own == null ? new VideoSlotPlugin(host.Game, machine, gameService, settings, session, new Host(host.Game), controls)
                : (VideoSlotPlugin)Activator.CreateInstance(own, host.Game, gameService, settings, session, new Host(host.Game), controls);
            var reported = new List<double>();
            plugin.PointsChanged += (s, e) => reported.Add(e.Count);
            var introClosed = 0;
            plugin.IntroFreeSpinsPopupClosed += (s, e) => introClosed++;
            var closed = new List<ZALVETIA.Machines.VideoSlot.FreeSpinsEventArgs>();
            plugin.FreeSpinsPopupClosed += (s, e) => closed.Add(e);
            var events = new EventAggregator();
            Make(host, plugin, events);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            // The host puts its scene on the game (the plugin screen, initialized), where its popups' states play (and 12's free
            // spins' scene rises under a video that plays on the scene's frames), and starts it.
            OnScreen(host, plugin);
            host.OnGameThread(plugin.Start);
            var frames = 0;
            host.RunUntil(() => ++frames > 1, "the machine is idle");

            events.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            // The scatter step shows the intro, which tells the spins won; its start button starts them, or its state's end.
            Evtero.Scene.V2.BitmapTextSceneObject won = null;
            if (machine == 19)
            {
                // (19's: its night falls, then its wolf's video plays as its reels' icons turn)
                host.RunUntil(() => scene.FindById<Evtero.Scene.V2.SceneObject>("bgnight.sprite").Visible, "19's night falls under its clouds");
                host.RunUntil(() => scene.FindByType<Evtero.Scene.V1.VideoSceneObject>().Any(video => video.VideoName == "slot/wolf.bik"), "19's wolf's video plays");
                host.RunUntil(() => scene.FindById<Evtero.Scene.V2.SceneObject>("wolfTranform") != null, "19's icons turn to its moon wolf");
            }
            else
                host.RunUntil(() => (won = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("freespins")) != null, "the free spins' intro shows");
            Assert.Equal(machine == 19 ? null : "3", won?.TextRenderer.Text);
            Assert.Equal(2, reported.Count);
            if (played)
            {
                host.RunUntil(() => introClosed == 1, "the free spins' intro plays its state to its end");
            }
            else if (machine != 19)
            {
                host.OnGameThread(scene.FindById<Evtero.Scene.V2.Widgets.AbstractButton>("start_button").DoClick);
            }
            // (12's cannons' shots: its blast's video played once for each)
            var shots = 0;
            Evtero.Scene.V1.VideoSceneObject blast = null;
            if (machine == 12)
            {
                host.RunUntil(() => (blast = scene.FindByType<Evtero.Scene.V1.VideoSceneObject>().FirstOrDefault(video => video.VideoName == "slot/video_15.bik")) != null,
                    "12's free spins' scene rises");
                blast.VideoPlayer.Started += () => shots++;
            }
            // The bet, the spin's win, then each free spin's win; the results popup ends them (21's video across its reels for the spins
            // added, 14's second free frame as it flashes, seen as they show).
            Evtero.Scene.V2.Widgets.Button close = null;
            var videos = new HashSet<Evtero.Scene.V1.VideoSceneObject>();
            var flashed = false;
            var background = false;
            host.RunUntil(() =>
            {
                background |= scene.FindById<Evtero.Scene.V2.SceneObject>("freeSpinsBgScene") != null;
                videos.UnionWith(scene.FindByType<Evtero.Scene.V1.VideoSceneObject>().Where(video => video.VideoName == "slot/video_big.bik" && video.Visible));
                flashed |= scene.FindById<Evtero.Scene.V2.SceneObject>("framefree2.sprite")?.Visible == true;
                return reported.Count == 2 + spins && (close = scene.FindById<Evtero.Scene.V2.Widgets.Button>("closeButton")) != null;
            }, "the free spins are played to their results popup");
            Assert.Equal(again ? 1 : 0, videos.Count);
            Assert.Equal(machine == 14, flashed);
            Assert.Equal(machine == 35, background);
            Assert.Equal(spins.ToString(), scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("spins_text").TextRenderer.Text);
            Assert.Equal(machine == 12 ? 3 : 0, shots);
            // (19's intro, no popup, tells none)
            Assert.Equal(machine == 19 ? 0 : 1, introClosed);
            Assert.Equal(GameServer.StartingBalance + reported.Sum(), server.Balance);
            Assert.Equal(reported.Skip(2).Sum().ToString("N0"), scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("win_text").TextRenderer.Text);
            // (14's popup's figures' actions, which play while it shows)
            var begun = 0;
            if (machine == 14)
                scene.FindById<Evtero.Scene.V2.SceneObject>("figure").Actions["figure"].Beginning += () => begun++;
            host.OnGameThread(close.DoClick);
            host.RunUntil(() => closed.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle after its free spins");
            Assert.Equal((long)reported.Skip(2).Sum(), closed[0].WinAmount);
            // (21's videos taken out of its reels' placeholder; 14's popup's actions stopped with it, none begun again in half a second)
            Assert.Empty(scene.FindById<Evtero.Scene.V2.SceneObject>("video05.placeholder")?.Children ?? new List<Evtero.Scene.V2.SceneObject>());
            Assert.Null(scene.FindById<Evtero.Scene.V2.SceneObject>("freeSpinsBgScene"));
            var (stopped, frames2) = (begun, 0);
            host.RunUntil(() => ++frames2 > 30, "half a second's frames");
            Assert.Equal(stopped, begun);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>
        /// Machine 40 opens on its start popup (`slot/popups/start/scene.object`, V2, over a dim layer): its `anim` state plays, and
        /// a second after its end the popup goes, the machine idle under it.
        /// </summary>
        [Fact]
        public async Task Machine_40_opens_on_its_start_popup_which_goes_a_second_after_its_animation()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, 40);
            ReadsV2Scenes(host);
            const string start = "slot/popups/start/";
            WritePackages(host, server, 40, new Dictionary<string, string>
            {
                [start + "scene.object"] = $"{{\"root\": {{\"type\": \"scene\", \"animation\": \"{start}actions.json\", \"statemachine\": \"{start}states.json\", "
                    + "\"children\": [{\"type\": \"text\", \"properties\": {\"Id\": \"start_title\"}}]}}",
                [start + "actions.json"] = SmartMiniGameTests.Actions,
                [start + "states.json"] = "{\"mode\": \"Exclusive\", \"initial\": \"anim\", \"states\": {\"anim\": {\"type\": \"state\", \"onEnter\": \"wait\"}}}",
                ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
            });
            host.Game.Render();
            var (plugin, _) = Started(host, server, 40);
            var scene = (Evtero.Scene.V2.SceneObject)plugin.Scene;
            Assert.NotNull(scene.FindById<Evtero.Scene.V2.SceneObject>("start_title"));
            var watch = System.Diagnostics.Stopwatch.StartNew();
            host.RunUntil(() => scene.FindById<Evtero.Scene.V2.SceneObject>("start_title") == null, "the start popup goes");
            Assert.True(watch.ElapsedMilliseconds >= 900);
            Assert.False(plugin.Footer.SlotFooter.SpinButton.Disabled);
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        /// <summary>A V2 popup's scene of these objects (type and id each).</summary>
        private static string Popup(params string[] objects) => "{\"root\": {\"type\": \"scene\", \"children\": ["
            + string.Join(", ", objects.Select(o => o.Split(' ')).Select(o => $"{{\"type\": \"{o[0]}\", \"properties\": {{\"Id\": \"{o[1]}\"}}}}")) + "]}}";

        /// <summary>
        /// The video slot's packages (the games' common one, the machine's common and own ones), with more of the
        /// machine's own and common files where a test adds them (an own file it gives none left out).
        /// </summary>
        internal static void WritePackages(MiniGameHost host, GameServer server, int machine, IDictionary<string, string> files = null, IDictionary<string, string> common = null,
            IEnumerable<string> placeholders = null)
        {
            var lines = server.Configuration(machine).Lines.Count;
            // The video slot draws an icon a pay table item, by the icon's id from 0: the stand-in's pay table starts there.
            server.Configuration(machine).Prizes[0] = new int[5];
            host.WritePackage("game", new Dictionary<string, string>());
            // The reels engine's configs: the default one in the games' common package, the machine's strips in its own.
            host.WritePackage("game_common", new Dictionary<string, string> { ["slot/nre/default_config.json"] = "{}" });
            host.WritePackage($"game{machine}_common", new Dictionary<string, string>(common ?? new Dictionary<string, string>())
            {
                ["slot/game_config.json"] = new JObject { ["staticConfig"] = new JObject
                {
                    ["reels"] = JArray.FromObject(server.Configuration(machine).Reels), ["reelsHeight"] = new JArray(3, 3, 3, 3, 3)
                }, ["stopConfig"] = new JObject() }.ToString()
            });
            var own = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "",
                ["Footer/sceneFooter.object"] = "text win_text\ntext total_bet_text\ntext freespins_text\ntext info_text\ncontrol win_holder\ncontrol freespin_holder\n"
                    + "control collectibles_holder\ncontrol upgrade_btn_info_tooltip_holder\nbutton spin_button\nbutton stop_button\n"
                    + "button increase_button\nbutton decrease_button\ncontrol auto_spin_panel\nbutton auto_spin_3 @auto_spin_panel",
                // The V1 scene: its background first, the container, a placeholder a cell (slot{row}{reel}) and a button a line.
                ["slot/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {"
                    + "\"bg.sprite\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 800, \"h\": 600}}, "
                    + "\"container\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 1024, \"h\": 768}}, "
                    + string.Join(", ", Enumerable.Range(1, 3).SelectMany(row => Enumerable.Range(1, 5).Select(reel =>
                        $"\"slot{row}{reel}.placeholder\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}, "
                        + $"\"position\": {{\"x\": {reel * 100}, \"y\": {row * 100}}}}}")))
                    + string.Concat(Enumerable.Range(1, lines).Select(line =>
                        $", \"linebtn{line}.button\": {{\"type\": \"button\", \"parent\": \"root\", \"size\": {{\"w\": 20, \"h\": 20}}}}"
                        // (and its ends either side of the reels, between which a slot with no precalculated lines routes it)
                        + string.Concat(new[] { ("begin", 70), ("end", 610) }.Select(end => $", \"line{end.Item1}{line}.placeholder\": {{\"type\": \"placeholder\", "
                            + $"\"parent\": \"root\", \"size\": {{\"w\": 20, \"h\": 14}}, \"position\": {{\"x\": {end.Item2}, \"y\": {85 + line * 15}}}}}"))))
                    // (and the machine's own placeholders where a test names them, hidden until it shows them)
                    + string.Concat((placeholders ?? Enumerable.Empty<string>()).Select(id => $", \"{id}\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"visible\": false, \"size\": {{\"w\": 800, \"h\": 600}}}}"))
                    + "}}",
                ["slot/slot.json"] = "{\"lineWidth\": 6}",
                ["slot/icons.json"] = "{\"offsets\": []}",
                // The lines as the plug-in draws them, straight across the reels.
                ["slot/calculated_lines.json"] = "{\"lines\": [" + string.Join(", ", Enumerable.Range(1, lines).Select(line =>
                    $"{{\"number\": {line}, \"color\": \"ffffffff\", \"refractions\": [{{\"x\": 100, \"y\": {line * 10}}}, {{\"x\": 600, \"y\": {line * 10}}}]}}")) + "]}",
            };
            foreach (var file in files ?? new Dictionary<string, string>())
            {
                if (file.Value == null)
                    own.Remove(file.Key);
                else
                    own[file.Key] = file.Value;
            }
            host.WritePackage(machine, own);
        }

        /// <summary>The plug-in made as the plugin screen makes it: its loading screen, then its scenes and start answer.</summary>
        private static void Make(MiniGameHost host, VideoSlotPlugin plugin, EventAggregator events)
        {
            plugin.CreateLoadingScreen();
            host.Load(() => plugin.CreateAsync(new ContainerNode(host.Game), new Size(0, 0), new PluginFeatures { IsAutoSpinEnabled = true }, CancellationToken.None, host.Requests, null, events), "the plug-in is made");
        }

        /// <summary>The plug-in's scene put on the game, initialized, as the plugin screen holds it.</summary>
        private static void OnScreen(MiniGameHost host, VideoSlotPlugin plugin) => host.OnGameThread(() =>
        {
            host.Game.AddChild((Evtero.Scene.V2.SceneObject)plugin.Scene);
            ((Evtero.Scene.V2.SceneObject)plugin.Scene).Initialize();
        });

        /// <summary>The app's game reads the older scene form (V2) as a machine opens: the lobby's plug-ins' factory registers it.</summary>
        private static void ReadsV2Scenes(MiniGameHost host)
        {
            host.Game.MediaProviders.AddProvider(typeof(Evtero.Media.ISceneV2ResourceProvider), new Evtero.Media.SceneV2ResourceProvider());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneObjectReader());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.ActionsResourceReader());
            Evtero.Content.ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.StateMachineResourceReader());
        }

        /// <summary>The game thread's dispatcher, as the program's: what it is handed runs in the game thread's loop.</summary>
        internal sealed class Host : IDispatcher
        {
            private readonly Game _game;

            public Host(Game game) => _game = game;

            public Task ToGameThreadAsync(Action action) => MiniGameHost.ToGameThreadAsync(_game, action);
        }

        /// <summary>A node that counts its updates.</summary>
        private sealed class UpdateProbe : ContainerNode
        {
            public int Updates;

            public UpdateProbe(Game game) : base(game)
            {
            }

            public override void Update(GameTime time, Evtero.Models.TransformModel transformModel, Evtero.Models.AbstractModel[] customModels)
            {
                Updates++;
                base.Update(time, transformModel, customModels);
            }
        }

        internal sealed class Settings : Slots.Common.DeviceInfo.IKeyValueStorage
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public bool Contains(string key) => _values.ContainsKey(key);

            public void Put<T>(string key, T value) => _values[key] = value;

            public T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        }
    }
}
