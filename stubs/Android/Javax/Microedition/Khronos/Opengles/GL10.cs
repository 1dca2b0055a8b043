// Stand-in for Javax.Microedition.Khronos.Opengles' GL10: the GL handle a surface view's renderer
// is given. The host has no GPU; the renderers make their GL calls through their own bindings.
using Android.Runtime;

namespace Javax.Microedition.Khronos.Opengles
{
    [Register("javax/microedition/khronos/opengles/GL", DoNotGenerateAcw = true)]
    public interface IGL : IJavaObject
    {
    }

    [Register("javax/microedition/khronos/opengles/GL10", DoNotGenerateAcw = true)]
    public interface IGL10 : IGL
    {
    }

    sealed class GL10 : Java.Lang.Object, IGL10
    {
    }
}
