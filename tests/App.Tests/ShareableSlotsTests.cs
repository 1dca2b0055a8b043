/*
 * Checks that the shareable slots provider, when asked during a real frame of the started app,
 * reports a renderer state whose viewport covers the display and whose program is set. A probe
 * component is added to the game on its game thread. It draws a texture every frame and, from its
 * second frame, asks the provider once, while the test polls until that answer appears.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;
using Slots.Common;
using Slots.Common.Scene.Components;
using Slots.Common.Screen;
using StandIns;

namespace App.Tests
{
    public class ShareableSlotsTests
    {
        /// <summary>
        /// A part of the game's frame that draws a texture, then (from the next frame on, with the renderer's program
        /// bound) asks for the renderer's state as a shared slot's drawing would.
        /// </summary>
        private sealed class RendererStateProbe : GameComponent
        {
            private readonly IShareableRendererStateProvider _provider;
            private readonly TextureRenderer _renderer = new TextureRenderer { Size = new Size(8, 8) };

            public RendererStateProbe(Game game, IShareableRendererStateProvider provider) : base(game)
            {
                _provider = provider;
            }

            public RenderState State { get; private set; }

            public override void Draw(RenderContext renderContext)
            {
                if (_renderer.Texture != null)
                    State ??= _provider.GetRendererState(renderContext);
                // The 8x8 RGBA texture is created once, on the first frame, and reused by every
                // later draw.
                _renderer.Texture ??= Game.GraphicsDevice.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, 8, 8, true, IntPtr.Zero);
                _renderer.Draw(Vector2D.Zero, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
            }
        }

        [Fact]
        public async Task The_shareable_slots_sdk_answers_the_renderers_state_within_the_started_apps_frame()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var game = container.Resolve<Game>();
                var probe = new RendererStateProbe(game, container.Resolve<IShareableRendererStateProvider>());
                await container.Resolve<IDispatcher>().ToGameThreadAsync(() => container.Resolve<IComponentManager>().Add(probe, new ComponentOption()));
                // Polls up to 100 × 100 ms = 10 s for the probe's first state.
                for (var i = 0; i < 100 && probe.State == null; i++)
                    await Task.Delay(100);

                Assert.NotNull(probe.State);
                // The frame's target fills the screen, and a program draws it.
                Assert.Equal(new[] { game.GameView.CurrentDisplayMode.Width, game.GameView.CurrentDisplayMode.Height }, probe.State.viewport[2..]);
                Assert.NotEqual(0, probe.State.program);
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
