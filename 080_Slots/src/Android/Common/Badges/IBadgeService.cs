/*
 * Contract for raising or clearing the app's badge count.
 */
namespace Slots.Android.Common.Badges
{
    public interface IBadgeService
    {
        void IncrementBadgeCount();

        void ResetBadgeCount();
    }

}
