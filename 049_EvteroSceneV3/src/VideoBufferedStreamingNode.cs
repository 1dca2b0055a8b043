/*
 * Streams video through an intermediate circular buffer filled from a separate source stream. When
 * BufferedStream holds a value at initialization, a buffer, a precaching reader and a pumper are
 * built around it. The reader replaces the base node's Stream. The reader's buffering, end and
 * error notifications are marshalled onto the Game's context before this node's state and public
 * events change. Updates pause while buffering. Deinitialization disposes the pumper and detaches
 * the stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Evtero.Utils;

namespace Evtero.Scene.V3
{
    public class VideoBufferedStreamingNode : VideoStreamingNode
    {
        public event Action<Exception> ExceptionOccured;
        public event Action StreamEnded;
        public event Action<bool> BufferingChanged;
        
        private CircularBufferPumper _pumper;
        private bool _isBuffering;

        private bool _stopped;
        
        /// <summary>
        /// Source stream for the pumper. It is read only during initialization and disposed with
        /// the node.
        /// </summary>
        public readonly Reference<Stream> BufferedStream;
        
        public VideoBufferedStreamingNode(Game game) : base(game)
        {
            BufferedStream = new Reference<Stream>();
            // Defaults: capacity 512 * 1024 = 524288, with chunk, tail and edge all 4096. Changing
            // ChunkSize later does not update TailSize or Edge.
            BufferCapacity = 512 * 1024;
            ChunkSize = 4096;
            TailSize = ChunkSize;
            Edge = ChunkSize;
        }

        /// <summary>
        /// These are read in OnInitialize, so they must be set before the node initializes.
        /// </summary>
        public int BufferCapacity;
        public int ChunkSize;
        public int TailSize;
        public int Edge;
        
        public bool IsBuffering
        {
            get => _isBuffering;
            private set
            {
                // BufferingChanged is raised only on an actual change. Repeated identical states
                // are ignored.
                if (_isBuffering != value)
                {
                    _isBuffering = value;
                    if (BufferingChanged != null)
                        BufferingChanged(_isBuffering);
                }
            }
        }
        
        public bool Stopped => _stopped;

        /// <summary>
        /// Updating is suppressed while the precache reader reports buffering.
        /// </summary>
        protected override bool CanUpdate => base.CanUpdate && !_isBuffering;

        protected override void OnInitialize()
        {
            if (BufferedStream.Value != null)
            {
                // Builds the buffer, the reader over it, and the pumper that writes ChunkSize
                // pieces from the source into that same buffer.
                var buffer = new WaitableCircularBuffer(BufferCapacity);
                var prestream = new PrecacheBufferedStream(TailSize, Edge, buffer);
                _pumper = new CircularBufferPumper(ChunkSize, BufferedStream.Value, buffer);
                
                prestream.ExceptionOccured += Stream_ExceptionOccured;
                prestream.StreamEnded += Stream_StreamEnded;
                prestream.BufferStateChanged += Stream_BufferStateChanged;

                // The base node reads from the precache reader instead of the source stream. It
                // happens before base initialization so the base sees the new stream.
                Stream.ReAssign(prestream);
            }
            base.OnInitialize();
        }

        protected override Task OnInitializeAsync()
        {
            // Same setup as OnInitialize for the asynchronous path.
            if (BufferedStream.Value != null)
            {
                var buffer = new WaitableCircularBuffer(BufferCapacity);
                var prestream = new PrecacheBufferedStream(TailSize, Edge, buffer);
                _pumper = new CircularBufferPumper(ChunkSize, BufferedStream.Value, buffer);
                
                prestream.ExceptionOccured += Stream_ExceptionOccured;
                prestream.StreamEnded += Stream_StreamEnded;
                prestream.BufferStateChanged += Stream_BufferStateChanged;

                Stream.ReAssign(prestream);
            }
            return base.OnInitializeAsync();
        }

        /// <summary>
        /// BufferState values other than Buffering and Buffered leave IsBuffering unchanged.
        /// </summary>
        private void Stream_BufferStateChanged(BufferState state)
        {
            if (state == BufferState.Buffering)
                ContextMarshaller.MarshalAsync(Game, () => IsBuffering = true);
            else if (state == BufferState.Buffered)
                ContextMarshaller.MarshalAsync(Game, () => IsBuffering = false);
        }

        protected override void OnDeinitialize()
        {
            // The pumper is disposed before base teardown. It is null when no source stream was
            // present.
            _pumper?.Dispose();
            base.OnDeinitialize();
            Stream.ReAssign(null);
        }

        private void Stream_StreamEnded(PrecacheBufferedStream stream)
        {
            // Unsubscribes itself, so the end notification is handled at most once per reader.
            stream.StreamEnded -= Stream_StreamEnded;
            ContextMarshaller.MarshalAsync(Game, () =>
                                                 {
                                                     // Marks the node stopped and clears buffering so
                                                     // updates are no longer blocked by it, then raises
                                                     // StreamEnded.
                                                     _stopped = true;
                                                     IsBuffering = false;
                                                     StreamEnded?.Invoke();
                                                 });
        }

        private void Stream_ExceptionOccured(PrecacheBufferedStream stream, Exception exception)
        {
            // Unsubscribes itself, so only the first error is handled. The state change and
            // ExceptionOccured run on the Game context.
            stream.ExceptionOccured -= Stream_ExceptionOccured;
            ContextMarshaller.MarshalAsync(Game, () =>
                                                 {
                                                     _stopped = true;
                                                     IsBuffering = false;
                                                     ExceptionOccured?.Invoke(exception);
                                                 });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BufferedStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
