// Stand-in for java.io's readers and random-access file: text read from a host stream or file.
namespace Java.IO
{
    public class Reader : Java.Lang.Object
    {
        internal readonly System.IO.TextReader Text;

        protected Reader(System.IO.TextReader text) { Text = text; }

        public void Close() => Text.Dispose();
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(System.IO.Stream stream) : base(new System.IO.StreamReader(stream)) { }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader reader) : base(reader.Text) { }

        public string ReadLine() => Text.ReadLine();
    }

    public class RandomAccessFile : Java.Lang.Object
    {
        readonly System.IO.StreamReader reader;

        /// <summary>Only reading ("r") is served.</summary>
        public RandomAccessFile(string name, string mode)
        {
            // The mode is ignored, so the file must already exist and can only be read, whereas
            // Java's "rw" would create it and allow writing.
            reader = new System.IO.StreamReader(new System.IO.FileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite));
        }

        public string ReadLine() => reader.ReadLine();

        protected override void Dispose(bool disposing)
        {
            reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
