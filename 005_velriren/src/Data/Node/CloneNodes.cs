/*
 * Deep-copies a data node, exposing the copy through Result while Execute itself returns NONE. An
 * unmodified group is copied by driving this object as a traverser: EnterGroup makes a new group
 * and pushes its parent, ProcessItem copies values into the current group, and ExitGroup pops,
 * storing the root copy once the stack is empty. Groups with CloneModifiedOnly set, and value
 * nodes, are copied by NodeFactory's CloneGroup and CloneValue.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class CloneNodes : NodeFactory, ITransaction, ITraverser
    {
        private readonly IDataNode target;
        private Stack<IGroupNode> stack;
        private IGroupNode currentGroup;

        public String NewName { get; set; }
        public IDataNode Result { get; private set; }

        public CloneNodes(IDataNode target)
        {
            this.target = target;
            NewName = target.Name;
        }

        public TransactionResult Execute(Logger log = null)
        {
            // The meta setters reject a MetaNode whose name differs from the node's, so keeping
            // meta under a new name would throw. The flag stays off for later runs of this object.
            if (NewName != target.Name)
                CloneKeepMeta = false;
            if (target.GetGroupNode() != null && !CloneModifiedOnly) //Group node
            {
                stack = new Stack<IGroupNode>();
                target.Process(this);
            }
            else if(target.GetGroupNode() != null) //Modified group node
            {
                Result = CloneGroup(target.GetGroupNode(), NewName);
            }
            else //Value node
            {
                Result = CloneValue(target.GetValueNode(), NewName);
            }
            return TransactionResult.NONE;
        }

        public bool EnterGroup(IGroupNode node)
        {
            IGroupNode newGroup = new DataGroupNode(node.Name);
            // Only the outermost group, met while currentGroup is still null, gets NewName; nested
            // groups keep their own names.
            if (currentGroup == null && NewName != null)
            {
                newGroup = new DataGroupNode(NewName);
            }
            if (CloneKeepMeta)
                newGroup.GroupMeta = node.GroupMeta;
            if (currentGroup != null)
            {
                currentGroup.Add(newGroup);
                stack.Push(currentGroup);
            }
            currentGroup = newGroup;
            return true;
        }

        public bool ExitGroup(IGroupNode node)
        {
            // The root is entered with an empty stack, so an empty stack here means the root copy
            // is complete.
            if (stack.Count > 0)
            {
                currentGroup = stack.Pop();
            }
            else
                Result = currentGroup;
            return true;
        }

        public bool ProcessItem(IValueNode item)
        {
            DataValueNode clone = new DataValueNode(item.Name, item.Value);
            if (CloneKeepMeta)
                clone.ValueMeta = item.ValueMeta;
            currentGroup.Add(clone);
            return true;
        }
    }
}
