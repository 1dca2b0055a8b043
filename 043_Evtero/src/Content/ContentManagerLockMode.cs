/*
 * Enum with two lock modes, pessimistic and optimistic, for content managers.
 */
namespace Evtero.Content
{
    public enum ContentManagerLockMode
    {
        Pessimistic,
        Optimistic
    }
}
