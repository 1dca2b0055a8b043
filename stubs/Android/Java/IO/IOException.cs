// Stand-in for Java.IO.IOException.
using System;
using Android.Runtime;

namespace Java.IO
{
    [Register("java/io/IOException", DoNotGenerateAcw = true)]
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, Java.Lang.Throwable cause) : base(message, cause) { }
        public IOException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
}

namespace Java.IO
{
    [Register("java/io/InterruptedIOException", DoNotGenerateAcw = true)]
    public class InterruptedIOException : IOException
    {
        public InterruptedIOException(string message) : base(message) { }
    }
}
