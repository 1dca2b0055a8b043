/*
 * Tests scene objects and widgets on a game with a null platform. It covers local-to-world
 * transforms, mask lists gathered down the tree, breadth-first search by id, a colour animation
 * built from V1 resource data, render target updates and screen alignment. It also covers Euler
 * angles taken from a POD rotation, opening the soft keyboard, and a proportional scroll bar. Most
 * tests build a small tree, run one Update with a made-up frame, then read the computed models.
 */
using System;
using Evtero;
using Evtero.Models;
using Evtero.Platform.Null;
using Evtero.Scene.V2;

namespace EngineCore.Tests
{
	public class SceneTests
	{
		private static Game NewGame() => new Game(new NullPlatform(new NullPlatformOptions()), 1);

		/// <summary>
		/// Frame n has a total time of 16·n ms and an elapsed time of 16 ms, so Frame(2) stands 32
		/// ms into the game.
		/// </summary>
		private static GameTime Frame(uint id) => new GameTime(id, TimeSpan.FromMilliseconds(16 * id), TimeSpan.FromMilliseconds(16));

		[Fact]
		public void AChildsLocalPointReachesTheWorldThroughItsParentsPlaceAndScale()
		{
			using var game = NewGame();
			var parent = new SceneObject(game);
			var child = new SceneObject(game);
			parent.AddChild(child);
			parent.TransformModel.Position = new Vector2D(100, 50);
			parent.TransformModel.Scale = new Vector2D(2, 3);
			child.TransformModel.Position = new Vector2D(10, 10);

			// Updating the parent computes the child's transform too; without it the world point
			// would come from stale transforms.
			parent.Update(Frame(1));
			Vector2D world = child.CalculateLocalToWorld(new Vector2D(1, 1));

			// The point (1, 1) is offset by the child's (10, 10), scaled by the parent's (2, 3)
			// and moved by the parent's (100, 50), giving (122, 83).
			Assert.Equal(100 + 2 * (10 + 1), world.X);
			Assert.Equal(50 + 3 * (10 + 1), world.Y);
		}

		[Fact]
		public void MasksStackDownTheTreeOwnMaskFirstAndALoneMaskStandsAlone()
		{
			using var game = NewGame();
			var outer = new MultiMaskTextureSceneObject(game, null);
			var inner = new MultiMaskTextureSceneObject(game, null);
			outer.AddChild(inner);

			outer.Update(Frame(1));

			// After the update, each object's processed mask model holds its own mask first, then
			// the masks of its ancestors from the nearest outward.
			var outerMasks = (MultiMaskModel)outer.ProcessedCustomModels[MultiMaskModel.IntType];
			var innerMasks = (MultiMaskModel)inner.ProcessedCustomModels[MultiMaskModel.IntType];
			Assert.Equal(1, outerMasks.ModelsCount);
			Assert.Equal(2, innerMasks.ModelsCount);
			Assert.Same(inner.MaskModel, innerMasks.MaskModels[0]);
			Assert.Same(outer.MaskModel, innerMasks.MaskModels[1]);

			// Taken out of the outer object, the inner one is back to its own mask alone.
			outer.RemoveChild(inner);
			inner.Update(Frame(2));
			// The same model object is refilled on the next update, so the reference taken above
			// now shows a count of 1.
			Assert.Equal(1, innerMasks.ModelsCount);
		}

		[Fact]
		public void MasksNestedFiveDeepKeepTheFourSlotsAndTheOwnMaskFirst()
		{
			using var game = NewGame();
			var root = new MultiMaskTextureSceneObject(game, null);
			var inner = root;
			// Four children chained under the root make five nested objects, each with its own
			// mask.
			for (int i = 0; i < 4; i++)
			{
				var next = new MultiMaskTextureSceneObject(game, null);
				inner.AddChild(next);
				inner = next;
			}

			root.Update(Frame(1));

			var masks = (MultiMaskModel)inner.ProcessedCustomModels[MultiMaskModel.IntType];
			// The innermost object's count is capped at MaxMaskModels, and whichever masks are
			// left out, its own mask keeps slot 0.
			Assert.Equal(MultiMaskModel.MaxMaskModels, masks.ModelsCount);
			Assert.Same(inner.MaskModel, masks.MaskModels[0]);
		}

		[Fact]
		public void BreadthFirstSearchFindsTheNearestMatchOfTheType()
		{
			using var game = NewGame();
			var root = new SceneObject(game) { Id = "root" };
			var deep = new SceneObject(game);
			var deeper = new SceneObject(game) { Id = "sound" };
			var near = new SceneObject(game) { Id = "sound" };
			root.AddChild(deep);
			deep.AddChild(deeper);
			root.AddChild(near);

			// A depth-first walk would meet the deeper one first.
			Assert.Same(near, root.BfSearch<SceneObject>("sound"));
			// The search includes the node it starts from. A type the objects are not, or an id no
			// object has, gives null.
			Assert.Same(root, root.BfSearch<SceneObject>("root"));
			Assert.Null(root.BfSearch<string>("sound"));
			Assert.Null(deep.BfSearch<SceneObject>("none"));
		}

		[Fact]
		public void ACubicColourAnimationPlaysBetweenItsTwoKeyframes()
		{
			using var game = NewGame();
			var target = new SceneObject(game);
			var animation = new Evtero.Resource.Scene.V1.Animation { Iterations = 1 };
			animation.Animations["Color"] = new Evtero.Resource.Scene.V1.Interpolation<Color>
			{
				TransformationType = Evtero.Resource.Scene.V1.TransformationType.Absolute,
				InterpolationType = Evtero.Resource.Scene.V1.InterpolationType.Cubic,
				Iterations = 1,
				Frames = new[]
				{
					new Evtero.Resource.Scene.V1.Transformation<Color> { Time = 0, value = new Color(0, 0, 0, 255) },
					new Evtero.Resource.Scene.V1.Transformation<Color> { Time = 1, value = new Color(200, 200, 200, 255) }
				}
			};
			var action = new Evtero.Scene.V1.Builders.V1.ActionBuilder().BuildAction(target, animation);

			action.Begin();
			// A 500 ms step is expected to reach the middle between the two keyframes, so red is
			// 100 on the way from 0 to 200.
			action.Step(500);

			Assert.Equal(100, target.TransformModel.Color.R);
		}

		[Fact]
		public void ARenderTargetEnteringTheLoopOnAReadyDeviceRendersOffscreen()
		{
			using var game = NewGame();
			var target = new RenderTargetSceneObject(game);

			target.SetInUpdateRenderLoop(true);
			// Entering the loop before the pass lets the pass render the target, and the renderer
			// must end up no longer dirty.
			game.RenderTargetPass.Do(Frame(1));

			Assert.False(target.Renderer.Dirty);
		}

		[Fact]
		public void AScreenObjectAlignedRightAndCentreSitsAtThatPointOfTheScreen()
		{
			using var game = NewGame();
			game.RenderSupport.DefaultProjectionState = new Evtero.Graphics.States.ProjectionState(Evtero.Graphics.States.ProjectionDescription.Orthogonal(0, 0, 800, 600));
			var screen = new ScreenSceneObject(game) { HAlignment = Evtero.Renderers.HAlignment.Right, VAlignment = Evtero.Renderers.VAlignment.Center };

			Vector2D position = screen.CalculateTransformModel().WorldTransform.Position;

			// With an 800 × 600 orthogonal projection, right alignment puts x at 800, and centre
			// alignment puts y at 600 / 2 = 300.
			Assert.Equal(800, position.X);
			Assert.Equal(300, position.Y);
		}

		[Fact]
		public void APodNodeTurnedAboutTwoAxesAtOnceGetsAnglesThatRebuildItsTurn()
		{
			using var game = NewGame();
			// A quarter turn about (1, 0, 1).
			var key = new Evtero.Resource.Pod.Rotation { Xyz = new Vector3D(0.5f, 0f, 0.5f), W = (float)Math.Sqrt(0.5) };
			var scene = new Evtero.Resource.Pod.PodScene
			{
				NodeCount = 1, Nodes = new[] { new Evtero.Resource.Pod.Node { ParentIndex = -1, Rotations = new[] { key } } },
				Materials = new Evtero.Resource.Pod.Material[0], Textures = new Evtero.Resource.Pod.Texture[0], Meshes = new Evtero.Resource.Pod.Mesh[0],
				Lights = new Evtero.Resource.Pod.Light[0], Cameras = new Evtero.Resource.Pod.Camera[0]
			};

			var node = new Evtero.Scene.Builders.Pod.NodeBuilder(game, null).BuildNodes(scene)[0];

			Matrix4D.CreateFromRotationXYZ(node.TransformModel.AngleInRadians, out var turned);
			Matrix4D.CreateFromQuaternion(new Quaternion(key.Xyz.X, key.Xyz.Y, key.Xyz.Z, key.W), out var expected);
			// Only the off-diagonal terms are compared, to four decimal places. The angles rebuild
			// the turn if these match the quaternion's own matrix.
			Assert.Equal(expected.M12, turned.M12, 4);
			Assert.Equal(expected.M13, turned.M13, 4);
			Assert.Equal(expected.M23, turned.M23, 4);
		}

		[Fact]
		public void TappingATextFieldWithNoTextOpensTheKeyboard()
		{
			using var game = NewGame();
			var field = new Evtero.Scene.V3.Widgets.BitmapTextEditNode(game, null, 0);
			object opened = null;
			// The handler records the argument of InputOpened, which must be the field itself.
			game.Platform.SoftInput.InputOpened += r => opened = r;

			field.ShowSoftInput();

			Assert.Same(field, opened);
		}

		[Fact]
		public void AProportionalThumbAtTheContentsEndEndsAtTheTracksEndAfterThePageGrows()
		{
			var bar = new Evtero.Scene.V3.Widgets.NumericBar(new Evtero.Utils.ProportionalStrategy());
			// Maps content onto a virtual track of 200. A page of 100 in 1000 becomes 100 × 200 /
			// 1000 = 20, and position 900 maps to 180, so the thumb ends at 200.
			bar.SetVirtualContentParameters(20, 200);
			bar.SetContentParameters(900, 100, 1000);
			Assert.Equal(20, bar.Value.VirtPageSize);
			Assert.Equal(180f, bar.Value.VirtPos);

			// Half the content in a page: the thumb is half the track and ends at its end.
			bar.SetContentParameters(500, 500, 1000);

			// A page of 500 in 1000 is half of 200, a page of 100, and position 500 maps to 100,
			// so the thumb again ends at 200.
			Assert.Equal(100, bar.Value.VirtPageSize);
			Assert.Equal(100f, bar.Value.VirtPos);
		}
	}
}
