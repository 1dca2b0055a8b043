/*
 * Records graphics commands on a DeferredContext, replays them on the OpenGL immediate context,
 * then reads pixels back. Each test brackets its recording with Begin and End. Replay waits for
 * the finished lists, runs the render-target pass list before the draw pass list, and then frees
 * both lists.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Deferred;
using Evtero.Renderers;

namespace Graphics.Tests
{
    /// <summary>
    /// A deferred context records what is asked of it; the executor replays the lists on the
    /// immediate OpenGL context.
    /// </summary>
    public class DeferredTests
    {
        /// <summary>
        /// Clears the view to opaque black and draws the texture at its own size at the origin, so
        /// anything outside the texture reads black.
        /// </summary>
        internal sealed class TextureComponent : GameComponent
        {
            private readonly TextureRenderer _renderer = new TextureRenderer();

            public TextureComponent(Game game, Texture2D texture) : base(game)
            {
                _renderer.Texture = texture;
                _renderer.Size = new Size(texture.Width, texture.Height);
            }

            public override void Draw(RenderContext renderContext)
            {
                renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
                _renderer.Draw(Vector2D.Zero, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
            }
        }

        private static void Replay(Game game, DeferredContext deferred)
        {
            // Blocks until the lists of an ended frame are available.
            deferred.WaitCommandList(out CommandList drawPassList, out CommandList renderTargetPassList);
            var executor = new CommandsExecutor(game.RenderSupport.SharedPools);
            IDeviceContext immediate = game.GraphicsDevice.ImmediateContext;
            executor.ExecuteCommandList(immediate, renderTargetPassList);
            executor.ExecuteCommandList(immediate, drawPassList);
            // Once replayed, the lists go back to the executor's shared pools.
            executor.FreeCommandList(renderTargetPassList);
            executor.FreeCommandList(drawPassList);
        }

        [Fact]
        public unsafe void TextureUploadsAreCopiedWhenRecordedAndMadeWhenReplayed()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            // The texture is created with no initial data, so its content comes only from the
            // recorded uploads.
            var texture = game.GraphicsDevice.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, 8, 8, true, IntPtr.Zero);
            var pixels = new uint[8 * 8];
            Array.Fill(pixels, 0xFF0000FFu);
            using var deferred = new DeferredContext(platform.GameView, game.RenderSupport);

            deferred.Begin();
            // The pixels are pinned only while SetData is recorded, so the data has to be copied
            // at that point.
            fixed (uint* data = pixels)
                deferred.SetData(texture, new IntPtr(data), 0);
            // Green into the same memory after recording: the recorded upload keeps red.
            Array.Fill(pixels, 0xFF00FF00u);
            // A blue rectangle over the top-left quarter.
            var blue = new uint[4 * 4];
            Array.Fill(blue, 0xFFFF0000u);
            // The sub-upload is pinned the same way, only while it is recorded.
            fixed (uint* data = blue)
                deferred.SetSubData(texture, new IntPtr(data), 0, 0, 0, 4, 4);
            deferred.End();
            // The full upload replays before the sub-upload, in the order they were recorded, so
            // the blue lands on top of the red.
            Replay(game, deferred);

            game.AddChild(new TextureComponent(game, texture));
            game.RunOneFrame();

            // (1, 1) lies in the blue quarter, (6, 6) lies outside it in the red, and (12, 12)
            // lies beyond the 8x8 texture, where the black clear shows.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(1, 1));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(6, 6));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(12, 12));
        }

        [Fact]
        public void ClearIsRecordedOnTheDrawPassListAndReplayed()
        {
            using var platform = new GlTestPlatform(8, 8);
            using var game = new Game(platform);
            using var deferred = new DeferredContext(platform.GameView, game.RenderSupport);

            deferred.Begin();
            // Selects the default framebuffer before the clear is recorded.
            deferred.SetRenderTarget(null);
            deferred.Clear(new Color(0, 255, 0, 255));
            deferred.End();
            Replay(game, deferred);

            Assert.Equal(new byte[] { 0, 255, 0, 255 }, platform.View.ReadPixel(4, 4));
        }

        [Fact]
        public void EndedFrameIsHandedOverWhenTheNextFrameBeginsFirst()
        {
            using var platform = new GlTestPlatform(8, 8);
            using var game = new Game(platform);
            using var deferred = new DeferredContext(platform.GameView, game.RenderSupport);

            deferred.Begin();
            deferred.Clear(new Color(0, 0, 255, 255));
            deferred.End();
            // A second Begin before the replay must not throw away the frame just ended, so Replay
            // still receives the blue clear.
            deferred.Begin();
            Replay(game, deferred);

            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(4, 4));
        }
    }
}
