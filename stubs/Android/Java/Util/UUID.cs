// Stand-in for java.util.UUID and android.util.Pair as the bindings pass them.
using System;
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/UUID", DoNotGenerateAcw = true)]
    public sealed class UUID : Java.Lang.Object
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
