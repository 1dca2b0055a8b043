/*
 * Puts a buffering stage between a source stream and the video decoder of
 * VideoStreamingSceneObject. On initialization a pumper copies chunks from BufferedStream into a
 * circular buffer, and a PrecacheBufferedStream that reads that buffer becomes the base class's
 * Stream, so decoding pulls from the buffer. The buffer's state, end and error callbacks are
 * marshalled onto the game's context, where they update IsBuffering and Stopped and raise this
 * object's events. While buffering, CanUpdate is false and the base stops fetching frames.
 */
using System;
using System.IO;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
    public class VideoBufferedStreamingSceneObject : VideoStreamingSceneObject
    {
        private CircularBufferPumper _pumper;
        private bool _isBuffering;
        private bool _stopped;

        public readonly Reference<Stream> BufferedStream;

        /// <summary>
        /// BufferCapacity, ChunkSize, TailSize and Edge are read only in OnInitialize, so changes
        /// apply on the next initialization. Defaults are 512*1024 = 524288 bytes of buffer,
        /// 4096-byte chunks, and tail and edge of one chunk each.
        /// </summary>
        public int BufferCapacity;

        public int ChunkSize;

        public int TailSize;

        public int Edge;

        public event Action<Exception> ExceptionOccured;

        public event Action StreamEnded;

        public event Action<bool> BufferingChanged;

        public VideoBufferedStreamingSceneObject(Game game) : base(game)
        {
            BufferedStream = new Reference<Stream>();
            BufferCapacity = 512*1024;
            ChunkSize = 4096;
            TailSize = ChunkSize;
            Edge = ChunkSize;
        }

        /// <summary>
        /// BufferingChanged is raised only on a real transition, so repeated Empty notifications do
        /// not repeat the event.
        /// </summary>
        public bool IsBuffering
        {
            get { return _isBuffering; }
            private set
            {
                if (_isBuffering != value)
                {
                    _isBuffering = value;
                    if (BufferingChanged != null)
                    {
                        BufferingChanged(_isBuffering);
                    }
                }
            }
        }

        public bool Stopped
        {
            get { return _stopped; }
        }

        protected override bool CanUpdate
        {
            get { return base.CanUpdate && !_isBuffering; }
        }

        protected override void OnInitialize()
        {
            if (BufferedStream.Value != null)
            {
                var buffer = new WaitableCircularBuffer(BufferCapacity);
                var stream = new PrecacheBufferedStream(TailSize, Edge, buffer);
                _pumper = new CircularBufferPumper(ChunkSize, BufferedStream.Value, buffer);

                stream.ExceptionOccured += Stream_ExceptionOccured;
                stream.StreamEnded += Stream_StreamEnded;
                stream.BufferStateChanged += Stream_BufferStateChanged;

                // Must happen before base.OnInitialize, which builds the decoder from
                // Stream.Value.
                Stream.ReAssign(stream);
            }

            base.OnInitialize();
        }

        private void Stream_BufferStateChanged(BufferState state)
        {
            // Only Empty and AboveEdge change buffering; other states leave IsBuffering as it is,
            // so playback resumes only on AboveEdge.
            if (state == BufferState.Empty)
            {
                ContextMarshaller.MarshalAsync(Game, () => IsBuffering = (true));
            }
            else if (state == BufferState.AboveEdge)
            {
                ContextMarshaller.MarshalAsync(Game, () => IsBuffering = (false));
            }
        }

        protected override void OnDeinitialize()
        {
            // Stream is cleared after the base deinitializes, so a later initialization without
            // BufferedStream does not reuse the old buffered stream.
            if (_pumper != null) _pumper.Dispose();

            base.OnDeinitialize();
            Stream.ReAssign(null);
        }

        private void Stream_StreamEnded(PrecacheBufferedStream stream)
        {
            // Unsubscribing here means this handler runs at most once per stream; the error
            // handler below does the same.
            stream.StreamEnded -= Stream_StreamEnded;

            ContextMarshaller.MarshalAsync(Game, () =>
            {
                _stopped = true;
                IsBuffering = false;
                if (StreamEnded != null)
                {
                    StreamEnded();
                }
            });
        }

        private void Stream_ExceptionOccured(PrecacheBufferedStream stream, Exception exception)
        {
            stream.ExceptionOccured -= Stream_ExceptionOccured;

            ContextMarshaller.MarshalAsync(Game, () =>
            {
                _stopped = true;
                IsBuffering = false;
                if (ExceptionOccured != null)
                {
                    ExceptionOccured(exception);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BufferedStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
