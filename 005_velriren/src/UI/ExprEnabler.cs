using System;
using System.Collections.Generic;
using VelriRen.Data;

namespace VelriRen.UI
{
    /// <summary>
    /// ExprEnabler evaluates boolean expression to determine enabled state of a view item.
    /// If any data value changes, it will evaluate expression and set view item status 
    /// enabled as expression evaluates.
    /// </summary>
    public class ExprEnabler : ItemEnabler, IDataUpdateSubscriber
    {
        private readonly ExprNode expr;
        private readonly IList<string> paths;

        public ExprEnabler(UIFlags flag, ExprNode expr, IList<string> paths = null) : base(flag)
        {
            this.expr = expr;
            this.paths = paths;
        }

        public override bool ActivateImpl(IModelHandle handle)
        {
            // Checked before subscribing, so a non-boolean expression leaves no subscriptions
            // behind.
            if (expr.DataType != MetaType.BOOLEAN)
            {
                throw new ExprEvaluationException("Expression must be boolean");
            }

            // add subscriptions to referenced paths to update view data
            if (paths != null && paths.Count > 0)
            {
                // Without paths nothing is subscribed, and the enabled state is evaluated only on
                // activation.
                foreach (string path in paths)
                {
                    handle.AddSubscription(path, this);
                }
            }

            // evaluate expr
            try
            {
                return (bool)handle.Eval(expr);
            }
            catch (Exception)
            {   // assume that no such path = not yet set, set disabled
                return false;
            }
        }

        public override void Deactivate(IModelHandle handle)
        {
            // Removes every subscription of this enabler and detaches the item.
            handle.RemoveSubscription(this);
            item = null;
        }

        public void OnDataValueUpdate(IModelHandle handle)
        {
            try
            {
                // Any evaluation failure, including a result that is not boolean, disables the
                // item.
                IConvertible value = handle.Eval(expr);
                SetEnabled((bool)value);
            }
            catch (Exception)
            {   // assume that no such path = not yet set, set disabled
                SetEnabled(false);
            }
        }
    }
}
