/*
 * Arithmetic node for + - * / % that evaluates both operand subtrees against a context and chooses
 * integer or floating arithmetic from the runtime types of the results. It is built with its
 * operator and left operand, and AddInput then supplies the right operand. IsComplete reports when
 * both operands are present. The declared DataType is DOUBLE even though purely integer operands
 * yield a long.
 */
using System;
using System.Globalization;

namespace VelriRen.Data
{
    // Would be type flexible, but the spec wants meta involved, so requires more node
    // types. Just do the checks
    //
    // Types on this node are not meta types, just datatypes (though might make more sense
    // to merge again)
    public class NumBinary : ExprNode, IOperatorNode
    {
        public MetaDataType OperandType => MetaType.DOUBLE; // It is our choice for ops.

        private readonly char op;
        private ExprNode arg1;
        private ExprNode arg2;

        public NumBinary(char op, ExprNode arg1) : base(MetaType.DOUBLE)
        {
            this.op = op;
            this.arg1 = arg1;
        }

        public bool AddInput(ExprNode node)
        {
            // Overwrites any earlier right operand and always reports success.
            arg2 = node;
            return true;
        }

        public override bool IsComplete()
        {
            return arg1 != null && arg2 != null;
        }
        
        public override IConvertible GetValue(IGroupNode context)
        {
            // Both sides are evaluated before the null check, so an exception from either subtree
            // propagates unchanged.
            IConvertible ic1 = arg1.GetValue(context);
            IConvertible ic2 = arg2.GetValue(context);
            if (ic1 == null || ic2 == null)
            {
                throw new ExprEvaluationException("Missing number (null) for " + op);
            }
            MetaDataType type1 = MetaType.FindDataType(ic1);
            MetaDataType type2 = MetaType.FindDataType(ic2);
            if (!type1.IsNumeric() || !type2.IsNumeric())
            {
                throw new ExprEvaluationException("Non-numeric operand for " + op);
            }
            // A single floating operand switches the whole operation to double, e.g. 7 + 0.5 gives
            // 7.5.
            if (type1.IsFloat() || type2.IsFloat())
            {
                double v1 = ic1.ToDouble(CultureInfo.InvariantCulture);
                double v2 = ic2.ToDouble(CultureInfo.InvariantCulture);
                if (op == '+')
                {
                    return v1 + v2;
                }
                if (op == '-')
                {
                    return v1 - v2;
                }
                if (op == '*')
                {
                    return v1 * v2;
                }
                if (op == '/')
                {
                    // Floating division by zero does not throw; IEEE rules give infinity or NaN.
                    return v1 / v2;
                }
                if (op == '%')
                {
                    return v1 % v2;
                }
                throw new ExprEvaluationException("Invalid operator " + op);
            }
            else
            {
                // Integer operands are widened to long, e.g. 7 / 2 gives 3 and 7 % 2 gives 1.
                long v1 = ic1.ToInt64(CultureInfo.InvariantCulture);
                long v2 = ic2.ToInt64(CultureInfo.InvariantCulture);
                // Tested before the operator is applied, so long division never raises the
                // runtime's divide-by-zero error. The error comes back as an
                // ExprEvaluationException instead.
                if (v2 == 0 && (op == '/' || op == '%'))
                {
                    throw new ExprEvaluationException("Division by zero for " + op);
                }
                if (op == '+')
                {
                    return v1 + v2;
                }
                if (op == '-')
                {
                    return v1 - v2;
                }
                if (op == '*')
                {
                    return v1 * v2;
                }
                if (op == '/')
                {
                    return v1 / v2;
                }
                if (op == '%')
                {
                    return v1 % v2;
                }
                throw new ExprEvaluationException("Invalid operator " + op);
            }
        }
    }
}
