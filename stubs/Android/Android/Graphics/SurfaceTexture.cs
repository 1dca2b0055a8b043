// Stand-in for Android.Graphics' Point and SurfaceTexture. A surface texture stands for a GL
// texture that a producer's frames stream into; with no GPU on the host, no producer draws, so it
// tells of no frames and an update keeps the texture as it is.
using System;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Point", DoNotGenerateAcw = true)]
    public class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { Set(x, y); }

        public int X { get; set; }
        public int Y { get; set; }

        public void Set(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    [Register("android/graphics/SurfaceTexture", DoNotGenerateAcw = true)]
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName) { TexName = texName; }

        internal int TexName { get; }
        internal int Width { get; private set; }
        internal int Height { get; private set; }

        public event EventHandler<FrameAvailableEventArgs> FrameAvailable;

        public void SetDefaultBufferSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void UpdateTexImage() { }

        /// <summary>Frees the buffers; the stand-in holds none.</summary>
        public void Release() { }

        public class FrameAvailableEventArgs : EventArgs
        {
            public FrameAvailableEventArgs(SurfaceTexture surfaceTexture) { SurfaceTexture = surfaceTexture; }
            public SurfaceTexture SurfaceTexture { get; }
        }
    }
}
