// Stands in for the XLog logging library: where formatted entries go.
using XLog.Formatters;

namespace XLog
{
    public abstract class Target
    {
        protected Target(IFormatter formatter = null)
        {
            Formatter = formatter ?? new LineFormatter();
        }

        protected IFormatter Formatter { get; }

        public void Write(Entry entry)
        {
            Write(Formatter.Format(entry));
        }

        protected abstract void Write(string line);

        public virtual void Flush()
        {
        }
    }
}
