/*
 * Contract for setting a badge count for a given component, reporting success asynchronously.
 */
using Android.Content;
using System.Threading.Tasks;

namespace Slots.Android.Common.Badges.Managers
{
    public interface IBadgeManager
    {
        Task<bool> SetBadgeCount(Context context, ComponentName componentName, int badgeCount);
    }
}
