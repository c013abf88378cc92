namespace VelriRen.Data
{
    public interface IOperatorNode
    {
        /// <summary>
        /// OperandType is get-only, so callers cannot change it through this interface.
        /// </summary>
        MetaDataType OperandType { get; }

        /// <summary>
        /// Add an input operand
        /// </summary>
        bool AddInput(ExprNode node);
    }
}
