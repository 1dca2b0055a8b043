/*
 * Links one consumer to a shared PackageSource and counts itself as a reference on that source.
 * All package calls lock on the source object, so every reference sharing it is serialized. Each
 * AllocRetainPackage should be paired with ReleasePackage, and FreePackage undoes the retain taken
 * from the source.
 */
using Evtero.Tools;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    public class PackageReference : Disposable
    {
        private readonly PackageSource _packageSource;
        private Package _package;

        public PackageReference(PackageSource packageSource)
        {
            packageSource.AddReference();
            _packageSource = packageSource;
        }

        public Package AllocRetainPackage()
        {
            lock (_packageSource)
            {
                // Asks the source again when nothing is cached or the cached package was disposed.
                if(_package == null || _package.IsDisposed)
                {
                    _package = _packageSource.RetainPackage();
                }
                // Each caller adds its own reference on top of the source's retain, and
                // ReleasePackage undoes it.
                _package.AddReference();
                return _package;
            }
        }

        public void ReleasePackage(Package package)
        {
            lock (_packageSource)
            {
                package.Release();
            }
        }

        public void FreePackage()
        {
            lock (_packageSource)
            {
                if(_package != null)
                {
                    _packageSource.ReleasePackage();
                    _package = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _packageSource.Release();
            }
        }
    }
}
