using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Autofac;
using Evtero.Content;
using Newtonsoft.Json;
using RemoteResources;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Images;
using Slots.Common.Models;
using Slots.Common.RemoteResource.Machines.Model;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.Lobby;
using ZALVETIA.Common.UserInterface.Plugin;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The lobby's screen's parts: the machines' icons (packaged in the lobby's content, or the default icon a
    /// machine's remote picture is downloaded into, its files as the remote resources' repository keeps them in
    /// the remote resources' folder), the plugin screen that hosts a machine, and the lobby's controller over
    /// the lobby's screen it is given.
    /// </summary>
    public class LobbyModule : Module
    {
        private readonly Func<HttpClient> _createHttpClient;
        private readonly string _remoteResourcesDir;

        public LobbyModule(Func<HttpClient> createHttpClient, string remoteResourcesDir)
        {
            _createHttpClient = createHttpClient;
            _remoteResourcesDir = remoteResourcesDir;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GameIconUiControlFactory>().As<IGameIconUiControlFactory>().SingleInstance();
            builder.Register(c => new GameIconLoadingController(new LoadImageHelper(new WebImageLoader(c.Resolve<SlotsGame>())), (DynamicConfig)c.Resolve<IDynamicConfig>()))
                .SingleInstance();
            builder.RegisterType<GameIconRemoteController>().SingleInstance();
            builder.Register(c => new MachineResourceProvider(_createHttpClient, c.Resolve<IDynamicConfig>().GetValueSafe<string>("servers:remote_resources_url")))
                .As<IRemoteResourceProvider<int, RemoteMachineResource>>().SingleInstance();
            builder.Register(c => new RemoteResourceBundleRepository<int, RemoteMachineResource>(
                    c.Resolve<IRemoteResourceProvider<int, RemoteMachineResource>>(),
                    new FileRemoteResourceSettings<int, RemoteMachineResource>(Path.Combine(_remoteResourcesDir, "machines.json"))))
                .SingleInstance();
            // The lobby's sounds (its buttons' click) from the package's assets.
            builder.Register(c => new SoundManager(c.Resolve<SlotsGame>(), new ContentManager(c.Resolve<SlotsGame>()), c.Resolve<UserSettings>())).SingleInstance();
            builder.RegisterType<GameIconFactory>().As<IGameIconFactory>().SingleInstance();
            builder.RegisterType<PluginScreen>().SingleInstance();
            builder.RegisterType<LobbyController>().SingleInstance();
        }

        /// <summary>
        /// The machines' remote files, bundle by machine, as the remote resources server lists them
        /// (servers:remote_resources_url); read once the start initializes it.
        /// </summary>
        private sealed class MachineResourceProvider : RemoteResourceProvider<int, RemoteMachineResource>
        {
            public MachineResourceProvider(Func<HttpClient> createHttpClient, string url)
                : base(createHttpClient, json => JsonConvert.DeserializeObject<Dictionary<int, List<RemoteMachineResource>>>(json) ?? new Dictionary<int, List<RemoteMachineResource>>())
            {
                RemoteResourcesUrl = url;
            }

            public override string RemoteResourcesUrl { get; }
        }
    }
}
