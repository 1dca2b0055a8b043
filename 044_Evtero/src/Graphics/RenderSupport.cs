using System.Collections.Generic;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Threading;
using static Evtero.Graphics.VertexLayout.LayoutDescription;

namespace Evtero.Graphics
{
    /// <summary>
    /// What every drawing part of a game shares on its graphics device: the state managers and
    /// the default states, the programs and effects, the quad geometry, the layouts that render
    /// buffers are made for, and the plain-colour textures.
    /// </summary>
    public class RenderSupport : Disposable
    {
        public readonly IGraphicsDevice GraphicsDevice;
        public readonly ProgramManager ProgramManager;
        public readonly BlendStatesManager BlendStatesManager;
        public readonly SamplerStatesManager SamplerStatesManager;
        public readonly DepthStencilStatesManager DepthStencilStatesManager;
        public readonly RasterizerStatesManager RasterizerStatesManager;
        public readonly TextureManager TextureManager;
        public readonly EffectFactory EffectFactory;
        public readonly DefaultProgramSet DefaultPrograms;
        public readonly QuadIndices QuadIndices;
        public readonly QuadVertices QuadVertices;

        /// <summary>
        /// Layouts that get quad and primitive render buffers in each render context.
        /// </summary>
        public readonly LayoutList RenderBufferLayouts;

        /// <summary>
        /// Layouts that get instanced quad render buffers where the device draws instances.
        /// </summary>
        public readonly LayoutList InstancedRenderBufferLayouts;

        public readonly BlendState DefaultBlendState;
        public readonly SamplerState DefaultSamplerState;
        public readonly DepthStencilState DefaultDepthStencilState;
        public readonly RasterizerContext DefaultRasterizerContext;
        public readonly NullEffect NullEffect;

        /// <summary>
        /// The projection drawing uses unless a node sets its own: by default the game view's
        /// pixels, origin top-left.
        /// </summary>
        public ProjectionState DefaultProjectionState { get; set; }

        private Deferred.SharedPools _sharedPools;

        /// <summary>
        /// The pools that deferred contexts record into and their executor frees to; made on first
        /// use, as only deferred rendering needs them.
        /// </summary>
        public Deferred.SharedPools SharedPools
        {
            get
            {
                if (_sharedPools == null)
                    System.Threading.Interlocked.CompareExchange(ref _sharedPools, new Deferred.SharedPools(), null);
                return _sharedPools;
            }
        }

        public RenderSupport(Game game)
        {
            GraphicsDevice = game.GraphicsDevice;
            IThreadEnvironment environment = game.Platform.GameThreadEnvironment;

            ProgramManager = new ProgramManager(environment, GraphicsDevice, game.Platform.ProgramFactory);
            BlendStatesManager = new BlendStatesManager(environment, GraphicsDevice);
            SamplerStatesManager = new SamplerStatesManager(environment, GraphicsDevice);
            DepthStencilStatesManager = new DepthStencilStatesManager(environment, GraphicsDevice);
            RasterizerStatesManager = new RasterizerStatesManager(environment, GraphicsDevice);
            TextureManager = new TextureManager(environment, GraphicsDevice);
            DefaultPrograms = new DefaultProgramSet(ProgramManager);
            QuadIndices = new QuadIndices(GraphicsDevice);
            QuadVertices = new QuadVertices(GraphicsDevice);

            RenderBufferLayouts = new LayoutList();
            RenderBufferLayouts.Add(LayoutPosition2DColor.Description);
            RenderBufferLayouts.Add(LayoutPosition2DTexture.Description);
            RenderBufferLayouts.Add(LayoutPosition2DColorTexture.Description);
            RenderBufferLayouts.Add(LayoutPosition2DColorFTexture.Description);
            RenderBufferLayouts.Add(LayoutPosition3DColorTexture.Description);
            InstancedRenderBufferLayouts = new LayoutList();
            InstancedRenderBufferLayouts.Add(LayoutPosition2DTransformColorTexture.Description);

            DefaultBlendState = BlendStatesManager.AlphaBlend;
            DefaultSamplerState = SamplerStatesManager.LinearClamp;
            DefaultDepthStencilState = DepthStencilStatesManager.Disabled;
            DefaultRasterizerContext = new RasterizerContext(RasterizerStatesManager.ScissorDisableViewPortDisable);

            var view = game.GameView.TargetView;
            DefaultProjectionState = new ProjectionState(ProjectionDescription.Orthogonal(0, 0,
                view?.Width ?? 0, view?.Height ?? 0));

            EffectFactory = new EffectFactory(this);
            NullEffect = new NullEffect(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            QuadVertices.Dispose();
            QuadIndices.Dispose();
            TextureManager.Dispose();
            RasterizerStatesManager.Dispose();
            DepthStencilStatesManager.Dispose();
            SamplerStatesManager.Dispose();
            BlendStatesManager.Dispose();
            ProgramManager.Dispose();
            _sharedPools?.Dispose();
        }

        public class LayoutList
        {
            private readonly List<LayoutDescription> _items = new List<LayoutDescription>();

            public void Add(LayoutDescription description) => _items.Add(description);

            public IReadOnlyList<LayoutDescription> Items => _items;
        }

        /// <summary>
        /// The base programs by their low seven define bits (CommonDefines.Mask), made at first
        /// use.
        /// </summary>
        public class DefaultProgramSet
        {
            private readonly ProgramManager _programManager;
            private readonly AbstractProgram[] _programs = new AbstractProgram[(int)CommonDefines.Mask + 1];

            public DefaultProgramSet(ProgramManager programManager)
            {
                _programManager = programManager;
            }

            public AbstractProgram this[ulong defines]
            {
                get
                {
                    defines &= CommonDefines.Mask;
                    return _programs[defines] ??= _programManager.GetResource(ProgramTypes.Base, defines);
                }
            }
        }
    }
}
