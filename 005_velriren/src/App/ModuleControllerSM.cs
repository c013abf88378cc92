/*
 * State-machine module controller. States are stored in an array indexed by their Id, children
 * included. Transitions go through a queue, so SetState calls made while a transition runs are
 * carried out afterwards in order. Once the queue drains, the state id and name are marked
 * modified, the state view is requested and queued messages are retried. Messages are offered to
 * the current state, then to ProcessMessage, and are queued if neither handles them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.Util;

namespace VelriRen.App
{
    public class ModuleControllerSM : ModuleController
    {
        /// <summary>
        /// Reaching this many pending transitions throws, which stops states that keep requesting
        /// each other.
        /// </summary>
        public const int QUEUE_LIMIT = 8;

        /// <summary>
        /// Unhandled messages are capped at this count, and the oldest is dropped when the queue is
        /// full.
        /// </summary>
        public const int MES_QUEUE_LIMIT = 20;
        private State[] states;
        protected State currentState;
        private bool stateChanging;

        protected StateMachineVM StateView { get; set; }
        protected ViewMode StateViewMode { get; set; }
        public int StateId => currentStateId;
        public string StateName => currentState != null ? currentState.Name : "null";
        protected int currentStateId = -1;
        private Queue<int> transitions = new Queue<int>(QUEUE_LIMIT);
        private Queue<DataMessage> mesQueue;

        public ModuleControllerSM(DralavanApp app, ModuleDef def, int stateLimit) : base(app, def)
        {
            // The array size fixes the allowed ids: every state Id must be in the range 0 to
            // stateLimit minus one.
            states = new State[stateLimit];
        }

        protected virtual bool ProcessMessage(DataMessage message)
        {
            return false;
        }

        public void ClearMessageQueue()
        {
            mesQueue = null;
        }

        /// <summary>
        /// Registers a state and, recursively, all its children. A second state with the same Id
        /// replaces the first.
        /// </summary>
        protected void DefineState(State state)
        {
            states[state.Id] = state;
            if (state.Children != null)
            {
                foreach (var c in state.Children)
                {
                    DefineState(c);
                }
            }
        }

        protected bool HasState(int stateId)
        {
            return stateId < states.Length && states[stateId] != null;
        }

        protected string GetCurrentStateName()
        {
            if (currentState != null)
                return currentState.Name;
            return "null";
        }

        /// <summary>
        /// True for the current state or for any state the current one is contained in, so a child
        /// state also counts as being in its parent.
        /// </summary>
        public bool IsInState(int stateId)
        {
            if (stateId == currentStateId)
                return true;
            return stateId < states.Length && currentState != null && states[stateId] != null 
                && currentState.ContainedIn(states[stateId]);
        }

        public bool IsInTransition()
        {
            return stateChanging;
        }

        /// <summary>
        /// Only the outermost call runs the loop. Calls made from DoExit or DoEnter just enqueue
        /// and return. For example, if entering A calls SetState(B), B is queued and entered right
        /// after A. State data is published and the view requested once, after the last transition.
        /// </summary>
        protected virtual void SetState(int newStateId)
        {
            log.Debug("Requested state #", null, newStateId);
            if (transitions.Count == QUEUE_LIMIT)
                throw new InvalidOperationException("State change queue is full - sign of an infinite loop");
            transitions.Enqueue(newStateId);
            if (transitions.Count > 1)
            {
                log.Warn("Queueing # state transitions", null, transitions.Count);
            }
            if (!stateChanging)
            {
                stateChanging = true;
                while (transitions.Count > 0)
                {
                    var sid = transitions.Dequeue();
                    SetStateImpl(sid);
                }
                stateChanging = false;
                StateReg.SetModified(nameof(StateId));
                StateReg.SetModified(nameof(StateName));
                // A state view is shown only when the new state names a view and a StateView model
                // exists.
                if (currentState?.ViewId != null && StateView != null)
                {
                    // state view model
                    StateView.SetCurrentState(currentState);
                    Gui.RequestView(StateView, StateViewMode);
                }
                // Each queued message is offered to the new state. Unhandled ones keep their order
                // in a fresh queue, and an empty result sets the queue back to null.
                if (currentState != null && mesQueue != null)
                {
                    log.Debug("Try to process # queued messages in state $", currentState.Name, mesQueue.Count);
                    // process queued messages
                    var newQueue = new Queue<DataMessage>(MES_QUEUE_LIMIT);
                    while (mesQueue.Count > 0)
                    {
                        var mes = mesQueue.Dequeue();
                        if (!currentState.Message(mes))
                            newQueue.Enqueue(mes);
                    }
                    mesQueue = newQueue.Count > 0 ? newQueue : null;
                    if (mesQueue == null)
                        log.Info("Message queue empty");
                }
            }
        }

        /// <summary>
        /// An id of -1 leaves the machine in no state. An undefined id logs an error and keeps the
        /// current state. Moving to the same state does nothing. The old state exits before
        /// currentState changes, and the new state enters after, so DoEnter already sees itself as
        /// current.
        /// </summary>
        protected virtual void SetStateImpl(int newStateId)
        {
            State newState = null;
            if (newStateId > -1)
            {
                newState = states[newStateId];
                if (newState == null)
                {
                    log.Error("No State defined for ID #", null, newStateId);
                    return;
                }
            }
            if (newState != currentState)
            {
                if (log.IsInfo())
                {
                    var sb = new StringBuilder();
                    sb.Append("STATE ");
                    if (currentState == null)
                        sb.Append("[null]");
                    else
                        sb.Append(currentState.Name);
                    sb.Append(" -> ");
                    if (newState == null)
                        sb.Append("[null]");
                    else
                        sb.Append(newState.Name);
                    log.Info(sb.ToString());
                }
                if (currentState != null)
                    currentState.DoExit(newState);
                var oldState = currentState;
                currentState = newState;
                if (currentState == null)
                    currentStateId = -1;
                else
                    currentStateId = newStateId;
                if (newState != null)
                    newState.DoEnter(oldState);
            }
        }

        /// <summary>
        /// The StateView answers both its own ViewId and the module id. Otherwise the current state
        /// is returned only if it has the requested ViewId and is itself a view model.
        /// </summary>
        public override DralavanViewModel GetViewModel(string viewId)
        {
            if (StateView != null && (viewId == StateView.ViewId || viewId == ModuleId))
                return StateView;
            if (currentState?.ViewId == viewId)
            {
                if (currentState is DralavanViewModel vm)
                    return vm;
            }
            return null;
        }

        /// <summary>
        /// During a transition the current state is skipped, so a message goes to ProcessMessage
        /// and, if unhandled, waits in the queue until the transition finishes.
        /// </summary>
        public override void OnMessage(DataMessage message)
        {
            var handled = false;
            if (!stateChanging && currentState != null)
                handled = currentState.Message(message);
            if (!handled)
                handled = ProcessMessage(message);

            if (!handled)
            {
                // queue the message
                log.Info("Received message placed in queue");
                if (mesQueue == null)
                    mesQueue = new Queue<DataMessage>(MES_QUEUE_LIMIT);
                if (mesQueue.Count == MES_QUEUE_LIMIT)
                {
                    log.Error("Message queueu full - discarding oldest message");
                    mesQueue.Dequeue();
                }
                mesQueue.Enqueue(message);
            }
        }
    }
}
