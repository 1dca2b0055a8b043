/*
 * Checks how the tile map converts between flat 2D positions, iso positions and tile indices. Also
 * checks that a TileMapNode keeps a character's view parented to the layer of the tile the
 * character stands on. Each test builds a 4 by 3 map with 32-unit tiles, and the node tests drive
 * the node with hand-made GameTime frames instead of a game loop. The platform and game made for
 * each test are disposed after it.
 */
using System;
using System.IO;
using Evtero;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Iso;
using Xunit;

namespace EngineSystems.Tests
{
	public class IsoTests : IDisposable
	{
		private readonly NullPlatform _platform;
		private readonly DefaultGame _game;

		public IsoTests()
		{
			_platform = new NullPlatform(new NullPlatformOptions { CurrentDirectory = Path.GetTempPath() });
			_game = new DefaultGame(_platform, 1);
			// No game loop runs here: awaits go back to the thread pool.
			System.Threading.SynchronizationContext.SetSynchronizationContext(null);
		}

		/// <summary>
		/// The game is disposed before the platform it was created on.
		/// </summary>
		public void Dispose()
		{
			_game.Dispose();
			_platform.Dispose();
		}

		[Fact]
		public void MapPositionsGoToIsoAndBack()
		{
			var map = new TileMap(32, new Size(4, 3));

			// 2D (64, 32) is expected at iso (64, 48), and that iso point maps back to column 2,
			// row 1.
			map.PositionIsoAt2D(new Vector2D(64.0f, 32.0f), out Vector2D iso);
			Assert.Equal(new Vector2D(32.0f + 32.0f, 48.0f), iso);
			map.IndexAtIso(in iso, out TileIndex index);
			Assert.Equal(2, index.Column);
			Assert.Equal(1, index.Row);

			// x = 200 lies past four 32-unit columns, so the lookup gives TileIndex.Invalid, and
			// the data fetched for that index has no view.
			map.IndexAt(new Vector2D(200.0f, 10.0f), out TileIndex outside);
			Assert.True(TileIndex.Equals(in outside, in TileIndex.Invalid));
			Assert.Null(map.GetData(in outside).View);
		}

		[Fact]
		public void CharacterViewMovesIntoTheLayerOfItsTileEachUpdate()
		{
			var map = new TileMap(32, new Size(4, 3));
			var node = new TileMapNode(_game, map);
			var view = new AbstractNode(_game);
			var character = new Character(view);
			node.AddCharacter(character, new TileIndex(1, 2));
			var frame = new GameTime(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

			// After the first update the view sits in its starting tile's layer at position zero.
			node.Update(frame);
			Assert.Same(map.GetData(new TileIndex(1, 2)).View, view.Parent);
			Assert.Equal(Vector2D.Zero, view.TransformModel.Position);

			// Five units into the next column: the view joins that tile's layer, placed in iso by its
			// offset within the tile, raised by the tile's height.
			map.GetData(new TileIndex(2, 2)).Height = 6;
			character.Position2D = new Vector2D(69.0f, 64.0f);
			node.Update(new GameTime(2, TimeSpan.FromMilliseconds(16), TimeSpan.FromMilliseconds(16)));
			Assert.Same(map.GetData(new TileIndex(2, 2)).View, view.Parent);
			Assert.Equal(new Vector2D(5.0f, 2.5f - 6.0f), view.TransformModel.Position);
			// The view has been taken out of the old tile's layer.
			Assert.Equal(0, map.GetData(new TileIndex(1, 2)).View.Children.Count);
		}

		[Fact]
		public void ACharacterWalkingOffTheMapLeavesItsLayerAndComesBack()
		{
			var map = new TileMap(32, new Size(4, 3));
			var node = new TileMapNode(_game, map);
			var view = new AbstractNode(_game);
			var character = new Character(view);
			node.AddCharacter(character, new TileIndex(0, 0));
			node.Update(new GameTime(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));

			character.Position2D = new Vector2D(200.0f, 10.0f);
			node.Update(new GameTime(2, TimeSpan.FromMilliseconds(16), TimeSpan.FromMilliseconds(16)));
			// Off the map the view has no parent, and walking back onto tile (0, 0) attaches it to
			// that tile's layer again.
			Assert.Null(view.Parent);

			character.Position2D = new Vector2D(10.0f, 10.0f);
			node.Update(new GameTime(3, TimeSpan.FromMilliseconds(32), TimeSpan.FromMilliseconds(16)));
			Assert.Same(map.GetData(new TileIndex(0, 0)).View, view.Parent);
		}
	}
}
