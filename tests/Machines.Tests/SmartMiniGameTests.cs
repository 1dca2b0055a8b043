using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Minigame.MiniGame;

namespace Machines.Tests
{
    public class SmartMiniGameTests : CheckedHosts
    {
        // V2 scenes (JSON): objects by type and id; each state of an object's state machine plays a short
        // action on entering and goes to any other state on its id.
        internal const string Actions = "{\"wait\": {\"type\": \"Discrete\", \"property\": \"PositionX\", \"value\": 0, \"duration\": 0.05, \"operation\": \"Set\"}}";

        internal static string Object(string folder, string type, string id, string machine = null) =>
            $"{{\"type\": \"{type}\", \"animation\": \"{folder}actions.json\"" + (machine == null ? "" : $", \"statemachine\": \"{folder}{machine}.json\"") +
            $", \"properties\": {{\"Id\": \"{id}\"}}}}";

        internal static string Scene(params string[] objects) =>
            "{\"root\": {\"type\": \"scene\", \"children\": [" + string.Join(", ", objects) + "]}}";

        internal static string StateMachine(params string[] states) =>
            "{\"mode\": \"Exclusive\", \"initial\": \"idle\", \"states\": {" + string.Join(", ", states.Prepend("idle").Select(s =>
                $"\"{s}\": {{\"type\": \"state\", \"onEnter\": \"wait\", \"transitions\": {{\"idEvent\": [" +
                string.Join(", ", states.Select(t => $"{{\"eventId\": \"{t}\", \"target\": \"{t}\"}}")) + "]}}")) + "}}";

        private const string Round = "bonus/round1/";

        /// <summary>MiniGame18's config in its machine's common package: a round of three items, one pick.</summary>
        internal static readonly Dictionary<string, string> Config = new Dictionary<string, string>
        {
            ["bonus/config.xml"] = "<bonus><round1>" +
                "<item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/><item name=\"PicksAvailable\" value=\"1\"/>" +
                "</round1></bonus>"
        };

        /// <summary>MiniGame18's scenes in its machine's package: its loading screen, the round and the win.</summary>
        internal static Dictionary<string, string> Package() => new Dictionary<string, string>
        {
            // The loading screen's scene (V1): empty.
            ["loading/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}",
            ["bonus/round1/scene.object"] = Scene(Object(Round, "button", "item0", "item"), Object(Round, "button", "item1", "item"), Object(Round, "button", "item2", "item"),
                Object(Round, "sceneObject", "characters", "characters"), Object(Round, "sceneObject", "title", "title")),
            ["bonus/round1/item.json"] = StateMachine("static", "result", "result_key", "dim", "result_key_dim"),
            ["bonus/round1/characters.json"] = StateMachine("item0", "item1", "item2"),
            ["bonus/round1/title.json"] = StateMachine("round", "key", "win", "lose"),
            ["bonus/win/scene.object"] = Scene(Object("bonus/win/", "button", "back.button")),
            ["bonus/round1/actions.json"] = Actions,
            ["bonus/win/actions.json"] = Actions,
        };

        [Theory]
        [InlineData(false)]
        // Its key (the answer's first zIcons, the stand-in's first item) picked: the round ends on it and the next round (round2's
        // scene and config) comes in under its circle, whose pick the server closes.
        [InlineData(true)]
        public void ASmartMiniGameStartsFromTheBonusFindsTheKeyAndReportsItsWinWhenTheServerClosesIt(bool key)
        {
            using var host = new MiniGameHost();
            // (its two rounds, each ending on its title's win, its end state among its global states)
            const string Rounds = "<item name=\"ItemsCount\" value=\"3\"/><item name=\"ItemPattern\" value=\"item{0}\"/><item name=\"PicksAvailable\" value=\"1\"/>"
                + "<GlobalStates stateContainer=\"title\"><state state=\"round\"/><state state=\"win\"/></GlobalStates>";
            host.WritePackage("game18_common", key ? new Dictionary<string, string> { ["bonus/config.xml"] = $"<bonus><round1>{Rounds}</round1><round2>{Rounds}</round2></bonus>" } : Config);
            var package = Package();
            // (its second round's scene, the first's)
            foreach (var file in package.Where(file => file.Key.StartsWith(Round)).ToList())
                package[file.Key.Replace("round1", "round2")] = file.Value.Replace("round1", "round2");
            host.WritePackage(18, package);
            host.OpenBonusAsync(18, picks: key ? 2 : 1).Wait();
            // The V1 and V2 games end on their last state.
            host.Server.Configuration(18).BonusFinishedState = "CLOSED";
            var balance = host.Server.Balance;
            // What the app has done before a bonus opens: the player's settings handed to the sound managers, a frame drawn.
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new Slots.Common.DeviceInfo.UserSettings(new Settings()));
            host.Game.Render();

            var game = new MiniGame18(host.GameService, new MinigameStartParams { SubGameId = 18 }, new VideoSlotPluginTests.Host(host.Game), host.Game, ZALVETIA.Machines.Content.CompositeContentManager.Build(host.Game, "game_common"));
            var closed = 0;
            var reported = new List<double>();
            game.CloseRequest += (s, e) => closed++;
            game.PointsChanged += (s, e) => reported.Add(e.Count);
            game.CreateLoadingScreen();
            host.Load(() => game.CreateAsync(null, default, null, default, host.Requests, null, new EventAggregator()), "the game is made");
            game.Start();

            var scene = (SceneObject)game.Scene;
            if (key)
            {
                var first = scene.FindById<SceneObject>("title");
                var told = false;
                first.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("key").Entered += () => told = true;
                Tap(host, scene, "item0");
                // (the first round's scene, its title told the key, goes as the circle closes on the second's)
                host.RunUntil(() => scene.FindByType<SceneObject>().Count(found => found.Id == "title") == 1 && scene.FindById<SceneObject>("title") != first, "the next round comes in");
                Assert.True(told);
            }
            Tap(host, scene, "item1");
            host.RunUntil(() => scene.FindById<SceneObject>("back.button") != null, "the win is shown");
            Tap(host, scene, "back.button");
            host.RunUntil(() => closed == 1, "the game asks to close");
            game.Stop();

            var won = host.Server.Balance - balance;
            Assert.True(won > 0);
            Assert.Equal(won, game.ResultingWin);
            Assert.Equal(new[] { (double)won }, reported);
            game.Destroy();
        }

        internal sealed class Settings : Slots.Common.DeviceInfo.IKeyValueStorage
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public bool Contains(string key) => _values.ContainsKey(key);

            public void Put<T>(string key, T value) => _values[key] = value;

            public T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        /// <summary>
        /// Taps the object once the game lets it be touched: a press and its release on it, sent into the game's scene
        /// (the blank placeholder gets the touchable area its art gives it in the program), on the game thread as the device's touch is
        /// (the pick's answer goes on there, not beside the game's frames).
        /// </summary>
        internal static void Tap(MiniGameHost host, SceneObject scene, string id)
        {
            SceneObject target = null;
            host.RunUntil(() => (target = scene.FindById<SceneObject>(id)) != null && target.IsTouchable, id + " can be touched");
            target.TouchableArea = new Rectangle(0, 0, 10, 10);
            var at = target.CalculateLocalToWorld(new Vector2D(5, 5));
            var touch = new Touch(TouchDeviceType.Touch, true, 1, new Point((int)at.X, (int)at.Y), 0);
            host.OnGameThread(() =>
            {
                scene.SendEvent(new TouchEvent(touch));
                scene.SendEvent(new UpEvent(touch, touch));
            });
        }
    }
}
