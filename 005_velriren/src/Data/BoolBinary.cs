/*
 * Boolean expression nodes: BoolBinary combines two operands with '&', '|' or '^', and BoolNot
 * negates one. Each gets its operands through AddInput and is evaluated against a group context.
 */
using System;

namespace VelriRen.Data
{
	public class BoolBinary : ExprNode, IOperatorNode
	{
		private readonly char op;
		/// <summary>
		/// arg1 comes from the constructor, while arg2 is set later by AddInput.
		/// </summary>
		private ExprNode arg1, arg2;

		public MetaDataType OperandType => MetaType.BOOLEAN;

		public BoolBinary(char op, ExprNode arg1) : base(MetaType.BOOLEAN)
		{
			this.op = op; 
			this.arg1 = arg1;
		}

		public bool AddInput(ExprNode node)
		{
			// Each call overwrites the second operand, so only the last input counts.
			arg2 = node;
			return true;
		}

		public override bool IsComplete()
		{
			return arg1 != null && arg2 != null;
		}

		public override IConvertible GetValue(IGroupNode context)
		{
			// Both operands are evaluated first, so '&' and '|' never short-circuit.
			bool b1 = GetBoolean(arg1.GetValue(context));
			bool b2 = GetBoolean(arg2.GetValue(context));

			if (op == '&') return (b1 && b2);
			if (op == '|') return (b1 || b2);
			if (op == '^') return (b1 ^ b2);

			throw new ExprEvaluationException("Invalid operator " + op);
		}

	}
	public class BoolNot : ExprNode, IOperatorNode
	{
		private ExprNode arg;

		public MetaDataType OperandType => MetaType.BOOLEAN;

		public BoolNot() : base(MetaType.BOOLEAN) { }

		public bool AddInput(ExprNode node)
		{
			arg = node;
			return true;
		}

		public override bool IsComplete()
		{
			return arg != null;
		}

		public override IConvertible GetValue(IGroupNode context)
		{
			return !GetBoolean(arg.GetValue(context));
		}
	}
}
