/*
 * Opens a stream from the stream source and hands it to the creator delegate, then caches the
 * package it builds. Unless lazy is set, the package is built in the constructor. RetainPackage
 * rebuilds the package when the cache is empty or disposed, and adds one reference per call.
 * ReleasePackage drops one reference and clears the cache if that left the package disposed.
 */
using System;
using System.IO;

using Evtero.Tools;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    public class PackageSource : Disposable
    {
        private readonly IStreamSource _streamSource;
        private readonly Func<Stream, Package> _creator;
        private Package _package;

        public PackageSource(IStreamSource streamSource, Func<Stream, Package> creator, bool lazy)
        {
            _streamSource = streamSource;
            _creator = creator;
            if(!lazy)
            {
                _package = CreatePackage();
            }
        }

        public Package RetainPackage()
        {
            if(_package == null || _package.IsDisposed)
            {
                _package = CreatePackage();
            }
            _package.AddReference();
            return _package;
        }

        private Package CreatePackage()
        {
            Stream stream = _streamSource.OpenStream();
            try
            {
                return _creator(stream);
            }
            catch
            {
                // Only a failing creator leaves the stream to be disposed here; on success this
                // method does not dispose it.
                stream.Dispose();
                throw;
            }
        }

        public void ReleasePackage()
        {
            if(_package != null)
            {
                _package.Release();
                if(_package.IsDisposed)
                {
                    _package = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _package?.Dispose();
                _streamSource.Dispose();
            }
        }
    }
}
