using System;

namespace VelriRen.Data
{
    // A simple expression is a tree across arbitrary nodes. Binaries (nums and objs)
    // are subclassed because too many run time checks are needed otherwise
    public abstract class ExprNode
    {
        public MetaDataType DataType;

        public ExprNode(MetaDataType type)
        {
            DataType = type;
        }

        // Evaluation issues throw ExprEvaluationException (can be any node type)
        public abstract IConvertible GetValue(IGroupNode context);

        /// <summary>
        /// There is no conversion: a number or string throws just as null does.
        /// </summary>
        protected bool GetBoolean(IConvertible val)
        {
            if (val == null)
            {
                throw new ExprEvaluationException("Missing boolean (null)");
            }
            if (val.GetTypeCode() == TypeCode.Boolean)
            {
                return (bool)val;
            }
            throw new ExprEvaluationException("Invalid data - boolean expected");
        }

        /// <summary>
        /// Leaves are always complete; operator nodes override this to require their operands.
        /// </summary>
        public virtual bool IsComplete()
        {
            return true;
        }

    }
}
