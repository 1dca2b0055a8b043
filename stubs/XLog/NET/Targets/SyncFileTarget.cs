// Stands in for the XLog logging library: writes formatted lines to a file on the calling thread.
using System;
using System.IO;
using System.Text;
using XLog.Formatters;

namespace XLog.NET.Targets
{
    public sealed class SyncFileTarget : Target
    {
        private readonly string _path;
        private readonly StreamWriter _writer;

        /// <param name="autoFlush">When false, lines are buffered until <see cref="Flush"/>.</param>
        public SyncFileTarget(IFormatter formatter, string path, bool autoFlush) : base(formatter)
        {
            _path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = autoFlush };
        }

        protected override void Write(string line)
        {
            lock (_writer)
            {
                _writer.WriteLine(line);
            }
        }

        public override void Flush()
        {
            lock (_writer)
            {
                _writer.Flush();
            }
        }

        /// <summary>
        /// The newest log files, newest first, each cut to its last maxBytes bytes. This target
        /// keeps one file, so at most one is returned.
        /// </summary>
        public byte[][] GetLastLogs(int count, long maxBytes)
        {
            if (count < 1)
            {
                return Array.Empty<byte[]>();
            }

            Flush();
            using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var length = Math.Min(stream.Length, maxBytes);
                stream.Seek(-length, SeekOrigin.End);
                var bytes = new byte[length];
                stream.ReadExactly(bytes, 0, bytes.Length);
                return new[] { bytes };
            }
        }
    }
}
