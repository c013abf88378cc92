/*
 * Evaluates an expression and stores its result at resultPath. Without objNode this happens once
 * on the model handle, which serves as the context. With objNode set, an update to a node of that
 * name recomputes just that node, and any other update recomputes every child of that name.
 * Process always returns true.
 */
using System;
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.Data.Model {
    public class ExprProcessor : DataProcessor {
        private string resultPath;
        private string objNode;
        private ExprNode expression;

        public ExprProcessor(string id, string resPath, ExprNode expr) : base(id) {
            resultPath = resPath;
            expression = expr;
        }
        public ExprProcessor(string id, string objNode, string resPath, ExprNode expr) : base(id) {
            this.objNode = objNode;
            resultPath = resPath;
            expression = expr;
        }

        public override bool Process(IModelHandle handle, IDataHandle updated) {
            if(objNode == null) {
                IConvertible result = handle.Eval(expression);
                handle.SetValue(resultPath, result);
            } else {
                // Only the updated node is recomputed when it is itself an object of the watched
                // name.
                if(updated.Name == objNode) {
                    IConvertible result = updated.Eval(expression);
                    updated.StartTransaction();
                    updated.SetValue(resultPath, result);
                    updated.CommitTransaction();
                } else {
                    IDataHandle objHandle = handle.GetChildHandle(objNode);
                    objHandle.StartTransaction();
                    // Each child gets its own result; the loop ends once NextNode moves past the
                    // last child and HasNode turns false.
                    while(objHandle.HasNode) {
                        IConvertible result = objHandle.Eval(expression);
                        objHandle.SetValue(resultPath, result);
                        objHandle.NextNode();
                    }
                    objHandle.CommitTransaction();
                }
            }
            return true;
        }

    }
}
