// Stand-in for java.lang.Runtime and java.lang.Process: a command runs as a process of the host.
using System.Diagnostics;

namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        /// <summary>The command's words, split at spaces; its output is read from the process's input stream.</summary>
        public Process Exec(string command)
        {
            var words = command.Split(' ', 2);
            var info = new ProcessStartInfo(words[0], words.Length > 1 ? words[1] : string.Empty)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            return new Process(System.Diagnostics.Process.Start(info));
        }
    }

    public class Process : Object
    {
        readonly System.Diagnostics.Process process;

        internal Process(System.Diagnostics.Process process) { this.process = process; }

        public System.IO.Stream InputStream => process.StandardOutput.BaseStream;

        /// <summary>Ends the process where it still runs and lets its handle go.</summary>
        public void Destroy()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }
    }
}
