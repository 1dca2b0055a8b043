// Stand-in for the Spine runtime: animations as keyed timelines, and the animation state that plays them on tracks.
using System;
using System.Collections.Generic;

namespace Spine
{
	/// <summary> Keys of one property, applied at a time with a mix weight (alpha). </summary>
	public abstract class Timeline
	{
		public float[] Times = Array.Empty<float>();

		public abstract void Apply(Skeleton skeleton, float time, float alpha);

		/// <summary> The key at or before time, and how far towards the next key time is (0..1). </summary>
		protected bool Find(float time, out int frame, out float percent)
		{
			frame = 0;
			percent = 0;
			if (Times.Length == 0 || time < Times[0])
			{
				return false;
			}
			int last = Times.Length - 1;
			if (time >= Times[last])
			{
				frame = last;
				return true;
			}
			while (frame < last && Times[frame + 1] <= time)
			{
				frame++;
			}
			float span = Times[frame + 1] - Times[frame];
			percent = span > 0 ? (time - Times[frame]) / span : 0;
			return true;
		}
	}

	/// <summary> Bone rotation in degrees, added to the setup rotation. </summary>
	public class RotateTimeline : Timeline
	{
		public int BoneIndex;
		public float[] Values = Array.Empty<float>();

		public override void Apply(Skeleton skeleton, float time, float alpha)
		{
			Bone bone = skeleton.Bones[BoneIndex];
			if (!Find(time, out int frame, out float percent))
			{
				return;
			}
			float value = Values[frame];
			if (frame + 1 < Values.Length)
			{
				float delta = Values[frame + 1] - value;
				delta -= (float)Math.Round(delta / 360) * 360;
				value += delta * percent;
			}
			float target = bone.Data.Rotation + value;
			float diff = target - bone.Rotation;
			diff -= (float)Math.Round(diff / 360) * 360;
			bone.Rotation += diff * alpha;
		}
	}

	/// <summary> Bone translation (added to the setup position) or scale (multiplying the setup scale). </summary>
	public class TranslateTimeline : Timeline
	{
		public int BoneIndex;
		public float[] Xs = Array.Empty<float>();
		public float[] Ys = Array.Empty<float>();
		public bool Scale;

		public override void Apply(Skeleton skeleton, float time, float alpha)
		{
			Bone bone = skeleton.Bones[BoneIndex];
			if (!Find(time, out int frame, out float percent))
			{
				return;
			}
			float x = Xs[frame], y = Ys[frame];
			if (frame + 1 < Xs.Length)
			{
				x += (Xs[frame + 1] - x) * percent;
				y += (Ys[frame + 1] - y) * percent;
			}
			if (Scale)
			{
				bone.ScaleX += (bone.Data.ScaleX * x - bone.ScaleX) * alpha;
				bone.ScaleY += (bone.Data.ScaleY * y - bone.ScaleY) * alpha;
			}
			else
			{
				bone.X += (bone.Data.X + x - bone.X) * alpha;
				bone.Y += (bone.Data.Y + y - bone.Y) * alpha;
			}
		}
	}

	/// <summary> Which attachment a slot shows, switched at each key. </summary>
	public class AttachmentTimeline : Timeline
	{
		public int SlotIndex;
		public string[] Names = Array.Empty<string>();

		public override void Apply(Skeleton skeleton, float time, float alpha)
		{
			if (alpha < 0.5f || !Find(time, out int frame, out _))
			{
				return;
			}
			Slot slot = skeleton.Slots[SlotIndex];
			slot.Attachment = Names[frame] != null ? skeleton.GetAttachment(SlotIndex, Names[frame]) : null;
		}
	}

	/// <summary> A slot's colour, interpolated between keys. </summary>
	public class ColorTimeline : Timeline
	{
		public int SlotIndex;
		public float[] Colors = Array.Empty<float>();

		public override void Apply(Skeleton skeleton, float time, float alpha)
		{
			if (!Find(time, out int frame, out float percent))
			{
				return;
			}
			Slot slot = skeleton.Slots[SlotIndex];
			float[] c = new float[4];
			for (int i = 0; i < 4; i++)
			{
				c[i] = Colors[frame * 4 + i];
				if (frame + 1 < Times.Length)
				{
					c[i] += (Colors[(frame + 1) * 4 + i] - c[i]) * percent;
				}
			}
			slot.R += (c[0] - slot.R) * alpha;
			slot.G += (c[1] - slot.G) * alpha;
			slot.B += (c[2] - slot.B) * alpha;
			slot.A += (c[3] - slot.A) * alpha;
		}
	}

	public class Animation
	{
		public readonly string Name;
		public readonly List<Timeline> Timelines;
		public readonly float Duration;

		public Animation(string name, List<Timeline> timelines, float duration)
		{
			Name = name;
			Timelines = timelines;
			Duration = duration;
		}

		/// <summary> Poses the skeleton at time (wrapped when looping) with the given weight. </summary>
		public void Apply(Skeleton skeleton, float time, bool loop, float alpha)
		{
			if (loop && Duration > 0)
			{
				time %= Duration;
			}
			foreach (Timeline timeline in Timelines)
			{
				timeline.Apply(skeleton, time, alpha);
			}
		}
	}

	/// <summary> The crossfade duration between animations: the default for every pair. </summary>
	public class AnimationStateData
	{
		public readonly SkeletonData SkeletonData;
		public float DefaultMix;

		public AnimationStateData(SkeletonData skeletonData) => SkeletonData = skeletonData;

		public float GetMix(Animation from, Animation to) => DefaultMix;
	}

	/// <summary>
	/// One animation playing (or queued) on a track. Its Animation is cleared once the entry is
	/// done with: replaced, or ended with a following entry taking over.
	/// </summary>
	public class TrackEntry
	{
		public Animation Animation;
		public int TrackIndex;
		public bool Loop;
		public float Delay;
		public float TrackTime;
		public float MixDuration;
		public float MixTime;
		public TrackEntry Next;
		public TrackEntry MixingFrom;

		/// <summary> The animation has played to its end at least once. </summary>
		public bool IsComplete => Animation == null || TrackTime >= Animation.Duration;

		internal void Dispose()
		{
			Animation = null;
			Next = null;
			MixingFrom = null;
		}
	}

	/// <summary>
	/// Plays animations on tracks: setting one replaces the current entry (crossfading from it for
	/// the mix duration), adding one queues it after the last (it starts when its delay in the
	/// previous entry's time has passed). Apply poses the skeleton from every track in order.
	/// </summary>
	public class AnimationState
	{
		private static readonly Animation EmptyAnimation = new Animation("<empty>", new List<Timeline>(), 0);
		private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

		public readonly AnimationStateData Data;

		public AnimationState(AnimationStateData data) => Data = data;

		public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = Data.SkeletonData.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			return SetAnimation(trackIndex, animation, loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			TrackEntry current = GetCurrent(trackIndex);
			TrackEntry entry = NewEntry(trackIndex, animation, loop, current);
			if (current != null)
			{
				DisposeQueue(current.Next);
				current.Next = null;
				current.MixingFrom?.Dispose();
				current.MixingFrom = null;
				entry.MixingFrom = current;
			}
			SetCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
			entry.MixDuration = mixDuration;
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			Animation animation = Data.SkeletonData.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			return AddAnimation(trackIndex, animation, loop, delay);
		}

		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				TrackEntry first = SetAnimation(trackIndex, animation, loop);
				first.Delay = delay;
				return first;
			}
			while (last.Next != null)
			{
				last = last.Next;
			}
			TrackEntry entry = NewEntry(trackIndex, animation, loop, last);
			if (delay <= 0)
			{
				float duration = last.Animation?.Duration ?? 0;
				delay += last.Loop && duration > 0 ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime);
				delay -= entry.MixDuration;
				delay = Math.Max(delay, 0);
			}
			entry.Delay = delay;
			last.Next = entry;
			return entry;
		}

		public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
		{
			TrackEntry entry = AddAnimation(trackIndex, EmptyAnimation, false, delay <= 0 ? delay - mixDuration : delay);
			entry.MixDuration = mixDuration;
			return entry;
		}

		/// <summary> Advances every track: delays, track times, crossfades and queued entries. </summary>
		public void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry current = _tracks[i];
				if (current == null)
				{
					continue;
				}
				float time = delta;
				if (current.Delay > 0)
				{
					current.Delay -= time;
					if (current.Delay > 0)
					{
						continue;
					}
					time = -current.Delay;
					current.Delay = 0;
				}

				TrackEntry next = current.Next;
				if (next != null && current.TrackTime + time >= next.Delay)
				{
					float overshoot = current.TrackTime + time - next.Delay;
					current.TrackTime = next.Delay;
					current.Next = null;
					next.Delay = 0;
					next.TrackTime = overshoot;
					current.MixingFrom?.Dispose();
					current.MixingFrom = null;
					next.MixingFrom = current;
					SetCurrent(i, next);
					current = next;
					time = 0;
				}

				current.TrackTime += time;
				if (current.MixingFrom != null)
				{
					current.MixTime += time;
					current.MixingFrom.TrackTime += time;
					if (current.MixTime >= current.MixDuration)
					{
						current.MixingFrom.Dispose();
						current.MixingFrom = null;
					}
				}
			}
		}

		/// <summary> Poses the skeleton: bones and slots from setup, then each track over it. </summary>
		public void Apply(Skeleton skeleton)
		{
			skeleton.SetBonesToSetupPose();
			foreach (TrackEntry current in _tracks)
			{
				if (current == null || current.Delay > 0 || current.Animation == null)
				{
					continue;
				}
				float mix = 1;
				if (current.MixingFrom != null && current.MixingFrom.Animation != null && current.MixDuration > 0)
				{
					mix = Math.Min(1, current.MixTime / current.MixDuration);
					current.MixingFrom.Animation.Apply(skeleton, current.MixingFrom.TrackTime, current.MixingFrom.Loop, 1);
				}
				current.Animation.Apply(skeleton, current.TrackTime, current.Loop, mix);
			}
		}

		private TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, TrackEntry last)
		{
			return new TrackEntry
			{
				Animation = animation,
				TrackIndex = trackIndex,
				Loop = loop,
				MixDuration = last?.Animation != null ? Data.GetMix(last.Animation, animation) : 0
			};
		}

		private void SetCurrent(int trackIndex, TrackEntry entry)
		{
			while (_tracks.Count <= trackIndex)
			{
				_tracks.Add(null);
			}
			_tracks[trackIndex] = entry;
		}

		private static void DisposeQueue(TrackEntry entry)
		{
			while (entry != null)
			{
				TrackEntry next = entry.Next;
				entry.Dispose();
				entry = next;
			}
		}
	}
}
