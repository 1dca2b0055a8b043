/*
 * A stored session exposes PathKey, which SessionStorageBase uses as its file name when saving.
 */
namespace Browser.Ng
{
  public interface ISession
  {
    string PathKey { get; }
  }
}
