/*
 * Declares the callbacks that an evaluator uses to read target memory and registers for a thread.
 * Memory reads return their data as one 64-bit unsigned value.
 */
using System;

using Intel.DAL.Builders;
using Intel.DAL.Services.ExpressionEvaluator;
using Intel.DAL.Services.TargetTopology;


namespace Intel.DAL.Services.ExpressionEvaluator
{
    public interface IMemoryReader
    {
        UInt64 ReadMemory(LNodeThread thread, TargAddr address, int dataOffset, int dataSize);
    }

    public interface IRegisterReader
    {
        object ReadRegister(LNodeThread thread, string registerName);
        TargAddr GetExecutionAddress(LNodeThread thread);
    }
}
