/*
 * Caches rasterizer states by description and keeps the four scissor/viewport presets at hand.
 * RasterizerDescriptionComparer decides which descriptions the base manager treats as the same
 * key, and CreateResource builds a state through the device. GetState maps two flags straight to a
 * preset without any lookup.
 */
using System.Collections.Generic;
using Evtero.Graphics.States;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.Graphics {
    public class RasterizerDescriptionComparer : IEqualityComparer<RasterizerDescription> {
        public bool Equals(RasterizerDescription x, RasterizerDescription y) {
            return x.ScissorTestEnable == y.ScissorTestEnable
                   && x.ViewPortEnable == y.ViewPortEnable
                   && x.CullMode == y.CullMode
                   && x.FillMode == y.FillMode;
        }

        public int GetHashCode(RasterizerDescription obj) {
            // The two flags cancel under XOR when both are set, so both-on and both-off hash the
            // same, but Equals still separates them.
            return (obj.ScissorTestEnable ? 1 : 0)
                   ^ (obj.ViewPortEnable ? 1 : 0)
                   ^ (int) obj.CullMode
                   ^ (int) obj.FillMode;
        }
    }

    public class RasterizerStatesManager : AbstractStatesManager<RasterizerState, RasterizerDescription> {
        private readonly RasterizerState[] _rasterizerStates;

        public readonly RasterizerState
            ScissorDisableViewPortDisable,
            ScissorDisableViewPortEnable,
            ScissorEnableViewPortEnable,
            ScissorEnableViewPortDisable;

        public RasterizerStatesManager(IThreadEnvironment environment, IGraphicsDevice device) : base(environment,
            device, StaticSingleton<RasterizerDescriptionComparer>.Instance) {
            ScissorDisableViewPortDisable =
                GetResource(in RasterizerDescription.ScissorDisableViewPortDisable);
            ScissorDisableViewPortEnable = GetResource(in RasterizerDescription.ScissorDisableViewPortEnable);
            ScissorEnableViewPortEnable =
                GetResource(in RasterizerDescription.ScissorEnableViewPortEnable);
            ScissorEnableViewPortDisable =
                GetResource(in RasterizerDescription.ScissorEnableViewPortDisable);

            // The order follows the index formula in GetState, with bit 1 for scissor and bit 0
            // for viewport, not the order the fields are declared in.
            _rasterizerStates = new RasterizerState[4];

            _rasterizerStates[0] = ScissorDisableViewPortDisable;
            _rasterizerStates[1] = ScissorDisableViewPortEnable;
            _rasterizerStates[2] = ScissorEnableViewPortDisable;
            _rasterizerStates[3] = ScissorEnableViewPortEnable;
        }

        protected override RasterizerState CreateResource(ref RasterizerDescription description) {
            return Device.CreateRasterizerState(description);
        }

        public RasterizerState GetState(bool scissorEnable, bool viewPortEnable) {
            // For example, scissor on and viewport off gives 2 | 0 = 2, which is
            // ScissorEnableViewPortDisable.
            var index = (scissorEnable ? 2 : 0) | (viewPortEnable ? 1 : 0);

            return _rasterizerStates[index];
        }
    }
}
