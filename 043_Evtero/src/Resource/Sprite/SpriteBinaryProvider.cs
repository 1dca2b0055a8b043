/*
 * Reads a sprite sheet from a binary stream. IsCompatible checks an eight-byte tag, and
 * GetSpriteResource skips that tag, reads a UTF-8 texture name and a frame count, then parses each
 * frame record. Both read from the stream's current position, so a caller that checks first must
 * rewind before parsing.
 */
using System.IO;
using System.Text;
using Evtero;
using Evtero.Graphics;
using Evtero.Resource.Sprite;

namespace Evtero.Resource.Sprite
{
	public static class SpriteBinaryProvider
	{
		public static bool IsCompatible(Stream st)
		{
			byte[] fourcc = new byte[] { (byte)'B', (byte)'I', (byte)'N', (byte)'F', (byte)'S', (byte)'P', (byte)'R', (byte)'F' };
			var ids = new byte[IdLength];
			st.Read(ids, 0, IdLength);
			for (int i = 0; i < IdLength; ++i)
				if (ids[i] != fourcc[i])
					return false;
			return true;
		}

		public static SpriteResource GetSpriteResource(Stream st)
		{
			// Leaves the stream open when the reader is disposed, so the caller keeps ownership of
			// it.
			using (var reader = new BinaryReader(st, Encoding.UTF8, true))
			{
				reader.ReadBytes(IdLength);
				// バージョンは無しで決め打ち
				// ここからデータ
				int progress = IdLength;
				int max = (int)st.Length;
				short textureNameLength = reader.ReadInt16();
				byte[] textureNameBytes = new byte[textureNameLength];
				reader.Read(textureNameBytes, 0, textureNameLength);
				string textureName = Encoding.UTF8.GetString(textureNameBytes, 0, textureNameBytes.Length);
				int spriteFrameCount = reader.ReadInt16();
				SpriteFrameResource[] spriteFrs = new SpriteFrameResource[spriteFrameCount];
				// Tallies the bytes consumed so far: the tag, the name bytes and two 16-bit
				// lengths. A 10-byte name gives 8 + 10 + 4 = 22.
				progress += textureNameLength + 2 + 2;
				// Stops early once the tally reaches the stream length, which leaves the remaining
				// array slots null.
				for (int i = 0; i < spriteFrameCount && progress < max; ++i)
				{
					short descriptionLength = reader.ReadInt16();
					Rectangle sourceRect = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
					Point offset = new Point(reader.ReadInt32(), reader.ReadInt32());
					Size dimension = new Size(reader.ReadInt32(), reader.ReadInt32());
					reader.ReadByte();
					reader.ReadByte();
					int skipLength = reader.ReadInt16();
					// A zero skip length means skipping everything past the 36-byte common part,
					// which leaves no room for the nine-patch check below.
					if (skipLength == 0)
					{
						skipLength = descriptionLength - CommonPartSize;
					}
					if (skipLength > 0)
						reader.ReadBytes(skipLength);

					var ninePatchRect = Rectangle.Invalid;
					// Example: with length 57 and skip 4, 57 > 40, so a flag byte follows and,
					// when it is true, a 16-byte rectangle, for 36 + 4 + 1 + 16 = 57 bytes.
					if (descriptionLength > skipLength + CommonPartSize && reader.ReadBoolean())
					{
						ninePatchRect = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
					}

					spriteFrs[i] = new SpriteFrameResource
					{
						SourceRectangle = sourceRect,
						Offset = offset,
						Dimension = dimension,
						NinePatch = ninePatchRect,
					};
					progress += descriptionLength + 2;
				}
				return new SpriteResource(textureName, spriteFrs);
			}
		}

		private const int IdLength = 8;
		/// <summary>
		/// 36 bytes: eight ints for the rectangle, offset and size, two single bytes, and the
		/// 16-bit skip length.
		/// </summary>
		private const int CommonPartSize = sizeof(int) * 9;

	}
}
