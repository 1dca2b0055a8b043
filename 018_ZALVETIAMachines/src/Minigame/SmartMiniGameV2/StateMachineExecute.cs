/*
 * Runs named sequences loaded from an XML config. Each name maps to a list of groups, and the
 * items in a group start together. The next group starts when the first item of the current group
 * raises Done. Execute cancels any running sequence, turns the named groups into IOnceExecute
 * items through ExecuteContainerList.Executers, and chains them through ExecuteComplex. When no
 * groups remain, InvokeEndEvent cleans up and raises OnExecuteEnded. Four kinds of item are
 * defined: one enters an FSM state, one runs an action, one sets a property on components, and one
 * runs another named sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Evtero.Actions;
using Evtero.Components;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class StateMachineExecute : IDisposable
    {
        #region Fields

        /// <summary>
        /// Maps each sequence name to its groups in run order.
        /// </summary>
        private readonly Dictionary<string, List<ExecuteContainerList>> _data;
        /// <summary>
        /// Holds the live items of the current run so that CleanUp can dispose them and
        /// ExecuteComplex can detect when the run has been replaced.
        /// </summary>
        private List<List<IOnceExecute>> _currentExecution;

        #endregion

        #region Construction

        public StateMachineExecute(Stream stream)
        {
            using (var xml = Evtero.Xml.Xml.Load(stream))
            {
                _data = StmConfigParser.Load(xml.Root);
            }
        }

        private StateMachineExecute(StateMachineExecute stateMachineExecute, bool withCurrentExecution)
        {
            // A new dictionary, but the ExecuteContainerList values are the same instances as in
            // the source.
            _data = new Dictionary<string, List<ExecuteContainerList>>(stateMachineExecute._data);
            if (withCurrentExecution && stateMachineExecute._currentExecution != null)
            {
                // A new outer list whose inner lists and items are shared with the source.
                _currentExecution = new List<List<IOnceExecute>>(stateMachineExecute._currentExecution);
            }
        }

        #endregion

        #region Events

        public event EventHandler<ExecuteArgs> OnExecuteEnded;

        #endregion

        #region Public Methods

        public void Execute(GameComponent scene, string methodName)
        {
            Execute(scene, methodName, null, null, null);
        }

        public void Execute(GameComponent scene, string methodName, object[] parameters, Dictionary<string, AbstractAction> dynamicActions = null, object element = null)
        {
            // Disposing the previous run's items first detaches their handlers, so a new call
            // replaces a running sequence instead of overlapping it. For an unknown name or a null
            // scene, nothing runs and no end event is raised.
            CleanUp();
            if (_data.ContainsKey(methodName) && scene != null)
            {
                // ToList builds the items once, so the same objects are started and later
                // disposed.
                _currentExecution = _data[methodName].Select(list => list.Executers(this, scene, parameters, dynamicActions)).ToList();
                // The end event carries the given element, or the method name when no element is
                // passed.
                ExecuteComplex(_currentExecution, element == null ? methodName : element);
            }
        }

        public void Dispose()
        {
            CleanUp();
            _data.Clear();
        }

        private void CleanUp()
        {
            if (_currentExecution != null && _currentExecution.Any())
            {
                var disposable = _currentExecution.SelectMany(list => list);
                foreach (var d in disposable)
                {
                    d.Dispose();
                }
                _currentExecution.Clear();
                _currentExecution = null;
            }
        }

        private static void ExecuteParallel(IEnumerable<IOnceExecute> states)
        {
            foreach (var p in states)
            {
                p.Start();
            }
        }

        /// <summary>
        /// Recursion walks the groups: with groups [A, B], A's items start; A's first item's Done
        /// calls this with [B]; B's first item's Done calls it with []; that raises the end event.
        /// </summary>
        private void ExecuteComplex(IEnumerable<IEnumerable<IOnceExecute>> sequenceStates, object argument)
        {
            // A name whose config produced no groups ends at once.
            if (!sequenceStates.Any())
            {
                InvokeEndEvent(argument);
                return;
            }
            var parallelExecute = sequenceStates.First();

            // The handler is attached before starting because an item can raise Done inside its
            // own Start call, for example a state that is already active or an initial property
            // change.
            parallelExecute.First().Done += (sender, e) =>
            {
                ExecuteComplex(sequenceStates.Skip(1), argument);
            };

            var execution = _currentExecution;
            // If starting an item synchronously finished or replaced the run, _currentExecution no
            // longer matches the captured reference, and TakeWhile stops the remaining items of
            // the group from starting.
            ExecuteParallel(parallelExecute.TakeWhile(p => ReferenceEquals(execution, _currentExecution)));
        }

        private void InvokeEndEvent(object argument)
        {
            // Cleaning up before raising the event lets a handler call Execute again on a fresh
            // run.
            CleanUp();
            if (OnExecuteEnded != null)
            {
                OnExecuteEnded(this, new ExecuteArgs(argument));
            }
        }

        public StateMachineExecute Copy(bool withCurrentExecution = true)
        {
            return new StateMachineExecute(this, withCurrentExecution);
        }

        #endregion
    }

    /// <summary>
    /// Carries either the element passed to Execute or the sequence name.
    /// </summary>
    public class ExecuteArgs : EventArgs
    {
        public ExecuteArgs(object element)
        {
            Element = element;
        }

        public object Element { get; private set; }
    }

    /// <summary>
    /// Base class for a single step. IsInitial is fixed at construction and decides in the
    /// subclasses whether the step reports completion through Done.
    /// </summary>
    abstract class BaseOnceExecute : IOnceExecute
    {
        #region Fields
        #endregion
        #region Interface IOnceExecute

        public event EventHandler Done;
        public bool IsInitial { get; private set; }

        #endregion

        #region Construction

        protected BaseOnceExecute(bool isInitial)
        {
            IsInitial = isInitial;
        }

        #endregion

        #region Public Methods

        public abstract void Start();
        public abstract void Dispose();

        #endregion

        #region Auxiluary Functions

        protected void RaiseDoneEvent()
        {
            if (Done != null)
            {
                Done(this, EventArgs.Empty);
            }
        }

        #endregion
    }

    class StateOnceExecute : BaseOnceExecute
    {
        #region Fields

        private readonly Evtero.Fsm.AbstractState _state;
        private readonly Evtero.Fsm.BaseState _machine;
        private readonly bool _isLoop;

        #endregion

        #region Construction

        public StateOnceExecute(Evtero.Fsm.BaseState machine, Evtero.Fsm.AbstractState state, bool loop, bool isInitial)
            : base(isInitial)
        {
            _isLoop = loop;
            _machine = machine;
            _state = state;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A subscription is made only when the step is initial or looping. A state that is already
        /// active counts as ended immediately. Otherwise, the state's id is sent as an event so
        /// that the machine enters it.
        /// </summary>
        public override void Start()
        {
            if (IsInitial || _isLoop)
            {
                Subscribe(_state);
            }
            if (_machine.GetActiveStates().Contains(_state))
            {
                StateEnded();
                return;
            }
            _machine.SendEvent(new Evtero.Events.ParamEvent<String>(_state.Id));
        }

        public override void Dispose()
        {
            Unsubscribe(_state);
        }

        #endregion

        #region Auxiliary Functions

        private void StateEnded()
        {
            // Unsubscribing first ensures that one entry of the state reports completion only
            // once.
            Unsubscribe(_state);
            RaiseDoneEvent();
            if (_isLoop)
            {
                // Looping steps raise Done and then send the machine back to its initial state.
                ReturnToInitial();
            }
        }

        private void Subscribe(Evtero.Fsm.AbstractState state)
        {
            // Completion means the enter action's Done when the state has an enter action,
            // otherwise the state's Finished. Unsubscribe makes the same choice so that handlers
            // are removed from the event they were added to.
            if (state.EnterAction != null)
            {
                state.EnterAction.Done += StateEnded;
            }
            else
            {
                state.Finished += StateEnded;
            }
        }
        
        private void Unsubscribe(Evtero.Fsm.AbstractState state)
        {
            if (state.EnterAction != null)
            {
                state.EnterAction.Done -= StateEnded;
            }
            else
            {
                state.Finished -= StateEnded;
            }
        }

        private void ReturnToInitial()
        {
            // Only ExclusiveState machines have an initial state to return to; for any other
            // machine, nothing is sent.
            var machine = _machine as Evtero.Fsm.ExclusiveState;
            if (machine != null)
            {
                _machine.SendEvent(new Evtero.Events.ParamEvent<String>(machine.InitialState.Id));
            }
        }

        #endregion
    }

    class ActionOnceExecute : BaseOnceExecute
    {
        #region Field

        private readonly ActionActivator _activator;
        private readonly AbstractAction _msAction;

        #endregion

        #region Construction

        public ActionOnceExecute(AbstractAction msAction, GameComponent scene, bool isInitial)
            : base(isInitial)
        {
            _msAction = msAction;
            // The activator runs the action on the game's frame pulse.
            _activator = new ActionActivator(scene.Game.FramePulse, msAction);
        }

        #endregion

        #region Public Methods

        private void ActionDone()
        {
            // Detaching here means each subscription yields a single Done.
            _msAction.Done -= ActionDone;
            RaiseDoneEvent();
        }

        public override void Start()
        {
            if (IsInitial)
            {
                // Non-initial actions still run but never report completion.
                _msAction.Done += ActionDone;
            }
            _activator.Start();
        }

        public override void Dispose()
        {
            if (_msAction != null)
            {
                _msAction.Done -= ActionDone;
            }
            if (_activator != null)
            {
                // Ending the activator stops an action that is still running when the run is
                // disposed.
                _activator.End();
            }
        }

        #endregion
    }

    class PropertyChangeOnceExecute : BaseOnceExecute
    {
        #region Fields

        private readonly List<GameComponent> _propertyHolders;
        private readonly String _propertyName;
        private readonly Object _value;

        #endregion

        #region Construction

        public PropertyChangeOnceExecute(List<GameComponent> holders, Object value, string propertyName, bool isInitial)
            : base(isInitial)
        {
            _propertyHolders = holders;
            _value = value;
            _propertyName = propertyName;
        }
        
        #endregion

        #region Public Methods

        public override void Dispose()
        {
            // Clears the list that was passed to the constructor, not a copy.
            _propertyHolders.Clear();
        }

        public override void Start()
        {
            foreach (var holder in _propertyHolders)
            {
                // The property is looked up by name in each holder's property map and set to the
                // same value on every holder.
                holder.GetPropertyMap().GetPropertyHolder(_propertyName).SetObject(holder, _value);
            }
            if (IsInitial)
            {
                // An initial step reports Done inside Start, so the sequence advances before Start
                // returns.
                RaiseDoneEvent();    
            }
        }

        #endregion
    }

    class LinkedStateExecute : BaseOnceExecute
    {
        #region Fields

        private readonly StateMachineExecute _machine;
        private readonly GameComponent _scene;
        private readonly Object[] _parameters;
        private readonly String _name;

        #endregion

        #region Construction

        public LinkedStateExecute(StateMachineExecute machine, GameComponent scene, Object[] parameters, String name, bool isInitial)
            : base(isInitial)
        {
            _machine = machine;
            _scene = scene;
            _parameters = parameters;
            _name = name;
        }

        #endregion

        #region Public Methods

        public override void Start()
        {
            // Done follows the linked machine's end event. A new handler is added on each Start.
            _machine.OnExecuteEnded += (sender, args) => RaiseDoneEvent();
            _machine.Execute(_scene, _name, _parameters, null, null);
        }

        public override void Dispose()
        {
            // Disposing the linked machine also clears its sequence data.
            _machine.Dispose();
        }

        #endregion
    }
}
