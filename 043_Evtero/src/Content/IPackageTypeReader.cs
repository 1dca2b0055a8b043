/*
 * Declares readers that build an object from a ResourceInfo within a Package using a
 * PackageContentManager, plus a per-type registry of such readers. Each async form defaults to the
 * synchronous read.
 */
using System.Threading.Tasks;
using Evtero.Resource.Package;

namespace Evtero.Content
{
    public interface IPackageTypeReader
    {
        object ReadObject(ResourceInfo info, Package package, PackageContentManager manager);
        /// <summary>
        /// A reader that only reads synchronously gives that read, on the caller's thread.
        /// </summary>
        Task<object> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager) => Task.FromResult(ReadObject(info, package, manager));
    }

    public interface IPackageTypeReader<T>: IPackageTypeReader
    {
        T ReadType(ResourceInfo info, Package package, PackageContentManager manager);
        /// <summary>
        /// As in the non-generic default, ReadType runs on the calling thread before any task
        /// exists, so its exceptions are thrown directly.
        /// </summary>
        Task<T> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager) => Task.FromResult(ReadType(info, package, manager));
    }

    public interface IPackageTypeReaderManager
    {
        IPackageTypeReader GetReader(System.Type t);
        IPackageTypeReader<T> GetReader<T>();
        void AddReader<T>(IPackageTypeReader<T> reader);
        void AddReader(System.Type t, IPackageTypeReader reader);
    }
}
