using System;
using System.IO;
using System.Reflection;

namespace Evtero.Utils
{
    /// <summary>
    /// Opens the resources embedded in an assembly under a folder prefix ("ShaderSource.GLSL")
    /// by their file names; null for a name that is not there.
    /// </summary>
    public class EmbeddedResource : IStreamNameSource
    {
        private readonly Assembly _assembly;
        private readonly string _prefix;

        private EmbeddedResource(Assembly assembly, string prefix)
        {
            _assembly = assembly;
            _prefix = prefix;
        }

        public static EmbeddedResource CreateAssemblyResource(Assembly assembly, string prefix)
        {
            return new EmbeddedResource(assembly, prefix);
        }

        public Stream OpenStream(string name)
        {
            string resourceName = _prefix + "." + name;
            Stream stream = _assembly.GetManifestResourceStream(resourceName);
            if (stream != null)
                return stream;
            // The build may put the assembly's root namespace in front of the folder names.
            foreach (string candidate in _assembly.GetManifestResourceNames())
            {
                if (candidate.EndsWith("." + resourceName, StringComparison.Ordinal))
                    return _assembly.GetManifestResourceStream(candidate);
            }
            return null;
        }
    }
}
