// Stand-in for Android.Util.Log: logcat is the host's standard error, one "E/tag: message" line an entry.
namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            var line = "E/" + tag + ": " + msg;
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
