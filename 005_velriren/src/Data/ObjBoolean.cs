/*
 * Equality and inequality node for values of any type. It evaluates both operands, treats two
 * nulls as equal and a single null as unequal, and normalises numbers before comparing them, so
 * the result does not depend on the boxed numeric type. Operands are attached the same way as in
 * the other operator nodes.
 */
using System;
using System.Globalization;

namespace VelriRen.Data
{
    public class ObjBoolean : ExprNode, IOperatorNode
    {
        public MetaDataType OperandType => MetaType.NOTYPE;

        private readonly BooleanOp op;
        private ExprNode arg1;
        private ExprNode arg2;

        public ObjBoolean(BooleanOp op, ExprNode arg1) : base(MetaType.BOOLEAN)
        {
            this.arg1 = arg1;
            this.op = op;
        }

        public bool AddInput(ExprNode node)
        {
            arg2 = node;
            return true;
        }

        public override bool IsComplete()
        {
            return arg1 != null && arg2 != null;
        }
        
        public override IConvertible GetValue(IGroupNode context)
        {
            IConvertible o1 = arg1.GetValue(context);
            IConvertible o2 = arg2.GetValue(context);
            bool test;
            if (o1 == null && o2 == null)
            {
                test = true; // That would work on any referenced node with no value (tho other ops probably wont for missing)
            }
            else if (o1 == null || o2 == null)
            {
                test = false; // Also fair, null matches nothing, all other values are specific (its missing code three valued logic)
            }
            else
            {
                MetaDataType t1 = MetaType.FindDataType(o1);
                MetaDataType t2 = MetaType.FindDataType(o2);
                // Two integers are compared as long, so Int32 3 equals Int64 3. Mixed numerics are
                // compared as double, so 3 equals 3.0. Anything else uses Equals, so the string
                // "3" does not equal the number 3.
                if (t1.IsInteger() && t2.IsInteger())
                {
                    o1 = o1.ToInt64(CultureInfo.InvariantCulture);
                    o2 = o2.ToInt64(CultureInfo.InvariantCulture);
                }
                else if (t1.IsNumeric() && t2.IsNumeric())
                {
                    o1 = o1.ToDouble(CultureInfo.InvariantCulture);
                    o2 = o2.ToDouble(CultureInfo.InvariantCulture);
                }
                test = o1.Equals(o2);
            }

            if (op == BooleanOp.Equals)
            {
                return test;
            }
            if (op == BooleanOp.NotEquals)
            {
                return !test;
            }

            // Only Equals and NotEquals are supported, and both operands have already been
            // evaluated by the time other operators throw.
            throw new ExprEvaluationException("Invalid operator for object comparison");
        }
    }
}
