using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ContentSystem;
using Evtero.Content;
using Evtero.Storage;
using Evtero;
using Evtero.Layouts.Segments;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteResources;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Config;
using Slots.Common.Events;
using Slots.Common.Images;
using Slots.Common.Machines;
using Slots.Common.Models;
using Slots.Common.RemoteResource.Machines.Model;
using Slots.Common.Screen;
using Xunit;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UI.UserInterface.LobbyCustomization;
using ZALVETIA.Common.UI.UserInterface.LobbyCustomization.ScrollArea;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UserInterface.Lobby;
using ZALVETIA.Common.UserInterface.Plugin;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class GameIconTests
    {
        /// <summary>
        /// Four machines. 101 is featured, 102 is new with asset 5002 and level 12, 103 is
        /// upcoming, and 104 is under maintenance and VIP-enabled.
        /// </summary>
        private const string GamesInfoJson = @"{ ""gameType"": { ""gameSubTypes"": [
            { ""gameSubTypeId"": 101, ""levelTypeId"": 1, ""featureGame"": true },
            { ""gameSubTypeId"": 102, ""assetId"": 5002, ""levelTypeId"": 12, ""newGame"": true },
            { ""gameSubTypeId"": 103, ""levelTypeId"": 1, ""upcomming"": true },
            { ""gameSubTypeId"": 104, ""levelTypeId"": 3, ""maintenanceMode"": true, ""vipEnabled"": true } ] } }";

        /// <summary>
        /// The game's packaged content as the program's control factories read it: blank placeholder
        /// scenes with the nodes the icons look up, in the folders their scene resources name; the
        /// game's packaged icons are those of the machines named.
        /// </summary>
        internal class PackagedScenes : IContentBuilder, IDispatcher
        {
            /// <summary>
            /// The game that creates every node this class builds.
            /// </summary>
            private readonly Game _game;
            /// <summary>
            /// Ids of the machines whose own icon scenes exist in the package.
            /// </summary>
            private readonly int[] _packaged;
            /// <summary>
            /// The full path of every load requested, in order, including those that returned null.
            /// </summary>
            public readonly List<string> Loaded = new List<string>();

            /// <summary>
            /// Takes the ids to treat as packaged; any other machine icon path gets a null scene.
            /// </summary>
            public PackagedScenes(Game game, params int[] packaged)
            {
                _game = game;
                _packaged = packaged;
            }

            /// <summary>
            /// Returns the icon button scene for the generic icon and for packaged ids, the overlay
            /// scene for sceneIcon.object, and null for anything else. For example, with packaged
            /// ids 101 and 104, "Lobby/GameIcons/Normal/icon101.object" gets a button scene and
            /// ".../icon102.object" gets null.
            /// </summary>
            protected virtual AbstractNode Scene(string name)
            {
                if (name == "Lobby/GameIcons/Normal/icon.object" || _packaged.Any(id => name == $"Lobby/GameIcons/Normal/icon{id}.object"))
                {
                    return Node(new ButtonNode(_game), "Button", Node(new ContainerNode(_game), "DefaultSpr"),
                        Node(new ContainerNode(_game), "IconSpr"), WithStates(Node(new ControlNode(_game), "Loader"), "show", "hide"));
                }
                if (name != "Lobby/GameIcons/sceneIcon.object")
                {
                    return null;
                }
                // The overlay nodes the icon shows or hides by id.
                var overlays = new[] { "New", "Featured", "Elite", "Maintenance", "PayToUnlock", "Comingsoon", "DownloadIcon", "Lock", "Golden" };
                return Node(new ContainerNode(_game), "root",
                    overlays.Select(o => (AbstractNode)Node(new ContainerNode(_game), o)).Concat(new AbstractNode[]
                    {
                        Node(new ContainerNode(_game), "ButtonHolder"), Node(new ContainerNode(_game), "ProgressHolder"),
                        Node(new BitmapTextNode(_game, null), "LockLevelText"),
                        Node(new ContainerNode(_game), "LockTitle", WithStates(Node(new ControlNode(_game), "item", Node(new BitmapTextNode(_game, null), "LevelText")), "show", "hide")),
                        // The icon's blank frame, 250 wide.
                        new BoneNode(_game) { Id = "Frame", BoundingRect = new Rectangle(0, 0, 250, 300) }
                    }).ToArray());
            }

            /// <summary>
            /// A content manager for one folder. It opens no streams, and every load is turned into
            /// a call to Scene with the folder path joined to the resource's name.
            /// </summary>
            private sealed class Folder : AbstractHierarchicContentManager
            {
                private readonly PackagedScenes _scenes;
                private readonly string _path;

                /// <summary>
                /// Passes null to the base constructor.
                /// </summary>
                public Folder(PackagedScenes scenes, string path) : base(null)
                {
                    _scenes = scenes;
                    _path = path;
                }

                /// <summary>
                /// Returns no streams, because ContentLoad is overridden and builds its objects
                /// without reading any file.
                /// </summary>
                protected override Stream OpenContentStream(string name) => null;

                protected override Task<Stream> OpenContentStreamAsync(string name) => Task.FromResult<Stream>(null);

                /// <summary>
                /// Joins the folder path and the resource name with a slash, records the result in
                /// Loaded, then returns the scene built for it, which may be null.
                /// </summary>
                protected override object ContentLoad(ResourceInfo resourceInfo)
                {
                    var name = _path + "/" + resourceInfo.Name;
                    _scenes.Loaded.Add(name);
                    return _scenes.Scene(name);
                }

                /// <summary>
                /// Does the load synchronously and wraps the result in a completed task.
                /// </summary>
                protected override Task<object> ContentLoadAsync(ResourceInfo resourceInfo) => Task.FromResult(ContentLoad(resourceInfo));

                public override void UnLoad()
                {
                }
            }

            /// <summary>
            /// The folder's path is the root path taken relative to the storage root, with its
            /// slashes normalized.
            /// </summary>
            public IHierarchicContentManager Build(IFileStorage storage, string rootPath) =>
                new Folder(this, PathUtils.NormalizeSlashes(PathUtils.GetSubPath(storage.RootDirectory, rootPath)));

            /// <summary>
            /// Zip and binary packages are not supported here, so the hierarchy can only build
            /// plain folders.
            /// </summary>
            public IHierarchicContentManager BuildZip(IFileStorage storage, string rootPath, string zipPath) => null;

            public IHierarchicContentManager BuildBinary(IFileStorage storage, string rootPath, string bipPath) => null;

            /// <summary>
            /// Runs the action inline, the same way the contest test's host does.
            /// </summary>
            public Task ToGameThreadAsync(Action action)
            {
                action();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A machine's files as the remote resources' definition names them, and how much of each
        /// is stored.
        /// </summary>
        private sealed class MachineFiles : IRemoteResourceProvider<int, RemoteMachineResource>, IRemoteResourceSettings<int, RemoteMachineResource>
        {
            /// <summary>
            /// The files each bundle should have, as the remote resources define them.
            /// </summary>
            public readonly List<RemoteMachineResource> Remote = new List<RemoteMachineResource>();
            /// <summary>
            /// Records of the files stored so far. Update appends to this list.
            /// </summary>
            public readonly List<RemoteMachineResource> Stored = new List<RemoteMachineResource>();

            public bool Initialized => true;

            public Task Initialize() => Task.CompletedTask;

            /// <summary>
            /// Hands out clones, so changes a caller makes to the remote entries do not reach the
            /// Remote list.
            /// </summary>
            public List<RemoteMachineResource> GetRemoteResources(int bundleId) => Remote.Where(r => r.BundleId == bundleId).Select(r => r.Clone()).ToList();

            /// <summary>
            /// Returns the stored records themselves, without cloning.
            /// </summary>
            public List<RemoteMachineResource> Get(int bundleId) => Stored.Where(r => r.BundleId == bundleId).ToList();

            public void Update(RemoteMachineResource resource) => Stored.Add(resource);
        }

        /// <summary>
        /// Owns everything the icon tests need and builds it in dependency order: game, packaged
        /// scenes, temporary content folder, content provider, control factory, plugin games,
        /// remote icon loading, and finally the icon factory.
        /// </summary>
        private sealed class Lobby : IDisposable
        {
            public readonly NullPlatform Platform = new NullPlatform(new NullPlatformOptions());
            public readonly SlotsGame Game;
            /// <summary>
            /// Level 5 is the player's level, compared against each machine's levelTypeId.
            /// </summary>
            public readonly PluginsManager Plugins = new PluginsManager { UserLevel = 5 };
            public readonly EventAggregator Events = new EventAggregator();
            public readonly MachineFiles Files = new MachineFiles();
            public readonly PackagedScenes Host;
            public readonly GameIconFactory Icons;
            /// <summary>
            /// A fresh temporary folder for each instance, so tests do not share content on disk.
            /// </summary>
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "lobby-content-" + Guid.NewGuid());
            private readonly FileStorage _storage;
            private readonly ContentProvider _content;

            public Lobby(string gamesInfo = GamesInfoJson, params int[] packaged)
            {
                Game = new SlotsGame(Platform);
                // Runs after the game is built, so it clears any context left on this thread, as
                // in the other tests.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                // A static setting, so it affects every SoundManager in the process.
                SoundManager.DisableClickSound = true;
                // When no ids are given, machines 101 and 104 count as packaged, which matches the
                // games info's default.
                Host = new PackagedScenes(Game, packaged.Length == 0 ? new[] { 101, 104 } : packaged);
                // Creates the folder structure the icon paths point into before the storage opens
                // it.
                Directory.CreateDirectory(Path.Combine(_folder, "Lobby", "GameIcons", "Normal"));
                _storage = new FileStorage(_folder);
                _content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(Host).Build(_storage), null));
                var controls = new GameIconUiControlFactory(_content);
                // Registers the machines from the JSON with the plugins manager before the icon
                // factory is built and reads Plugins.Games.
                Plugins.SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(gamesInfo));
                // The icons_path format takes two placeholders.
                var config = new DynamicConfig(JObject.Parse(@"{ ""servers"": { ""base_path"": ""http://127.0.0.1:1/"" },
                    ""download_lobby_icons"": { ""icons_path"": ""icons/{0}/{1}.png"" } }"), "test");
                var remote = new GameIconRemoteController(controls, new GameIconLoadingController(new LoadImageHelper(new WebImageLoader(Game)), config));
                Icons = new GameIconFactory(Plugins, new SoundManager(Game, null, null), Host,
                    new RemoteResourceBundleRepository<int, RemoteMachineResource>(Files, Files), Events, remote, controls, controls, null);
                // Registers every machine's icon asset id with the factory before any icon is
                // created.
                Icons.AddMachineIconsAssetsIds(Plugins.Games);
            }

            /// <summary>
            /// Releases the icons, the content and the storage before deleting their folder, and
            /// disposes the game before the platform it was created on.
            /// </summary>
            public void Dispose()
            {
                Icons.Dispose();
                _content.Dispose();
                _storage.Dispose();
                Directory.Delete(_folder, true);
                Game.Dispose();
                Platform.Dispose();
            }
        }

        /// <summary>
        /// Reads whether the overlay node with that id is visible in the icon's scene.
        /// </summary>
        private static bool Shows(ILobbyIconUiControl icon, string overlay) => ((UiControl)icon).SceneObject.FindById(overlay).Visible;

        /// <summary>
        /// The lobby screen's blank placeholder scene: the nodes the lobby looks up, its three rows
        /// laid out from left to right.
        /// </summary>
        private static AbstractNode LobbyStructure(Game game)
        {
            ContainerNode Container(string id, params AbstractNode[] children) => Node(new ContainerNode(game), id, children);
            ControlNode Control(string id, params AbstractNode[] children) => Node(new ControlNode(game), id, children);
            // A linear layout row that uses the default collection's strategies at indexes 2 and
            // 1.
            LinearLayoutGroupNode Row(string id) => Node(new LinearLayoutGroupNode(game, StrategyCollection.DefaultStrategyCollection[2], StrategyCollection.DefaultStrategyCollection[1]), id);
            // The holder's id gives the inner row's id. For example, "bottomRightHolder" contains
            // a row named "bottomRightContainer".
            BoundsLayoutElementNode Bottom(string id) => Node(new BoundsLayoutElementNode(game), id, Row(id.Replace("Holder", "Container")));

            return Container("root", Control("BackgroundHolder"),
                Control("centerStates", Control("centerTabStates", Row("HighRollerHolder"), Row("spotlightHolder"), Row("allSlotsHolder")), Container("lobbySound")),
                Bottom("bottomRightHolder"), Bottom("bottomCenterHolder"), Bottom("bottomLeftHolder"),
                WithStates(Control("LobbyBtnStates", Node(new ButtonNode(game), "LobbyBtn")), "empty", "intro", "static", "outro"), Control("scrollStates", Container("allSlotsScrollBarHolder")),
                Row("TopHolder"), Control("sortingStates", Control("overlayStates"), Container("sortByHolder")),
                Container("bonusCenterPopupHolder"), Container("extraFunPopupHolder"));
        }

        [Fact]
        public void TheLobbyShowsTheGamesInfosMachinesWithTheirIconsAndAClickedOneOpensInThePluginScreen()
        {
            using var lobby = new Lobby();
            var screen = new LobbyV2UiControl(LobbyStructure(lobby.Game));
            screen.Initialize();
            // Sets the all-slots row's viewport to 500 wide, two of the 250-wide icon frames.
            screen.InitializeScrollAreas(500);
            var viewed = new List<int>();
            // Records the id of each machine reported as viewed, in the order reported.
            screen.SlotViewed += v => viewed.Add(v.SlotId);
            var scrolled = new List<string>();
            // Records the row and the horizontal offset of each scroll reported.
            screen.OnScroll += (row, offset) => scrolled.Add(row + " " + offset.X);

            // The lobby's controller puts each machine's icon in the all-slots row, a machine holder each.
            var pluginScreen = new PluginScreen(null, lobby.Game);
            var opened = new List<int>();
            // The machine factory records each id it is asked to open, so the test can count
            // openings.
            using var controller = new LobbyController(screen, lobby.Plugins, lobby.Icons, pluginScreen,
                g => { opened.Add(g.gameSubTypeId); return new LobbyTests.Machine(lobby.Game, g.gameSubTypeId); }, lobby.Events);
            controller.ShowMachines();
            // Each holder's id ends in the machine's sub type id after four characters, and the
            // holder contains exactly one lobby icon.
            var icons = screen.AllSlotsHolder.Children.ToDictionary(h => int.Parse(h.Id.Substring(4)),
                h => (ILobbyIconUiControl)h.Children.OfType<BaseLobbyIconUiControl>().Single());

            // 101 and 104 come packaged, 102 is the default icon its picture is downloaded into;
            // 103 has neither.
            Assert.Equal(new[] { 101, 102, 104 }, icons.Keys);
            Assert.Contains("Lobby/GameIcons/Normal/icon101.object", lobby.Host.Loaded);
            Assert.Contains("Lobby/GameIcons/Normal/icon102.object", lobby.Host.Loaded);
            // The generic icon scene was loaded because the request for 102's own icon returned
            // null.
            Assert.Contains("Lobby/GameIcons/Normal/icon.object", lobby.Host.Loaded);
            Assert.All(icons.Values, i => Assert.IsType<LobbyIconUiControl>(i));
            Assert.True(Shows(icons[101], "Featured"));
            Assert.False(Shows(icons[101], "Lock"));
            Assert.True(Shows(icons[102], "New"));
            // 102 needs level 12 and the player is level 5, so its icon is locked and shows 12.
            // 101 needs level 1, so it is not locked.
            Assert.True(Shows(icons[102], "Lock"));
            Assert.Equal("12", ((UiControl)icons[102]).SceneObject.FindById<BitmapTextNode>("LockLevelText").TextRenderer.Text);
            Assert.True(Shows(icons[104], "Maintenance"));
            Assert.True(Shows(icons[104], "Elite"));

            // The row is as wide as its machines; those in its viewport are reported as viewed, the
            // others once they are scrolled into it.
            Assert.Equal(750, screen.AllSlotsScrollArea is LobbyCenterScrollArea area ? area.ContentSize.Width : 0);
            // In a 500-wide viewport, only the first two icons, 101 and 102, are reported as
            // viewed at first.
            Assert.Equal(new[] { 101, 102 }, viewed);
            screen.ScrollTo("allSlotsHolder", 850);
            screen.ScrollTo("allSlotsHolder", 450);
            Assert.Equal(new[] { 101, 102, 104 }, viewed);
            Assert.Equal(new[] { "allSlotsHolder 450" }, scrolled);

            // A click on an unlocked machine opens it in the plugin screen, a locked one stays
            // closed, the lock title shown over it with its level; the plugin screen's back takes the player back to the lobby.
            icons[102].Button.DoClick();
            Assert.Null(controller.OpenedMachine);
            var lockTitle = ((UiControl)icons[102]).FindById<ContainerNode>("LockTitle");
            Assert.True(lockTitle.Visible && Evtero.Ext.CommonNodeExtensions.IsInState(lockTitle.FindById<ControlNode>("item"), "show"));
            Assert.Equal("12", lockTitle.FindById<BitmapTextNode>("LevelText").TextRenderer.Text);
            icons[101].Button.DoClick();
            Assert.Same(controller.OpenedMachine.Scene, pluginScreen.SceneObject.Children.Single());
            Assert.Equal(101, controller.OpenedMachine.SubGameId);
            // OnNavigateBack returns true when the back closes the open machine and clears the
            // plugin screen.
            Assert.True(pluginScreen.OnNavigateBack());
            Assert.Null(controller.OpenedMachine);
            Assert.Empty(pluginScreen.SceneObject.Children);

            // A challenge's mission asks for its machine by a message.
            lobby.Events.SendMessage(new OpenMachineEvent(101, true));
            Assert.Equal(new[] { 101, 101 }, opened);
            Assert.Single(pluginScreen.SceneObject.Children);
        }

        [Fact]
        public void AnUpcomingMachinesIconIsGoldenAndComingSoonWithNoLockThoughLockedAndItsClickOpensNothing()
        {
            // Machine 103 is upcoming and needs level 12 against the player's 5, and here it is
            // treated as packaged.
            using var lobby = new Lobby(@"{ ""gameType"": { ""gameSubTypes"": [ { ""gameSubTypeId"": 103, ""levelTypeId"": 12, ""upcomming"": true } ] } }", 103);
            var screen = new LobbyV2UiControl(LobbyStructure(lobby.Game));
            screen.Initialize();
            screen.InitializeScrollAreas(500);
            using var controller = new LobbyController(screen, lobby.Plugins, lobby.Icons, new PluginScreen(null, lobby.Game),
                g => new LobbyTests.Machine(lobby.Game, g.gameSubTypeId), lobby.Events);
            controller.ShowMachines();
            var icon = (ILobbyIconUiControl)screen.AllSlotsHolder.Children.Single().Children.OfType<BaseLobbyIconUiControl>().Single();

            Assert.True(Shows(icon, "Golden") && Shows(icon, "Comingsoon"));
            // The Lock overlay stays hidden even though the player's level is below 103's required
            // level.
            Assert.False(Shows(icon, "Lock"));
            icon.Button.DoClick();
            Assert.Null(controller.OpenedMachine);
        }

        /// <summary>
        /// The progress bars currently shown on an icon.
        /// </summary>
        private static IReadOnlyList<AbstractNode> Bars(ILobbyIconUiControl icon) =>
            ((UiControl)icon).SceneObject.FindById<ContainerNode>("ProgressHolder").Children.ToList();

        [Fact]
        public void AMachinesDownloadShowsABarOnItsUnlockedIconsFromTheStoredBytesUntilItFinishes()
        {
            using var lobby = new Lobby();
            // Bundle 101 needs two files, 300 and 100 bytes, for 400 in all.
            lobby.Files.Remote.Add(new RemoteMachineResource { BundleId = 101, FileName = "a.zip", Size = 300 });
            lobby.Files.Remote.Add(new RemoteMachineResource { BundleId = 101, FileName = "b.zip", Size = 100 });
            // a.zip is stored under the same size with 100 bytes in, so 100 of the 400 bytes
            // count.
            lobby.Files.Stored.Add(new RemoteMachineResource { BundleId = 101, FileName = "a.zip", Size = 300, Offset = 100 });
            // Stored under another size: the file changed, so none of it counts.
            lobby.Files.Stored.Add(new RemoteMachineResource { BundleId = 101, FileName = "b.zip", Size = 50, Offset = 50 });
            var icon = lobby.Icons.CreateIcon(101, default, false);
            var locked = lobby.Icons.CreateIcon(102, default, false, withBatching: true);

            lobby.Events.SendMessage(new MachineDownloadStartEvent(101, 102));

            // 100 of 400 bytes stored gives a bar scaled to 0.25 before any progress event.
            Assert.Equal(0.25f, Bars(icon).Single().TransformModel.Scale.X, 3);
            // The icon for 102 was created locked and gets no bar.
            Assert.Empty(Bars(locked));
            lobby.Events.SendMessage(new MachineDownloadProgressEvent(101, 0.5));
            Assert.Equal(0.5f, Bars(icon).Single().TransformModel.Scale.X, 3);
            // An icon created while the download is running gets a bar as well.
            var late = lobby.Icons.CreateIcon(101, default, false);
            Assert.Single(Bars(late));

            // Finishing the download removes the bar from every icon of machine 101, including the
            // one created late.
            lobby.Events.SendMessage(new MachineDownloadFinishEvent(101));

            Assert.Empty(Bars(icon));
            Assert.Empty(Bars(late));
        }

        [Fact]
        public void AResetTakesTheDownloadsBarsOffAndTheDownloadBadgeSkipsForceLockedIcons()
        {
            using var lobby = new Lobby();
            // A single 100-byte file with nothing stored, so the download starts from zero.
            lobby.Files.Remote.Add(new RemoteMachineResource { BundleId = 101, FileName = "a.zip", Size = 100 });
            var icon = lobby.Icons.CreateIcon(101, default, false);
            lobby.Events.SendMessage(new MachineDownloadStartEvent(101));
            Assert.Single(Bars(icon));

            // The downloads are reset: their bars go, and a later finish has nothing to take off.
            lobby.Events.SendMessage(new MachineDownloadResetEvent());
            Assert.Empty(Bars(icon));

            // The download badge shows on the machine's icons but a force-locked one, also one
            // created while it shows, until it is hidden.
            lobby.Events.SendMessage(new MachineDownloadShowIconEvent(101));
            // The third argument marks the icon as force-locked. The badge is not shown on it,
            // even though it is created after the show event.
            var forceLocked = lobby.Icons.CreateIcon(101, default, true);
            Assert.True(Shows(icon, "DownloadIcon"));
            Assert.False(Shows(forceLocked, "DownloadIcon"));
            lobby.Events.SendMessage(new MachineDownloadHideIconEvent(101));
            Assert.False(Shows(icon, "DownloadIcon"));
        }
    }
}
