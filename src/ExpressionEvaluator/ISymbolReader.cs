/*
 * Declares the lookups for types, symbols, modules and line-number addresses that an evaluator
 * receives through SetSymbolReader.
 */
using System;

using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Services.ExpressionEvaluator
{
    public interface ISymbolReader
    {
        SymbolType LookupType(String typeName);
        Symbol LookupSymbol(LNodeThread thread, String symbol);
        Symbol LookupModule(LNodeThread thread, String moduleName);

        SymbolAddress LookupLineNumber(LNodeThread thread, UInt64 lineNumber);
    }
}
