/*
 * Holds the six pieces of pipeline state that a render buffer is begun with, and compares two such
 * sets to decide whether drawing must restart. Every field except Effect is compared by reference.
 * Effect counts as equal when the references match or when Effect.Equals says so. The PROFILE-only
 * SetInterruptBatchReason uses the same rules to record which fields differ.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;

namespace Evtero.Graphics.Batching
{
    public struct BatchStates
    {
        public BlendState BlendState;
        public SamplerState SamplerState;
        public RasterizerContext RasterizerContext;
        public DepthStencilState DepthStencilState;
        public ProjectionState ProjectionState;
        public Effect Effect;

        public static bool Equals(in BatchStates first, in BatchStates second)
        {
            // When first.Effect is null and second.Effect is not, the reference test fails and the
            // null check prevents the Equals call, so the result is false.
            return first.BlendState == second.BlendState &&
                   (first.Effect == second.Effect || first.Effect != null && first.Effect.Equals(second.Effect)) &&
                   first.ProjectionState == second.ProjectionState &&
                   first.DepthStencilState == second.DepthStencilState &&
                   first.SamplerState == second.SamplerState &&
                   first.RasterizerContext == second.RasterizerContext;
        }

        [Conditional("PROFILE")]
        public void SetInterruptBatchReason(in BatchStates other, ref InterruptBatchReason reason)
        {
            // Each differing field contributes its own flag, combined with |; for example, a new
            // blend state and a new sampler give BlendState | SamplerState, and two equal sets
            // give 0.
            reason = (BlendState != other.BlendState ? InterruptBatchReason.BlendState : 0) |
                     ((Effect != other.Effect && (Effect == null || !Effect.Equals(other.Effect))) ? InterruptBatchReason.Effect : 0) |
                     (ProjectionState != other.ProjectionState ? InterruptBatchReason.ProjectionState : 0) |
                     (DepthStencilState != other.DepthStencilState ? InterruptBatchReason.DepthStencilState : 0) |
                     (SamplerState != other.SamplerState ? InterruptBatchReason.SamplerState : 0) |
                     (RasterizerContext != other.RasterizerContext ? InterruptBatchReason.RasterizerContext : 0);
        }
    }
}
