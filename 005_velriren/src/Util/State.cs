/*
 * Models nested states for a state machine. Each state knows its parent, and DoEnter and DoExit
 * walk up that chain so a transition enters or exits only the ancestors it does not share with the
 * other state. A message passes from a state up to its ancestors until one handler accepts it.
 * Enter and Exit are the hooks subclasses override, and the Do methods decide which states run
 * them.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data;

namespace VelriRen.Util
{
    /// <summary>
    /// A state of a StateMachine. States nest: entering a child from outside enters its ancestors
    /// first, leaving it for a state outside an ancestor exits the child, then the ancestor.
    /// </summary>
    public class State
    {
        public int Id { get; }
        public string Name { get; set; }
        public string ViewId { get; set; }
        public State ParentState { get; private set; }

        public Action<State> OnEnter;
        public Action<State> OnExit;
        public Action<State, bool> OnClose;
        public Func<DataMessage, bool> OnMessage;

        private List<State> children;

        public IEnumerable<State> Children
        {
            get { return children; }
            set
            {
                // Assigning null leaves no children, and each new child gets this state as its
                // parent through AddChild.
                children = null;
                if (value != null)
                {
                    foreach (State s in value)
                        AddChild(s);
                }
            }
        }

        public State(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public State AddChild(State child)
        {
            if (children == null)
                children = new List<State>();
            children.Add(child);
            child.ParentState = this;
            return this;
        }

        /// <summary>
        /// True if this state is the given state or nested in it.
        /// </summary>
        public bool ContainedIn(State ancestor)
        {
            for (State s = this; s != null; s = s.ParentState)
            {
                if (s == ancestor)
                    return true;
            }
            return false;
        }

        public void DoEnter(State oldState)
        {
            // Ancestors are entered first, from the top down, and only when the old state lies
            // outside the parent. For example, moving from sibling B to A under P skips P, while
            // coming from null enters P and then A.
            if (ParentState != null && (oldState == null || !oldState.ContainedIn(ParentState)))
                ParentState.DoEnter(oldState);
            Enter(oldState);
        }

        public void DoExit(State newState)
        {
            Exit(newState);
            // Exit runs from the bottom up: first this state, then each ancestor that the new
            // state is not inside.
            if (ParentState != null && (newState == null || !newState.ContainedIn(ParentState)))
                ParentState.DoExit(newState);
        }

        protected virtual void Enter(State oldState)
        {
            OnEnter?.Invoke(this);
        }

        protected virtual void Exit(State newState)
        {
            OnExit?.Invoke(this);
        }

        public virtual bool Message(DataMessage message)
        {
            // With no handler, or a handler that returns false, the message goes to the parent,
            // and the root returns false.
            if (OnMessage != null && OnMessage(message))
                return true;
            return ParentState != null && ParentState.Message(message);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
