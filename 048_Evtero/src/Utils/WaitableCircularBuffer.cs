using System;
using System.IO;
using System.Threading;

namespace Evtero.Utils
{
	/// <summary>
	/// A byte ring shared by one writer thread and one reader. Write waits while the ring is full
	/// and Read while it is empty, until the writer completes, fails or the ring is cancelled.
	/// </summary>
	public class WaitableCircularBuffer
	{
		private readonly byte[] _data;
		private readonly object _lock = new object();
		private int _head;
		private int _count;

		public WaitableCircularBuffer(int capacity)
		{
			_data = new byte[capacity];
		}

		public int Capacity => _data.Length;

		public int Count
		{
			get { lock (_lock) { return _count; } }
		}

		/// <summary> The writer has written everything. </summary>
		public bool IsCompleted { get; private set; }

		public bool IsCancelled { get; private set; }

		public Exception Error { get; private set; }

		/// <summary> Copies all of data in, waiting for room; false when cancelled first. </summary>
		public bool Write(byte[] data, int offset, int count)
		{
			lock (_lock)
			{
				while (count > 0)
				{
					while (_count == _data.Length && !IsCancelled)
					{
						Monitor.Wait(_lock);
					}
					if (IsCancelled)
					{
						return false;
					}
					int tail = (_head + _count) % _data.Length;
					int chunk = Math.Min(count, Math.Min(_data.Length - _count, _data.Length - tail));
					Buffer.BlockCopy(data, offset, _data, tail, chunk);
					_count += chunk;
					offset += chunk;
					count -= chunk;
					Monitor.PulseAll(_lock);
				}
				return true;
			}
		}

		/// <summary>
		/// Copies up to count bytes out, waiting while the ring is empty; 0 once the writer completed
		/// and everything was read, or when cancelled. A failed writer's error is thrown here.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			lock (_lock)
			{
				while (_count == 0 && !IsCompleted && !IsCancelled && Error == null)
				{
					Monitor.Wait(_lock);
				}
				if (_count == 0)
				{
					if (Error != null)
					{
						throw new IOException("The buffered stream failed.", Error);
					}
					return 0;
				}
				int chunk = Math.Min(count, Math.Min(_count, _data.Length - _head));
				Buffer.BlockCopy(_data, _head, buffer, offset, chunk);
				_head = (_head + chunk) % _data.Length;
				_count -= chunk;
				Monitor.PulseAll(_lock);
				return chunk;
			}
		}

		/// <summary> Waits until at least count bytes are held, or the writer is done; false when cancelled. </summary>
		public bool WaitFor(int count)
		{
			lock (_lock)
			{
				while (_count < Math.Min(count, _data.Length) && !IsCompleted && !IsCancelled && Error == null)
				{
					Monitor.Wait(_lock);
				}
				return !IsCancelled;
			}
		}

		public void Complete()
		{
			lock (_lock)
			{
				IsCompleted = true;
				Monitor.PulseAll(_lock);
			}
		}

		public void Fail(Exception error)
		{
			lock (_lock)
			{
				Error = error;
				Monitor.PulseAll(_lock);
			}
		}

		public void Cancel()
		{
			lock (_lock)
			{
				IsCancelled = true;
				Monitor.PulseAll(_lock);
			}
		}
	}

	/// <summary>
	/// Copies a source stream into a circular buffer chunk by chunk on its own thread, completing
	/// the buffer at the end of the source and failing it on an error. Dispose stops it.
	/// </summary>
	public class CircularBufferPumper : IDisposable
	{
		private readonly Thread _thread;
		private readonly WaitableCircularBuffer _buffer;

		public CircularBufferPumper(int chunkSize, Stream source, WaitableCircularBuffer buffer)
		{
			_buffer = buffer;
			_thread = new Thread(() => Pump(Math.Max(chunkSize, 1), source, buffer)) { IsBackground = true, Name = nameof(CircularBufferPumper) };
			_thread.Start();
		}

		private static void Pump(int chunkSize, Stream source, WaitableCircularBuffer buffer)
		{
			var chunk = new byte[chunkSize];
			try
			{
				int read;
				while ((read = source.Read(chunk, 0, chunk.Length)) > 0)
				{
					if (!buffer.Write(chunk, 0, read))
					{
						return;
					}
				}
				buffer.Complete();
			}
			catch (Exception e)
			{
				buffer.Fail(e);
			}
		}

		public void Dispose()
		{
			_buffer.Cancel();
			_thread.Join();
		}
	}

	/// <summary>
	/// Reads a circular buffer as a forward-only stream. When the buffer holds less than the tail
	/// size while the writer still streams, it reports Empty and waits until the buffer is above
	/// the edge (AboveEdge). At the end it raises StreamEnded once; an error of the writer raises
	/// ExceptionOccured and ends the stream.
	/// </summary>
	public class PrecacheBufferedStream : Stream
	{
		private readonly int _tailSize;
		private readonly int _edge;
		private readonly WaitableCircularBuffer _buffer;
		private long _position;
		private bool _ended;

		public event Action<PrecacheBufferedStream> StreamEnded;
		public event Action<PrecacheBufferedStream, Exception> ExceptionOccured;
		public event Action<BufferState> BufferStateChanged;

		public PrecacheBufferedStream(int tailSize, int edge, WaitableCircularBuffer buffer)
		{
			_tailSize = tailSize;
			_edge = edge;
			_buffer = buffer;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_ended)
			{
				return 0;
			}
			if (_buffer.Count < Math.Max(_tailSize, 1) && !_buffer.IsCompleted && _buffer.Error == null)
			{
				BufferStateChanged?.Invoke(BufferState.Empty);
				_buffer.WaitFor(_edge);
				BufferStateChanged?.Invoke(BufferState.AboveEdge);
			}
			int read;
			try
			{
				read = _buffer.Read(buffer, offset, count);
			}
			catch (IOException e)
			{
				_ended = true;
				ExceptionOccured?.Invoke(this, e.InnerException ?? e);
				return 0;
			}
			if (read == 0)
			{
				_ended = true;
				StreamEnded?.Invoke(this);
			}
			_position += read;
			return read;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => throw new NotSupportedException();

		public override long Position
		{
			get => _position;
			set => throw new NotSupportedException();
		}

		public override void Flush() { }

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();

		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
