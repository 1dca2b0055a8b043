/*
 * Stores each session as one text file under a root path and serializes it with an injected
 * IDtoFormatter. Subclasses supply stream creation, stream opening, the existence check and
 * deletion, so the base only builds paths and moves text. Save names the file by session.PathKey,
 * while load and remove take an appId, so a session round-trips only when its PathKey equals the
 * appId used to load it. Every operation catches all exceptions and logs them, then returns
 * quietly or returns null, so callers never see I/O or format failures.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Telrania.Serialization;
using XLog;

namespace Browser.Ng
{
  public abstract class SessionStorageBase<TSession> : ISessionStorage<TSession>
    where TSession : class, ISession
  {
    /// <summary>
    /// The field is static, so each closed generic type gets its own logger, but all share the name
    /// "SessionStorageBase" because nameof drops type arguments.
    /// </summary>
    private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SessionStorageBase<TSession>));

    private readonly IDtoFormatter _formatter;
    private readonly string        _storagePath;

    protected SessionStorageBase(string storagePath, IDtoFormatter formatter)
    {
      _storagePath = storagePath;
      _formatter   = formatter;
    }

    #region ISessionStorage members

    public void Save(TSession session)
    {
      try
      {
        // Disposing the writer before the stream flushes the buffered text into the stream before
        // it closes.
        using (var stream = CreateFileStream(GetSessionPath(session.PathKey)))
        using (var writer = new StreamWriter(stream))
        {
          var sessionData = _formatter.Serialize(session);

          writer.Write(sessionData);
        }
      }
      catch (Exception exception)
      {
        // Swallowing the error means a caller cannot tell a failed save from a successful one.
        Log.Error("Session saving failed: " + exception, null);
      }
    }

    public async Task SaveAsync(TSession session)
    {
      try
      {
        using (var stream = CreateFileStream(GetSessionPath(session.PathKey)))
        using (var writer = new StreamWriter(stream))
        {
          var sessionData = _formatter.Serialize(session);

          await writer.WriteAsync(sessionData);
        }
      }
      catch (Exception exception)
      {
        Log.Error("Session saving failed: " + exception, null);
      }
    }

    public TSession TryLoad(string appId)
    {
      try
      {
        var path = GetSessionPath(appId);

        // A missing file returns null without logging, unlike read or parse failures, which log
        // before returning null.
        if (!SessionExists(path))
          return null;

        using (var stream = OpenFileStream(path))
        using (var reader = new StreamReader(stream))
        {
          string sessionData = reader.ReadToEnd();

          return _formatter.Deserialize<TSession>(sessionData);
        }
      }
      catch (Exception exception)
      {
        Log.Error("Session loading failed: " + exception, null);
        return null;
      }
    }

    public async Task<TSession> TryLoadAsync(string appId)
    {
      try
      {
        var path = GetSessionPath(appId);

        if (!SessionExists(path))
          return null;

        using (var stream = OpenFileStream(path))
        using (var reader = new StreamReader(stream))
        {
          var sessionData = await reader.ReadToEndAsync();

          return _formatter.Deserialize<TSession>(sessionData);
        }
      }
      catch (Exception exception)
      {
        Log.Error("Session loading failed: " + exception, null);
        return null;
      }
    }

    public void Remove(string appId)
    {
      try
      {
        var path = GetSessionPath(appId);

        if (SessionExists(path))
          RemoveSession(path);
      }
      catch (Exception exception)
      {
        Log.Error("Session removal failed: " + exception, null);
      }
    }

    /// <summary>
    /// The task is already complete on return, because the removal runs synchronously on the
    /// caller's thread.
    /// </summary>
    public Task RemoveAsync(string appId)
    {
      Remove(appId);

      return Task.CompletedTask;
    }

    #endregion

    #region Implementation details

    /// <summary>
    /// Each hook receives the full combined path rather than the bare appId.
    /// </summary>
    protected abstract Stream CreateFileStream(string path);
    protected abstract Stream OpenFileStream(string path);
    protected abstract bool SessionExists(string path);
    protected abstract void RemoveSession(string path);

    private string GetSessionPath(string appId)
    {
      // For example, storagePath "sessions" with appId "app1" gives "sessions/app1" on a '/'
      // separator system. A null appId throws here, and the calling method's catch handles it.
      return Path.Combine(_storagePath, appId);
    }

    #endregion
  }
}
