// The stand-in servers together, as the program's start and the tests run them: each on
// 127.0.0.1 (from the first port given on, one port each, or free ports for 0), and the config
// server's dynamic config pointing the program at them.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class StandInServers : IAsyncDisposable
    {
        public const string Stage = "local";

        public UserServiceServer UserService { get; private set; }
        public ElleZoServer ElleZo { get; private set; }
        public MessagingServer Messaging { get; private set; }
        public EventStreamingServer EventStreaming { get; private set; }
        public RemoteResourcesServer RemoteResources { get; private set; }
        public GameServer Game { get; private set; }
        public PaymentsServer Payments { get; private set; }
        public ConfigServer Config { get; private set; }

        /// <summary>The dynamic config's address, for the program's start.</summary>
        public string ConfigUrl => Config.ConfigUrl(Stage);

        /// <summary>
        /// Starts them all; the resources server serves the files under resourcesRoot, the game server
        /// offers the machines of machineIds.
        /// </summary>
        public static async Task<StandInServers> StartAsync(int firstPort, string resourcesRoot, params int[] machineIds)
        {
            int Port(int n) => firstPort == 0 ? 0 : firstPort + n;
            var servers = new StandInServers();
            try
            {
                servers.ElleZo = await ElleZoServer.StartAsync(Port(1));
                servers.UserService = await UserServiceServer.StartAsync(Port(0), servers.ElleZo.AccountOf);
                servers.Messaging = await MessagingServer.StartAsync(Port(2));
                servers.EventStreaming = await EventStreamingServer.StartAsync(Port(3));
                servers.RemoteResources = await RemoteResourcesServer.StartAsync(Port(4), resourcesRoot);
                servers.Game = await GameServer.StartAsync(Port(5), machineIds);
                servers.Payments = await PaymentsServer.StartAsync(Port(6));
                servers.Config = await ConfigServer.StartAsync(Port(7), servers.DynamicConfig());
                return servers;
            }
            catch
            {
                await servers.DisposeAsync();
                throw;
            }
        }

        private JObject DynamicConfig()
        {
            const string Seconds10 = "00:10.000";
            return new JObject
            {
                ["servers"] = new JObject
                {
                    ["user_service_url"] = UserService.Url,
                    ["resources_base_url"] = RemoteResources.FilesUrl,
                    ["base_path"] = RemoteResources.FilesUrl,
                    ["messaging_url"] = Messaging.MatchingUrl,
                    ["event_streaming_config_url"] = EventStreaming.ConfigUrl,
                    ["remote_resources_url"] = RemoteResources.BundlesUrl,
                    ["game_server_url"] = Game.Url,
                    ["payments_gateway_url"] = Payments.Url
                },
                ["ellezo"] = new JObject
                {
                    ["base_url"] = ElleZo.Url + "/widget",
                    ["custom_page_url"] = ElleZo.Url + "/page",
                    ["refresh_token_url"] = ElleZo.Url + "/token",
                    ["client_id"] = "slots-android",
                    ["language"] = "en",
                    ["refresh_on_each_silent_authentication"] = false
                },
                ["websockets"] = new JObject
                {
                    ["connect_timeout"] = Seconds10, ["send_timeout"] = Seconds10, ["disconnect_timeout"] = Seconds10,
                    ["ping_interval"] = "00:30.000", ["ping_timeout"] = Seconds10, ["unanswered_ping_timeout"] = "01:00.000",
                    ["answer_pings"] = true, ["graceful_close"] = true
                },
                ["download_lobby_icons"] = new JObject { ["icons_path"] = "icons/{0}/{1}.png" },
                ["download_lobby_icons_cids"] = new JObject { ["icons_cid"] = 1 },
                ["telemetry"] = new JObject { ["ram_enabled"] = false },
                ["facebook"] = new JObject
                {
                    ["app_id"] = "local-facebook-app", ["app_namespace"] = "local-namespace", ["api_version"] = "v18.0",
                    ["timeout_seconds"] = 30, ["friends_limit"] = 100, ["client_token"] = "local-client-token", ["enforce_session_checking"] = false
                },
                ["lobby"] = new JObject { ["v2_enabled"] = false },
                ["event_streaming"] = new JObject { ["dispatch_period"] = "00:01.000", ["dispatch_size"] = 20 },
                ["anr"] = new JObject { ["time_to_wait_ms"] = 5000, ["use_daemon_thread"] = true, ["attach_client_logs"] = true, ["attached_client_logs_max_symbols"] = 4000 },
                ["other"] = new JObject
                {
                    ["appboy_sdk_key_fcm"] = "local-appboy-key", ["appboy_sender_id"] = "local-sender",
                    ["lorvodor_app_id"] = "local-lorvodor-app", ["soomla_app_key"] = "local-soomla-key", ["perion_enabled"] = true,
                    ["adwords_payment_label_Android"] = "local-payment-label", ["adwords_conversion_id"] = "local-conversion",
                    ["appsflyer_dev_key"] = "local-appsflyer-key"
                }
            };
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var server in new StandInServer[] { Config, Payments, Game, RemoteResources, EventStreaming, Messaging, ElleZo, UserService })
            {
                if (server != null)
                {
                    await server.DisposeAsync();
                }
            }
        }
    }
}
