/*
 * Keeps sample data for the OpenSL backend in an unmanaged block that is allocated at full size in
 * the constructor and freed on dispose.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Audio;


namespace Evtero.Internal.Audio.OpenSL
{
    public class OpenSlAudioBuffer : AudioBuffer
    {
        public readonly IntPtr Data;
        private int _dataSize;


        public OpenSlAudioBuffer(int size) : base(size)
        {
            Data = Marshal.AllocHGlobal(size);
        }


        public int DataSize => _dataSize;


        protected override void SetDataInternal(PcmFormat format, byte[] data, int dataSize)
        {
            // Copies dataSize bytes into the fixed block, so dataSize must not exceed the size
            // given to the constructor; DataSize then reports that count.
            Marshal.Copy(data, 0, Data, dataSize);
            _dataSize = dataSize;
        }


        protected override void Dispose(bool disposing)
        {
            Marshal.FreeHGlobal(Data);

            base.Dispose(disposing);
        }
    }
}
