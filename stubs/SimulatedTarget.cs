// Stand-in for a target system and its debug symbols: memory, registers and symbols are plain
// tables that its user fills, read the way the evaluator's three readers ask for them.
using System;
using System.Collections.Generic;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Stubs
{
    public class SimulatedTarget : IMemoryReader, IRegisterReader, ISymbolReader
    {
        // Memory regions, keyed by the text of their start TargAddr
        public Dictionary<String, byte[]> Memory = new Dictionary<String, byte[]>();
        public Dictionary<String, object> Registers = new Dictionary<String, object>();
        public TargAddr ExecutionAddress;
        public Dictionary<String, Symbol> Symbols = new Dictionary<String, Symbol>();
        public Dictionary<String, SymbolType> Types = new Dictionary<String, SymbolType>();
        public Dictionary<String, Symbol> Modules = new Dictionary<String, Symbol>();
        public Dictionary<UInt64, SymbolAddress> Lines = new Dictionary<UInt64, SymbolAddress>();

        public UInt64 ReadMemory(LNodeThread thread, TargAddr address, int dataOffset, int dataSize)
        {
            byte[] region = Memory[address.ToString()];
            UInt64 value = 0;
            for (int i = dataOffset + dataSize - 1; i >= dataOffset; i--)
            {
                value = (value << 8) | region[i];
            }
            return value;
        }

        public object ReadRegister(LNodeThread thread, string registerName)
        {
            return Registers.GetValueOrDefault(registerName);
        }

        public TargAddr GetExecutionAddress(LNodeThread thread)
        {
            return ExecutionAddress;
        }

        public SymbolType LookupType(String typeName)
        {
            return Types.GetValueOrDefault(typeName);
        }

        public Symbol LookupSymbol(LNodeThread thread, String symbol)
        {
            return Symbols.GetValueOrDefault(symbol);
        }

        public Symbol LookupModule(LNodeThread thread, String moduleName)
        {
            return Modules.GetValueOrDefault(moduleName);
        }

        public SymbolAddress LookupLineNumber(LNodeThread thread, UInt64 lineNumber)
        {
            return Lines.GetValueOrDefault(lineNumber);
        }
    }
}
