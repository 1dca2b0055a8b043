// Stand-in for the server that gives the client its dynamic config (the "section:key" values that
// Slots.Common.Config.DynamicConfig reads): GET /config/STAGE answers the config, whose server
// addresses point at the other stand-ins on this machine, so that no run calls an address the
// code names; GET /pages/NAME is the plain page that the config's about and link addresses open.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class ConfigServer : StandInServer
    {
        private readonly JObject _config;

        private ConfigServer(JObject config)
        {
            _config = config;
        }

        /// <summary>Serves the config; the about pages' addresses are filled in with this server's.</summary>
        public static async Task<ConfigServer> StartAsync(int port, JObject config)
        {
            var server = new ConfigServer(config);
            await server.ListenAsync(port);
            config["about"] = new JObject
            {
                ["website_name"] = "127.0.0.1",
                ["website_url"] = server.Url + "/pages/website",
                ["terms_url"] = server.Url + "/pages/terms",
                ["privacy_policy_url"] = server.Url + "/pages/privacy"
            };
            return server;
        }

        public string ConfigUrl(string stage) => Url + "/config/" + stage;

        protected override void Map(WebApplication app)
        {
            app.MapGet("/config/{stage}", (HttpContext context) => WriteJson(context.Response, _config));
            app.MapGet("/pages/{name}", (string name) => Results.Content("<html><body>" + name + "</body></html>", "text/html"));
        }
    }
}
