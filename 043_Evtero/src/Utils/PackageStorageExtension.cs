/*
 * Wraps a named stream from a storage in a PackageSource whose factory builds a BinaryPackage,
 * passing the lazy flag through. A null storage yields null rather than an exception.
 */
using Evtero.Storage;
using Evtero.Resource.Package;

namespace Evtero.Utils
{
	public static class PackageStorageExtension
	{
		public static PackageSource CreateBinaryPackage(this IStorage storage, string packageName, bool lazyPackage)
		{
			if (storage != null)
			{
				return new PackageSource(
					new StorageStreamSource(storage, packageName),
					(s) => new BinaryPackage(s),
					lazyPackage);
			}
			
			return null;
		}
	}
}
