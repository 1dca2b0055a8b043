/*
 * Context helpers that query the package manager. One scans the installed-package list for an
 * exact package name. The other computes SHA-1 digests of a fixed package's signing certificates
 * and Base64-encodes them, yielding one hash per signature.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Java.Security;

namespace Slots.Android
{

    public static class AndroidExtensions
    {
        public static bool HasPackageInstalled(this Context applicationContext, String packageName)
        {

            // Any exception from the package manager is swallowed and reported as not installed.
            try
            {
                IList<PackageInfo> packages = applicationContext.PackageManager.GetInstalledPackages(0);

                if (packages != null && packages.Count > 0)
                {
                    foreach (PackageInfo package in packages)
                    {
                        // String Equals is ordinal and case-sensitive, so names must match
                        // exactly.
                        if (package.PackageName.Equals(packageName))
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }


        /// <summary>
        /// Lazily evaluated: GetPackageInfo runs only when enumeration starts, and the hashes
        /// belong to the fixed package, not to the caller's context.
        /// </summary>
        public static IEnumerable<string> GetKeyHashes(this Context applicationContext)
        {
            var info = applicationContext.PackageManager.GetPackageInfo(
                "com.telrania.lantavexcasino",
                PackageInfoFlags.Signatures);
            foreach (var signature in info.Signatures)
            {
                // A fresh digest per signature keeps each hash independent of the previous one.
                var md = MessageDigest.GetInstance("SHA");
                md.Update(signature.ToByteArray());
                // Default flags wrap output, so each string ends with a newline.
                var keyHash = global::Android.Util.Base64.EncodeToString(md.Digest(), global::Android.Util.Base64Flags.Default);
                yield return keyHash;
            }
        }
    }
}
