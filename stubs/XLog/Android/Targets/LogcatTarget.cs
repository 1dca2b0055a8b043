// Stands in for the XLog logging library: its Android logcat target; on the stand-in host logcat is standard output.
using System;
using XLog.Formatters;

namespace XLog.Android.Targets
{
    public sealed class LogcatTarget : Target
    {
        private readonly string _tag;

        public LogcatTarget(IFormatter formatter, string tag) : base(formatter)
        {
            _tag = tag;
        }

        protected override void Write(string line)
        {
            Console.Out.WriteLine(_tag + ": " + line);
        }
    }
}
