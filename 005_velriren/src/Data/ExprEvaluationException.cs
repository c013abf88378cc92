/*
 * Signals that an expression tree failed to evaluate.
 */
using System;

namespace VelriRen.Data
{
    public class ExprEvaluationException : Exception
    {
  
       public ExprEvaluationException(string message) : base(message)
       {
       }
    }
}
