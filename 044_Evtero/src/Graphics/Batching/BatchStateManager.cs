/*
 * Tracks a stack of render states and one active render buffer, and restarts that buffer only when
 * drawing would otherwise use the wrong buffer or outdated states. Begin seeds the stack with an
 * all-null base entry and starts the current buffer. PushStates and PopStates only edit the stack
 * and set a dirty flag, and the change takes effect the next time one of the Use methods runs.
 * UseRenderBuffer either switches buffers, beginning the new one with the stack top, or restarts
 * the same buffer when the top differs from the states it was last begun with. End and Flush close
 * or restart the current buffer directly.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Evtero.Dev;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;

namespace Evtero.Graphics.Batching
{
    public class BatchStateManager
    {
        private readonly IQuadRenderBuffer[] _quadRenderBuffers;
        private readonly IPrimitiveRenderBuffer[] _primitiveRenderBuffers;
        private readonly IQuadRenderBuffer[] _quadInstancedRenderBuffers;
        private readonly IRenderObjectBuffer _renderObjectBuffer;

        /// <summary>
        /// Never assigned after construction, so it keeps the default value with every state null;
        /// Begin pushes it as the stack's base entry.
        /// </summary>
        private readonly BatchStates _states;
        private readonly Stack<BatchStates> _statesStack;

        private IRenderBuffer _currentRenderBuffer; // Обязателен для начала использования состояний
        /// <summary>
        /// The states the current buffer was last begun with; UseRenderBuffer compares the stack
        /// top against it to decide whether a restart is needed.
        /// </summary>
        private BatchStates _lastDrawingStates;
        private InterruptBatchReason _interruptBatchReason;

        /// <summary>
        /// Set by every push and pop and cleared whenever rendering is started or restarted, so
        /// UseRenderBuffer can skip the comparison when the stack was not touched.
        /// </summary>
        private bool _stackChanged;

        public BatchStateManager(RenderContext renderContext, IRenderBuffer currentRenderBuffer)
        {
            // 1) Присвоить ресурсы рисования сущностей
            _quadRenderBuffers = renderContext.QuadRenderBuffers;
            _primitiveRenderBuffers = renderContext.PrimitiveRenderBuffers;
            _quadInstancedRenderBuffers = renderContext.QuadInstancedRenderBuffers;

            _renderObjectBuffer = renderContext.RenderObjectBuffer;
            
            _statesStack = new Stack<BatchStates>();
            _states = new BatchStates();
            _currentRenderBuffer = currentRenderBuffer;
        }

        public InterruptBatchReason InterruptBatchReason => _interruptBatchReason;
        public IRenderBuffer CurrentRenderBuffer => _currentRenderBuffer;

        #region Use of render buffers
        /// <summary>
        /// intType indexes the array taken from RenderContext, as InstancedQuadBatch does with a
        /// vertex layout's Description.IntType; an index outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IQuadRenderBuffer UseQuadRenderBuffer(int intType)
        {
            // 1) Берём из списка, чтоб два раза не звать тоже самое
            IQuadRenderBuffer renderBuffer = _quadRenderBuffers[intType];

            UseRenderBuffer(renderBuffer);
            return renderBuffer;
        }

        public IQuadRenderBuffer UseQuadInstancedRenderBuffer(int intType)
        {
            // 1) Берём из списка, чтоб два раза не звать тоже самое
            IQuadRenderBuffer renderBuffer = _quadInstancedRenderBuffers[intType];
            
            UseRenderBuffer(renderBuffer);
            return renderBuffer;
        }

        public IPrimitiveRenderBuffer UsePrimitiveRenderBuffer(int intType)
        {
            // 1) Берём из списка, чтоб два раза не звать тоже самое
            IPrimitiveRenderBuffer renderBuffer = _primitiveRenderBuffers[intType];
            
            UseRenderBuffer(renderBuffer);
            return renderBuffer;
        }

        public IRenderObjectBuffer UseRenderObjectBuffer()
        {
            UseRenderBuffer(_renderObjectBuffer);
            return _renderObjectBuffer;
        }
        #endregion

        /// <summary>
        /// Must run before any push, pop or Use call, because it puts the base entry on the stack
        /// that PeekStates, PushStates and UseRenderBuffer read; the nulls passed to BeginRender
        /// match that all-null base entry.
        /// </summary>
        public void Begin()
        {
            // 1) Очистить стек состояний
            _statesStack.Clear();
            _statesStack.Push(_states);

            // 2) Добавить состояние
            _lastDrawingStates = _states;
            _stackChanged = false;

            _currentRenderBuffer.BeginRender(null, null, null, null, null, null);
        }

        /// <summary>
        /// Ends the current buffer without touching the stack; the next Begin clears and reseeds
        /// it.
        /// </summary>
        public void End()
        {
            _currentRenderBuffer.EndRender();
        }

        /// <summary>
        /// Restarts the current buffer with the stack top whether or not it changed, and records
        /// those states as last drawn so the next Use call finds nothing pending.
        /// </summary>
        public void Flush()
        {
            // 1) Замена буфера
            _currentRenderBuffer.EndRender();

            _stackChanged = false;
            _lastDrawingStates = _statesStack.Peek();
            _currentRenderBuffer.BeginRender(_lastDrawingStates.BlendState, _lastDrawingStates.SamplerState,
                _lastDrawingStates.RasterizerContext, _lastDrawingStates.DepthStencilState,
                _lastDrawingStates.ProjectionState, _lastDrawingStates.Effect);
        }

        public BatchStates PeekStates()
        {
            return _statesStack.Peek();
        }

        #region Push batch states
        public void PushStates(Effect effect)
        {
            PushStates(null, null, null, null, null, effect);
        }

        public void PushStates(BlendState blendState, Effect effect)
        {
            PushStates(blendState, null, null, null, null, effect);
        }
        
        /// <summary>
        /// Merges onto the current top rather than replacing it: BatchStates is a struct, so Peek
        /// returns a copy, null arguments keep the inherited value, and only that copy changes
        /// before it is pushed. For example, with top {blend A, effect E}, PushStates(effect F)
        /// pushes {blend A, effect F}, and a later PopStates restores {blend A, effect E}.
        /// </summary>
        public void PushStates(BlendState blendState = null, SamplerState samplerState = null, RasterizerContext rasterContext = null, DepthStencilState stencilState = null,
            ProjectionState projectionState = null, Effect effect = null)
        {
            BatchStates lastStates = _statesStack.Peek();

            if (blendState != null) lastStates.BlendState = blendState;
            if (samplerState != null) lastStates.SamplerState = samplerState;
            if (rasterContext != null) lastStates.RasterizerContext = rasterContext;
            if (stencilState != null) lastStates.DepthStencilState = stencilState;
            if (projectionState != null) lastStates.ProjectionState = projectionState;
            if (effect != null) lastStates.Effect = effect;

            _statesStack.Push(lastStates);
            _stackChanged = true;
        }
        
        /// <summary>
        /// Pushes the given set as it is, without merging, so its null fields replace the inherited
        /// ones.
        /// </summary>
        public void PushStates(BatchStates state)
        {
            _statesStack.Push(state);
            _stackChanged = true;
        }
        #endregion

        /// <summary>
        /// Each pop should pair with an earlier push: popping the base entry from Begin empties the
        /// stack, and the next Peek throws InvalidOperationException. The flag is set even when the
        /// new top equals the last drawn states, and UseRenderBuffer then finds them equal and does
        /// not restart.
        /// </summary>
        public BatchStates PopStates()
        {
            _stackChanged = true;
            return _statesStack.Pop();
        }

        /// <summary>
        /// Only takes effect in builds that define PROFILE; when DebugOptions.DisableBatchState is
        /// set, it clears every state except Effect in the caller's copy through the ref parameter.
        /// </summary>
        [Conditional("PROFILE")]
        private void CheckState(ref BatchStates state)
        {
            if (DebugOptions.DisableBatchState)
            {
                state.BlendState = null;
                state.SamplerState = null;
                state.RasterizerContext = null;
                state.DepthStencilState = null;
                state.ProjectionState = null;
            }
        }

        /// <summary>
        /// Follows the same PROFILE-only pattern as CheckState and clears just the Effect when
        /// DebugOptions.DisableEffectProgram is set.
        /// </summary>
        [Conditional("PROFILE")]
        private void CheckEffect(ref BatchStates state)
        {
            if (DebugOptions.DisableEffectProgram)
            {
                state.Effect = null;
            }
        }

        /// <summary>
        /// A reference comparison picks one of two paths: a different buffer is always begun with
        /// the stack top, while the same buffer is restarted only if the stack changed to states
        /// that differ from the last drawn ones.
        /// </summary>
        private void UseRenderBuffer(IRenderBuffer renderBuffer)
        {
            // 1) Заменить буфер, если выбран неправильный
            if (_currentRenderBuffer != renderBuffer)
            {
                _currentRenderBuffer.EndRender();

                // 0) Так как начинается новый буфер, берутся текущие состояния стека
                _lastDrawingStates = _statesStack.Peek();
                renderBuffer.BeginRender(_lastDrawingStates.BlendState, _lastDrawingStates.SamplerState,
                    _lastDrawingStates.RasterizerContext, _lastDrawingStates.DepthStencilState,
                    _lastDrawingStates.ProjectionState, _lastDrawingStates.Effect);

                // The new buffer already started with the current top, so clearing the flag keeps
                // the check below from ending and beginning it a second time.
                _stackChanged = false;
                _currentRenderBuffer = renderBuffer;
            }

            // 2) Проверка состояний, если они изменились
            if (_stackChanged)
            {
                _stackChanged = false;

                // Рисование перезапускается только если состояния действительно отличаются
                // (кроме случае, если изменения скомпенсировали друг друга
                // и состояния такие же как и до этого)
                BatchStates stackState = _statesStack.Peek();

                // A push followed by a matching pop leaves the top equal to the last drawn states,
                // so nothing is restarted and the batch continues.
                if (!BatchStates.Equals(in stackState, in _lastDrawingStates))
                {
                    _currentRenderBuffer.EndRender();
                    _currentRenderBuffer.BeginRender(stackState.BlendState, stackState.SamplerState, stackState.RasterizerContext,
                        stackState.DepthStencilState, stackState.ProjectionState, stackState.Effect);

                    _lastDrawingStates = stackState;
                }
            }
        }

        /// <summary>
        /// Like SetInterruptBatchReason, it only changes the field in PROFILE builds; otherwise
        /// InterruptBatchReason keeps its default value.
        /// </summary>
        [Conditional("PROFILE")]
        private void ResetInterruptBatchReason()
        {
            _interruptBatchReason = InterruptBatchReason.None;
        }

        [Conditional("PROFILE")]
        private void SetInterruptBatchReason(InterruptBatchReason reason)
        {
            _interruptBatchReason = reason;
        }
    }
}
