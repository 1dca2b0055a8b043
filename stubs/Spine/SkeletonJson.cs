// Stand-in for the Spine runtime: skeleton data read from Spine's JSON export (version 4 and the older 3 layout).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Spine
{
	/// <summary>
	/// Reads bones, slots, skins with region attachments and animations (bone rotate, translate and
	/// scale, slot attachment and colour keys) from skeleton JSON. Regions are found in the atlases
	/// by attachment path or name. Keys interpolate linearly.
	/// </summary>
	public class SkeletonJson
	{
		private readonly Atlas[] _atlases;

		public float Scale = 1;

		public SkeletonJson(Atlas[] atlases) => _atlases = atlases;

		/// <summary> Reads name + ".json" (or name itself when it has an extension) from the source. </summary>
		public SkeletonData ReadSkeletonData(string name, ISpineFileSource source)
		{
			string file = Path.HasExtension(name) ? name : name + ".json";
			using (Stream stream = source.Open(file))
			using (JsonDocument document = JsonDocument.Parse(stream))
			{
				SkeletonData data = Read(document.RootElement);
				data.Name = Path.GetFileNameWithoutExtension(name);
				return data;
			}
		}

		/// <summary> The key a rotate key's angle is under. </summary>
		protected virtual string RotateValueKey => "value";

		private SkeletonData Read(JsonElement root)
		{
			var data = new SkeletonData();
			if (root.TryGetProperty("skeleton", out JsonElement skeleton))
			{
				data.X = Float(skeleton, "x", 0);
				data.Y = Float(skeleton, "y", 0);
				data.Width = Float(skeleton, "width", 0);
				data.Height = Float(skeleton, "height", 0);
			}

			if (root.TryGetProperty("bones", out JsonElement bones))
			{
				foreach (JsonElement b in bones.EnumerateArray())
				{
					// This stub reads no shear, transform mode or skin-required flag from a bone,
					// unlike Spine, which keeps them on the bone data.
					var bone = new BoneData
					{
						Index = data.Bones.Count,
						Name = b.GetProperty("name").GetString(),
						Length = Float(b, "length", 0) * Scale,
						X = Float(b, "x", 0) * Scale,
						Y = Float(b, "y", 0) * Scale,
						Rotation = Float(b, "rotation", 0),
						ScaleX = Float(b, "scaleX", 1),
						ScaleY = Float(b, "scaleY", 1)
					};
					if (b.TryGetProperty("parent", out JsonElement parent))
					{
						bone.Parent = data.FindBone(parent.GetString()) ?? throw new InvalidDataException("Parent bone not found: " + parent.GetString());
					}
					data.Bones.Add(bone);
				}
			}

			if (root.TryGetProperty("slots", out JsonElement slots))
			{
				foreach (JsonElement s in slots.EnumerateArray())
				{
					// Dark colour and blend mode are not read here, unlike Spine, which stores
					// both on the slot data.
					var slot = new SlotData
					{
						Index = data.Slots.Count,
						Name = s.GetProperty("name").GetString(),
						BoneData = data.FindBone(s.GetProperty("bone").GetString()) ?? throw new InvalidDataException("Slot bone not found."),
						AttachmentName = s.TryGetProperty("attachment", out JsonElement a) ? a.GetString() : null
					};
					if (s.TryGetProperty("color", out JsonElement color))
					{
						float[] rgba = Color(color.GetString());
						slot.R = rgba[0]; slot.G = rgba[1]; slot.B = rgba[2]; slot.A = rgba[3];
					}
					data.Slots.Add(slot);
				}
			}

			if (root.TryGetProperty("skins", out JsonElement skins))
			{
				if (skins.ValueKind == JsonValueKind.Array)
				{
					foreach (JsonElement s in skins.EnumerateArray())
					{
						ReadSkin(data, s.GetProperty("name").GetString(), s.TryGetProperty("attachments", out JsonElement at) ? at : default);
					}
				}
				else
				{
					foreach (JsonProperty s in skins.EnumerateObject())
					{
						ReadSkin(data, s.Name, s.Value);
					}
				}
			}

			// Constraints and events are not read at all in this stub, whereas Spine loads them
			// into the skeleton data.
			if (root.TryGetProperty("animations", out JsonElement animations))
			{
				foreach (JsonProperty a in animations.EnumerateObject())
				{
					data.Animations.Add(ReadAnimation(data, a.Name, a.Value));
				}
			}
			return data;
		}

		private void ReadSkin(SkeletonData data, string name, JsonElement slots)
		{
			var skin = new Skin(name);
			if (slots.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty slotEntry in slots.EnumerateObject())
				{
					SlotData slot = data.FindSlot(slotEntry.Name);
					// A skin entry for an unknown slot is skipped in this stub, where Spine
					// throws.
					if (slot == null)
					{
						continue;
					}
					foreach (JsonProperty attachmentEntry in slotEntry.Value.EnumerateObject())
					{
						Attachment attachment = ReadAttachment(attachmentEntry.Name, attachmentEntry.Value);
						if (attachment != null)
						{
							skin.SetAttachment(slot.Index, attachmentEntry.Name, attachment);
						}
					}
				}
			}
			data.Skins.Add(skin);
			if (name == "default")
			{
				data.DefaultSkin = skin;
			}
		}

		/// <summary> Region attachments only; other kinds (meshes, clipping, paths) are skipped. </summary>
		private Attachment ReadAttachment(string name, JsonElement map)
		{
			string type = map.TryGetProperty("type", out JsonElement t) ? t.GetString() : "region";
			if (type != "region")
			{
				return null;
			}
			string attachmentName = map.TryGetProperty("name", out JsonElement n) ? n.GetString() : name;
			string path = map.TryGetProperty("path", out JsonElement p) ? p.GetString() : attachmentName;
			AtlasRegion region = FindRegion(path);
			// A path found in no atlas drops the attachment in this stub, unlike Spine's atlas
			// attachment loader, which throws.
			if (region == null)
			{
				return null;
			}
			var attachment = new RegionAttachment(attachmentName)
			{
				Path = path,
				Region = region,
				X = Float(map, "x", 0) * Scale,
				Y = Float(map, "y", 0) * Scale,
				Rotation = Float(map, "rotation", 0),
				ScaleX = Float(map, "scaleX", 1),
				ScaleY = Float(map, "scaleY", 1),
				Width = Float(map, "width", region.OriginalWidth) * Scale,
				Height = Float(map, "height", region.OriginalHeight) * Scale
			};
			if (map.TryGetProperty("color", out JsonElement color))
			{
				float[] rgba = Color(color.GetString());
				attachment.R = rgba[0]; attachment.G = rgba[1]; attachment.B = rgba[2]; attachment.A = rgba[3];
			}
			return attachment;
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

		private Animation ReadAnimation(SkeletonData data, string name, JsonElement map)
		{
			var timelines = new List<Timeline>();
			float duration = 0;

			if (map.TryGetProperty("bones", out JsonElement bones))
			{
				foreach (JsonProperty boneEntry in bones.EnumerateObject())
				{
					BoneData bone = data.FindBone(boneEntry.Name) ?? throw new InvalidDataException("Animated bone not found: " + boneEntry.Name);
					foreach (JsonProperty timelineEntry in boneEntry.Value.EnumerateObject())
					{
						var keys = new List<JsonElement>(timelineEntry.Value.EnumerateArray());
						var times = new float[keys.Count];
						for (int i = 0; i < keys.Count; i++)
						{
							times[i] = Float(keys[i], "time", 0);
						}
						if (keys.Count > 0)
						{
							duration = Math.Max(duration, times[keys.Count - 1]);
						}
						// Other bone timelines, such as shear, are ignored silently here; Spine
						// reads shear keys and throws on unknown timeline names.
						switch (timelineEntry.Name)
						{
							case "rotate":
							{
								var values = new float[keys.Count];
								for (int i = 0; i < keys.Count; i++)
								{
									values[i] = Float(keys[i], RotateValueKey, Float(keys[i], "value", 0));
								}
								timelines.Add(new RotateTimeline { BoneIndex = bone.Index, Times = times, Values = values });
								break;
							}
							case "translate":
							case "scale":
							{
								bool scale = timelineEntry.Name == "scale";
								float fallback = scale ? 1 : 0;
								var xs = new float[keys.Count];
								var ys = new float[keys.Count];
								for (int i = 0; i < keys.Count; i++)
								{
									xs[i] = Float(keys[i], "x", fallback) * (scale ? 1 : Scale);
									ys[i] = Float(keys[i], "y", fallback) * (scale ? 1 : Scale);
								}
								timelines.Add(new TranslateTimeline { BoneIndex = bone.Index, Times = times, Xs = xs, Ys = ys, Scale = scale });
								break;
							}
						}
					}
				}
			}

			if (map.TryGetProperty("slots", out JsonElement slots))
			{
				foreach (JsonProperty slotEntry in slots.EnumerateObject())
				{
					SlotData slot = data.FindSlot(slotEntry.Name) ?? throw new InvalidDataException("Animated slot not found: " + slotEntry.Name);
					foreach (JsonProperty timelineEntry in slotEntry.Value.EnumerateObject())
					{
						var keys = new List<JsonElement>(timelineEntry.Value.EnumerateArray());
						var times = new float[keys.Count];
						for (int i = 0; i < keys.Count; i++)
						{
							times[i] = Float(keys[i], "time", 0);
						}
						if (keys.Count > 0)
						{
							duration = Math.Max(duration, times[keys.Count - 1]);
						}
						if (timelineEntry.Name == "attachment")
						{
							var names = new string[keys.Count];
							for (int i = 0; i < keys.Count; i++)
							{
								names[i] = keys[i].TryGetProperty("name", out JsonElement n) && n.ValueKind == JsonValueKind.String ? n.GetString() : null;
							}
							timelines.Add(new AttachmentTimeline { SlotIndex = slot.Index, Times = times, Names = names });
						}
						else if (timelineEntry.Name == "color" || timelineEntry.Name == "rgba")
						{
							var colors = new float[keys.Count * 4];
							for (int i = 0; i < keys.Count; i++)
							{
								float[] rgba = Color(keys[i].GetProperty("color").GetString());
								Array.Copy(rgba, 0, colors, i * 4, 4);
							}
							timelines.Add(new ColorTimeline { SlotIndex = slot.Index, Times = times, Colors = colors });
						}
					}
				}
			}
			return new Animation(name, timelines, duration);
		}

		private static float Float(JsonElement map, string name, float fallback)
		{
			return map.ValueKind == JsonValueKind.Object && map.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number
				? value.GetSingle()
				: fallback;
		}

		/// <summary> RRGGBBAA hex (alpha may be left out) as four 0..1 values. </summary>
		private static float[] Color(string hex)
		{
			var rgba = new float[] { 1, 1, 1, 1 };
			for (int i = 0; i < 4 && hex != null && i * 2 + 2 <= hex.Length; i++)
			{
				rgba[i] = int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
			}
			return rgba;
		}
	}

	/// <summary> Skeleton JSON of Spine 3, whose rotate keys hold "angle". </summary>
	public class SkeletonJson3 : SkeletonJson
	{
		public SkeletonJson3(Atlas[] atlases) : base(atlases) { }

		protected override string RotateValueKey => "angle";
	}
}
