using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)] public class Exec {
        public static ExecBuilder<T> AsyncBlock<T>(Func<Task<T>> action) {
            return new ExecBuilder<T>(action);
        }

        public static ExecBuilder AsyncBlock(Func<Task> action) {
            return new ExecBuilder(action);
        }

        public static ExecStrategy<T> CreateStrategy<T>(params Func<Func<Task<T>>, Task<T>>[] funcs) {
            return new ExecStrategy<T>(funcs);
        }
        
        public static ExecStrategy CreateStrategy(params Func<Func<Task>, Task>[] funcs) {
            return new ExecStrategy(funcs);
        }
    }

    [StructLayout(LayoutKind.Auto)] public class ExecStrategy<T> {
        private readonly Func<Func<Task<T>>, Task<T>>[] _funcs;

        public ExecStrategy(Func<Func<Task<T>>, Task<T>>[] funcs) {
            _funcs = funcs;
        }

        /// <summary>
        /// Runs the given function with the given error strategy steps. Steps are represented
        /// in the order in which the error management code will be composed. For example
        /// say you pass in three steps A, B, and C. If the given function fails, A is executed
        /// first, then B and finally C.
        /// </summary>
        public Task<T> Run(Func<Task<T>> funcOfTask) {
            // Each pass wraps the current chain, so the last step in _funcs ends up outermost.
            var friendAssFunc = funcOfTask;
            foreach (var function in _funcs) {
                // Local copies make each lambda capture this step and the chain built so far, not
                // later values.
                var stepCopy = function;
                var tempCopy = friendAssFunc;
                friendAssFunc = () => stepCopy(tempCopy);
            }
            // Nothing runs until here; with no steps this simply calls funcOfTask.
            return friendAssFunc();
        }
    }

    [StructLayout(LayoutKind.Auto)] public class ExecStrategy {
        private readonly Func<Func<Task>, Task>[] _funcs;

        public ExecStrategy(Func<Func<Task>, Task>[] funcs) {
            _funcs = funcs;
        }

        /// <summary>
        /// Runs the given function with the given error strategy steps. Steps are represented
        /// in the order in which the error management code will be composed. For example
        /// say you pass in three steps A, B, and C. If the given function fails, A is executed
        /// first, then B and finally C.
        /// </summary>
        public Task Run(Func<Task> funcOfTask) {
            // Last step in _funcs becomes outermost; with steps A, B, C the call goes C into B
            // into A into funcOfTask.
            var friendAssFunc = funcOfTask;
            foreach (var function in _funcs) {
                // Fresh locals per pass so each closure keeps its own step and inner chain.
                var stepCopy = function;
                var tempCopy = friendAssFunc;
                friendAssFunc = () => stepCopy(tempCopy);
            }
            return friendAssFunc();
        }
    }

    [StructLayout(LayoutKind.Auto)] public class ExecBuilder<T> {
        private Func<Task<T>> _action;

        public ExecBuilder(Func<Task<T>> action) {
            _action = action;
        }

        /// <summary>
        /// Appends the given error management step to the previous given step. Executes
        /// in LIFO order.
        /// </summary>
        public ExecBuilder<T> With(Func<Func<Task<T>>, Task<T>> recovery) {
            // Captures the chain before replacing _action; capturing _action itself would make the
            // step call itself.
            var givenAction = _action;
            // Each With wraps everything added before it, so the last added step runs first.
            _action = () => recovery(givenAction);
            return this;
        }

        /// <summary>
        /// Run all with steps and execute action.
        /// </summary>
        public Task<T> Build() {
            // Calling Build again runs the whole chain and the action again.
            return _action();
        }
    }

    [StructLayout(LayoutKind.Auto)] public class ExecBuilder {
        private Func<Task> _action;

        public ExecBuilder(Func<Task> action) {
            _action = action;
        }

        /// <summary>
        /// Appends the given error management step to the previous given step. Executes
        /// in LIFO order.
        /// </summary>
        public ExecBuilder With(Func<Func<Task>, Task> recovery) {
            // Snapshot of the current chain; the new step receives it as its inner call.
            var givenAction = _action;
            // Wrapping order makes the most recently added step the outermost.
            _action = () => recovery(givenAction);
            return this;
        }

        /// <summary>
        /// Run all with steps and execute action.
        /// </summary>
        public Task Build() {
            return _action();
        }
    }
}
