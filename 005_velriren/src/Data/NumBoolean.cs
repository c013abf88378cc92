/*
 * Numeric comparison node that evaluates both operands, converts each to double and returns a
 * boolean for its BooleanOp. Like NumBinary, it takes its operator and left operand at
 * construction and its right operand through AddInput.
 */
using System;
using System.Globalization;

namespace VelriRen.Data
{
    public class NumBoolean : ExprNode, IOperatorNode
    {
        public MetaDataType OperandType => MetaType.DOUBLE;

        private readonly BooleanOp op;
        private ExprNode arg1;
        private ExprNode arg2;

        // Type is DataType.BOOLEAN - there is no meta type
        public NumBoolean(BooleanOp op, ExprNode arg1) : base(MetaType.BOOLEAN)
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
        
        /// <summary>
        /// Accepts only type codes SByte through Decimal, which is the numeric span of TypeCode.
        /// Strings and booleans throw even when they would parse as numbers, while Int32 5 becomes
        /// 5.0.
        /// </summary>
        protected double GetDouble(IConvertible val)
        {
            if (val == null)
            {
                throw new ExprEvaluationException("Missing number (null) for comparison operator");
            }
            if (val.GetTypeCode() >= TypeCode.SByte && val.GetTypeCode() <= TypeCode.Decimal)
            {
                return val.ToDouble(CultureInfo.InvariantCulture);
            }
            throw new ExprEvaluationException("Non-numeric operand for numeric comparison");
        }

        public override IConvertible GetValue(IGroupNode context)
        {
            // 5 - 15 are number types - really need to do it in lookup by name
            double d1 = GetDouble(arg1.GetValue(context));
            double d2 = GetDouble(arg2.GetValue(context));
            // Comparisons are done in double, so a NaN operand makes every test false except
            // NotEquals.
            if (op == BooleanOp.Equals)
            {
                return d1 == d2;
            }
            if (op == BooleanOp.NotEquals)
            {
                return d1 != d2;
            }
            if (op == BooleanOp.Greater)
            {
                return d1 > d2;
            }
            if (op == BooleanOp.Less)
            {
                return d1 < d2;
            }
            if (op == BooleanOp.LessEq)
            {
                return d1 <= d2;
            }
            // Any operator not matched above is treated as greater-or-equal.
            return d1 >= d2; // Covered them all
        }
    }
}
