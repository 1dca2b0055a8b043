/*
 * An immutable package name paired with an optional config folder; an empty ConfigPath makes the
 * sound manager read sounds.xml from the package root.
 */
using Evtero.Storage;
using System;

namespace ZALVETIA.Machines.Sound
{
    public sealed class PackageInfo
    {
        public PackageInfo(String packageName, String configPath = "")
        {
            ConfigPath = configPath;
            PackageName = packageName;
        }

        public String PackageName { get; private set; }

        public String ConfigPath { get; private set; }
    }
}
