// Stand-in for the Spine runtime: skeleton data read from Spine 4.0's binary export.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Spine
{
	/// <summary>
	/// Reads what SkeletonJson reads (bones, slots, skins with region attachments, animations with
	/// bone rotate, translate and scale keys and slot attachment and colour keys) from a binary
	/// skeleton: big-endian floats and ints, variable-length counts and indices, strings as a
	/// length + 1 then UTF-8 (0 for none), names shared through the string table. Curves are read
	/// and keys interpolate linearly; constraints, other attachment kinds and other timelines are
	/// not supported and throw.
	/// </summary>
	public class SkeletonBinary
	{
		private readonly Atlas[] _atlases;
		private Stream _input;
		private readonly List<string> _strings = new List<string>();

		public float Scale = 1;

		public SkeletonBinary(Atlas[] atlases) => _atlases = atlases;

		/// <summary> Reads name + ".skel" (or name itself when it has an extension) from the source. </summary>
		public SkeletonData ReadSkeletonData(string name, ISpineFileSource source)
		{
			string file = Path.HasExtension(name) ? name : name + ".skel";
			using (_input = source.Open(file))
			{
				SkeletonData data = Read();
				data.Name = Path.GetFileNameWithoutExtension(name);
				return data;
			}
		}

		private SkeletonData Read()
		{
			var data = new SkeletonData();
			Bytes(8); // the export's hash
			String(); // the editor's version
			data.X = Float();
			data.Y = Float();
			data.Width = Float();
			data.Height = Float();
			bool nonessential = Byte() != 0;
			if (nonessential)
			{
				Float(); // frames per second
				String(); // images path
				String(); // audio path
			}

			_strings.Clear();
			for (int i = 0, n = Count(); i < n; i++)
			{
				_strings.Add(String());
			}

			for (int i = 0, n = Count(); i < n; i++)
			{
				var bone = new BoneData { Index = i, Name = String() };
				if (i > 0)
				{
					bone.Parent = data.Bones[Count()];
				}
				bone.Rotation = Float();
				bone.X = Float() * Scale;
				bone.Y = Float() * Scale;
				bone.ScaleX = Float();
				bone.ScaleY = Float();
				Float(); // shear x
				Float(); // shear y
				bone.Length = Float() * Scale;
				Count(); // transform mode
				Byte(); // skin required
				if (nonessential)
				{
					Int(); // the editor's colour
				}
				data.Bones.Add(bone);
			}

			for (int i = 0, n = Count(); i < n; i++)
			{
				var slot = new SlotData { Index = i, Name = String(), BoneData = data.Bones[Count()] };
				(slot.R, slot.G, slot.B, slot.A) = Color(Int());
				Int(); // dark colour
				slot.AttachmentName = StringRef();
				Count(); // blend mode
				data.Slots.Add(slot);
			}

			for (int kind = 0; kind < 3; kind++)
			{
				if (Count() != 0)
				{
					throw new NotSupportedException("The Spine stand-in reads no constraints.");
				}
			}

			int defaultSlots = Count();
			if (defaultSlots > 0)
			{
				data.DefaultSkin = ReadSkin(data, new Skin("default"), defaultSlots);
			}
			for (int i = 0, n = Count(); i < n; i++)
			{
				var skin = new Skin(StringRef());
				for (int list = 0; list < 4; list++) // its bones and constraints
				{
					for (int k = 0, m = Count(); k < m; k++)
					{
						Count();
					}
				}
				ReadSkin(data, skin, Count());
			}

			for (int i = 0, n = Count(); i < n; i++)
			{
				StringRef(); // name
				Count(); // int value, zigzag-coded
				Float();
				String();
				if (String() != null) // audio path, then volume and balance
				{
					Float();
					Float();
				}
			}

			for (int i = 0, n = Count(); i < n; i++)
			{
				data.Animations.Add(ReadAnimation(String()));
			}
			return data;
		}

		private Skin ReadSkin(SkeletonData data, Skin skin, int slotCount)
		{
			for (int i = 0; i < slotCount; i++)
			{
				int slotIndex = Count();
				for (int k = 0, n = Count(); k < n; k++)
				{
					string entryName = StringRef();
					string name = StringRef() ?? entryName;
					int type = Byte();
					if (type != 0)
					{
						throw new NotSupportedException("The Spine stand-in reads region attachments only; " + name + " is of kind " + type + ".");
					}
					string path = StringRef() ?? name;
					var attachment = new RegionAttachment(name) { Path = path, Region = FindRegion(path) };
					attachment.Rotation = Float();
					attachment.X = Float() * Scale;
					attachment.Y = Float() * Scale;
					attachment.ScaleX = Float();
					attachment.ScaleY = Float();
					attachment.Width = Float() * Scale;
					attachment.Height = Float() * Scale;
					(attachment.R, attachment.G, attachment.B, attachment.A) = Color(Int());
					if (attachment.Region != null)
					{
						skin.SetAttachment(slotIndex, entryName, attachment);
					}
				}
			}
			data.Skins.Add(skin);
			return skin;
		}

		private AtlasRegion FindRegion(string path)
		{
			foreach (Atlas atlas in _atlases)
			{
				AtlasRegion region = atlas?.FindRegion(path);
				if (region != null)
				{
					return region;
				}
			}
			return null;
		}

		private Animation ReadAnimation(string name)
		{
			var timelines = new List<Timeline>();
			for (int i = 0, n = Count(); i < n; i++)
			{
				int slotIndex = Count();
				for (int k = 0, m = Count(); k < m; k++)
				{
					int type = Byte();
					int frames = Count();
					var times = new float[frames];
					if (type == 0)
					{
						var names = new string[frames];
						for (int f = 0; f < frames; f++)
						{
							times[f] = Float();
							names[f] = StringRef();
						}
						timelines.Add(new AttachmentTimeline { SlotIndex = slotIndex, Times = times, Names = names });
					}
					else if (type == 1)
					{
						Count(); // bezier curves
						var colors = new float[frames * 4];
						ReadKeys(times, colors, 4, () => Byte() / 255f);
						timelines.Add(new ColorTimeline { SlotIndex = slotIndex, Times = times, Colors = colors });
					}
					else
					{
						throw new NotSupportedException("The Spine stand-in reads slot attachment and colour keys only, not kind " + type + ".");
					}
				}
			}

			for (int i = 0, n = Count(); i < n; i++)
			{
				int boneIndex = Count();
				for (int k = 0, m = Count(); k < m; k++)
				{
					int type = Byte();
					int frames = Count();
					Count(); // bezier curves
					var times = new float[frames];
					if (type == 0)
					{
						var values = new float[frames];
						ReadKeys(times, values, 1, Float);
						timelines.Add(new RotateTimeline { BoneIndex = boneIndex, Times = times, Values = values });
					}
					else if (type == 1 || type == 4)
					{
						bool scale = type == 4;
						float factor = scale ? 1 : Scale;
						var values = new float[frames * 2];
						ReadKeys(times, values, 2, () => Float() * factor);
						var xs = new float[frames];
						var ys = new float[frames];
						for (int f = 0; f < frames; f++)
						{
							xs[f] = values[f * 2];
							ys[f] = values[f * 2 + 1];
						}
						timelines.Add(new TranslateTimeline { BoneIndex = boneIndex, Times = times, Xs = xs, Ys = ys, Scale = scale });
					}
					else
					{
						throw new NotSupportedException("The Spine stand-in reads bone rotate, translate and scale keys only, not kind " + type + ".");
					}
				}
			}

			for (int kind = 0; kind < 6; kind++) // constraint, deform, draw order and event keys
			{
				if (Count() != 0)
				{
					throw new NotSupportedException("The Spine stand-in reads bone and slot keys only.");
				}
			}

			float duration = 0;
			foreach (Timeline timeline in timelines)
			{
				if (timeline.Times.Length > 0)
				{
					duration = Math.Max(duration, timeline.Times[timeline.Times.Length - 1]);
				}
			}
			return new Animation(name, timelines, duration);
		}

		/// <summary>
		/// Keys of one or more values: each key's time and values, and after each but the first the
		/// curve from the key before: 0 linear, 1 stepped, 2 a bezier of four floats a value.
		/// </summary>
		private void ReadKeys(float[] times, float[] values, int count, Func<float> value)
		{
			for (int f = 0; f < times.Length; f++)
			{
				times[f] = Float();
				for (int v = 0; v < count; v++)
				{
					values[f * count + v] = value();
				}
				if (f > 0 && Byte() == 2)
				{
					Bytes(16 * count);
				}
			}
		}

		private int Byte()
		{
			int b = _input.ReadByte();
			return b >= 0 ? b : throw new EndOfStreamException();
		}

		private byte[] Bytes(int count)
		{
			var bytes = new byte[count];
			_input.ReadExactly(bytes, 0, count);
			return bytes;
		}

		private int Int() => BinaryPrimitives.ReadInt32BigEndian(Bytes(4));

		private float Float() => BinaryPrimitives.ReadSingleBigEndian(Bytes(4));

		/// <summary> A count or index: seven bits a byte, low bits first, the top bit telling that more follow. </summary>
		private int Count()
		{
			int result = 0;
			for (int shift = 0; shift < 35; shift += 7)
			{
				int b = Byte();
				result |= (b & 0x7F) << shift;
				if ((b & 0x80) == 0)
				{
					break;
				}
			}
			return result;
		}

		private string String()
		{
			int length = Count();
			return length == 0 ? null : Encoding.UTF8.GetString(Bytes(length - 1));
		}

		/// <summary> An index in the string table, 0 for none. </summary>
		private string StringRef()
		{
			int index = Count();
			return index == 0 ? null : _strings[index - 1];
		}

		/// <summary> RGBA8888 as four 0..1 values. </summary>
		private static (float, float, float, float) Color(int rgba)
		{
			return (((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
		}
	}
}
