// Stands in for the XLog logging library: turns an entry's category number into its name.
namespace XLog.Categories
{
    public interface ICategoryFormatter
    {
        string GetString(long category);
    }
}
