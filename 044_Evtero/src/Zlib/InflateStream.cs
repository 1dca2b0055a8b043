using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Evtero.Zlib
{
    /// <summary>
    /// Reads the inflated data of a compressed stream through zlib; windowBits picks raw deflate
    /// (zip entries), zlib or gzip framing. The compressed input is read in blocks as needed. It
    /// reads forward only; it ends where the compressed data ends.
    /// </summary>
    public class InflateStream : Stream
    {
        private const int InputBlock = 16384;

        private readonly Stream _input;
        private readonly bool _ownsInput;
        private readonly ZLib _zlib;
        private readonly byte[] _inBytes;
        private GCHandle _inHandle;
        private long _position;
        private bool _finished;
        private bool _disposed;

        /// <summary>
        /// With ownsInput the compressed stream is disposed with this one.
        /// </summary>
        public InflateStream(Stream input, WindowBits windowBits, bool ownsInput)
        {
            _input = input;
            _ownsInput = ownsInput;
            _zlib = new ZLib();
            var rc = _zlib.InflateInit(windowBits);
            if (rc != ReturnCode.Ok)
            {
                _zlib.Dispose();
                throw new InvalidOperationException(ZLib.GetErrorMessage(rc));
            }
            _inBytes = new byte[InputBlock];
            _inHandle = GCHandle.Alloc(_inBytes, GCHandleType.Pinned);
            _zlib.InAvailableBytes = 0;
        }

        public override bool CanRead => !_disposed;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Read(handle.AddrOfPinnedObject(), buffer.Length, offset, count);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Inflates up to count bytes into native memory at buffer + offset; fewer only at the end
        /// of the data. Corrupt data throws InvalidDataException.
        /// </summary>
        public int Read(IntPtr buffer, int bufferSize, int offset, int count)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(InflateStream));
            if (offset + count > bufferSize)
                throw new ArgumentException("The buffer is too small for offset and count");

            int produced = 0;
            while (produced < count && !_finished)
            {
                if (_zlib.InAvailableBytes == 0)
                {
                    int read = _input.Read(_inBytes, 0, _inBytes.Length);
                    if (read <= 0)
                        break;
                    _zlib.InBuffer = _inHandle.AddrOfPinnedObject();
                    _zlib.InAvailableBytes = read;
                }

                _zlib.OutBuffer = buffer + offset + produced;
                _zlib.OutAvailableBytes = count - produced;
                var rc = _zlib.Inflate(FlushType.NoFlush);
                produced = count - _zlib.OutAvailableBytes;

                if (rc == ReturnCode.StreamEnd)
                    _finished = true;
                else if (rc != ReturnCode.Ok && rc != ReturnCode.BufError)
                    throw new InvalidDataException(ZLib.GetErrorMessage(rc));
            }

            _position += produced;
            return produced;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                _zlib.InflateEnd();
                _zlib.Dispose();
                _inHandle.Free();
                if (disposing && _ownsInput)
                    _input.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
