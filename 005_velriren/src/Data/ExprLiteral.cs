using System;

namespace VelriRen.Data
{

    // A Literal is a constant. They dont come off a meta, so there is no
    // MetaDataType to put in - we make one up (hence leak, what is better design?).
    public class ExprLiteral : ExprNode
    {
        private readonly IConvertible value;

        public ExprLiteral(MetaDataType type, IConvertible value) : base(type)
        {
            this.value = value;
        }

        /// <summary>
        /// The context is ignored, so every call returns the same value.
        /// </summary>
        public override IConvertible GetValue(IGroupNode context)
        {
            return value;
        }

    }

    // Obviously references a piece of data with the IGroupNode context
    public class ExprDataRef : ExprNode
    {
        // An ExprDataRef has meta to understand the DataPath, may be empty (context node is addres)
        public readonly IDataPath path;

        public ExprDataRef(MetaDataType type, IDataPath path) : base(type)
        {
            this.path = path;
        }
        
        // Code choice, follow path, but if no path, then just get the node from option
        public override IConvertible GetValue(IGroupNode context)
        {
            IValueNode node = null;
            // Without the IsPath flag, the path's text is used directly as an item name on the
            // context.
            if ((path.Flags & PathFlags.IsPath) != 0)
            {
                var nodes = path.GetNodes(context);
                if (nodes.Count > 0)
                {
                    // Only the first matching node is used, and an empty match leaves the node
                    // null.
                    node = nodes[0].GetValueNode();
                }
            }
            else
            {
                node = context.GetValueNode(path.ToString());
            }
            if (node != null)
            {
                return node.Value;
            }
            // A missing node or value yields null rather than an exception.
            return null;
        }
    }

}
