/*
 * Parses the WAVE header chunk by chunk and stops at the first "data" chunk, so the stream is left
 * at the first sample byte. Read then takes bytes straight from the stream and counts them in
 * _position, which keeps every read within DataSize. Seek and SeekTime turn a data offset into an
 * absolute stream position through DataOffset and keep _position in step with it. The format,
 * length and time properties are all derived from the parsed "fmt " fields.
 */
using System;
using System.IO;
using System.Text;

namespace Evtero.Audio.Wav
{
	/// <summary>
	/// Integer PCM from a RIFF WAVE stream: the "fmt " chunk gives the format, the "data" chunk
	/// the samples, other chunks are skipped. Seeking needs a seekable stream.
	/// </summary>
	public sealed class WavAudioDecoder : Disposable, IAudioDecoder
	{
		private readonly Stream _stream;
		private readonly WavHeader _header;
		private long _position;

		public static bool IsCompatible(Stream stream)
		{
			var head = new byte[12];
			if (stream.Read(head, 0, 12) < 12)
			{
				return false;
			}
			return Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && Encoding.ASCII.GetString(head, 8, 4) == "WAVE";
		}

		public WavAudioDecoder(Stream stream)
		{
			_stream = stream;
			var reader = new BinaryReader(stream, Encoding.ASCII, true);
			_header.FileDescription = reader.ReadUInt32();
			_header.FileSize = reader.ReadUInt32();
			_header.WavDescription = reader.ReadUInt32();
			bool format = false;
			// The loop ends only at a "data" chunk. If the stream ends first, the BinaryReader
			// throws EndOfStreamException.
			while (true)
			{
				uint id = reader.ReadUInt32();
				uint size = reader.ReadUInt32();
				if (id == 0x20746D66) // "fmt "
				{
					_header.FormatDescription = id;
					_header.SectionSize = size;
					_header.WaveType = reader.ReadUInt16();
					_header.Channels = reader.ReadUInt16();
					_header.SamplePerSec = reader.ReadUInt32();
					_header.BytesPerSec = reader.ReadUInt32();
					_header.BlockAlignment = reader.ReadUInt16();
					_header.BitsPerSample = reader.ReadUInt16();
					// Sixteen bytes of format fields were just read. The rest of the chunk is
					// skipped, plus one pad byte when its size is odd, as RIFF requires. For
					// example, size 18 skips 2 bytes and size 16 skips none.
					Skip(reader, size - 16 + (size & 1));
					format = true;
				}
				else if (id == 0x61746164) // "data"
				{
					_header.DataDescription = id;
					_header.DataSize = size;
					// The offset just past the data chunk header is where the samples start. 44 is
					// the canonical header length, and only Seek uses this value, which needs a
					// seekable stream anyway.
					_header.DataOffset = stream.CanSeek ? stream.Position : 44;
					break;
				}
				else
				{
					Skip(reader, size + (size & 1));
				}
			}
			// This is checked only after the data chunk is reached, so a format chunk placed after
			// the data chunk counts as missing. Format tag 1 is plain PCM.
			if (!format || _header.WaveType != 1)
			{
				throw new InvalidDataException("Only integer PCM WAVE data is read.");
			}
		}

		private static void Skip(BinaryReader reader, long count)
		{
			if (count > 0)
			{
				reader.ReadBytes((int)count);
			}
		}

		public PcmFormat Format => new PcmFormat((int)_header.SamplePerSec, _header.BitsPerSample, _header.Channels);

		public long PcmLength => _header.DataSize;

		public float Duration => _header.BytesPerSec != 0 ? (float)_header.DataSize / _header.BytesPerSec : 0f;

		public float PositionTime => _header.BytesPerSec != 0 ? (float)_position / _header.BytesPerSec : 0f;

		public int Read(byte[] buffer, int offset, int length)
		{
			// The request is capped at the bytes left in the data chunk, so chunks after it are
			// never returned as samples. For example, DataSize 1000, _position 900 and length 4096
			// give 100.
			int wanted = (int)Math.Min(length, _header.DataSize - _position);
			int total = 0;
			while (total < wanted)
			{
				int read = _stream.Read(buffer, offset + total, wanted - total);
				if (read <= 0)
				{
					break;
				}
				total += read;
			}
			_position += total;
			return total;
		}

		public bool CanSeek() => !IsDisposed && _stream.CanSeek;

		/// <summary> Moves to a byte offset of the data, kept on a frame boundary; gives the new offset. </summary>
		public long Seek(long offset)
		{
			int block = Math.Max(1, (int)_header.BlockAlignment);
			// The offset is clamped to 0..DataSize and then rounded down to a whole frame. With
			// BlockAlignment 4, 1003 becomes 1000.
			offset = Math.Max(0, Math.Min(offset, _header.DataSize)) / block * block;
			_stream.Seek(_header.DataOffset + offset, SeekOrigin.Begin);
			_position = offset;
			return offset;
		}

		/// <summary>
		/// Seconds times bytes per second gives a byte offset. For example, 1.5 s at 176400 B/s
		/// gives 264600, which Seek then aligns.
		/// </summary>
		public void SeekTime(float time) => Seek((long)(time * _header.BytesPerSec));

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_stream.Dispose();
			}
		}
	}
}
