// Stand-in for the resources server that 077's remote-resource downloads and the lobby's icon
// downloads (servers:resources_base_url) read from. It serves the files of the folder it is given:
// GET /files/PATH gives a file (HEAD its size, a Range header a part of it), GET /bundles lists each folder under bundles/ as a bundle (id by
// name order from 1: [{BundleId, Url, FileName, Size}]) and GET /bundles/NAME.zip gives that
// folder zipped (also by HEAD and Range). A path it does not hold is 404.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class RemoteResourcesServer : StandInServer
    {
        private readonly string _root;

        private RemoteResourcesServer(string root)
        {
            _root = Path.GetFullPath(root);
        }

        /// <summary>Serves the files under root.</summary>
        public static async Task<RemoteResourcesServer> StartAsync(int port, string root)
        {
            var server = new RemoteResourcesServer(root);
            await server.ListenAsync(port);
            return server;
        }

        public string FilesUrl => Url + "/files/";
        public string BundlesUrl => Url + "/bundles";

        protected override void Map(WebApplication app)
        {
            var getOrHead = new[] { "GET", "HEAD" };
            app.MapMethods("/files/{**path}", getOrHead, File);
            app.MapGet("/bundles", Bundles);
            app.MapMethods("/bundles/{name}.zip", getOrHead, Bundle);
        }

        private string[] BundleFolders()
        {
            var folder = Path.Combine(_root, "bundles");
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).ToArray() : Array.Empty<string>();
        }

        private Task Bundles(HttpContext context)
        {
            var list = new JObject();
            var folders = BundleFolders();
            for (var i = 0; i < folders.Length; i++)
            {
                var file = Path.GetFileName(folders[i]) + ".zip";
                list[(i + 1).ToString()] = new JArray(new JObject
                {
                    ["BundleId"] = i + 1, ["Url"] = BundlesUrl + "/" + file, ["FileName"] = file, ["Size"] = Zip(folders[i]).Length
                });
            }

            return WriteJson(context.Response, list);
        }

        private IResult Bundle(string name)
        {
            var folder = BundleFolders().FirstOrDefault(f => Path.GetFileName(f) == name);
            return folder == null ? Results.NotFound() : Results.Bytes(Zip(folder), "application/zip", enableRangeProcessing: true);
        }

        private async Task<IResult> File(string path)
        {
            var full = Path.GetFullPath(Path.Combine(_root, path ?? string.Empty));
            return full.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && System.IO.File.Exists(full)
                ? Results.Bytes(await System.IO.File.ReadAllBytesAsync(full), "application/octet-stream", enableRangeProcessing: true)
                : Results.NotFound();
        }

        private static byte[] Zip(string folder)
        {
            var bytes = new MemoryStream();
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
                    entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using var stream = entry.Open();
                    using var source = System.IO.File.OpenRead(file);
                    source.CopyTo(stream);
                }
            }

            return bytes.ToArray();
        }
    }
}
