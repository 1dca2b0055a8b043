/*
 * Declares the content contracts: a manager opens streams and loads objects by name, by type or by
 * ResourceInfo, each in synchronous and Task form. Type readers build objects from a
 * TypeReaderContext and are registered per type in a reader manager. The path helpers default to
 * System.IO.Path.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public interface IContentManager: IDisposable
    {
        object Tag { get; set; }
        /// <summary>
        /// Paths inside the content; a manager that names its assets otherwise overrides them.
        /// </summary>
        string CombinePath(string path1, string path2) => Path.Combine(path1, path2);
        string GetDirectoryName(string path) => Path.GetDirectoryName(path);
        string GetFileName(string path) => Path.GetFileName(path);
        Stream OpenStream(string name);
        Task<Stream> OpenStreamAsync(string name);
        T Load<T>(string name) where T : class;
        Task<T> LoadAsync<T>(string name) where T : class;
        object Load(Type type, string name);
        Task<object> LoadAsync(Type type, string name);
        T Load<T>(ResourceInfo resourceInfo) where T : class;
        Task<T> LoadAsync<T>(ResourceInfo resourceInfo) where T : class;
        object Load(ResourceInfo resourceInfo);
        Task<object> LoadAsync(ResourceInfo resourceInfo);
        void UnLoad();
    }

    public interface IContentTypeReader
    {
        /// <summary>
        /// IContentTypeReader&lt;T&gt; implementers must still supply this method, since it has no
        /// default body.
        /// </summary>
        object ReadObject(TypeReaderContext context, object instance);
        /// <summary>
        /// A reader that only reads synchronously gives that read, on the caller's thread.
        /// </summary>
        Task<object> ReadObjectAsync(TypeReaderContext context, object instance) => Task.FromResult(ReadObject(context, instance));
    }

    public interface IContentTypeReader<T>: IContentTypeReader
    {
        T ReadType(TypeReaderContext context, object instance);
        /// <summary>
        /// The default calls ReadType before building the task, so a throwing ReadType throws from
        /// this call itself rather than returning a faulted task.
        /// </summary>
        Task<T> ReadTypeAsync(TypeReaderContext context, object instance) => Task.FromResult(ReadType(context, instance));
    }
    
    public interface IContentTypeReaderManager
    {
        IContentTypeReader GetReader(Type t);
        IContentTypeReader<T> GetReader<T>();
        void AddReader<T>(IContentTypeReader<T> reader);
        void AddReader(Type t, IContentTypeReader reader);
    }
}
