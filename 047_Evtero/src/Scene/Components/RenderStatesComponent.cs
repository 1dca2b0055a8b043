    /*
     * Holds an optional set of render states (projection, blend, sampler, rasterizer,
     * depth-stencil) plus an effect, along with a bit mask of which ones are currently assigned.
     * Each property setter stores its value, then sets the matching bit when the value is non-null
     * or clears it when null. As long as assignments go through the properties, StatesFlags
     * therefore mirrors exactly which fields hold a value. The fields are internal, so code in the
     * same assembly that writes them directly must keep _statesFlags in step itself.
     */
    using Evtero.Graphics.States;
    using Evtero.Graphics.Effects;

    namespace Evtero.Scene.Components
    {
        public class RenderStatesComponent
        {
            /// <summary>
            /// Each member is a distinct power of two, so members combine without overlap; for
            /// example, BlendState | DepthStencilState is 9.
            /// </summary>
            [System.Flags]
            public enum States
            {
                BlendState = 1,
                SamplerState = 2,
                RasterContext = 4,
                DepthStencilState = 8,
                ProjectionState = 16,
                Effect = 32
            }

            #region Fields

            internal ProjectionState _projectionState;
            internal BlendState _blendState;
            internal SamplerState _samplerState;
            internal RasterizerContext _rasterContext;
            internal DepthStencilState _depthStencilState;
            internal Effect _effect;

            /// <summary>
            /// Zero means no state is assigned; each bit is owned by one property setter below.
            /// </summary>
            internal States _statesFlags;

            #endregion

            public RenderStatesComponent()
            {
                // Starts at zero, matching the six fields, which all begin null.
                _statesFlags = default;
            }

            #region Properties

            public ProjectionState ProjectionState
            {
                get => _projectionState;
                set
                {
                    _projectionState = value;
                    // Worked example: starting from 0, assigning a blend state (1) and then an
                    // effect (32) gives 33; assigning null to BlendState afterwards leaves 32.
                    if (value != null)
                        _statesFlags |= States.ProjectionState;
                    else
                        _statesFlags &= ~States.ProjectionState;
                }
            }

            public BlendState BlendState
            {
                get => _blendState;
                set
                {
                    _blendState = value;
                    if (value != null)
                        _statesFlags |= States.BlendState;
                    else
                        _statesFlags &= ~States.BlendState;
                }
            }

            public SamplerState SamplerState
            {
                get => _samplerState;
                set
                {
                    _samplerState = value;
                    if (value != null)
                        _statesFlags |= States.SamplerState;
                    else
                        _statesFlags &= ~States.SamplerState;
                }
            }

            public RasterizerContext RasterizerContext
            {
                get => _rasterContext;
                set
                {
                    _rasterContext = value;
                    if (value != null)
                        _statesFlags |= States.RasterContext;
                    else
                        _statesFlags &= ~States.RasterContext;
                }
            }

            public DepthStencilState DepthStencilState
            {
                get => _depthStencilState;
                set
                {
                    _depthStencilState = value;
                    if (value != null)
                        _statesFlags |= States.DepthStencilState;
                    else
                        _statesFlags &= ~States.DepthStencilState;
                }
            }

            public Effect Effect
            {
                get => _effect;
                set
                {
                    _effect = value;
                    if (value != null)
                        _statesFlags |= States.Effect;
                    else
                        _statesFlags &= ~States.Effect;
                }
            }

            /// <summary>
            /// Read-only view of the mask; callers test a state with a bitwise AND, e.g.
            /// (StatesFlags &amp; States.Effect) != 0.
            /// </summary>
            public States StatesFlags => _statesFlags;

            #endregion
        }
    }
