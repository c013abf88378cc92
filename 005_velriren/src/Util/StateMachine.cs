/*
 * Runs a table of states indexed by id, with child states registered recursively. SetState queues
 * each request, and the outermost call drains the queue, so a request made inside a transition
 * runs after that transition instead of nesting. The listener hears once per drain, only when the
 * starting and final ids differ.
 */
using System;
using System.Collections.Generic;

namespace VelriRen.Util
{
    public class StateMachine
    {
        public interface IStateListener
        {
            void OnStateChanged(int oldStateId, int newStateId);
        }

        /// <summary>
        /// Caps pending requests, not total transitions: a ninth request while eight are still
        /// queued throws.
        /// </summary>
        public const int QUEUE_LIMIT = 8; // max queue size

        private State[] states;
        protected State currentState;
        protected int currentStateId = -1;
        private bool stateChanging;
        protected IStateListener listener;

        private Queue<int> transitions = new Queue<int>(QUEUE_LIMIT);

        public StateMachine(int stateLimit)
        {
            states = new State[stateLimit];
        }

        protected void DefineState(State state)
        {
            // The id must be below stateLimit, or this throws; a later state with the same id
            // replaces the earlier entry.
            states[state.Id] = state;
            if (state.Children != null)
            {
                foreach (State child in state.Children)
                {
                    DefineState(child);
                }
            }
        }

        public void SetStateListener(IStateListener sl)
        {
            listener = sl;
        }

        protected bool HasState(int stateId)
        {
            return stateId >= 0 && stateId < states.Length && states[stateId] != null;
        }

        public string GetStateName(int stateId)
        {
            if (stateId >= 0 && stateId < states.Length && states[stateId] != null)
            {
                return states[stateId].Name;
            }
            return "null";
        }

        public int StateId
        {
            get
            {
                return currentStateId;
            }
        }

        public string StateName
        {
            get
            {
                if (currentState != null)
                {
                    return currentState.Name;
                }
                return "null";
            }
        }

        public bool IsInState(int stateId)
        {
            if (stateId == currentStateId)
            {
                return true;
            }
            // Also true when ContainedIn reports that the current state lies inside the given
            // state.
            return stateId >= 0 && stateId < states.Length && currentState != null && states[stateId] != null && currentState.ContainedIn(states[stateId]);
        }

        public bool IsInTransition()
        {
            return stateChanging;
        }

        protected void SetState(int newStateId)
        {
            if (transitions.Count == QUEUE_LIMIT)
            {   // prevent recursive loops 
                throw new InvalidOperationException("State change queue is full - sign of an infinite loop");
            }
            transitions.Enqueue(newStateId);
            // A call made during a transition only enqueues, and the running loop below picks the
            // id up.
            if (!stateChanging)
            {
                int oldStateId = currentStateId;

                stateChanging = true;
                while (transitions.Count > 0)
                {
                    int id = transitions.Dequeue();
                    SetStateImpl(id);
                }
                stateChanging = false;

                // Intermediate states go unreported: A to B to C in one drain reports A to C, and
                // A to B back to A reports nothing.
                if (currentStateId != oldStateId && listener != null)
                {
                    listener.OnStateChanged(oldStateId, currentStateId);
                }
            }
        }

        protected virtual void SetStateImpl(int newStateId)
        {
            State newState = null;
            // A negative id or an undefined entry selects no state and sets the id to -1; an id at
            // or above stateLimit throws.
            if (newStateId > -1)
            {
                newState = states[newStateId];
            }
            // Requesting the current state again skips the hook, exit and enter.
            if (newState != currentState)
            {
                // The hook runs before exit, while currentState still holds the old state.
                OnStateChange(currentState, newState);
                if (currentState != null)
                {
                    currentState.DoExit(newState);
                }
                State oldState = currentState;
                // The switch happens before DoEnter, so enter code already sees the new state and
                // id.
                currentState = newState;
                if (currentState == null)
                {
                    currentStateId = -1;
                }
                else
                {
                    currentStateId = newStateId;
                }
                if (newState != null)
                {
                    newState.DoEnter(oldState);
                }
            }
        }

        protected virtual void OnStateChange(State oldState, State newState)
        { }
    }
}
