// Stand-in for java.nio.ByteBuffer and the java.io types as the bindings pass them.
using Android.Runtime;

namespace Java.Nio
{
    /// <summary>
    /// No members here, unlike java.nio.ByteBuffer's get, put and allocate.
    /// </summary>
    [Register("java/nio/ByteBuffer", DoNotGenerateAcw = true)]
    public abstract class ByteBuffer : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    [Register("java/lang/Cloneable", DoNotGenerateAcw = true)]
    public interface ICloneable : IJavaObject
    {
    }
}

namespace Java.IO
{
    [Register("java/io/Closeable", DoNotGenerateAcw = true)]
    public interface ICloseable : IJavaObject
    {
    }

    [Register("java/io/ByteArrayOutputStream", DoNotGenerateAcw = true)]
    public class ByteArrayOutputStream : Java.Lang.Object
    {
    }
}
