/*
 * A generic reader that returns whatever the package itself deserializes for a name as T, with no
 * further building. The asynchronous variant runs the same synchronous read on the thread pool.
 */
using System.Threading.Tasks;
using Evtero.Resource.Package;

namespace Evtero.Content;

/// <summary>
/// T is restricted to reference types.
/// </summary>
public class PackageTypeReader<T> : IPackageTypeReader<T> where T : class
{
    public T ReadType(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return package.ReadResource<T>(info.Name);
    }

    public Task<T> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        // Runs on another thread while PackageContentManager keeps the package retained across its
        // await.
        return Task.Run(() =>
        {
            return ReadType(info, package, manager);
        });
    }

    /// <summary>
    /// Virtual, unlike the async counterpart, so an override changes only the synchronous path.
    /// </summary>
    public virtual object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return ReadType(info, package, manager);
    }

    public async Task<object> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return await ReadTypeAsync(info, package, manager);
    }
}
