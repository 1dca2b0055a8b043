// Stands in for the XLog logging library: one line an entry (time, level, tag, category, message), then the exception.
using XLog.Categories;

namespace XLog.Formatters
{
    public sealed class LineFormatter : IFormatter
    {
        private readonly ICategoryFormatter _categoryFormatter;

        public LineFormatter(ICategoryFormatter categoryFormatter = null)
        {
            _categoryFormatter = categoryFormatter;
        }

        public string Format(Entry entry)
        {
            var sb = FixedStringBuilderPool.Get(out int poolIndex);
            try
            {
                sb.Append(entry.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                    .Append(" | ").Append(entry.Level.ToString().ToUpperInvariant())
                    .Append(" | ").Append(entry.Tag);
                if (entry.Category != 0)
                {
                    sb.Append(" | ").Append(_categoryFormatter?.GetString(entry.Category) ?? entry.Category.ToString());
                }

                sb.Append(" | ").Append(entry.Message);
                if (entry.Exception != null)
                {
                    sb.AppendLine().Append(entry.Exception);
                }

                return sb.ToString();
            }
            finally
            {
                FixedStringBuilderPool.Return(poolIndex, sb);
            }
        }
    }
}
