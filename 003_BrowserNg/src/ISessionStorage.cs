/*
 * Contract for persisting sessions, with sync and async forms of save, load by app id, and
 * removal.
 */
using System.Threading.Tasks;

namespace Browser.Ng
{
  public interface ISessionStorage<TSession> where TSession : class, ISession
  {
    void Save(TSession session);

    Task SaveAsync(TSession session);

    TSession TryLoad(string appId);

    Task<TSession> TryLoadAsync(string appId);

    void Remove(string appId);

    Task RemoveAsync(string appId);
  }
}
