// Stand-in for the Spine runtime: setup-pose data and the posed skeleton (bones, slots, skins, region attachments).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class BoneData
	{
		public int Index;
		public string Name;
		public BoneData Parent;
		public float Length, X, Y, Rotation, ScaleX = 1, ScaleY = 1;
	}

	public class SlotData
	{
		public int Index;
		public string Name;
		public BoneData BoneData;
		public string AttachmentName;
		public float R = 1, G = 1, B = 1, A = 1;
	}

	public abstract class Attachment
	{
		public readonly string Name;

		protected Attachment(string name) => Name = name;
	}

	/// <summary>
	/// An image on a bone: the rectangle of Width x Height at X, Y with its rotation and scale in the
	/// bone's frame, textured with an atlas region.
	/// </summary>
	public class RegionAttachment : Attachment
	{
		public string Path;
		public float X, Y, Rotation, ScaleX = 1, ScaleY = 1, Width, Height;
		public float R = 1, G = 1, B = 1, A = 1;
		public AtlasRegion Region;

		public RegionAttachment(string name) : base(name) { }

		/// <summary>
		/// The four corners in world space, counter-clockwise from bottom left (x, y pairs), and
		/// their texture coordinates in the same order.
		/// </summary>
		public void ComputeWorldVertices(Bone bone, float[] vertices, float[] uvs)
		{
			float regionScaleX = Width / Math.Max(Region.OriginalWidth, 1) * ScaleX;
			float regionScaleY = Height / Math.Max(Region.OriginalHeight, 1) * ScaleY;
			float localX = -Width / 2 * ScaleX + Region.OffsetX * regionScaleX;
			float localY = -Height / 2 * ScaleY + Region.OffsetY * regionScaleY;
			float localX2 = localX + Region.Width * regionScaleX;
			float localY2 = localY + Region.Height * regionScaleY;
			float radians = Rotation * (float)Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);

			float[] xs = { localX, localX2, localX2, localX };
			float[] ys = { localY, localY, localY2, localY2 };
			for (int i = 0; i < 4; i++)
			{
				float ox = xs[i] * cos - ys[i] * sin + X;
				float oy = xs[i] * sin + ys[i] * cos + Y;
				vertices[i * 2] = ox * bone.A + oy * bone.B + bone.WorldX;
				vertices[i * 2 + 1] = ox * bone.C + oy * bone.D + bone.WorldY;
			}

			AtlasRegion r = Region;
			if (r.Rotate)
			{
				// Stored turned a quarter clockwise: the image's left edge lies along the top.
				float[] rotated = { r.U, r.V, r.U, r.V2, r.U2, r.V2, r.U2, r.V };
				Array.Copy(rotated, uvs, 8);
			}
			else
			{
				float[] plain = { r.U, r.V2, r.U2, r.V2, r.U2, r.V, r.U, r.V };
				Array.Copy(plain, uvs, 8);
			}
		}
	}

	/// <summary> Attachments by slot and name. </summary>
	public class Skin
	{
		public readonly string Name;
		private readonly Dictionary<(int, string), Attachment> _attachments = new Dictionary<(int, string), Attachment>();

		public Skin(string name) => Name = name;

		public void SetAttachment(int slotIndex, string name, Attachment attachment) => _attachments[(slotIndex, name)] = attachment;

		public Attachment GetAttachment(int slotIndex, string name)
		{
			_attachments.TryGetValue((slotIndex, name), out Attachment attachment);
			return attachment;
		}

		/// <summary> Adds another skin's attachments, replacing those of the same slot and name. </summary>
		public void AddSkin(Skin skin)
		{
			foreach (var pair in skin._attachments)
			{
				_attachments[pair.Key] = pair.Value;
			}
		}
	}

	public class SkeletonData
	{
		public string Name;
		public float X, Y, Width, Height;
		public readonly List<BoneData> Bones = new List<BoneData>();
		public readonly List<SlotData> Slots = new List<SlotData>();
		public readonly List<Skin> Skins = new List<Skin>();
		public Skin DefaultSkin;
		public readonly List<Animation> Animations = new List<Animation>();

		public BoneData FindBone(string name) => Bones.Find(b => b.Name == name);

		public SlotData FindSlot(string name) => Slots.Find(s => s.Name == name);

		public Skin FindSkin(string name) => Skins.Find(s => s.Name == name);

		public Animation FindAnimation(string name) => Animations.Find(a => a.Name == name);
	}

	public class Bone
	{
		public readonly BoneData Data;
		public readonly Bone Parent;
		public float X, Y, Rotation, ScaleX, ScaleY;
		public float A, B, C, D, WorldX, WorldY;

		public Bone(BoneData data, Bone parent)
		{
			Data = data;
			Parent = parent;
			SetToSetupPose();
		}

		public void SetToSetupPose()
		{
			X = Data.X;
			Y = Data.Y;
			Rotation = Data.Rotation;
			ScaleX = Data.ScaleX;
			ScaleY = Data.ScaleY;
		}

		/// <summary> The bone's world transform from its local pose and its parent's (or the skeleton's). </summary>
		public void UpdateWorldTransform(Skeleton skeleton)
		{
			float radians = Rotation * (float)Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			float la = cos * ScaleX, lb = -sin * ScaleY, lc = sin * ScaleX, ld = cos * ScaleY;
			if (Parent == null)
			{
				float sx = skeleton.ScaleX, sy = skeleton.ScaleY;
				A = la * sx;
				B = lb * sx;
				C = lc * sy;
				D = ld * sy;
				WorldX = X * sx + skeleton.X;
				WorldY = Y * sy + skeleton.Y;
				return;
			}
			Bone p = Parent;
			WorldX = p.A * X + p.B * Y + p.WorldX;
			WorldY = p.C * X + p.D * Y + p.WorldY;
			A = p.A * la + p.B * lc;
			B = p.A * lb + p.B * ld;
			C = p.C * la + p.D * lc;
			D = p.C * lb + p.D * ld;
		}
	}

	public class Slot
	{
		public readonly SlotData Data;
		public readonly Bone Bone;
		public Attachment Attachment;
		public float R, G, B, A;

		public Slot(SlotData data, Bone bone)
		{
			Data = data;
			Bone = bone;
		}
	}

	/// <summary>
	/// A posed instance of skeleton data: bones in parent-first order, slots in draw order, the
	/// current skin, and a root position and scale.
	/// </summary>
	public class Skeleton
	{
		public readonly SkeletonData Data;
		public readonly List<Bone> Bones = new List<Bone>();
		public readonly List<Slot> Slots = new List<Slot>();
		public Skin Skin { get; private set; }
		public float X, Y, ScaleX = 1, ScaleY = 1;

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (BoneData boneData in data.Bones)
			{
				Bone parent = boneData.Parent != null ? Bones[boneData.Parent.Index] : null;
				Bones.Add(new Bone(boneData, parent));
			}
			foreach (SlotData slotData in data.Slots)
			{
				Slots.Add(new Slot(slotData, Bones[slotData.BoneData.Index]));
			}
			SetToSetupPose();
		}

		public void SetToSetupPose()
		{
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose()
		{
			foreach (Bone bone in Bones)
			{
				bone.SetToSetupPose();
			}
		}

		public void SetSlotsToSetupPose()
		{
			foreach (Slot slot in Slots)
			{
				slot.R = slot.Data.R;
				slot.G = slot.Data.G;
				slot.B = slot.Data.B;
				slot.A = slot.Data.A;
				slot.Attachment = slot.Data.AttachmentName != null ? GetAttachment(slot.Data.Index, slot.Data.AttachmentName) : null;
			}
		}

		public void UpdateWorldTransform()
		{
			foreach (Bone bone in Bones)
			{
				bone.UpdateWorldTransform(this);
			}
		}

		public Bone FindBone(string name) => Bones.Find(b => b.Data.Name == name);

		public Slot FindSlot(string name) => Slots.Find(s => s.Data.Name == name);

		/// <summary> Switches skins: slots keep an attachment of the new skin with the same name. </summary>
		public void SetSkin(Skin skin)
		{
			Skin = skin;
			SetSlotsToSetupPose();
		}

		public void SetSkin(string name)
		{
			Skin skin = Data.FindSkin(name) ?? throw new ArgumentException("Skin not found: " + name, nameof(name));
			SetSkin(skin);
		}

		/// <summary> The current skin's attachment of that name, else the default skin's. </summary>
		public Attachment GetAttachment(int slotIndex, string name)
		{
			return Skin?.GetAttachment(slotIndex, name) ?? Data.DefaultSkin?.GetAttachment(slotIndex, name);
		}
	}
}
