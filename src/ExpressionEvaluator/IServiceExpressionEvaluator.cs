using System;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Services.ExpressionEvaluator
{
    public interface IServiceExpressionEvaluator
    {
        /// <summary>
        /// These setters supply the memory, register and symbol readers that Evaluate works with.
        /// </summary>
        void SetMemoryReader(IMemoryReader reader);
        void SetRegisterReader(IRegisterReader reader);
        void SetSymbolReader(ISymbolReader reader);

        /// <summary>
        /// Given an expression as a string, evaluate it, returning the results
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        /// <returns>An instance of an ExpressionEvaluatorResult</returns>
        ExpressionEvaluatorResult Evaluate(LNodeThread thread, String expression);

    }
}
