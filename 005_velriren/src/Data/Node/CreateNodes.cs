using System;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    //Create valid and complete DataNode structure based on Meta structure and available defaults
    public class CreateNodes : NodeFactory, ITransaction
    {
        
        public IGroupNode Target { get; private set; }
        private string childName;

        public CreateNodes()
        {
        }

        public CreateNodes(IGroupNode target)
        {
            this.Target = target;
        }

        public CreateNodes(MetaGroupNode meta)
        {
            Target = new DataGroupNode(meta);
        }

        public CreateNodes(IGroupNode target, String nodeName)
        {
            this.Target = target;
            this.childName = nodeName;
        }


        public virtual TransactionResult Execute(Logger log = null)
        {
            // Without a target or its meta there is nothing to build from; nothing changes and
            // NONE is returned.
            if (Target?.Meta == null)
                return TransactionResult.NONE;
            if(childName != null)
            {
                //Only create the child node data structure (so user can fill in only partial data)
                MetaNode childMeta = Target.GroupMeta?.GetNode(childName);
                // The child name must exist in the target's group meta.
                if (childMeta == null)
                    throw new TransactionException("MetaData not found");
                // A second child of the same name is refused unless its meta allows multiples.
                if (Target.GetChildCount(childName) > 0 && !childMeta.IsMultiple()) //Not allowed to add more than one
                    throw new DataRestrictionException("Meta does not allow multiple nodes");

                if(childMeta is MetaItemNode)
                    Target.Add(new DataValueNode((MetaItemNode)childMeta, null)); //leaf node, without a value (if required fill in later)
                else
                {
                    // A group child is filled in completely before it is attached to the target.
                    DataGroupNode terminal = new DataGroupNode((MetaGroupNode)childMeta);
                    CreateData(terminal);
                    Target.Add(terminal);
                }
            }
            else
                CreateData(Target);
            return TransactionResult.NODE;
        }
    }
}
