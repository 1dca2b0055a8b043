// Stands in for the XLog logging library: keeps the newest formatted lines in memory, up to a number of characters.
using System;
using System.Text;
using XLog.Formatters;

namespace XLog.NET.Targets
{
    public sealed class InMemoryBufferTarget : Target
    {
        private readonly int _maxChars;
        private readonly StringBuilder _buffer = new StringBuilder();

        public InMemoryBufferTarget(int maxChars, IFormatter formatter = null) : base(formatter)
        {
            _maxChars = maxChars;
        }

        protected override void Write(string line)
        {
            lock (_buffer)
            {
                _buffer.Append(line).Append(Environment.NewLine);
                if (_buffer.Length > _maxChars)
                {
                    _buffer.Remove(0, _buffer.Length - _maxChars);
                }
            }
        }

        public string GetContents()
        {
            lock (_buffer)
            {
                return _buffer.ToString();
            }
        }
    }
}
