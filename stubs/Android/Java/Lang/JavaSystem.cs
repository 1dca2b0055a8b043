// Stand-in for java.lang.System's properties: the device's proxy settings are the host's
// (http.proxyHost and http.proxyPort from the http_proxy environment variable, as the system sets
// them from the network's proxy), and a set property is read back.
using System;
using System.Collections.Concurrent;

namespace Java.Lang
{
    public static class JavaSystem
    {
        static readonly ConcurrentDictionary<string, string> properties = Read();

        static ConcurrentDictionary<string, string> Read()
        {
            var found = new ConcurrentDictionary<string, string>();
            var proxy = System.Environment.GetEnvironmentVariable("http_proxy") ?? System.Environment.GetEnvironmentVariable("HTTP_PROXY");
            if (!string.IsNullOrEmpty(proxy) && System.Uri.TryCreate(proxy.Contains("://") ? proxy : "http://" + proxy, UriKind.Absolute, out var uri)) {
                found["http.proxyHost"] = uri.Host;
                found["http.proxyPort"] = uri.Port.ToString();
            }
            return found;
        }

        /// <summary>Loads the app's native library lib{name}.so (from its folder or the system's);
        /// one that the device lacks fails as Java's UnsatisfiedLinkError does.</summary>
        public static void LoadLibrary(string name)
        {
            var file = "lib" + name + ".so";
            if (!System.Runtime.InteropServices.NativeLibrary.TryLoad(System.IO.Path.Combine(AppContext.BaseDirectory, file), out _)
                && !System.Runtime.InteropServices.NativeLibrary.TryLoad(file, out _))
                throw new DllNotFoundException("dlopen failed: library \"" + file + "\" not found");
        }

        public static string GetProperty(string key) => properties.TryGetValue(key, out var value) ? value : null;

        public static string SetProperty(string key, string value)
        {
            properties.TryGetValue(key, out var previous);
            if (value == null)
                properties.TryRemove(key, out _);
            else
                properties[key] = value;
            return previous;
        }
    }
}
