/*
 * Lists the outcomes a load can end with, and the loader contracts: a disposable factory creates
 * disposable loaders, and each loader turns a link string into a stream asynchronously.
 */
using Evtero.Scene.Components.AsyncLoader;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Scene.Components.AsyncLoader
{
    public enum LoadingResultStatus
    {
        Loaded,
        Canceled,
        StreamError,
        StreamNullOrNotReadable,
        StreamEmpty,
        CannotCreateResult
    }

    public interface IAsyncLoader : IDisposable
    {
        Task<Stream> LoadAsync(string link);
    }

    public interface IAsyncLoaderFactory : IDisposable
    {
        IAsyncLoader Create();
    }
}
