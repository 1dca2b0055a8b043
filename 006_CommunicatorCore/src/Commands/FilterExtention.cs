/*
 * Reports true when filter has every bit of value set, so a zero value always passes.
 */
namespace Communicator.Core.Commands
{
    public static class FilterExtention
    {
        public static bool Is(this IncludeFilter filter, IncludeFilter value)
        {
            return (filter & value) == value;
        }
    }
}
