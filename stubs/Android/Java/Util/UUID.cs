// Stand-in for java.util.UUID, java.io.File, android.util.Pair and android.graphics.Bitmap as the
// bindings pass them.
using System;
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/UUID", DoNotGenerateAcw = true)]
    public sealed class UUID : Java.Lang.Object
    {
    }
}

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public class File : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    [Register("android/util/Pair", DoNotGenerateAcw = true)]
    public class Pair : Java.Lang.Object
    {
    }
}

namespace Android.Graphics
{
    [Register("android/graphics/Bitmap", DoNotGenerateAcw = true)]
    public sealed class Bitmap : Java.Lang.Object
    {
    }
}
