using System;
using System.IO;
using System.IO.Compression;

namespace Nucleus.Compression
{
    /// <summary>
    /// Inflates permessage-deflate messages (RFC 7692): each message gets the 0x00 0x00 0xff 0xff
    /// tail back before it is inflated. With context takeover one inflater runs over all messages,
    /// so back references into earlier messages resolve.
    /// </summary>
    public sealed class DeflateInflater : IDisposable
    {
        private static readonly byte[] Tail = { 0x00, 0x00, 0xff, 0xff };

        private readonly bool _contextTakeover;
        private readonly FeedStream _feed = new FeedStream();
        private DeflateStream _inflater;

        public DeflateInflater(bool contextTakeover)
        {
            _contextTakeover = contextTakeover;
        }

        public byte[] Inflate(byte[] compressed)
        {
            if (_inflater == null || !_contextTakeover)
            {
                _inflater?.Dispose();
                _feed.Clear();
                _inflater = new DeflateStream(_feed, CompressionMode.Decompress, leaveOpen: true);
            }

            _feed.Append(compressed);
            _feed.Append(Tail);
            using (var output = new MemoryStream())
            {
                var buffer = new byte[4096];
                int read;
                while ((read = _inflater.Read(buffer, 0, buffer.Length)) > 0)
                    output.Write(buffer, 0, read);
                return output.ToArray();
            }
        }

        public void Dispose()
        {
            _inflater?.Dispose();
        }

        /// <summary>
        /// A read-only stream of the bytes appended so far; it reports the end while it is empty
        /// and goes on once more bytes are appended.
        /// </summary>
        private sealed class FeedStream : Stream
        {
            private byte[] _data = new byte[0];
            private int _position;

            public void Append(byte[] bytes)
            {
                var left = _data.Length - _position;
                var data = new byte[left + bytes.Length];
                Array.Copy(_data, _position, data, 0, left);
                Array.Copy(bytes, 0, data, left, bytes.Length);
                _data = data;
                _position = 0;
            }

            public void Clear()
            {
                _data = new byte[0];
                _position = 0;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = Math.Min(count, _data.Length - _position);
                Array.Copy(_data, _position, buffer, offset, read);
                _position += read;
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
