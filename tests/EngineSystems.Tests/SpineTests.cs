/*
 * Checks the Spine 4 integration: the actions that set and queue animations on an
 * AnimationStateHolder, and SpineNode loading a skeleton and atlas through a ContentManager from
 * JSON and from a hand-built binary file. The action tests build a small two-bone hero from
 * in-memory text. They then alternate between stepping an action and applying the shared
 * AnimationState to the skeleton. The node tests write the same kind of hero to a fresh temp
 * folder, initialize the node on a NullPlatform, and delete the folder afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Evtero.Scene.V3.Spine4;
using Evtero.Spine4.Tools;
using Spine;
using Xunit;

namespace EngineSystems.Tests
{
	public class SpineTests
	{
		/// <summary>
		/// Serves named streams from strings, and an unknown name throws KeyNotFoundException from
		/// the dictionary.
		/// </summary>
		private sealed class Files : IStreamSource
		{
			public readonly Dictionary<string, string> Contents = new Dictionary<string, string>();

			public Stream Open(string name) => new MemoryStream(Encoding.UTF8.GetBytes(Contents[name]));
		}

		private static AnimationStateHolder Hero(out Skeleton skeleton)
		{
			var files = new Files();
			// One 64 by 64 page holding a 20 by 40 region named arm.
			files.Contents["hero.atlas"] = "hero.png\nsize: 64, 64\nfilter: Linear, Linear\narm\n  bounds: 0, 0, 20, 40\n";
			// A root bone and an arm bone 10 along x. The wave animation rotates the arm from 0 to
			// 90 over 0.5 s, and nod moves it from y 0 to 10 over 1 s.
			files.Contents["hero.json"] =
				"{\"skeleton\":{\"width\":100,\"height\":200}," +
				"\"bones\":[{\"name\":\"root\"},{\"name\":\"arm\",\"parent\":\"root\",\"length\":50,\"x\":10}]," +
				"\"slots\":[{\"name\":\"arm\",\"bone\":\"arm\",\"attachment\":\"arm\"}]," +
				"\"skins\":[{\"name\":\"default\",\"attachments\":{\"arm\":{\"arm\":{\"width\":20,\"height\":40}}}}]," +
				"\"animations\":{\"wave\":{\"bones\":{\"arm\":{\"rotate\":[{\"time\":0,\"value\":0},{\"time\":0.5,\"value\":90}]}}}," +
				"\"nod\":{\"bones\":{\"arm\":{\"translate\":[{\"time\":0},{\"time\":1,\"y\":10}]}}}}}";
			var atlas = new Atlas("hero.atlas", files, null);
			SkeletonData data = new Spine4SkeletonJsonDataProvider().ReadData(atlas, "hero", files);
			skeleton = new Skeleton(data);
			var holder = new AnimationStateHolder();
			holder.SetAnimationState(new AnimationState(new AnimationStateData(data)));
			return holder;
		}

		/// <summary>
		/// Steps the action by 100 per call and applies the state after every step, the last
		/// included, so the skeleton shows the final pose. Returns the number of the step that
		/// reported done, or −1 if none did within maxSteps.
		/// </summary>
		private static int StepUntilDone(Evtero.Actions.AbstractAction action, Skeleton skeleton, AnimationStateHolder holder, int maxSteps)
		{
			for (int i = 1; i <= maxSteps; i++)
			{
				bool done = action.Step(100.0f);
				holder.AnimationState.Apply(skeleton);
				if (done)
				{
					return i;
				}
			}
			return -1;
		}

		[Fact]
		public void SetAnimationActionPlaysTheAnimationToItsEnd()
		{
			AnimationStateHolder holder = Hero(out Skeleton skeleton);
			var action = new SpineSetAnimationAction { Name = "wave", TrackIndex = 0 };
			action.SetAnimationStateHolder(holder);

			action.Begin();
			// wave lasts 0.5 s, so at 100 per step the action is expected to report done on the
			// fifth or sixth step and leave the arm at 90.
			Assert.InRange(StepUntilDone(action, skeleton, holder, 20), 5, 6);
			Assert.Equal(90.0f, skeleton.FindBone("arm").Rotation, 3);
		}

		[Fact]
		public void AddedAnimationStartsWhenTheCurrentOneEnds()
		{
			AnimationStateHolder holder = Hero(out Skeleton skeleton);
			var wave = new SpineSetAnimationAction { Name = "wave", TrackIndex = 0 };
			wave.SetAnimationStateHolder(holder);
			var nod = new SpineAddAnimationAction { Name = "nod", TrackIndex = 0 };
			nod.SetAnimationStateHolder(holder);

			wave.Begin();
			nod.Begin();
			// Eight steps are 0.8 s. wave ends at 0.5 s, so nod has run 0.3 of its 1 s, moving y
			// three tenths of the way to 10, which is 3.
			for (int i = 0; i < 8; i++)
			{
				nod.Step(100.0f);
				holder.AnimationState.Apply(skeleton);
			}

			Assert.Equal("nod", holder.AnimationState.GetCurrent(0).Animation.Name);
			Assert.Equal(3.0f, skeleton.FindBone("arm").Y, 3);
		}

		[Fact]
		public void LoopingAnimationActionEndsOnlyWhenReplaced()
		{
			AnimationStateHolder holder = Hero(out Skeleton skeleton);
			var looping = new SpineSetAnimationAction { Name = "wave", TrackIndex = 0, Loop = true };
			looping.SetAnimationStateHolder(holder);
			looping.Begin();
			// The looping action does not report done by itself within 20 steps.
			Assert.Equal(-1, StepUntilDone(looping, skeleton, holder, 20));

			var replacing = new SpineSetAnimationAction { Name = "nod", TrackIndex = 0 };
			replacing.SetAnimationStateHolder(holder);
			replacing.Begin();

			// Once another action has set nod on the same track, the looping action reports done
			// on its next step.
			Assert.Equal(1, StepUntilDone(looping, skeleton, holder, 5));
		}

		[Fact]
		public void SpineNodeLoadsItsSkeletonAndAtlasThroughTheGamesContent()
		{
			// Each test gets a unique folder, deleted with its contents in finally.
			string folder = Path.Combine(Path.GetTempPath(), "spine-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "characters"));
			try
			{
				// The page image: the null platform does not decode it, so its bytes do not matter.
				File.WriteAllBytes(Path.Combine(folder, "characters", "hero.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
				File.WriteAllText(Path.Combine(folder, "characters", "hero.atlas"), "hero.png\nsize: 72, 27\nfilter: Linear, Linear\narm\n  bounds: 0, 0, 20, 20\n");
				File.WriteAllText(Path.Combine(folder, "characters", "hero.json"),
					"{\"bones\":[{\"name\":\"root\"}],\"slots\":[{\"name\":\"arm\",\"bone\":\"root\",\"attachment\":\"arm\"}]," +
					"\"skins\":[{\"name\":\"default\",\"attachments\":{\"arm\":{\"arm\":{\"width\":20,\"height\":20}}}}]," +
					"\"animations\":{\"idle\":{}}}");
				using var platform = new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions { CurrentDirectory = folder });
				using var game = new Evtero.DefaultGame(platform, 1);
				System.Threading.SynchronizationContext.SetSynchronizationContext(null);
				using var content = new Evtero.Content.ContentManager(game, new Evtero.Storage.FileStorage(folder));
				var node = new SpineNode(game, content, new Spine4SkeletonJsonDataProvider())
				{
					SkeletonName = "characters/hero",
					AtlasName = "characters/hero.atlas"
				};

				node.Initialize();

				Assert.Equal("hero", node.SkeletonRenderer.Skeleton.Data.Name);
				AtlasPage page = Assert.Single(node.Atlas.Pages);
				// The page size of 72 by 27 is read from the atlas header, independent of the
				// image file.
				Assert.Equal(72, page.Width);
				Assert.Equal(27, page.Height);
				Assert.Equal("arm", node.Atlas.FindRegion("arm").Name);
				// The null platform decodes no images: the page stays without a texture and is not drawn.
				Assert.Null(page.RendererObject);
				Assert.NotNull(node.AnimationStateHolder.AnimationState);
				Assert.NotNull(node.SkeletonRenderer.Skeleton.Data.FindAnimation("idle"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary> Spine 4's binary form: big-endian floats and ints, variable-length counts, strings as length + 1. </summary>
		private sealed class SkelWriter
		{
			public readonly MemoryStream Stream = new MemoryStream();

			/// <summary>
			/// Writes each value seven bits at a time, lowest bits first, and sets the high bit on
			/// every byte but the last; for example, 300 becomes 0xAC, 0x02.
			/// </summary>
			public SkelWriter Count(params int[] values)
			{
				foreach (int value in values)
				{
					for (int v = value; ; v >>= 7)
					{
						Stream.WriteByte((byte)(v > 0x7F ? (v & 0x7F) | 0x80 : v));
						if (v <= 0x7F) break;
					}
				}
				return this;
			}

			public SkelWriter Float(params float[] values)
			{
				foreach (float value in values)
				{
					var bytes = new byte[4];
					System.Buffers.Binary.BinaryPrimitives.WriteSingleBigEndian(bytes, value);
					Stream.Write(bytes);
				}
				return this;
			}

			public SkelWriter Int(int value)
			{
				var bytes = new byte[4];
				System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(bytes, value);
				Stream.Write(bytes);
				return this;
			}

			public SkelWriter String(string value)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(value);
				// The prefix counts UTF-8 bytes, not characters.
				Count(bytes.Length + 1);
				Stream.Write(bytes);
				return this;
			}
		}

		[Fact]
		public void BinarySpineNodeLoadsItsSkeletonAndAnimatesIt()
		{
			var skel = new SkelWriter();
			// Eight header bytes, left zero.
			skel.Stream.Write(new byte[8]);
			skel.String("4.0.64").Float(0, 0, 100, 200).Count(0); // no nonessential data
			skel.Count(1).String("arm"); // the string table
			skel.Count(2).String("root").Float(0, 0, 0, 1, 1, 0, 0, 0).Count(0, 0);
			// arm names parent 0, and its floats carry x = 10 and length 50, as in the JSON hero.
			skel.String("arm").Count(0).Float(0, 10, 0, 1, 1, 0, 0, 50).Count(0, 0);
			skel.Count(1).String("arm").Count(1).Int(-1).Int(-1).Count(1, 0); // slot arm on bone 1, showing "arm"
			skel.Count(0, 0, 0); // no constraints
			skel.Count(1, 0, 1, 1, 0, 0, 0).Float(0, 0, 0, 1, 1, 20, 40).Int(-1); // default skin: region arm
			skel.Count(0, 0); // no other skins, no events
			skel.Count(1).String("wave").Count(0); // no slot keys
			skel.Count(1, 1, 1, 0, 2, 0).Float(0, 0).Float(0.5f, 90).Count(0); // bone arm rotates 0 to 90 in 0.5 s
			// Six zero counts close out the data.
			skel.Count(0, 0, 0, 0, 0, 0);

			string folder = Path.Combine(Path.GetTempPath(), "spine-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "characters"));
			try
			{
				File.WriteAllBytes(Path.Combine(folder, "characters", "hero.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
				File.WriteAllText(Path.Combine(folder, "characters", "hero.atlas"), "hero.png\nsize: 64, 64\nfilter: Linear, Linear\narm\n  bounds: 0, 0, 20, 40\n");
				File.WriteAllBytes(Path.Combine(folder, "characters", "hero.skel"), skel.Stream.ToArray());
				using var platform = new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions { CurrentDirectory = folder });
				using var game = new Evtero.DefaultGame(platform, 1);
				System.Threading.SynchronizationContext.SetSynchronizationContext(null);
				using var content = new Evtero.Content.ContentManager(game, new Evtero.Storage.FileStorage(folder));
				// What a scene's Spine node of type 110 is built as.
				var node = new SpineNode(game, content, new Spine4SkeletonBinDataProvider()) { SkeletonName = "characters/hero", AtlasName = "characters/hero.atlas" };

				node.Initialize();

				Skeleton skeleton = node.SkeletonRenderer.Skeleton;
				// The bones come back in file order, root first and then arm.
				Assert.Equal(new[] { "root", "arm" }, skeleton.Data.Bones.ConvertAll(b => b.Name));
				Assert.Equal(10, skeleton.Data.FindBone("arm").X);
				var region = Assert.IsType<RegionAttachment>(skeleton.Data.DefaultSkin.GetAttachment(0, "arm"));
				Assert.Equal((20f, 40f), (region.Width, region.Height));
				AnimationState state = node.AnimationStateHolder.AnimationState;
				state.SetAnimation(0, "wave", false);
				// Halfway through wave's 0.5 s, the arm is expected at 45, half of 90.
				state.Update(0.25f);
				state.Apply(skeleton);
				Assert.Equal(45.0f, skeleton.FindBone("arm").Rotation, 3);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
