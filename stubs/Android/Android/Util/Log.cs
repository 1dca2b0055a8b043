// Stand-in for Android.Util.Log: logcat is the host's console, one "I/tag: message" line on standard output or "E/tag: message" on standard error an entry.
namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            var line = "I/" + tag + ": " + msg;
            System.Console.WriteLine(line);
            return line.Length;
        }

        public static int Error(string tag, string msg)
        {
            var line = "E/" + tag + ": " + msg;
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
