// Stands in for the XLog logging library: turns an entry into the text a target writes.
namespace XLog.Formatters
{
    public interface IFormatter
    {
        string Format(Entry entry);
    }
}
